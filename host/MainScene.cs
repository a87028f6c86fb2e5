// The first scene, scene_Main: the managers that live through the whole run, the NGUI root with MooManager and
// its menus (each menu's widgets and buttons as the menu's code finds them), and the services.
using System.Collections.Generic;
using UnityEngine;
using static Build;

public static partial class World
{
	/// <summary>
	/// The order matters here. BuildManagers sets screenManager before BuildUI's HUD uses it. Every
	/// Root object stays asleep until Wake, which activates them in the order they were made:
	/// GameManager, UI Root, the service roots, then scene_start.
	/// </summary>
	static void BuildMain()
	{
		BuildManagers();
		BuildUI();
		BuildServices();

		// Nothing in the game's code opens the first menu: the scene does, once it has started.
		GameObject start = Root("scene_start");
		start.AddComponent<OpenFirstMenu>();
		// Until this point every root is inactive, so no Awake or OnEnable has run; children made
		// with Node wake along with their root.
		Wake();
	}

	// ---- the managers, kept from scene to scene with GameManager ---------------------------------------------
	// Screen_Manager's object: the target of the HUD's level-end button
	static GameObject screenManager;

	/// <summary>
	/// Every manager here is a child of GameManager, so each one wakes with that root and moves
	/// through scenes with it.
	/// </summary>
	static void BuildManagers()
	{
		GameObject gm = Root("GameManager");
		Add<GameManager>(gm);
		// This is stored in the static field for the HUD's level-end button to target.
		screenManager = Node("Screen_Manager", gm);
		Add<Screen_Manager>(screenManager);
		Add<FrameTicker>(Node("FrameTicker", gm));
		Add<LeechManager>(Node("LeechManager", gm));
		Add<TiltQuat>(Node("TiltQuat", gm));
		Add<CheevieManager>(Node("CheevieManager", gm));
		Add<ClearSettings>(Node("ClearSettings", gm));

		GameObject sound = Node("SoundHandler", gm);
		AudioSource source = Add<AudioSource>(sound);
		// playOnAwake is turned off, so the source stays silent until SoundHandler plays
		// something.
		source.playOnAwake = false;
		SoundHandler sh = Add<SoundHandler>(sound);
		sh.source = source;
		// Each value of SoundHandler.Sounds gets one entry holding a single clip named after that
		// value. Each clip has 22050 mono samples at 44100 Hz, so it lasts 0.5 s.
		List<SoundHandler.SoundClips> clips = new List<SoundHandler.SoundClips>();
		foreach (SoundHandler.Sounds s in System.Enum.GetValues(typeof(SoundHandler.Sounds)))
			clips.Add(new SoundHandler.SoundClips { sound = s, clips = new[] { Clip(s.ToString()) } });
		sh.sounds = clips.ToArray();

		Add<PoolManager>(Node("PoolManager", gm)).prefabs = PoolPrefabs();

		VehicleManager vm = Add<VehicleManager>(Node("VehicleManager", gm));
		BuildVehicles(vm);

		NetplayManager nm = Add<NetplayManager>(Node("NetplayManager", gm));
		nm.prefab_NetplayLabel = NetplayLabelPrefab();
		Add<Game_Scavenge>(Node("Game_Scavenge", gm));
		// The name is read from the NetplayManager just added, so the prefab is named and
		// registered under that same string.
		PhotonNetwork.RegisterPrefab(nm.dispatcherPrefabName, DispatcherPrefab(nm.dispatcherPrefabName));
	}

	/// <summary>
	/// The dispatcher prefab carries a PhotonView and a NetplayDispatcher on its root.
	/// </summary>
	static GameObject DispatcherPrefab(string name)
	{
		GameObject p = Prefab(name);
		Add<PhotonView>(p);
		Add<NetplayDispatcher>(p);
		return p;
	}

	/// <summary>
	/// The UILabel is on the prefab's root, with a sprite and an empty "target" node as its
	/// children.
	/// </summary>
	static GameObject NetplayLabelPrefab()
	{
		GameObject p = Prefab("NetplayLabel");
		Add<UILabel>(p);
		NetplayLabel l = Add<NetplayLabel>(p);
		l.subGraphic = Sprite(p.transform, "sub_graphic");
		l.targetTransform = Node("target", p).transform;
		return p;
	}

	// ---- the services -------------------------------------------------------------------------------------
	static void BuildServices()
	{
		AdHandler ads = Add<AdHandler>(Root("AdHandler"));
		ads.bannerID = "ca-app-pub-placeholder/banner";
		ads.interstitialID = "ca-app-pub-placeholder/interstitial";
		Add<GoogleAnalytics>(Root("GoogleAnalytics"));
		Add<IAS_Manager>(Root("IAS_Manager"));
		IAB_Manager iab = Add<IAB_Manager>(Root("IAB_Manager"));
		// one store item a car, in the garage's order (Moo_Purchase reads it by car id)
		for (int i = 0; i < Cars.Length; i++) iab.ItemDetailsList.Add(new IAB_Manager.ItemDetails { ProductID = "bought_car_" + i });

		// the log of Photon's room callbacks
		Add<NetplayDebug>(Root("NetplayDebug")).netplayEnabled = true;
		// the on-screen log, hidden until its tap code
		Add<DebugLogger>(Root("DebugLogger"));
	}

	// ---- NGUI: the root, its camera, MooManager and the menus -------------------------------------------------
	static void BuildUI()
	{
		GameObject root = Root("UI Root");
		// The UI Root goes on the "UI" layer, and the camera below culls by that layer.
		root.layer = LayerMask.NameToLayer("UI");
		Add<UIRoot>(root);
		Add<Rooter>(root);
		// The DontDestroyOnLoad component keeps the UI root, and with it the menus and camera,
		// across scene loads.
		Add<DontDestroyOnLoad>(root);
		Rooter rooter = root.GetComponent<Rooter>();

		GameObject cam = Node("Camera", root);
		Camera c = Add<Camera>(cam);
		c.orthographic = true;
		// With depth 1, this camera draws after any camera of lower depth. The mask 1 << layer
		// lets it render only the UI layer; layer 5, for example, gives a mask of 32.
		c.depth = 1;
		c.cullingMask = 1 << root.layer;
		Add<UICamera>(cam);

		// MooManager sits under the camera, and every menu below is its child, built inactive by
		// Menu<T>.
		GameObject mm = Node("MooManager", cam);
		Add<MooManager>(mm);
		Transform menus = mm.transform;
		LoadingMenu(menus);
		DetectMenu(menus);
		// The purchase menu takes the UI camera so its AdSlider can use it.
		PurchaseMenu(menus, c);
		SelectMenu(menus);
		SettingsMenu(menus);
		MissionStartMenu(menus);
		EvalMenu(menus);
		MessageBoxMenu(menus);
		NetplayMenu(menus);
		NetEvalMenu(menus);

		GameObject toast = Node("Toaster", cam);
		Toaster t = Add<Toaster>(toast);
		t.toastObject = Sprite(toast.transform, "toast").gameObject;
		t.titleLabel = Label(t.toastObject.transform, "lbl_toast_title");
		t.descriptionLabel = Label(t.toastObject.transform, "lbl_toast_description");

		// The HUD prefabs are built after the menus. The drift, boost, glass and veins overlays
		// follow under the camera, each hidden at first.
		BuildHudPrefabs(rooter);
		rooter.veinsSprite = Add<UITexture>(Node("veins", cam, Vector3.zero, false));
		rooter.driftRoadSprite = Sprite(cam.transform, "drift_road", false);
		rooter.driftDirtSprite = Sprite(cam.transform, "drift_dirt", false);
		rooter.boostSprite = Sprite(cam.transform, "boost", false);
		rooter.glassSprite = Sprite(cam.transform, "glass", false);
	}

	/// <summary>
	/// Each menu is an inactive node holding a UIPanel and the menu component. Because the node is
	/// inactive, the menu's Awake waits until something activates it.
	/// </summary>
	static T Menu<T>(Transform parent, string name) where T : MooMenu
	{
		GameObject go = Node(name, parent, Vector3.zero, false);
		Add<UIPanel>(go);
		return Add<T>(go);
	}

	static void LoadingMenu(Transform menus)
	{
		Moo_Loading m = Menu<Moo_Loading>(menus, "moo_loading");
		Label(m.transform, "lbl_loading", "Loading...");
		// The loading slider starts at 0, with a LoadingScroller on the same object.
		Add<LoadingScroller>(Slider(m.transform, "slider_loading", 0f).gameObject);
	}

	static void DetectMenu(Transform menus)
	{
		Moo_Detect m = Menu<Moo_Detect>(menus, "moo_detect");
		Transform t = m.transform;
		m.backgroundScrollyBit = Sprite(t, "background");
		m.detectingObject = Label(t, "lbl_detecting", "Detecting your device's speed...").gameObject;
		// The yes/no choice lives inside a hidden sub-object. The three detail labels are hidden
		// as well.
		m.detectedObject = Node("sub_detected", t, Vector3.zero, false);
		Label(m.detectedObject.transform, "lbl_detected", "Done! Use these settings?");
		Button(m.detectedObject.transform, "btn_yes", "btn_yes", "Yes");
		Button(m.detectedObject.transform, "btn_no", "btn_no", "No, let me choose");
		m.detectedHi = Label(t, "lbl_detected_hi", "High detail", false).gameObject;
		m.detectedMed = Label(t, "lbl_detected_med", "Medium detail", false).gameObject;
		m.detectedLow = Label(t, "lbl_detected_low", "Low detail", false).gameObject;
		m.bottomLeftLabel = Label(t, "lbl_fps");
		// Shader.Find looks up Unity's built-in "Unlit/Color" shader by name.
		m.debugShader = Shader.Find("Unlit/Color");
	}

	static void PurchaseMenu(Transform menus, Camera uiCamera)
	{
		Moo_Purchase m = Menu<Moo_Purchase>(menus, "moo_purchase");
		Transform t = m.transform;

		// the car select: the cars' thumbnails, prev/next, colour sliders, the car's stats, select or buy
		m.sub_cars = Node("sub_cars", t, Vector3.zero, false);
		Transform cars = m.sub_cars.transform;
		// Each car gets a thumbnail button. IntButton gives it myInt i, sets myString to its name
		// (for example "btn_car_2"), and labels it with the car's title. A ClickyUnlocky with the
		// same id and a hidden lock sprite goes on it, and dragButtons ends up in car order.
		for (int i = 0; i < Cars.Length; i++)
		{
			MooButton thumb = IntButton(cars, "btn_car_" + i, i, Cars[i].Title);
			ClickyUnlocky cu = Add<ClickyUnlocky>(thumb.gameObject);
			cu.myCarID = i;
			cu.subObject = Sprite(thumb.transform, "lock", false).gameObject;
			m.dragButtons.Add(thumb.gameObject);
		}
		Button(cars, "btn_prev", "prev", "<");
		Button(cars, "btn_next", "next", ">");
		m.btn_selectCar = Button(cars, "btn_selectcar", "btn_selectcar", "Select").gameObject;
		m.buyButtonString = Button(cars, "btn_buy", "bought_car_0", "Buy");
		m.btn_buy = m.buyButtonString.gameObject;
		Button(cars, "btn_cancelcar", "btn_cancelCar", "Back");
		m.infoLabel = Label(cars, "lbl_info");
		m.txt_bought = Label(cars, "txt_bought", "Bought!", false);
		m.txt_unlocked = Label(cars, "txt_unlocked", "Unlocked!", false);
		m.txt_locked = Label(cars, "txt_locked", "Locked", false);
		m.txt_flight_info = Label(cars, "txt_flight_info", "", false);
		m.slider_parent = Sprite(cars, "sliders_colour");
		m.slider_red = Slider(m.slider_parent.transform, "slider_red", 0.5f);
		m.slider_green = Slider(m.slider_parent.transform, "slider_green", 0.5f);
		m.slider_blue = Slider(m.slider_parent.transform, "slider_blue", 0.5f);
		// All three colour sliders call the menu's updateColors, found by its name string.
		foreach (UISlider s in new[] { m.slider_red, m.slider_green, m.slider_blue }) s.onChange.Add(new EventDelegate(m, "updateColors"));
		m.slider_nospray = Sprite(cars, "sprite_nospray", false);
		m.sliderSpeed = Slider(cars, "slider_speed", 0.5f);
		m.sliderAccel = Slider(cars, "slider_accel", 0.5f);
		m.sliderClimb = Slider(cars, "slider_climb", 0.5f);
		// The UICenterOnChild goes on the cars container itself, the parent of the thumbnails.
		m.centerComponent = Add<UICenterOnChild>(cars.gameObject);
		m.vuList = new[] { Sprite(cars, "vu_0"), Sprite(cars, "vu_1") };

		// the main garage screen
		m.sub_buttons = Node("sub_buttons", t, Vector3.zero, false);
		Transform main = m.sub_buttons.transform;
		Button(main, "btn_play", "btn_play", "Free play");
		Button(main, "btn_gotoraces", "btn_gotoRaces", "Races");
		Button(main, "btn_online", "btn_online", "Online");
		Button(main, "btn_gotocars", "btn_gotoCars", "Cars");
		Button(main, "btn_settings", "btn_settings", "Settings");
		Button(main, "btn_testmission", "btn_testMission", "Mission");
		Button(main, "btn_moregames", "global_moregames", "More games");
		AdSlider ad = Add<AdSlider>(Sprite(main, "ad_large").gameObject);
		ad.uiCamera = uiCamera;
		// the house ad (MooMenu takes it as its adHolder): a tap opens its link
		Add<IAS_Handler>(Add<UITexture>(Node("ias_advert", t)).gameObject);

		// Each status screen below starts hidden and pairs its text with a back or OK button where
		// it has one.
		m.sub_connecting = Node("sub_connecting", t, Vector3.zero, false);
		m.txt_connecting = Label(m.sub_connecting.transform, "txt_connecting", "Connecting to Google Play...");
		m.sprite_connecting = Sprite(m.sub_connecting.transform, "sprite_connecting").gameObject;
		Button(m.sub_connecting.transform, "btn_back_loading", "back_loading", "Back");
		m.sub_avail = Node("sub_avail", t, Vector3.zero, false);
		m.sub_buying = Node("sub_buying", t, Vector3.zero, false);
		Button(m.sub_buying.transform, "btn_back_purchasing", "back_purchasing_or_restoring", "Back");
		m.sub_error = Node("sub_error", t, Vector3.zero, false);
		m.txt_error = Label(m.sub_error.transform, "txt_error");
		Button(m.sub_error.transform, "btn_back_error", "back_error", "OK");
		m.sub_netplay_error = Node("sub_netplay_error", t, Vector3.zero, false);
		Label(m.sub_netplay_error.transform, "txt_netplay_error", "You were disconnected.");
		Button(m.sub_netplay_error.transform, "btn_back_netplayerror", "back_netplayerror", "OK");
		m.sub_bought = Node("sub_bought", t, Vector3.zero, false);
		Label(m.sub_bought.transform, "txt_thanks", "Thank you for your purchase!");
		Button(m.sub_bought.transform, "btn_back_carbought", "back_carbought", "OK");
		m.sub_comingSoon = Node("sub_comingsoon", t, Vector3.zero, false);
		Label(m.sub_comingSoon.transform, "txt_comingsoon", "Coming soon!");
	}

	static void SelectMenu(Transform menus)
	{
		Moo_Select m = Menu<Moo_Select>(menus, "moo_select");
		Transform t = m.transform;
		Button(t, "btn_races", "btn_races", "Races");
		Button(t, "btn_missions", "btn_missions", "Missions");
		Button(t, "btn_back", "btn_back", "Back");

		// the level grid: ButtonSpacer copies its first button once for each level
		GameObject grid = Node("grid", t);
		ButtonSpacer spacer = Add<ButtonSpacer>(grid);
		MooButton first = IntButton(grid.transform, "vs0", 0, "01");
		// anchored to the grid: the copies' anchors are this one's, moved a cell along
		first.GetComponent<UISprite>().SetAnchor(grid, -80, -80, 80, 80);
		// The first button is a level button with car id 0. It gets a switchable thumbnail, a
		// stars object holding four on and four off stars, and two icons.
		ClickyUnlocky cu = Add<ClickyUnlocky>(first.gameObject);
		cu.isLevelButton = true;
		cu.myCarID = 0;
		cu.levelText = first.GetComponentInChildren<UILabel>(true);
		cu.switchableTexture = Add<UITexture>(Node("thumb", first.gameObject));
		cu.subObject = Sprite(first.transform, "stars").gameObject;
		for (int i = 0; i < 4; i++)
		{
			cu.onStars.Add(Sprite(cu.subObject.transform, "star_on_" + i).gameObject);
			cu.offStars.Add(Sprite(cu.subObject.transform, "star_off_" + i).gameObject);
		}
		cu.icons.Add(Sprite(first.transform, "icon_race").gameObject);
		// The race icon starts shown and the mission icon starts hidden.
		cu.icons.Add(Sprite(first.transform, "icon_mission", false).gameObject);
		spacer.initialButton = cu;
		// There is one 4x4 placeholder texture for each level up to LevelManager.maxLevels, named
		// "level_0", "level_1" and so on.
		Texture[] textures = new Texture[LevelManager.maxLevels];
		for (int i = 0; i < textures.Length; i++) textures[i] = Texture("level_" + i);
		spacer.levelTextures = textures;
		m.buttonSpacer = spacer;
	}

	static void SettingsMenu(Transform menus)
	{
		Moo_Settings m = Menu<Moo_Settings>(menus, "moo_settings");
		Transform t = m.transform;
		Button(t, "btn_back", "btn_back", "Back");

		// Each setting is a popup with its items and the option it starts on. The component on the
		// same object has isList set to true.
		UIPopupList quality = Popup(t, "popup_quality", new[] { "High", "Medium", "Low" }, "High");
		SetQuality q = Add<SetQuality>(quality.gameObject);
		q.isList = true;
		UIPopupList detail = Popup(t, "popup_detail", new[] { "Full detail", "Less detail" }, "Full detail");
		Add<SetDetail>(detail.gameObject).isList = true;
		UIPopupList sensitivity = Popup(t, "popup_sensitivity", new[] { "Low", "Medium", "High" }, "Medium");
		Add<SetSensitivity>(sensitivity.gameObject).isList = true;

		// Plain labels act as the two steering choices: the tilt one has setAccelerometer true,
		// the touch one false.
		SetAccelerometer tilt = Add<SetAccelerometer>(Label(t, "btn_tilt", "Tilt to steer").gameObject);
		tilt.setAccelerometer = true;
		Add<SetAccelerometer>(Label(t, "btn_touch", "Touch to steer").gameObject).setAccelerometer = false;
	}

	static void MissionStartMenu(Transform menus)
	{
		Moo_MissionStart m = Menu<Moo_MissionStart>(menus, "moo_missionstart");
		Transform t = m.transform;
		m.titleLabel = Label(t, "lbl_title");
		m.descriptionLabel = Label(t, "lbl_description");
		m.walkie_start = Sprite(t, "walkie_start");
		m.walkie_end = Sprite(t, "walkie_end");
		m.walkie_ingame = Sprite(t, "walkie_ingame");
		m.blinkText = Label(t, "lbl_blink", "Get ready!").gameObject;
		Button(t, "btn_cancel", "btn_cancel", "Cancel");
	}

	static void EvalMenu(Transform menus)
	{
		Moo_Eval m = Menu<Moo_Eval>(menus, "moo_eval");
		Transform t = m.transform;
		AudioSource blip = Add<AudioSource>(m.gameObject);
		blip.playOnAwake = false;
		blip.clip = Clip("eval_blip");
		// The six position images start hidden, and img_eval first points to the one at index 0.
		m.img_eval_sources = Sprites(t, "img_position_", 6, false);
		m.img_eval = m.img_eval_sources[0];
		// The start and end points lie on the same column, at y 400 and y 100, 300 apart.
		m.img_eval_start = Node("img_eval_start", t, new Vector3(0f, 400f, 0f));
		m.img_eval_end = Node("img_eval_end", t, new Vector3(0f, 100f, 0f));
		m.bonusText = Label(t, "lbl_bonus");
		m.starSpritesOn = Sprites(t, "star_on_", 4, false);
		m.starSpritesOff = Sprites(t, "star_off_", 4, false);
		m.alltimeOn = Sprites(t, "alltime_on_", 4, false);
		m.alltimeOff = Sprites(t, "alltime_off_", 4, false);
		// Index 0 is the evaluation panel and index 1 the tutorial panel; the tutorial label goes
		// into panels[1].
		m.panels = new[] { Node("panel_eval", t, Vector3.zero, false), Node("panel_tutorial", t, Vector3.zero, false) };
		Label(m.panels[1].transform, "lbl_tutorial_done", "Tutorial complete!");
		m.buttons = new[]
		{
			Button(t, "btn_eval_retry", "btn_eval_retry", "Retry").gameObject,
			Button(t, "btn_eval_close", "btn_eval_close", "Close").gameObject
		};
	}

	static void MessageBoxMenu(Transform menus)
	{
		Moo_MessageBox m = Menu<Moo_MessageBox>(menus, "moo_messagebox");
		Transform t = m.transform;
		m.title = Label(t, "lbl_title");
		m.body = Label(t, "lbl_body");
		m.btn_yes = Button(t, "btn_yes", "yes", "Yes");
		m.btn_no = Button(t, "btn_no", "no", "No");
		m.btn_ok = Button(t, "btn_ok", "ok", "OK");
		// Passing true to GetComponentInChildren also searches inactive children. That finds the
		// "label" child each Button adds.
		m.lbl_yes = m.btn_yes.GetComponentInChildren<UILabel>(true);
		m.lbl_no = m.btn_no.GetComponentInChildren<UILabel>(true);
		m.lbl_ok = m.btn_ok.GetComponentInChildren<UILabel>(true);
	}

	static void NetplayMenu(Transform menus)
	{
		Moo_Netplay m = Menu<Moo_Netplay>(menus, "moo_netplay");
		Transform t = m.transform;

		m.sub_connecting = Node("sub_connecting", t, Vector3.zero, false);
		Label(m.sub_connecting.transform, "lbl_connecting", "Connecting...");
		Button(m.sub_connecting.transform, "btn_back_loading", "back_loading", "Back");

		m.sub_login = Node("sub_login", t, Vector3.zero, false);
		Transform login = m.sub_login.transform;
		m.label_welcome = Label(login, "lbl_welcome");
		Button(login, "btn_newroom", "btn_newroom", "New room");
		Button(login, "btn_newroomrace", "btn_newroomrace", "New race room");
		Button(login, "btn_newroomgather", "btn_newroomgather", "New gather room");
		Button(login, "btn_newroomscavenge", "btn_newroomscavenge", "New scavenge room");
		Button(login, "btn_refresh", "btn_refresh", "Refresh");
		Button(login, "btn_changename", "btn_changename", "Change name");
		Button(login, "btn_exit", "btn_exit", "Exit");
		// the room list: NetplayButtons copies this one for each room
		GameObject room = Node("btn_room", login, Vector3.zero, false);
		Add<UISprite>(room).spriteName = "button";
		m.sourceButton = Add<NetplayButtons>(room);
		MooNetButton nb = Add<MooNetButton>(room);
		nb.myString = "room";
		nb.topLabel = Label(room.transform, "lbl_top");
		nb.bottomLabel = Label(room.transform, "lbl_bottom");

		m.sub_error = Node("sub_error", t, Vector3.zero, false);
		m.errorTitleLabel = Label(m.sub_error.transform, "lbl_error_title");
		m.errorBodyLabel = Label(m.sub_error.transform, "lbl_error_body");
		Button(m.sub_error.transform, "btn_back_error", "back_error", "OK");

		m.sub_setName = Node("sub_setname", t, Vector3.zero, false);
		Transform setName = m.sub_setName.transform;
		m.labelNewName = Label(setName, "lbl_newname");
		m.workingNameLabel = Label(setName, "lbl_workingname");
		// the keyboard: a key's string is its name after "kbkey_"
		for (char ch = 'A'; ch <= 'Z'; ch++) Button(setName, "kbkey_" + ch, "", ch.ToString()).isKeyboardKey = true;
		Button(setName, "btn_bcksp", "btn_bcksp", "<-");
		Button(setName, "btn_nameok", "btn_nameOK", "OK");
	}

	static void NetEvalMenu(Transform menus)
	{
		Moo_NetEval m = Menu<Moo_NetEval>(menus, "moo_neteval");
		Transform t = m.transform;
		m.adLabel = Label(t, "lbl_ad");
		m.sparkle1 = Sprite(t, "sparkle_1").gameObject;
		m.sparkle2 = Sprite(t, "sparkle_2").gameObject;
		m.sparkle3 = Sprite(t, "sparkle_3").gameObject;
		m.movingStar1 = Sprite(t, "moving_star_1").gameObject;
		m.movingStar2 = Sprite(t, "moving_star_2").gameObject;
		m.movingStar3 = Sprite(t, "moving_star_3").gameObject;
		m.targetStar1 = Sprite(t, "target_star_1").gameObject;
		m.targetStar2 = Sprite(t, "target_star_2").gameObject;
		m.targetStar3 = Sprite(t, "target_star_3").gameObject;
		m.nextLevelIn = Label(t, "lbl_nextlevel");
		m.txt_position = Label(t, "txt_position");
		m.txt_name_1 = Label(t, "txt_name_1");
		m.txt_name_2 = Label(t, "txt_name_2");
		m.txt_name_3 = Label(t, "txt_name_3");
		Button(t, "btn_continue", "btn_continue", "Continue");
		// This is the menu's own chat box, with isMenuInstance true, unlike the HUD's box.
		ChatBox(t, true);
		// the end-of-round phrases ("Good Game!")
		UIPopupList chat = Popup(t, "popup_chat_end", new string[0], "Chat...");
		NetplayChat nc = Add<NetplayChat>(chat.gameObject);
		// endGameMode marks this as the end-of-round chat, unlike the HUD's popup.
		nc.endGameMode = true;
		nc.uiList = chat;
		chat.onChange.Add(new EventDelegate(nc, "listUpdated"));
	}

	/// <summary>The chat lines: one box in the HUD, one in the online evaluation (isMenuInstance).</summary>
	static NetplayChatBox ChatBox(Transform parent, bool inMenu)
	{
		// Panel creates the node with its UIPanel, and GetComponent hands that same panel to
		// myPanel.
		GameObject box = Panel(parent, "chatbox");
		NetplayChatBox cb = Add<NetplayChatBox>(box);
		cb.isMenuInstance = inMenu;
		cb.myPanel = box.GetComponent<UIPanel>();
		cb.templateLabel = Label(box.transform, "lbl_chat_template");
		return cb;
	}
}

/// <summary>What the first scene does when it starts: it opens the loading menu (no script of the game does).</summary>
public class OpenFirstMenu : MonoBehaviour
{
	/// <summary>
	/// scene_start is the last root that Wake activates, so when this Start runs, every other root
	/// built with it has already had Awake and OnEnable.
	/// </summary>
	void Start()
	{
		Moo_Loading.show();
	}
}
