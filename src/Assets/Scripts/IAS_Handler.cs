/*
 * A clickable ad surface fed by IAS_Manager. Enabling it asks the manager to reset its main
 * banners and marks an ad as pending. Update then waits until the matching ad set (backscreen or
 * main) is ready, fetches the texture and link, and applies the texture through setTexture.
 * OnClick logs the click to analytics and opens the stored link, first taking it from the manager
 * if it still holds the default.
 */
using UnityEngine;

public class IAS_Handler : MonoBehaviour {

    public bool isBackScreen;

    public const string defaultURL = "https://play.google.com/store/apps/developer?id=Example+Studio";

    public string url = defaultURL;

    /// <summary>
    /// Used only for backscreen ads. Main ads always use ID 1.
    /// </summary>
    public int backScreenID = 1;

    [Header("ReadOnly")]
    int fixedFrameCount;

    public bool adPending;

    public bool adLoaded;

    bool useWideAd;

    bool shownIgnoringIASAds;

    bool updatedCollider;

    public void OnEnable()
    {
        updateAdvert();
    }

    public void updateAdvert(bool _useWideAd = false)
    {
        if (IAS_Manager.Instance != null)
        {
            IAS_Manager.Instance.ResetMainBanners(-1);
        }

        // adPending is cleared only by setTexture when it receives a non-null texture.
        adPending = true;
        adLoaded = false;
        useWideAd = _useWideAd;
    }

    public void OnClick()
    {
        if (IAS_Manager.Instance != null)
        {
            if ((isBackScreen && IAS_Manager.Instance.Backscreen_IASReady)
                || (!isBackScreen && IAS_Manager.Instance.Main_IASReady))
            {
                int adID = 1;

                if (isBackScreen)
                {
                    adID = backScreenID;
                }

                // Covers clicks that happen before Update has stored the ad's link.
                if (url == defaultURL)
                {
                    url = IAS_Manager.Instance.GetAdURL(adID, isBackScreen);
                }
            }
        }

        // Runs even when the manager is missing or not ready, in which case the default link is
        // logged and opened.
        GoogleAnalytics.Instance.IASLogEvent("IAS", "Ad Clicked",url);

        Application.OpenURL(url);
    }


	// Update is called once per frame
	public void Update () {

        if (IAS_Manager.Instance == null)
        {
            return;
        }

        if (isBackScreen && !IAS_Manager.Instance.Backscreen_IASReady)
        {
            return;
        }

        if (!isBackScreen && !IAS_Manager.Instance.Main_IASReady)
        {
            return;
        }

        // Keeps retrying every frame until the manager returns a texture.
        if (adPending)
        {
            int adID = 1;

            if (isBackScreen)
            {
                adID = backScreenID;
            }

            if (IAS_Manager.Instance.GetAdTexture(adID, isBackScreen) != null)
            {
                url = IAS_Manager.Instance.GetAdURL(adID, isBackScreen);

                setTexture(IAS_Manager.Instance.GetAdTexture(adID, isBackScreen));
            }
        }
        

		fixedFrameCount+=1;
	}

    public void setTexture(Texture adTexture)
    {
        if (adTexture != null)
        {
            adPending = false;
            adLoaded = true;

            Renderer r = GetComponent<Renderer>();
            UITexture t = GetComponent<UITexture>();

            // A Renderer takes priority over a UITexture. With neither present, nothing is drawn,
            // but the pending and loaded flags are still updated.
            if (r != null)
            {
                // Renderer.material gives this renderer its own material instance, so other
                // objects that share the material keep their texture.
                r.material.mainTexture = adTexture;
            }
            else if (t != null)
            {
                t.mainTexture = adTexture;
            }

            if (r != null)
            {
                r.enabled = true;
            }
            else if (t != null)
            {
                t.enabled = true;
            }
        }
        else
        {
            Debug.LogWarning("MooAdvertButton: Could not get ad texture on updateAdvert()");
        }
    }
}
