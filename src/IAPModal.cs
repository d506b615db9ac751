/*
 * Forwards the no-ads button to the purchase flow of the IAPManager instance set in its Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPModal : MonoBehaviour
{
    public IAPModal(){
    }

    public void NoAds(){
        IAPManager.Instance.BuyNoAds();
    }
}
