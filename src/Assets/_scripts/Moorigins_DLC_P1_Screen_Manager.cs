/*
 * Moves the game between garage, level select, main menu, game scene and in-game HUD, and keeps
 * StateManager flags and GameManager's playerInGame and playerInGarage in step. UI buttons reach
 * it through the static ProcessClick with a string command. exit ends a running race or mission,
 * and only falls back to the garage when neither is running. GotoLoadingGameScene picks and loads
 * the scene, GameSceneFinishedLoading opens control select, and ShowHud builds or unhides the HUD
 * prefabs. Update runs two countdowns: loadInTimer after the HUD appears, and introEndTimer, which
 * brings the HUD back when it expires.
 */
using UnityEngine;

public class Screen_Manager : MonoBehaviour
{
	public static Screen_Manager Instance;
	/// <summary>
	/// Not const: GotoLoadingGameScene overwrites it with the stunt or drift scene name before
	/// loading, so it holds whichever was chosen last.
	/// </summary>
	public static string SCENE_NAME_CITY = "scene_TheCity";
	public const string SCENE_NAME_DRIFTCITY = "scene_TheCity";
	public const string SCENE_NAME_STUNTCITY = "scene_TheCrazy";	
	public const string SCENE_NAME_MAIN = "scene_Main";
	public const string SCENE_NAME_GARAGE = "scene_Garage";
	public const string SCENE_NAME_DEBUG = "scene_Debug";	
	public const string SCENE_NAME_LEVELEND = "scene_LevelEnd";

	public static bool currentlyStunt = true;

	#region some button click handling
	public static void ProcessClick( string inString )
	{
		if( Instance != null )
		{
			Instance.buttonPressed( inString );
		}
	}
	public void buttonPressed( string inString )
	{
		// Each command is tested with its own if, so an unknown string matches none and does
		// nothing.
		if( inString == "global_minimap" )
		{
			Debug.Log( "g_mini" );
			if( MaterialSwitcher.self != null )
			{
				MaterialSwitcher.self.switcherEnabled = !MaterialSwitcher.self.switcherEnabled;
			}

			// Assumes a player car with a competitor exists; AI control and the CarMain component
			// are flipped together on each press.
			Motorcycle_Controller.playerCar.competitor.m_AIEnabled = !Motorcycle_Controller.playerCar.competitor.m_AIEnabled;
			Motorcycle_Controller.playerCar.GetComponent<CarMain>().enabled = !Motorcycle_Controller.playerCar.GetComponent<CarMain>().enabled;
		}

		if( inString == "global_garage" )
		{
			if( StateManager.loadingAvailable == true )
			{
				GotoGarage();
			}
		}
		if( inString == "global_select" )
		{
			if( StateManager.controlSelectAvailable == true )
			{
				Instance.GotoLevelSelect();
			}
		}
		if( inString == "global_moregames" )
		{
			GoogleAnalytics.Instance.LogEvent("MoreGames Clicks", "Game start screen", 0);
			Application.OpenURL( GameManager.Instance.MoreGames_URL );
		}
		if( inString == "btn_levelend" )
		{
			if( StateManager.returnButtonAvailable == false ) return;

			StateManager.returnButtonOpen();
			GameManager.Instance.displayPrefab( Rooter.self.ConfirmLevelEnd_Prefab );
		}
	}
	#endregion

	void Awake()
	{
		if( Instance == null )
		{
			Instance = this;
		}
	}

	#region log garage usage time
		float lastGarageTime = 0;
		void log_garage()
		{
			float secs = RealTime.time - lastGarageTime;

			int numSeconds = Mathf.CeilToInt( secs );
		}
	#endregion

	/// <summary>
	/// Closes the settings and net-eval pop-ups, then ends the running race as cancelled, or else
	/// the running mission, or, with neither, goes straight to the garage.
	/// </summary>
	public void exit()
	{
		if( Moo_Settings.self != null )
		{
			Moo_Settings.self.popDown( true );
		}
		if( Moo_NetEval.self != null )
		{
			Moo_NetEval.self.popDown( true );
		}
		if( RaceManager.currentRace != null )
		{
			RaceManager.raceEnded( RaceManager.currentRace, true );
		}
		else if( MissionManager.currentMission != null )
		{
			MissionManager.MissionEnded( MissionManager.currentMission, true );
		}
		else
		{
			GotoGarage();
		}
	}

	public bool isFirstLoad = true;
	public void GotoGarage( bool overrideFromInitialEditMenu = false )
	{
		// This camera reset runs before the availability check, so it happens even when the method
		// returns early.
		if( CamEffects.currentCamera != null )
		{
			CamEffects.currentCamera.transform.localPosition = Vector3.zero;
			CamEffects.currentCamera.transform.localEulerAngles = Vector3.up * 180;
		}

		// The override lets the initial edit menu reach the garage while car select is not yet
		// available.
		if( !overrideFromInitialEditMenu && StateManager.carSelectAvailable == false ) return;

		isFirstLoad = false;

		GameManager.Instance.removeAllPrefabs();
		
		log_garage();
		
		GameManager.playerInGarage = true;
		GameManager.playerInGame = false;
		
		StateManager.returnButtonClosed();
		
		GoogleAnalytics.Instance.LogScreen( "Garage" );
		
		if( Motorcycle_Controller.playerCar != null )
		{
			if( NetplayManager.onlineAndInRoom == true )
			{
				// Online in a room, the car is destroyed through Photon so other clients drop it
				// too; offline it is destroyed at once.
				PhotonNetwork.Destroy( Motorcycle_Controller.playerCar.gameObject );
			}
			else
			{
				DestroyImmediate ( Motorcycle_Controller.playerCar.gameObject );
			}
		}
		
		CamSmoothFollow.self.transform.parent = null;
		// Looked up by name on each call; if it is absent, the garage model is not shown and the
		// camera keeps its position.
		GameObject garageContainer = GameObject.Find( "xx_named_Garage_Container" );
		if( garageContainer != null )
		{
			garageContainer.transform.GetChild( 0 ).gameObject.SetActive( true );
		}
		
		if( CamEffects.currentCamera != null )
		{
			if( garageContainer != null )
			{
				CamEffects.currentCamera.transform.position = garageContainer.transform.position;
			}
			CamEffects.currentCamera.enabled = false;
		}
		
		StateManager.carSelectOpen();
		
		foreach( RaceHandler race in GameObject.FindObjectsOfType<RaceHandler>() )
		{
			race.setTriggers( false, false );
		}
		
		NetplayDispatcher.playerSkippedCountdown = true;
		
		if( GameManager.rapidTesting == true )
		{
			Moo_Select.show();
		}
		else
		{
			Moo_Purchase.show();
		}
	}
	
	public void GotoMainMenu()
	{
		StateManager.returnButtonClosed();
		StateManager.loadingStarted();
		GameManager.playerInGame = false;
		GameManager.Instance.loadScene( SCENE_NAME_MAIN );
	}
	
	public void GotoLevelSelect( bool doControls = false )
	{
		if( StateManager.carSelectAvailable == false ) return;

		// A running mission or race is cancelled and the method returns; the select screen is not
		// opened on this call.
		if( MissionManager.currentMission != null )
		{
			MissionManager.cancelMission();
			return;
		}
		if( RaceManager.currentRace != null )
		{
			RaceManager.cancelRace();
			return;
		}

		StateManager.controlSelectOpened();
		
		CamEffects.currentCamera.enabled = false;
		
		// -1 is the idle value of the load-in countdown, so this stops any countdown still
		// running.
		loadInTimer = -1;
		// Prefabs are hidden rather than removed, so ShowHud(false) can bring the same HUD back
		// with unHideAllPrefabs.
		GameManager.Instance.hideAllPrefabs();
		Moo_Select.show();
	}
	
	public void GotoLoadingGameScene( bool isStunt = true )
	{
		StateManager.loadingStarted();
		if(isStunt)
		{
			currentlyStunt = true;
			SCENE_NAME_CITY = SCENE_NAME_STUNTCITY;
		}
		else
		{
			currentlyStunt = false;
			SCENE_NAME_CITY = SCENE_NAME_DRIFTCITY;
		}

		//Cleanup any ads which might be lingering before starting a lvl
		IAS_Manager.Instance.ResetMainBanners(-1);

		GameManager.Instance.loadScene( SCENE_NAME_CITY );
	}
	
	public void GameSceneFinishedLoading()
	{
		if( CamEffects.currentCamera != null )
		{
			CamEffects.currentCamera.enabled = true;
		}
		
		StateManager.controlSelectOpened();
		Moo_Detect.show();
	}

	public static float loadInTimer = -1;
	public void ShowHud( bool reloadHud = true )
	{
		mobileHUD_handler.refresh();

		GameObject garageContainer = GameObject.Find( "xx_named_Garage_Container" );
		if( garageContainer != null )
		{
			garageContainer.transform.GetChild( 0 ).gameObject.SetActive( false );
		}

		// firstTime forces a full rebuild on the first call even when reloadHud is false.
		if( reloadHud || firstTime )
		{
			GameManager.Instance.removeAllPrefabs();
			GameManager.Instance.displayPrefab( Rooter.self.MobileHUD_Prefab );
			if( GameManager.Instance.stuntsEnabled)
			{
				GameManager.Instance.displayPrefab( Rooter.self.BonusText_Prefab );
			}
			if( GameManager.Instance.combosEnabled)
			{
				GameManager.Instance.displayPrefab( Rooter.self.ComboText_Prefab );
			}
		}
		else
		{
			GameManager.Instance.unHideAllPrefabs();
		}
		CamEffects.currentCamera.enabled = true;

		if( Moo_Netplay.self != null )
		{
			Moo_Netplay.self.popDown( true );
		}

		StateManager.carSelectClosed();
		StateManager.controlSelectClosed();
		StateManager.loadingFinished();

		GameManager.playerInGame = true;
		GameManager.playerInGarage = false;

		if( Moo_Detect.self != null )
		{
			Moo_Detect.self.updateShadowDistance();
		}

		// Starts the load-in countdown; Update runs it down to -1, so it lasts 3.8 seconds (from
		// 2.8 to -1).
		loadInTimer = 2.8f;
		firstTime = false;
	}
	bool firstTime = true;

	void Update()
	{
		if( loadInTimer > -1 )
		{
			loadInTimer -= Time.deltaTime;
			if( loadInTimer <= -1 )
			{
				loadInTimer = -1;
			}
		}

		// introEndTimer is set outside this class; when it runs out, the eval intro is closed and
		// the HUD is restored with ShowHud(false), which unhides rather than rebuilds.
		if( introEndTimer > 0 )
		{
			introEndTimer -= Time.deltaTime;
			if( introEndTimer <= 0 )
			{
				introEndTimer = 0;
				StateManager.evalIntroClosed();
				ShowHud( false );
			}
		}
	}
	public static bool initialTimeFix = false;
	public static float introEndTimer = 0;
}
