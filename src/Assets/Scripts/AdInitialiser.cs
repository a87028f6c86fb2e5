/*
 * Uses the Android Google Mobile Ads clients directly. The first instance creates and loads an
 * interstitial and a top smart banner in Start, and Update shows the interstitial once, on the
 * first frame it reports loaded.
 */
using UnityEngine;

public class AdInitialiser : MonoBehaviour {

	public string bannerID;
	public string interstitialID;

    private GoogleMobileAds.Android.InterstitialClient client;
    private GoogleMobileAds.Android.BannerClient banner;
	
	public static AdInitialiser self;

    bool didOnce;

    // Use this for initialization
    void Start() {
        if (self != null) {
            // Later copies are removed at once, so only the first instance ever requests ads.
            DestroyImmediate(gameObject);
            return;
        }
        self = this;
        client = new GoogleMobileAds.Android.InterstitialClient();

        DontDestroyOnLoad(gameObject);

        client.CreateInterstitialAd(interstitialID);
        client.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());

        banner = new GoogleMobileAds.Android.BannerClient();
        banner.CreateBannerView(bannerID, GoogleMobileAds.Api.AdSize.SmartBanner, GoogleMobileAds.Api.AdPosition.Top);
        banner.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());
	}

    // Update is called once per frame
    void Update() {

        // didOnce makes the interstitial show a single time, even though it may stay loaded
        // afterwards.
        if (client.IsLoaded() && !didOnce) {
            didOnce = true;
            client.ShowInterstitial();
        }
	}
}
