using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

// The game's persistent manager: lives in the first scene and is kept across scene loads
// (Squizzer reloads scene 0 when there is no Instance).
public class GameManager : MonoBehaviour
{
	public static GameManager Instance;

	public static bool playerInGame = false;
	public static bool playerInGarage = false;
	public static bool levelWasSelected = false;
	public static bool liteMode = false;
	public static bool rapidTesting = false;
	// raised for a frame when the HUD comes back, so that mobileHUD_handler lets go of buttons held while it was hidden
	public static bool resetAllButtons = false;

	public string MoreGames_URL = "https://play.google.com/store/apps";
	public bool stuntsEnabled = true;
	public bool combosEnabled = true;

	// the scene load started by loadScene; LoadingScroller shows its progress
	public AsyncOperation loadOperation;
	string loadingSceneName;

	// HUD prefabs shown through displayPrefab, under the NGUI root
	List<GameObject> displayedPrefabs = new List<GameObject>();

	public float interstitialDelay = 30f;
	float nextInterstitialTime = 0f;

	int resetButtonsFrame = -1;

	void Awake()
	{
		// A second copy, such as one from reloading the first scene, is destroyed, and the
		// existing instance keeps the role.
		if( Instance != null && Instance != this )
		{
			Debug.Log( "Duplicate GameManager instance." );
			Destroy( gameObject );
			return;
		}
		Instance = this;
		DontDestroyOnLoad( gameObject );
		SceneManager.sceneLoaded += sceneLoaded;
	}

	void OnDestroy()
	{
		// Only the kept instance subscribed in Awake, so only it unsubscribes.
		if( Instance == this )
		{
			SceneManager.sceneLoaded -= sceneLoaded;
		}
	}

	void LateUpdate()
	{
		// If the flag is raised in frame N, it clears in the LateUpdate of frame N+1, so every
		// Update of frame N+1 still sees it.
		if( resetAllButtons && Time.frameCount > resetButtonsFrame )
		{
			resetAllButtons = false;
		}
	}

	#region scenes
	public void loadScene( string inSceneName )
	{
		loadingSceneName = inSceneName;
		loadOperation = SceneManager.LoadSceneAsync( inSceneName );
	}

	void sceneLoaded( Scene inScene, LoadSceneMode inMode )
	{
		// This is set for every scene load, including loads that loadScene did not start.
		StateManager.levelLoaded = inScene.name != Screen_Manager.SCENE_NAME_MAIN;

		// Only the scene that loadScene asked for finishes a load. Clearing the name makes the
		// step below run once.
		if( loadingSceneName == null || inScene.name != loadingSceneName ) return;
		loadingSceneName = null;

		// the new level is up: on to the control select (Moo_Detect)
		if( StateManager.levelLoaded && Screen_Manager.Instance != null )
		{
			Screen_Manager.Instance.GameSceneFinishedLoading();
		}
	}
	#endregion

	#region hud prefabs
	public void displayPrefab( GameObject inPrefab )
	{
		if( inPrefab == null ) return;

		GameObject made = Instantiate( inPrefab );
		// The instance keeps the prefab's name, without "(Clone)".
		made.name = inPrefab.name;
		// Without a Rooter, the prefab stays at the scene root with its own transform.
		if( Rooter.self != null )
		{
			Transform t = made.transform;
			t.parent = Rooter.self.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			made.layer = Rooter.self.gameObject.layer;
		}
		made.SetActive( true );
		displayedPrefabs.Add( made );
	}

	public void hideAllPrefabs()
	{
		// Hidden prefabs stay in the list so that unHideAllPrefabs can bring them back.
		foreach( GameObject g in displayedPrefabs )
		{
			if( g != null && g.activeSelf ) g.SetActive( false );
		}
	}

	public void unHideAllPrefabs()
	{
		foreach( GameObject g in displayedPrefabs )
		{
			if( g != null && !g.activeSelf ) g.SetActive( true );
		}
		resetAllButtons = true;
		resetButtonsFrame = Time.frameCount;
	}

	public void removeAllPrefabs()
	{
		foreach( GameObject g in displayedPrefabs )
		{
			if( g != null ) Destroy( g );
		}
		displayedPrefabs.Clear();
	}
	#endregion

	#region interstitials
	// shows an interstitial now if AdHandler has one loaded; with respectDelay it waits out the delay first
	public void forceInterstitial( bool respectDelay )
	{
		// The delay counts only from an interstitial that was actually shown. With a delay of 30,
		// one shown at t = 100 blocks respectDelay calls until t = 130.
		if( respectDelay && Time.time < nextInterstitialTime ) return;

		if( AdHandler.showInterstitialIfReady() )
		{
			nextInterstitialTime = Time.time + interstitialDelay;
		}
	}

	// the player has just started to play: put the next interstitial off, and have one loading for later
	public void delayInterstitial()
	{
		nextInterstitialTime = Time.time + interstitialDelay;
		AdHandler.loadInterstitial();
	}
	#endregion
}
