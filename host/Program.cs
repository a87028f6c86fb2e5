// The start: boots the world (PlayerPrefs kept in playerprefs.txt in the working folder), then reads a player's
// input as typed commands from standard input, one a line, running frames as they ask. The log prints as it comes.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns each typed line into one call on World, Engine or Input, then prints what the player would
/// see. Main owns the read loop, Command picks the verb and splits its words, and the Print helpers
/// format objects with the invariant culture so the output reads the same on any machine.
/// </summary>
static class Program
{
	/// <summary>
	/// Printed for --help or -h and for the help verb; a verb added to Command's switch needs its
	/// line here too.
	/// </summary>
	const string Help =
		"commands:\n" +
		"  run <frames>              run frames (60 a second)\n" +
		"  click <name or path>      tap a widget (a MooButton, a setting)\n" +
		"  press <name> / release <name>   hold or lift a finger on a widget (HUD buttons)\n" +
		"  click|press|release <name>#<n>  the n-th active widget of that name, as `labels` lists them\n" +
		"  key <name> down|up        a key (Unity names: up, down, left, right, space, w, a, s, d)\n" +
		"  axis <name> <value>       an input axis (Horizontal, Vertical)\n" +
		"  tilt <x> <y> <z>          the device's tilt (Input.acceleration)\n" +
		"  choose <popup> <item>     pick an item of a popup list\n" +
		"  slide <name> <value>      move a slider (0..1)\n" +
		"  tap <x> <y>               tap the screen at a fraction of its width and height (0..1, bottom left)\n" +
		"  menu                      the open menu\n" +
		"  labels                    the labels that show, name and text\n" +
		"  car                       the player's car: position, speed\n" +
		"  cars                      the other cars: position, heading, speed\n" +
		"  show <name>               active objects whose name starts so: place, renderer, camera, line, sprite, panel,\n" +
		"                            lamp (flare), sound (playing), slider\n" +
		"  gui                       what OnGUI drew this frame\n" +
		"  prefs <key>               a PlayerPrefs value\n" +
		"  room <name> <mode> <max> [players]   the server lists a room of another player (mode: free, gather, scavenger, race)\n" +
		"  player <name>             a remote player joins your room (or is in it): their dispatcher and car (the pickup) are made\n" +
		"  move <name> <x> <y> <z> [heading]   a remote player's client sends their car's place\n" +
		"  score <name> <n>          a remote player's client sends their score in the round\n" +
		"  leave <name>              a remote player leaves your room\n" +
		"  fail connect|join|drop    the next connect fails, the next join finds the room full, or the connection drops now\n" +
		"  # ...                     a comment\n" +
		"end of input ends the run (PlayerPrefs saved)";

	static int Main(string[] args)
	{
		// Checked before Boot, so asking for help loads no world and leaves playerprefs.txt alone.
		if (args.Contains("--help") || args.Contains("-h"))
		{
			Console.WriteLine(Help);
			return 0;
		}
		// an exception's place in the code follows its line in the log
		Application.logMessageReceived += (condition, stack, type) =>
		{
			// Only exception entries with a stack print here; TrimEnd drops the stack's trailing
			// newline so no blank line follows it.
			if (type == LogType.Exception && stack.Length > 0) Console.WriteLine(stack.TrimEnd());
		};
		World.Boot(World.PrefsFile);
		// Boot loads the first scene but runs no frames; this one frame lets it start before the
		// first command is read.
		Engine.Frame();
		string line;
		// ReadLine gives null at end of input, which ends the loop and leads to the save below.
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank lines and # comments are skipped without an echo; every other line is echoed
			// with "> " so the output that follows can be told apart.
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			// A bad number (FormatException) or a missing word (IndexOutOfRangeException) becomes
			// one "host:" line, and the session goes on with the next command.
			try
			{
				Command(line);
			}
			catch (Exception e)
			{
				Console.WriteLine("host: " + e.GetType().Name + ": " + e.Message);
			}
		}
		PlayerPrefs.Save();
		Console.WriteLine("host: PlayerPrefs saved to " + World.PrefsFile);
		return 0;
	}

	static void Command(string line)
	{
		// A null separator splits on any whitespace, and RemoveEmptyEntries merges runs of it.
		// words[0] always exists because Main drops blank lines. rest keeps the inner spacing of
		// everything after the verb, e.g. "click btn_yes#2" gives rest "btn_yes#2".
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string verb = words[0].ToLowerInvariant();
		string rest = line.Substring(words[0].Length).Trim();
		switch (verb)
		{
			case "run":
				// With no count, one frame runs; "run 60" runs one second.
				Engine.Frames(words.Length > 1 ? int.Parse(words[1], CultureInfo.InvariantCulture) : 1);
				break;
			case "click":
				if (!World.Click(rest)) Console.WriteLine("host: no active widget named " + rest);
				// A frame runs even when no widget matched, so the tap's effects show in whatever
				// is printed next; press and release below do the same.
				Engine.Frame();
				break;
			case "press":
				if (!World.Press(rest)) Console.WriteLine("host: no active widget named " + rest);
				Engine.Frame();
				break;
			case "release":
				if (!World.Release(rest)) Console.WriteLine("host: no active widget named " + rest);
				Engine.Frame();
				break;
			case "key":
			{
				// The state is read before the length check. For a bare "key", words has one
				// entry, state is "key", and the check still rejects it.
				string state = words[words.Length - 1].ToLowerInvariant();
				if (words.Length < 3 || state != "down" && state != "up")
				{
					Console.WriteLine("host: key <name> down|up");
					break;
				}
				// The key name is the middle words joined. For "key left shift down", words is
				// [key, left, shift, down], so Skip(1).Take(2) gives "left shift" and down is
				// true.
				World.Key(string.Join(" ", words.Skip(1).Take(words.Length - 2)), state == "down");
				break;
			}
			case "axis":
				// Unlike click, axis, tilt and tap run no frame here; World.Tap runs its own two
				// frames, button down then up.
				Input.SetAxis(words[1], Number(words[2]));
				break;
			case "tilt":
				World.Tilt(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
				break;
			case "choose":
				// The popup name is a single word, while the item takes every word after it,
				// spaces included.
				if (!World.Choose(words[1], string.Join(" ", words.Skip(2)))) Console.WriteLine("host: no active popup list named " + words[1]);
				Engine.Frame();
				break;
			case "slide":
				if (!World.Slide(words[1], Number(words[2]))) Console.WriteLine("host: no active slider named " + words[1]);
				Engine.Frame();
				break;
			case "tap":
				World.Tap(Number(words[1]), Number(words[2]));
				break;
			case "gui":
				// Newlines are escaped so each drawn text stays on a single output line.
				foreach (string text in GUI.Drawn) Console.WriteLine("  gui: " + text.Replace("\n", "\\n"));
				break;
			case "show":
				foreach (GameObject go in World.Named(rest)) PrintObject(go);
				break;
			case "cars":
				foreach (Motorcycle_Controller other in UnityEngine.Object.FindObjectsOfType<Motorcycle_Controller>())
					if (other != World.PlayerCar) PrintCar(other);
				break;
			case "menu":
				PrintMenu();
				break;
			case "labels":
				foreach (UILabel l in World.VisibleLabels())
				{
					// Labels whose text is only whitespace are left out.
					if (l.text.Trim().Length == 0) continue;
					// a button's label is named by its button
					string name = l.name == "label" && l.transform.parent != null ? l.transform.parent.name + "/label" : l.name;
					Console.WriteLine("  " + name + ": " + l.text.Replace("\n", "\\n"));
				}
				break;
			case "car":
				PrintCar();
				break;
			case "prefs":
				Console.WriteLine("  " + rest + " = " + Pref(rest));
				break;
			case "room":
				// The || short-circuits, so fewer than four words prints the usage without parsing
				// max. A max that is not a number throws, and Main reports it. Any words after the
				// fourth are the room's players.
				if (words.Length < 4 || !World.AddRoom(words[1], words[2], int.Parse(words[3], CultureInfo.InvariantCulture), words.Skip(4).ToArray()))
					Console.WriteLine("host: room <name> free|gather|scavenger|race <max> [players]");
				break;
			case "player":
				World.AddPlayer(rest);
				break;
			case "move":
				// The heading is optional and defaults to 0 degrees.
				if (!World.MoveRemoteCar(words[1], new Vector3(Number(words[2]), Number(words[3]), Number(words[4])), words.Length > 5 ? Number(words[5]) : 0f))
					Console.WriteLine("host: no remote player named " + words[1] + " with a car");
				break;
			case "score":
				if (!World.SendRemoteScore(words[1], int.Parse(words[2], CultureInfo.InvariantCulture))) Console.WriteLine("host: no remote player named " + words[1] + " with a dispatcher");
				break;
			case "leave":
				if (!World.RemovePlayer(rest)) Console.WriteLine("host: no remote player named " + rest);
				break;
			case "fail":
				if (!World.Fail(rest)) Console.WriteLine("host: fail connect|join|drop");
				break;
			case "help":
				Console.WriteLine(Help);
				break;
			default:
				Console.WriteLine("host: unknown command " + verb + " (help lists them)");
				break;
		}
	}

	static string Pref(string key)
	{
		// A key that is absent prints (none). Otherwise string, int and float readings are tried
		// in that order: the null default and the int.MinValue default mark a reading that gave
		// nothing. A string is quoted so its edges show.
		if (!PlayerPrefs.HasKey(key)) return "(none)";
		string s = PlayerPrefs.GetString(key, null);
		if (s != null) return "\"" + s + "\"";
		int i = PlayerPrefs.GetInt(key, int.MinValue);
		if (i != int.MinValue) return i.ToString(CultureInfo.InvariantCulture);
		return PlayerPrefs.GetFloat(key).ToString(CultureInfo.InvariantCulture);
	}

	static float Number(string s)
	{
		// The invariant culture makes "0.5" mean one half whatever the machine's locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void PrintMenu()
	{
		MooMenu m = World.CurrentMenu;
		// There are three outcomes: no manager or menu, a last menu that has gone down, or the
		// open menu with its state.
		if (m == null) Console.WriteLine("  menu: (none)");
		else if (m.state == MooMenu.stateType.state_down) Console.WriteLine("  menu: none open (the last, " + m.name + ", is down)");
		else Console.WriteLine("  menu: " + m.name + " (" + m.state + ")");
	}

	static void PrintCar()
	{
		if (World.PlayerCar == null) Console.WriteLine("  car: (none)");
		else PrintCar(World.PlayerCar);
	}

	static void PrintCar(Motorcycle_Controller car)
	{
		Vector3 p = car.transform.position;
		Rigidbody body = car.GetComponent<Rigidbody>();
		// A car with no Rigidbody reports speed 0. The km/h figure is m/s × 3.6, e.g. 12.5 m/s
		// prints as 45.0 km/h.
		float speed = body == null ? 0f : body.velocity.magnitude;
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  car: {0} at ({1:F2}, {2:F2}, {3:F2}) heading {4:F0} speed {5:F2} m/s ({6:F1} km/h) boost fuel {7:F2}",
			car.name, p.x, p.y, p.z, car.transform.eulerAngles.y, speed, speed * 3.6f, car.boostFuel));
	}

	static void PrintObject(GameObject go)
	{
		Vector3 p = go.transform.position;
		// The heading is the y Euler angle, 0 to 360 degrees, shown as a whole number.
		string text = string.Format(CultureInfo.InvariantCulture, "  {0} at ({1:F2}, {2:F2}, {3:F2}) heading {4:F0}", go.name, p.x, p.y, p.z, go.transform.eulerAngles.y);
		Renderer r = go.GetComponent<Renderer>();
		if (r != null)
		{
			text += r.enabled ? " renderer on" : " renderer off";
			// sharedMaterial is only read here, so printing creates no per-object material copy.
			Material m = r.sharedMaterial;
			// a car's paint is its diffuse colour
			if (m != null && m.HasProperty("_Color")) text += " colour " + m.color;
			if (m != null && m.HasProperty("_DiffuseColor")) text += " paint " + m.GetColor("_DiffuseColor");
		}
		Camera cam = go.GetComponent<Camera>();
		if (cam != null) text += string.Format(CultureInfo.InvariantCulture, " camera {0} fov {1:F1}", cam.enabled ? "on" : "off", cam.fieldOfView);
		LineRenderer line = go.GetComponent<LineRenderer>();
		if (line != null)
		{
			text += " line of " + line.positionCount;
			// The line's ends are read only when it has points, so GetPosition never gets index
			// -1.
			if (line.positionCount > 0) text += " from " + line.GetPosition(0) + " to " + line.GetPosition(line.positionCount - 1);
		}
		LensFlare flare = go.GetComponent<LensFlare>();
		if (flare != null) text += string.Format(CultureInfo.InvariantCulture, " flare {0} brightness {1:F2}", flare.enabled ? "on" : "off", flare.brightness);
		AudioSource audio = go.GetComponent<AudioSource>();
		// A source with no clip adds nothing; otherwise the clip's name shows with playing or
		// still.
		if (audio != null && audio.clip != null) text += audio.isPlaying ? " audio " + audio.clip.name + " playing" : " audio " + audio.clip.name + " still";
		UIWidget w = go.GetComponent<UIWidget>();
		// Visibility is reported only for sprites and textures; labels have their own command.
		if (w is UISprite || w is UITexture) text += w.isVisible ? " visible" : " hidden";
		if (go.GetComponent<UIPanel>() != null) text += " panel";
		UISlider slider = go.GetComponent<UISlider>();
		if (slider != null) text += string.Format(CultureInfo.InvariantCulture, " value {0:F2}", slider.value);
		Console.WriteLine(text);
	}
}
