/*
 * Keeps a material's main texture in step with the IAS_Manager ad texture for bannerID, taken from
 * the backscreen or main set. Every adUpdateTime seconds it asks the manager to reset the main
 * banners. It reloads the texture whenever the manager reports an update newer than the one last
 * applied.
 */
using UnityEngine;

public class IAS_Billboard : MonoBehaviour {

    public bool backscreen_ad;

	public int bannerID = 2;

    bool textureSet = false;

    public Material myMaterial;

    float StoredLastBannerUpdateTime;

    public float adUpdateTime = 120f;

    /// <summary>
    /// Guards a single reset request until a new texture arrives.
    /// </summary>
    bool pendingReset = false;

    void Update()
    {

        if (IAS_Manager.Instance == null)
        {
            return;
        }

        // The stored time starts at 0, so with the default 120 s the first reset is asked for once
        // Time.time passes 120.
        if (!pendingReset && Time.time > StoredLastBannerUpdateTime + adUpdateTime)
        {
            pendingReset = true;
            IAS_Manager.Instance.ResetMainBanners(-1);
        }

        if (IAS_Manager.Instance.MainLastUpdated > StoredLastBannerUpdateTime)
        {
            textureSet = false;
        }

        if (!textureSet)
        {
            LoadTexture();
        }
    }

    void LoadTexture()
    {
        if (backscreen_ad && !IAS_Manager.Instance.Backscreen_IASReady)
        {
            return;
        }
        if (!backscreen_ad && !IAS_Manager.Instance.Main_IASReady)
        {
            return;
        }

        // A missing texture leaves textureSet false, so the load is retried every frame.
        if (IAS_Manager.Instance.GetAdTexture(bannerID, backscreen_ad) != null)
        {
            pendingReset = false;
            myMaterial.mainTexture = IAS_Manager.Instance.GetAdTexture(bannerID, backscreen_ad);
            StoredLastBannerUpdateTime = Time.time;
            textureSet = true;
        }
    }
}
