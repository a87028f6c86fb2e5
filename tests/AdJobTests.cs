/*
 * Tests the ad setup and the netplay error texts, on top of the WorldTest base, whose Log()
 * captures log lines from the moment it is called. The ad tests add an AdInitialiser with fixed
 * interstitial and banner IDs, step a few frames, and then read the captured lines, the banners on
 * screen and the initialisers still alive. The netplay test only looks up fixed title and body
 * strings.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AdJobTests : WorldTest
{
	/// <summary>
	/// Sets both IDs right after AddComponent, then steps five frames so the component has time to
	/// load and show its ads before the caller checks the log.
	/// </summary>
	static void AddAdInitialiser()
	{
		AdInitialiser ads = new GameObject("ads").AddComponent<AdInitialiser>();
		ads.interstitialID = "inter-1";
		ads.bannerID = "banner-1";
		Engine.Frames(5);
	}

	[Fact]
	public void AdInitialiserShowsItsInterstitialOnceLoaded()
	{
		List<string> log = Log();
		AddAdInitialiser();
		Assert.Single(log.FindAll(l => l == "InterstitialAd.Show: inter-1"));
		Assert.Contains("BannerView loaded: banner-1 (shown)", log);
	}

	[Fact]
	public void AdInitialiserLoadedAgainWithItsSceneAddsNoSecondAds()
	{
		List<string> log = Log();
		// A second initialiser stands in for the scene being loaded again; afterwards exactly one
		// show, one banner and one initialiser may remain.
		AddAdInitialiser();
		AddAdInitialiser();
		Assert.Single(log.FindAll(l => l == "InterstitialAd.Show: inter-1"));
		Assert.Single(GoogleMobileAds.Api.BannerView.OnScreen);
		Assert.Single(Object.FindObjectsOfType<AdInitialiser>());
	}

	[Fact]
	public void TheGaragesHouseAdTakesItsTextureAndOpensItsUrlWhenClicked()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		IAS_Handler ad = World.Find("ias_advert").GetComponent<IAS_Handler>();
		Assert.True(ad.adLoaded);
		Assert.NotNull(ad.GetComponent<UITexture>().mainTexture);
		List<string> log = Log();
		World.Click("ias_advert");
		Assert.Contains("OpenURL: https://ias.invalid/main/1", log);
	}

	[Fact]
	public void NetplayFailuresGetTheirOwnMessages()
	{
		Assert.Equal("Couldn't Join Room!", NetplayErrors.getTitleForError(PhotonNetworkingMessage.OnPhotonJoinRoomFailed));
		Assert.Equal("It may have filled since you joined!", NetplayErrors.getBodyForError(PhotonNetworkingMessage.OnPhotonJoinRoomFailed));
		// A message with no text of its own falls back to the generic connection error body.
		Assert.Equal("There was an unknown connection error!", NetplayErrors.getBodyForError(PhotonNetworkingMessage.OnJoinedRoom));
	}
}
