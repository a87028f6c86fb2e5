/*
 * Loads and shows Google Mobile Ads through static members: one interstitial, a smart banner
 * docked at the top or bottom, and a medium-rectangle banner placed at pixel coordinates taken
 * from AdSlider. All of these rely on the one persistent instance in self, which runs the banner
 * coroutines, supplies the ad unit IDs and receives the OnAdLoaded callbacks. The ready flags are
 * set only by those callbacks, and the ShowWhenLoaded flags record whether the caller wants the
 * banner visible. When a load finishes, the callback reads the matching flag to show or hide the
 * banner, and hideAdvert clears both flags to cancel any pending show. Interstitial loads are
 * throttled so that a new request is made only when none is pending or the pending one is over 30
 * seconds old.
 */
using UnityEngine;
using System.Collections;
using System;

public class AdHandler : MonoBehaviour {

    /// <summary>
    /// The single active handler. It stays null until Awake runs on an enabled component, and the
    /// static loaders use it to start coroutines, read bannerID and interstitialID, and receive
    /// load callbacks.
    /// </summary>
    public static AdHandler self;
    public const bool HIDE = true;
    public const bool SHOW = false;
    /// <summary>
    /// Set true only by the OnRecieve callbacks. It is cleared by hideAdvert's destroy arguments,
    /// by showSmartBannerInternal when the view is missing, and by the load coroutine just before
    /// it builds a fresh view.
    /// </summary>
    public static bool smartBannerIsReady;
    public static bool largeBannerIsReady;
    /// <summary>
    /// The caller's wish for the banner to be visible. The load callback shows the banner if this
    /// is true and hides it otherwise, and the wait loops in the coroutines give up as soon as it
    /// turns false.
    /// </summary>
    public static bool showSmartBannerWhenLoaded;
    public static bool showLargeBannerWhenLoaded;

    public string bannerID;
    public string interstitialID;

    private static GoogleMobileAds.Api.InterstitialAd interstitialView;

    private static GoogleMobileAds.Api.BannerView smartBannerView;
    private static GoogleMobileAds.Api.BannerView largeBannerView;

    /// <summary>
    /// Time.time stamps taken when each load was requested, read back through the matching
    /// TimeSinceLoadCalled properties.
    /// </summary>
    static float _interstitialAdLoadCallTime;
    static float _smartBannerLoadCallTime;
    static float _largeBannerLoadCallTime;

    /// <summary>
    /// Raw pending flag. Read it through interstitialLoading, which clears it once the ad reports
    /// loaded.
    /// </summary>
    public static bool _interstitialLoading;
    public static bool lastWasBig;

    private static bool isEnabled = true;
    private static bool hidAutomaticAdvertsForPayingUsers;

    public static bool willAdvertShow
    {
        get
        {
            return true;
        }
    }

    // Use this for initialization
    void Awake()
    {
        // The first handler wins. A later copy keeps its GameObject but never becomes self.
        if (self!=null){
            quickDebug("Duplicate AdHandler instance.");
            return;
        }
        // A disabled handler leaves self null, so loadInterstitial returns at once.
        if (!isEnabled) {
            return;
        }
        self = this;
        // Kept across scene loads so that banner callbacks and running coroutines still have a
        // live target.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The setter stores a stamp that makes the getter return the assigned value. Assigning 0 at
    /// Time.time 12.5 stores 12.5, and a read at 40.5 then gives 28.
    /// </summary>
    public static float interstitialTimeSinceLoadCalled
    {
        get
        {
            return Time.time - _interstitialAdLoadCallTime;
        }
        set
        {
            _interstitialAdLoadCallTime = Time.time - value;
        }
    }

    public static float smartBannerTimeSinceLoadCalled
    {
        get
        {
            return Time.time - _smartBannerLoadCallTime;
        }
        set
        {
            _smartBannerLoadCallTime = Time.time - value;
        }
    }

    public static float largeBannerTimeSinceLoadCalled
    {
        get
        {
            return Time.time - _largeBannerLoadCallTime;
        }
        set
        {
            _largeBannerLoadCallTime = Time.time - value;
        }
    }

    public static bool isInterstitialReady
    {
        get
        {
            return interstitialView != null && interstitialView.IsLoaded();
        }
    }

    /// <summary>
    /// Reading this has a side effect: once the ad is loaded, the stale pending flag is cleared.
    /// </summary>
    public static bool interstitialLoading
    {
        get
        {
            if (isInterstitialReady)
            {
                _interstitialLoading = false;
            }

            return _interstitialLoading; 
        }
    }

    /// <summary>
    /// Returns whether a show was attempted. Either way it requests another load so the next ad is
    /// prepared, and loadInterstitial skips that request while the current view still reports
    /// loaded.
    /// </summary>
    public static bool showInterstitialIfReady()
    {
        bool attemptTheShow = isInterstitialReady;

        if (attemptTheShow){
            interstitialView.Show();
            _interstitialLoading = false;
        }

        loadInterstitial();
        return attemptTheShow;
    }

    public static void loadInterstitial()
    {
        if (self == null) {
            return;
        }
        if (!isEnabled) {
            return;
        }

        // An ad is already waiting to be shown, so no request is made.
        if (isInterstitialReady)
        {
            return;
        }

        bool canLoad = false;

        // not loading is okay
        if (!interstitialLoading) {
            canLoad = true;
        }

        // but if loading too long..
        if (interstitialLoading && interstitialTimeSinceLoadCalled > 30)
        {
            canLoad = true;
        }

        if (canLoad) {

            quickDebug("Loading interstitial..");


            // The previous view is destroyed before it is replaced, so only one interstitial
            // object is held at a time.
            if (interstitialView != null) {
                interstitialView.Destroy();
            }
            interstitialView = new GoogleMobileAds.Api.InterstitialAd(self.interstitialID);
            interstitialView.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());
            interstitialTimeSinceLoadCalled = 0f;
            _interstitialLoading = true;
        }
    }

    public static bool boughtOneThing()
    {
        return false;
    }

    /// <summary>
    /// Hides both banners without destroying their views. The destroy arguments only clear the
    /// ready flags, which makes the next load coroutine build a new view. Clearing both
    /// ShowWhenLoaded flags stops any coroutine that is still waiting and makes later callbacks
    /// hide the banner.
    /// </summary>
    public static void hideAdvert(bool alsoDestroySmartBanner = false, bool alsoDestroyLargeBanner = false)
    {
        if (!isEnabled) {
            return;
        }
        quickDebug("Hiding!");
        
        if (smartBannerView != null)
        {
            smartBannerView.Hide();
        }

        if (largeBannerView != null)
        {
            largeBannerView.Hide();
        }

        if (alsoDestroySmartBanner)
        {
            smartBannerIsReady = false;
        }

        if (alsoDestroyLargeBanner)
        {
            largeBannerIsReady = false;
        }

        showSmartBannerWhenLoaded = false;
        showLargeBannerWhenLoaded = false;
    }

    /// <summary>
    /// OnAdLoaded handler for the smart banner. When no show was requested, the banner is hidden
    /// explicitly so that a preload stays out of sight.
    /// </summary>
    public void OnRecieveSmartBanner(object Sender, System.EventArgs Args)
    {
        smartBannerIsReady = true;

        if (showSmartBannerWhenLoaded){
            showSmartBannerInternal();
        }
        else
        {
            if (smartBannerView != null)
            {
                smartBannerView.Hide();
            }
        }
    }

    public void OnRecieveLargeBanner(object Sender, System.EventArgs Args)
    {
        largeBannerIsReady = true;


        if (showLargeBannerWhenLoaded){
            showLargeBannerInternal();
        }
        else
        {
            if (largeBannerView != null)
            {
                largeBannerView.Hide();
            }
        }
    }

    /// <summary>
    /// If the view is missing, both flags are reset so the next load call builds a new one.
    /// Otherwise the banner is shown and the show flag is set, so a later callback keeps it
    /// visible.
    /// </summary>
    public static void showSmartBannerInternal()
    {
            if (smartBannerView == null)
            {
                quickDebug("AdHandler: Null SMARTbannerview");
                showSmartBannerWhenLoaded = false;
                smartBannerIsReady = false;
                return;
            }

            quickDebug("AdHandler: showSmartBannerInternal"); 
            smartBannerView.Show();
            showSmartBannerWhenLoaded = true;   
    }

    public static void showLargeBannerInternal()
    {
            if (largeBannerView == null)
            {
                quickDebug("AdHandler: Null LARGEbannerview");
                showLargeBannerWhenLoaded = false;
                largeBannerIsReady = false;
                return;
            }

            quickDebug("AdHandler: showLargeBannerInternal"); 
            largeBannerView.Show();
            showLargeBannerWhenLoaded = true;
      
    }

    /// <summary>
    /// Needs self to be set. Before Awake has run, or when the handler is disabled, the
    /// self.StartCoroutine call throws a NullReferenceException.
    /// </summary>
    public static void loadSmartBanner(bool top = true, bool doShow = true)
    {
        
         self.StartCoroutine(loadSmartBannerX(top, doShow));

        
    }

    /// <summary>
    /// Records the show request, builds and loads a new smart banner only when none is ready, and
    /// then, if showing, polls every 0.1 s until the load callback fires or the request is
    /// cancelled. For example, top=false places a new view at AdPosition.Bottom.
    /// </summary>
    public static IEnumerator loadSmartBannerX(bool top = true, bool doShow = true)
    {
        if (doShow)
        {
            quickDebug("show SMART banner");
        }
        else
        {
            quickDebug("PRELOAD SMART banner");
        }
        showSmartBannerWhenLoaded = doShow;

        bool doLoad = false;

        // A banner that is already ready is reused as it is, so its position does not change even
        // if top differs from the call that created it.
        if (!smartBannerIsReady)
        {
            doLoad = true;
        }

        quickDebug("Doload? " + doLoad);

        if (doLoad)
        {
            if (smartBannerView != null)
            {
                smartBannerView.Destroy();
            }

            smartBannerIsReady = false;

            GoogleMobileAds.Api.AdSize bannerSize = GoogleMobileAds.Api.AdSize.SmartBanner;
            smartBannerView = new GoogleMobileAds.Api.BannerView(self.bannerID, bannerSize, (top?GoogleMobileAds.Api.AdPosition.Top:GoogleMobileAds.Api.AdPosition.Bottom));
            // The callback is bound to self, whose handler applies the ShowWhenLoaded decision.
            smartBannerView.OnAdLoaded += self.OnRecieveSmartBanner;
            
            smartBannerView.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());

            smartBannerTimeSinceLoadCalled = 0f;
        }

        lastWasBig = false;

        if (doShow)
        {
            bool keepchecking = true;

            // Exits through yield break when hideAdvert clears the show flag or the view is gone,
            // so a cancelled request never reaches the show call below.
            while (keepchecking)
            {
                yield return new WaitForSeconds(0.1f);
                quickDebug("SMART Banner WAITING");
                if (smartBannerIsReady)
                {
                    keepchecking = false;
                }
                if (!showSmartBannerWhenLoaded || smartBannerView == null)
                {
                    quickDebug("SMART Banner close");
                    keepchecking = false;
                    yield break;
                }
            }
        }

        quickDebug("SMART Banner yield");

        if (doShow)
        {
            quickDebug("Calling doshow.. is it ready?" + smartBannerIsReady);
            if (smartBannerIsReady)
            {
                showSmartBannerInternal();
            }
        }
    }

    // for large banners, shown Manually.
    public static void loadLargeBanner(bool doShow = false)
    {
        // Has the same requirement as loadSmartBanner: self must already be set.
        self.StartCoroutine(loadLargeBannerX(doShow));
    }

    /// <summary>
    /// Records the show request. When no large banner is ready, it waits for AdSlider to finish its
    /// calculations and then builds a MediumRectangle banner at AdSlider's calculated pixel
    /// position. If showing, it then polls every 0.1 s in the same way as the smart-banner
    /// coroutine.
    /// </summary>
    public static IEnumerator loadLargeBannerX(bool doShow = false)
    {
        if (!isEnabled || self == null){
            yield return null;
        }

        if (doShow)
        {
            quickDebug("Show LARGE banner");
        }
        else
        {
            quickDebug("PRELOAD LARGE banner");
        }
        showLargeBannerWhenLoaded = doShow;

        bool doLoad = false;

        if (!largeBannerIsReady)
        {
            doLoad = true;
        }

        quickDebug("Large banner doLoad? " + doLoad);

        if (doLoad)
        {
            if (largeBannerView != null)
            {
                largeBannerView.Destroy();
            }

            largeBannerIsReady = false;

            GoogleMobileAds.Api.AdSize bannerSize = GoogleMobileAds.Api.AdSize.MediumRectangle;
            int outX = 0;
            int outY = 0;

            // Checks once per frame. If AdSlider never finishes, no view is built and the
            // coroutine keeps waiting.
            while (!AdSlider.hasFinishedCalculations)
            {
                quickDebug("AdHandler: Waiting on position data...");
                yield return new WaitForEndOfFrame();
            }

            if (AdSlider.hasFinishedCalculations)
            {
                outX = AdSlider.calculatedX;
                outY = AdSlider.calculatedY;
            }
        
            // Uses the BannerView constructor that takes x and y coordinates instead of a docked
            // AdPosition.
            largeBannerView = new GoogleMobileAds.Api.BannerView(self.bannerID, bannerSize, outX, outY);
            largeBannerView.OnAdLoaded += self.OnRecieveLargeBanner;

            largeBannerView.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());


        }
        // Set even when an existing ready banner was reused and no load took place.
        lastWasBig = true;
        quickDebug("Large banner yielded wait for frame" + doLoad);
        if (doShow) {
            bool keepchecking = true;

            while (keepchecking)
            {
                yield return new WaitForSeconds(0.1f);
                quickDebug("Large banner waiting to show" + doLoad);
                if (largeBannerIsReady)
                {
                    keepchecking = false;
                }
                // Cancelled by hideAdvert or a missing view, in the same way as the smart-banner
                // wait.
                if (!showLargeBannerWhenLoaded || largeBannerView == null)
                {
                    keepchecking = false;
                    yield break;
                }
            }    
        }

        quickDebug("LARGE Banner Yield doShow =" + doShow);
        if (doShow){
            quickDebug("Showing large banner ready= "+largeBannerIsReady);
            if (largeBannerIsReady){
                    showLargeBannerInternal();
            }
        }
    }

    /// <summary>
    /// Takes 55% of the main camera's pixel width, halves it, subtracts 162 and clamps the result
    /// at 0. At 1920 px this gives 1056, then 528, then 366. At 500 px it gives 275, then 137.5,
    /// then -24.5, which is clamped to 0.
    /// </summary>
    public static float getAdXPos()
    {
        float pixelW = Camera.main.pixelWidth;

        float rightshift = pixelW * 0.55f;

        float totalShift = rightshift * 0.5f;

        float shiftedAgain = totalShift - 160 - 2;

        if (shiftedAgain < 0)
        {
            shiftedAgain = 0;
        }

        return shiftedAgain;
    }

    public static void quickDebug(string inString)
    {
    }
}
