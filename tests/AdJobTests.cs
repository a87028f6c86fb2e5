using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AdJobTests : WorldTest
{
	[Fact]
	public void AdInitialiserShowsItsInterstitialOnceLoaded()
	{
		List<string> log = Log();
		AdInitialiser ads = new GameObject("ads").AddComponent<AdInitialiser>();
		ads.interstitialID = "inter-1";
		ads.bannerID = "banner-1";
		Engine.Frames(5);
		Assert.Single(log.FindAll(l => l == "InterstitialAd.Show: inter-1"));
		Assert.Contains("BannerView loaded: banner-1 (shown)", log);
	}

	[Fact]
	public void HouseAdTakesItsTextureAndOpensItsUrlWhenClicked()
	{
		new GameObject("services", typeof(IAS_Manager), typeof(GoogleAnalytics));
		GameObject banner = new GameObject("banner", typeof(UITexture));
		IAS_Handler ad = banner.AddComponent<IAS_Handler>();
		Engine.Frames(3);
		Assert.True(ad.adLoaded);
		Assert.NotNull(banner.GetComponent<UITexture>().mainTexture);
		List<string> log = Log();
		UICamera.Click(banner);
		Assert.Contains("OpenURL: " + ad.url, log);
		Assert.NotEqual(IAS_Handler.defaultURL, ad.url);
	}

	[Fact]
	public void NetplayFailuresGetTheirOwnMessages()
	{
		Assert.Equal("Couldn't Join Room!", NetplayErrors.getTitleForError(PhotonNetworkingMessage.OnPhotonJoinRoomFailed));
		Assert.Equal("It may have filled since you joined!", NetplayErrors.getBodyForError(PhotonNetworkingMessage.OnPhotonJoinRoomFailed));
		Assert.Equal("There was an unknown connection error!", NetplayErrors.getBodyForError(PhotonNetworkingMessage.OnJoinedRoom));
	}
}
