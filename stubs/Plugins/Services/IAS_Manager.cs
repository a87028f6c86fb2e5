// Stand-in for the IAS_Manager house-ads (cross-promotion) asset: nothing is downloaded; on a later frame each ad slot that the game asks for gets a blank Texture2D and a placeholder click URL; only what the game calls.
using System.Collections.Generic;
using UnityEngine;

public class IAS_Manager : MonoBehaviour
{
	public static IAS_Manager Instance { get; private set; }

	public bool Main_IASReady { get; private set; }
	public bool Backscreen_IASReady { get; private set; }
	public float MainLastUpdated { get; private set; }

	readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
	int mainAskedFrame, backAskedFrame;

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
		mainAskedFrame = backAskedFrame = Time.frameCount;
	}

	void OnDestroy()
	{
		if ((object)Instance == this) Instance = null;
	}

	// The ads are "downloaded" on the frame after they were asked for.
	void Update()
	{
		if (!Main_IASReady && Time.frameCount > mainAskedFrame)
		{
			Main_IASReady = true;
			MainLastUpdated = Time.time;
			Debug.Log("IAS_Manager: main banners ready");
		}
		if (!Backscreen_IASReady && Time.frameCount > backAskedFrame)
		{
			Backscreen_IASReady = true;
			Debug.Log("IAS_Manager: backscreen ads ready");
		}
	}

	public void ResetMainBanners(int jsonFileId)
	{
		Debug.Log("IAS_Manager.ResetMainBanners: " + jsonFileId);
		Main_IASReady = false;
		mainAskedFrame = Time.frameCount;
	}

	static string Slot(int id, bool backscreen) { return (backscreen ? "backscreen/" : "main/") + id; }
	bool Ready(bool backscreen) { return backscreen ? Backscreen_IASReady : Main_IASReady; }

	public string GetAdURL(int id, bool backscreen)
	{
		return Ready(backscreen) ? "https://ias.invalid/" + Slot(id, backscreen) : string.Empty;
	}

	public Texture GetAdTexture(int id, bool backscreen)
	{
		if (!Ready(backscreen)) return null;
		string slot = Slot(id, backscreen);
		Texture2D tex;
		if (!textures.TryGetValue(slot, out tex) || tex == null)
		{
			tex = new Texture2D(256, 256);
			tex.name = "IAS " + slot;
			textures[slot] = tex;
			Debug.Log("IAS_Manager: ad texture for " + slot);
		}
		return tex;
	}
}
