// The in-game HUD prefabs that Rooter holds and GameManager.displayPrefab shows: the mobile HUD (Instructor,
// the touch buttons, the mission starter, the chat), the stunt texts (SimpleBonusHandler), the combo text and
// the level-end confirmation.
using UnityEngine;
using static Build;

public static partial class World
{
	/// <summary>
	/// Builds the three HUD prefabs and the combo text here, and hands each to a Rooter field. Each
	/// Prefab() object is made through Engine.NewPrefab and kept across scene loads, and each Add
	/// fills its component's inspector lists and strings as a loaded scene would. The caller
	/// reaches this from BuildUI, after BuildManagers has set screenManager.
	/// </summary>
	static void BuildHudPrefabs(Rooter rooter)
	{
		rooter.MobileHUD_Prefab = MobileHudPrefab();
		rooter.BonusText_Prefab = BonusTextPrefab();
		// The combo text is a bare panel with one empty label, so its text is set only at run
		// time.
		GameObject combo = Prefab("ComboText");
		Add<UIPanel>(combo);
		Label(combo.transform, "lbl_combo");
		// its panel goes after 25 fixed steps: its label joins the UI root's
		Add<DestroyPanel>(combo);
		rooter.ComboText_Prefab = combo;
		GameObject confirm = Prefab("ConfirmLevelEnd");
		Add<UIPanel>(confirm);
		Label(confirm.transform, "lbl_confirm", "Back to the garage?");
		// The Yes button sends "global_garage" up to its menu, with "Yes" as its shown text.
		Button(confirm.transform, "btn_confirm_garage", "global_garage", "Yes");
		rooter.ConfirmLevelEnd_Prefab = confirm;
	}

	/// <summary>
	/// Makes one touch control: a sprite whose sprite name is the object's name, plus a
	/// mobileHUD_handler set to the given kind. It returns the handler so a caller can set
	/// largeButton on it or take its gameObject.
	/// </summary>
	static mobileHUD_handler HudButton(Transform parent, string name, mobileHUD_handler.hudButtons kind, bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		Add<UISprite>(go).spriteName = name;
		mobileHUD_handler h = Add<mobileHUD_handler>(go);
		h.curButton = kind;
		return h;
	}

	static GameObject MobileHudPrefab()
	{
		GameObject p = Prefab("MobileHUD");
		Transform t = p.transform;
		// Kept in a local because Instructor.parentPanel points at this same panel further down.
		UIPanel panel = Add<UIPanel>(p);

		// the touch controls
		HudButton(t, "btn_forward", mobileHUD_handler.hudButtons.forward).largeButton = true;
		HudButton(t, "btn_backward", mobileHUD_handler.hudButtons.backward).largeButton = true;
		// These four are kept as GameObjects so they can be split further down: left, right and
		// the handbrake go to touchOnlyObjects, and the tilt handbrake goes to tiltOnlyObjects.
		GameObject left = HudButton(t, "btn_left", mobileHUD_handler.hudButtons.left).gameObject;
		GameObject right = HudButton(t, "btn_right", mobileHUD_handler.hudButtons.right).gameObject;
		GameObject brake = HudButton(t, "btn_handbrake", mobileHUD_handler.hudButtons.handbrake).gameObject;
		GameObject tiltBrake = HudButton(t, "btn_handbrake_tilt", mobileHUD_handler.hudButtons.handbrake_tilt).gameObject;
		HudButton(t, "btn_nos", mobileHUD_handler.hudButtons.nos).largeButton = true;
		HudButton(t, "btn_flip", mobileHUD_handler.hudButtons.flipCar);
		HudButton(t, "btn_exit", mobileHUD_handler.hudButtons.exit);
		HudButton(t, "btn_camera", mobileHUD_handler.hudButtons.camera);
		HudButton(t, "btn_controls", mobileHUD_handler.hudButtons.changecontrols);
		// The siren is a plain sprite with a sirenButton and no mobileHUD_handler.
		Add<sirenButton>(Sprite(t, "btn_siren").gameObject);
		// the level-end button asks Screen_Manager (its target) to confirm; the races button opens the level select
		Button(t, "btn_levelend", "btn_levelend", "Garage").targetObject = screenManager;
		Button(t, "btn_select", "global_select", "Races");
		GameObject speed = Node("lbl_speed", t);
		Add<UILabel>(speed);
		// The speedometer label carries its own handler on the same object as the UILabel.
		Add<mobileHUD_handler>(speed).curButton = mobileHUD_handler.hudButtons.speedometer;
		// the frame rate, each half second with the last readings
		Add<HUDFPS>(Label(t, "lbl_hudfps").gameObject);
		// The bar starts at 1, which is full, and a handler of kind healthbar sits on the slider's
		// object.
		UISlider health = Slider(t, "bar_health", 1f);
		Add<mobileHUD_handler>(health.gameObject).curButton = mobileHUD_handler.hudButtons.healthbar;
		// the debug labels: CObjectManager's grid (the car's cell, the cells on) and its map
		Add<mobileHUD_handler>(Label(t, "lbl_debug_bar").gameObject).curButton = mobileHUD_handler.hudButtons.debugBar;
		Add<mobileHUD_handler>(Label(t, "lbl_debug_grid").gameObject).curButton = mobileHUD_handler.hudButtons.debugLarge;

		// the instructor's lines, the race and distance labels, the nitro gauge, the hints, the racers' markers
		Instructor ins = Add<Instructor>(p);
		ins.parentPanel = panel;
		// The three instructor lines start hidden and empty.
		ins.line1 = Label(t, "lbl_line1", "", false);
		ins.line2 = Label(t, "lbl_line2", "", false);
		ins.line3 = Label(t, "lbl_line3", "", false);
		ins.lbl_LEFT = Label(t, "lbl_left");
		ins.lbl_RIGHT = Label(t, "lbl_right");
		ins.fips = Label(t, "lbl_fips");
		ins.fuelSpriteBG = Sprite(t, "fuel_bg");
		ins.fuelSpriteReal = Sprite(ins.fuelSpriteBG.transform, "fuel_real");
		ins.fuelSpriteBack = Sprite(ins.fuelSpriteBG.transform, "fuel_back");
		ins.boostText_Touch = Label(t, "hint_boost", "Tap NOS to boost!", false).gameObject;
		ins.boostText2_Touch = Label(t, "hint_boost2", "Tap NOS again for double boost!", false).gameObject;
		ins.driftText_Touch = Label(t, "hint_drift", "Brake while turning to drift!", false).gameObject;
		ins.driftText2_Touch = Label(t, "hint_drift2", "Hold the brake to keep drifting!", false).gameObject;
		ins.driftBG = Sprite(t, "drift_bg", false);
		// Only the paused label is listed for the pause menu, and the in-game list is an empty
		// array rather than null.
		ins.pauseMenuStuff = new[] { Label(t, "lbl_paused", "Paused", false).gameObject };
		ins.inGameStuff = new GameObject[0];
		ins.touchOnlyObjects = new[] { left, right, brake };
		ins.tiltOnlyObjects = new[] { tiltBrake };
		ins.markerSprites = new UISprite[6];
		ins.anchorSprites = new UIFollowTarget[6];
		// There are six marker pairs, and index i ties anchorSprites[i] to markerSprites[i]. Each
		// anchor is active while its marker sprite starts hidden inside it.
		for (int i = 0; i < 6; i++)
		{
			GameObject anchor = Node("marker_anchor_" + i, t);
			ins.anchorSprites[i] = Add<UIFollowTarget>(anchor);
			ins.markerSprites[i] = Sprite(anchor.transform, "marker_" + i, false);
		}

		// the mission starter: the contraband sprites, the enemies' health, the start prompt, the GO
		MissionStarter ms = Add<MissionStarter>(Node("mission_starter", t));
		Transform m = ms.transform;
		ms.gotContraSprite = Sprite(m, "got_contra", false).gameObject;
		ms.teamieGotContraSprite = Sprite(m, "teamie_got_contra", false).gameObject;
		ms.otherTeamGotContraSprite = Sprite(m, "other_team_got_contra", false).gameObject;
		ms.getContraSprite = Sprite(m, "get_contra", false).gameObject;
		// Each enemy health bar sits inside its own hidden container, and both bars start full.
		ms.enemyHealthSprites = Node("enemy_health", m, Vector3.zero, false);
		ms.enemyHealthBar = Slider(ms.enemyHealthSprites.transform, "bar_enemy_health", 1f);
		ms.enemyHealthSprites2 = Node("enemy_health_2", m, Vector3.zero, false);
		ms.enemyHealthBar2 = Slider(ms.enemyHealthSprites2.transform, "bar_enemy_health_2", 1f);
		// This array reuses two sprites made just above instead of making new ones.
		ms.blinkySprites = new[] { ms.gotContraSprite, ms.getContraSprite };
		ms.floatyObject = Sprite(m, "floaty", false).gameObject;
		ms.otherFloatyObject = Sprite(m, "floaty_other", false).gameObject;
		ms.startObject = Label(m, "lbl_mission_start", "Mission!").gameObject;
		ms.previewObject = Sprite(m, "mission_preview").gameObject;
		ms.cancelObject = Sprite(m, "mission_cancel").gameObject;
		ms.dotObject = Sprite(m, "mission_dot", false);
		ms.arrowObject = Sprite(m, "mission_arrow", false).gameObject;
		ms.sub_star_off = Sprites(m, "mission_star_off_", 4, false);
		ms.sub_star_on = Sprites(m, "mission_star_on_", 4, false);
		ms.infoLabel = Label(m, "lbl_mission_info");
		ms.goSprite = Label(m, "lbl_go", "GO!", false);
		// superPosition rises linearly from 0 to 1. goXCurve and goYCurve ease from 1 to 3, and
		// goZCurve falls from 1 to 0, all over the time range 0 to 1.
		ms.superPosition = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		ms.goXCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 3f);
		ms.goYCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 3f);
		ms.goZCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

		// the chat: a popup of canned lines, and the lines said
		UIPopupList chat = Popup(t, "popup_chat", new string[0], "Chat...");
		NetplayChat nc = Add<NetplayChat>(chat.gameObject);
		nc.uiList = chat;
		// NGUI's EventDelegate finds listUpdated by its name string, so renaming that method would
		// cut this link without any compile error.
		chat.onChange.Add(new EventDelegate(nc, "listUpdated"));
		// This is the HUD's chat box, so isMenuInstance is false.
		ChatBox(t, false);
		return p;
	}

	static GameObject BonusTextPrefab()
	{
		GameObject p = Prefab("BonusText");
		Transform t = p.transform;
		SimpleBonusHandler b = Add<SimpleBonusHandler>(p);
		// One panel is both added to the prefab and stored as myPanel.
		b.myPanel = Add<UIPanel>(p);
		// one label for each kind of stunt, in SimpleBonusHandler's ID order
		string[] kinds = { "length", "air", "roll", "drift", "boost", "glide", "vandal" };
		// Labels are added in the order of kinds, so outputLabels[3] is "lbl_stunt_drift".
		for (int i = 0; i < kinds.Length; i++) b.outputLabels.Add(Label(t, "lbl_stunt_" + kinds[i]));
		// The start, target and exit labels sit on one row at y 100, at x -400, 0 and 400, so they
		// are 400 apart.
		b.startPosition = Label(t, "lbl_stunt_start", "", true);
		b.startPosition.transform.localPosition = new Vector3(-400f, 100f, 0f);
		b.targPosition = Label(t, "lbl_stunt_target");
		b.targPosition.transform.localPosition = new Vector3(0f, 100f, 0f);
		b.exitPosition = Label(t, "lbl_stunt_exit");
		b.exitPosition.transform.localPosition = new Vector3(400f, 100f, 0f);
		return p;
	}
}
