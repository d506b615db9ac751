/*
 * When the component starts, it registers two test device IDs and then prepares an interstitial ad
 * using the mobile ads interstitial manager.
 */
using UnityEngine;
public class Intersticial : MonoBehaviour {
void Start () {
string[] testDevices = new string[] {"TEST_DEVICE_ID_1","TEST_DEVICE_ID_2"};
EasyGoogleMobileAds.GetInterstitialManager().SetTestDevices(true, testDevices);
EasyGoogleMobileAds.GetInterstitialManager().PrepareInterstitial ("YOUR_INTERSTITIAL_AD_UNIT_ID");
}
 
// Update is called once per frame
void Update () {

}

}
