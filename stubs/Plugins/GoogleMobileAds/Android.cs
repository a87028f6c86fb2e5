// Stand-in for the Google Mobile Ads plugin's Android clients (GoogleMobileAds.Android), over the stand-in Api ads; only what the game calls.
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Android
{
	public class InterstitialClient
	{
		InterstitialAd ad;
		public void CreateInterstitialAd(string adUnitId) { ad = new InterstitialAd(adUnitId); }
		public void LoadAd(AdRequest request) { ad.LoadAd(request); }
		public bool IsLoaded() { return ad != null && ad.IsLoaded(); }
		public void ShowInterstitial() { if (ad != null) ad.Show(); }
	}

	public class BannerClient
	{
		BannerView banner;
		public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position) { banner = new BannerView(adUnitId, adSize, position); }
		public void LoadAd(AdRequest request) { banner.LoadAd(request); }
	}
}
