// Stand-in for the Easy Google Mobile Ads plug-in, an ad service that is not rebuilt:
// showing an interstitial prints its ad unit, once for each time it was prepared.
using System;

public static class EasyGoogleMobileAds {
	static InterstitialManager interstitial = new InterstitialManager ();

	public static InterstitialManager GetInterstitialManager(){
		return interstitial;
	}

	public class InterstitialManager {
		string adUnit;
		string[] testDevices = new string[0];

		public void SetTestDevices(bool test, string[] devices){
			testDevices = test ? devices : new string[0];
		}

		public void PrepareInterstitial(string adUnitId){
			adUnit = adUnitId;
		}

		public void ShowInterstitial(){
			Console.WriteLine (adUnit == null ? "No interstitial ad is ready" : "Interstitial ad " + adUnit + " (test devices: " + string.Join (", ", testDevices) + ")");
			adUnit = null;
		}
	}
}
