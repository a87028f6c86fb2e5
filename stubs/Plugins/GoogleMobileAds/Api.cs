// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): nothing is fetched; a load completes on a later frame and raises OnAdLoaded, a banner keeps its shown/hidden state, an interstitial's Show logs and raises OnAdClosed; only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize("SmartBanner");
		public static readonly AdSize MediumRectangle = new AdSize("MediumRectangle");
		readonly string label;
		AdSize(string label) { this.label = label; }
		public override string ToString() { return label; }
	}

	public class AdRequest
	{
		AdRequest() { }
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView
	{
		readonly string adUnitId, place;
		bool loaded, hidden, destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) : this(adUnitId, adSize + " at " + position) { }
		public BannerView(string adUnitId, AdSize adSize, int x, int y) : this(adUnitId, adSize + " at " + x + "," + y) { }
		BannerView(string adUnitId, string place)
		{
			this.adUnitId = adUnitId;
			this.place = place;
			AdLoader.Current.banners.Add(this);
		}

		/// <summary>Whether the banner is on screen: loaded, not hidden, not destroyed (a loaded banner shows unless hidden, as the plugin's does).</summary>
		public bool IsShown { get { return loaded && !hidden && !destroyed; } }
		/// <summary>The banners on screen now, for the host and tests.</summary>
		public static BannerView[] OnScreen { get { return AdLoader.current == null ? new BannerView[0] : AdLoader.current.banners.Where(b => b.IsShown).ToArray(); } }

		public void LoadAd(AdRequest request)
		{
			Debug.Log("BannerView.LoadAd: " + adUnitId + " (" + place + ")");
			AdLoader.Current.Later(() =>
			{
				if (destroyed) return;
				loaded = true;
				Debug.Log("BannerView loaded: " + adUnitId + (hidden ? " (hidden)" : " (shown)"));
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}
		public void Show() { hidden = false; Debug.Log("BannerView.Show: " + adUnitId + (loaded ? "" : " (when loaded)")); }
		public void Hide() { hidden = true; Debug.Log("BannerView.Hide: " + adUnitId); }
		public void Destroy()
		{
			destroyed = true;
			if (AdLoader.current != null) AdLoader.current.banners.Remove(this);
			Debug.Log("BannerView.Destroy: " + adUnitId);
		}
	}

	public class InterstitialAd
	{
		readonly string adUnitId;
		bool loaded, destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			Debug.Log("InterstitialAd.LoadAd: " + adUnitId);
			AdLoader.Current.Later(() =>
			{
				if (destroyed) return;
				loaded = true;
				Debug.Log("InterstitialAd loaded: " + adUnitId);
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}
		public bool IsLoaded() { return loaded; }
		public void Show()
		{
			if (!loaded) { Debug.Log("InterstitialAd.Show: " + adUnitId + " is not loaded"); return; }
			loaded = false;
			Debug.Log("InterstitialAd.Show: " + adUnitId);
			// OnAdClosed is raised at once inside Show, unlike the plugin, which raises it when
			// the player dismisses the ad.
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
		public void Destroy() { destroyed = true; loaded = false; }
	}

	// The plugin's presence in the world: a hidden object whose Update answers the loads asked on earlier frames, as the network would.
	// It goes with the world (Engine.Reset), and the banners it holds with it.
	sealed class AdLoader : MonoBehaviour
	{
		internal static AdLoader current;
		internal readonly List<BannerView> banners = new List<BannerView>();
		readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

		internal static AdLoader Current
		{
			get
			{
				if (current == null)
				{
					GameObject go = new GameObject("GoogleMobileAds");
					go.hideFlags = HideFlags.HideAndDontSave;
					DontDestroyOnLoad(go);
					current = go.AddComponent<AdLoader>();
				}
				return current;
			}
		}

		internal void Later(Action done) { pending.Add(new KeyValuePair<int, Action>(Time.frameCount, done)); }

		void Update()
		{
			foreach (KeyValuePair<int, Action> p in pending.Where(p => p.Key < Time.frameCount).ToList())
			{
				pending.Remove(p);
				p.Value();
			}
		}
	}
}
