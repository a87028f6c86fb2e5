/*
 * Keeps the scene's UIRoot and this component in statics so other scripts, such as Screen_Manager,
 * can reach the prefab fields below through Rooter.self. Because Awake reads UIRoot with
 * GetComponent, this component must sit on the same GameObject as a UIRoot.
 */
using UnityEngine;

public class Rooter : MonoBehaviour
{
	public static UIRoot selfRoot;

	void Awake()
	{
		selfRoot = GetComponent<UIRoot>();
		self = this;
	}

	/// <summary>
	/// Regaining focus re-enables the UI root's GameObject; losing focus changes nothing here.
	/// </summary>
	void OnApplicationFocus( bool HasFocus )
	{
		if( HasFocus )
		{
			selfRoot.gameObject.SetActive( true );
		}
	}

	public static Rooter self;

	#region prefabs
		public GameObject Loading_Prefab;
		public GameObject MainMenu_Prefab; 
		public GameObject Controls_Prefab;
		public GameObject MobileHUD_Prefab; 
		public GameObject BackScreen_Prefab;
		public GameObject BonusText_Prefab;
		public GameObject ComboText_Prefab; 
		public GameObject ConfirmLevelEnd_Prefab;
		public GameObject CarSelect_Prefab;
		public GameObject Debug_Prefab;
		public GameObject Radio_Prefab;
		public GameObject LoadingAd_Prefab;
	#endregion
	#region editor debugging
		public Moo_Detect editor_detect_instance;
	#endregion

	public UITexture veinsSprite;
	public UISprite driftRoadSprite;
	public UISprite driftDirtSprite;
	public UISprite boostSprite;
	public UISprite glassSprite;
}
