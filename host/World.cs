// The world that the game runs in: Boot builds it as Unity would load the game (its scenes registered in build
// order, the first one loaded), and the rest stands for a player's hands (taps on widgets, keys, tilt).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class World
{
	/// <summary>The file in the working folder that keeps the player's progress from run to run.</summary>
	public const string PrefsFile = "playerprefs.txt";

	/// <summary>The seed of Random at Boot.</summary>
	public const int Seed = 1;

	/// <summary>
	/// A new world: the engine cleared, the game's statics as a fresh run has them, PlayerPrefs read from prefsFile
	/// (none: an empty store that is not saved), Random seeded (a run repeats), the scenes registered and the
	/// first one loaded. Frames are not run.
	/// </summary>
	public static void Boot(string prefsFile = null)
	{
		Statics.Restore(typeof(GameManager).Assembly);
		Engine.Reset();
		Random.InitState(Seed);
		Build.Forget();
		keysHeld.Clear();
		PlayerPrefs.FilePath = prefsFile;
		SceneManager.Register(Screen_Manager.SCENE_NAME_MAIN, BuildMain);
		SceneManager.Register(Screen_Manager.SCENE_NAME_STUNTCITY, () => BuildCity(true));
		SceneManager.Register(Screen_Manager.SCENE_NAME_DRIFTCITY, () => BuildCity(false));
		SceneManager.LoadScene(0);
	}

	/// <summary>Runs the given number of frames (60 a second; Engine.Run runs seconds).</summary>
	public static void Run(int frames)
	{
		Engine.Frames(frames);
	}

	/// <summary>Runs frames until the condition holds, at most maxFrames; whether it came to hold.</summary>
	public static bool RunUntil(System.Func<bool> condition, int maxFrames = 3600)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition()) return true;
			Engine.Frame();
		}
		return condition();
	}

	/// <summary>
	/// From a new world to the garage as a player gets there: the loading menu loads the city, the frame-rate
	/// detection measures, its yes is tapped, and the garage (Moo_Purchase, at its car select) pops up.
	/// </summary>
	public static bool ToGarage()
	{
		if (!RunUntil(() => Moo_Detect.self != null && Moo_Detect.self.doneMeasure && Find("btn_yes") != null)) return false;
		Click("btn_yes");
		return RunUntil(() => CurrentMenu is Moo_Purchase && CurrentMenu.state == MooMenu.stateType.state_up);
	}

	// ---- what is on the screen ----------------------------------------------------------------------------------
	/// <summary>The menu on top of MooManager's stack, or null.</summary>
	public static MooMenu CurrentMenu
	{
		get { return MooManager.self == null ? null : MooManager.self.currentMenu; }
	}

	/// <summary>The player's car, or null while there is none.</summary>
	public static Motorcycle_Controller PlayerCar
	{
		get { return Motorcycle_Controller.playerCar; }
	}

	/// <summary>
	/// An active GameObject by name or path ("moo_purchase/sub_buttons/btn_play"): in the open menu first, then
	/// anywhere in the scene.
	/// </summary>
	public static GameObject Find(string name)
	{
		MooMenu menu = CurrentMenu;
		if (menu != null && menu.gameObject.activeInHierarchy)
		{
			Transform t = menu.transform.Find(name);
			if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			foreach (Transform c in menu.GetComponentsInChildren<Transform>())
				if (c.name == name) return c.gameObject;
		}
		return GameObject.Find(name);
	}

	/// <summary>The labels that show now, in scene order.</summary>
	public static List<UILabel> VisibleLabels()
	{
		return Object.FindObjectsOfType<UILabel>().Where(l => l.isVisible).ToList();
	}

	/// <summary>The text of the first visible label of that name, or null.</summary>
	public static string LabelText(string name)
	{
		UILabel l = VisibleLabels().FirstOrDefault(x => x.name == name);
		return l == null ? null : l.text;
	}

	// ---- a player's hands ---------------------------------------------------------------------------------------
	/// <summary>A widget as Find has it, or by "name#n": the n-th active one of that name (1 = the first), in scene order as `labels` lists them.</summary>
	static GameObject Widget(string name)
	{
		int hash = name.LastIndexOf('#'), n;
		if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out n)) return Find(name);
		string bare = name.Substring(0, hash);
		return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
			.Where(g => g.name == bare).Skip(n - 1).FirstOrDefault();
	}

	/// <summary>A tap on a widget (NGUI's press, release and click); false when no active widget has that name.</summary>
	public static bool Click(string name)
	{
		return UICamera.Click(Widget(name));
	}

	/// <summary>A finger held down on a widget (a HUD button); false when no active widget has that name.</summary>
	public static bool Press(string name)
	{
		return UICamera.Press(Widget(name), true);
	}

	/// <summary>The finger lifted from a widget.</summary>
	public static bool Release(string name)
	{
		return UICamera.Press(Widget(name), false);
	}

	/// <summary>Picks an item of a popup list, as a player's choice in the opened list.</summary>
	public static bool Choose(string popup, string item)
	{
		GameObject go = Find(popup);
		UIPopupList list = go == null ? null : go.GetComponent<UIPopupList>();
		if (list == null) return false;
		list.Choose(item);
		return true;
	}

	/// <summary>A slider moved to a value (0..1) as a finger does, so that its onChange runs.</summary>
	public static bool Slide(string name, float value)
	{
		GameObject go = Find(name);
		UISlider slider = go == null ? null : go.GetComponent<UISlider>();
		if (slider == null) return false;
		slider.value = value;
		return true;
	}

	/// <summary>
	/// A tap on the screen at a fraction of its width and height (from the bottom left), as Unity's touch-as-mouse
	/// has it: mouse button 0 down for a frame, up the next.
	/// </summary>
	public static void Tap(float x, float y)
	{
		Input.mousePosition = new Vector3(x * Screen.width, y * Screen.height, 0f);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	/// <summary>The active GameObjects whose name starts with the given text, in scene order.</summary>
	public static IEnumerable<GameObject> Named(string prefix)
	{
		return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(go => go.activeInHierarchy && go.name.StartsWith(prefix));
	}

	// Unity's default input axes: Horizontal and Vertical follow the arrow keys and a/d, w/s.
	static readonly HashSet<string> keysHeld = new HashSet<string>();
	static readonly string[][] axisKeys =
	{
		new[] { "Horizontal", "left", "a", "right", "d" },
		new[] { "Vertical", "down", "s", "up", "w" },
	};

	/// <summary>A key pressed or released (Unity's key names: "up", "space", "left shift"); the default axes follow the keys.</summary>
	public static void Key(string name, bool down)
	{
		Input.SetKey(name, down);
		if (down) keysHeld.Add(name); else keysHeld.Remove(name);
		foreach (string[] axis in axisKeys)
		{
			if (!axis.Skip(1).Contains(name)) continue;
			float negative = keysHeld.Contains(axis[1]) || keysHeld.Contains(axis[2]) ? 1f : 0f;
			float positive = keysHeld.Contains(axis[3]) || keysHeld.Contains(axis[4]) ? 1f : 0f;
			Input.SetAxis(axis[0], positive - negative);
		}
	}

	/// <summary>The device's tilt (Input.acceleration, in g).</summary>
	public static void Tilt(Vector3 acceleration)
	{
		Input.acceleration = acceleration;
	}
}
