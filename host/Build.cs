// The host's building blocks for scenes: objects, widgets, buttons and blank placeholders for art, made as Unity
// would load them from a scene (inspector fields filled, lists and arrays never null).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

static class Build
{
	static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
	static Material plain;
	static readonly List<GameObject> roots = new List<GameObject>();

	/// <summary>Forgets the meshes and materials of the last world (Engine.Reset has destroyed them).</summary>
	public static void Forget()
	{
		meshes.Clear();
		plain = null;
		roots.Clear();
	}

	// ---- scene roots: built asleep, woken together as a loaded scene is ----------------------------------------
	/// <summary>A root object of the scene being built; it wakes (Awake, OnEnable) when the scene is done (Wake).</summary>
	public static GameObject Root(string name, Vector3 position = default(Vector3))
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = position;
		roots.Add(go);
		return go;
	}

	/// <summary>Wakes the roots built since the last Wake, in the order they were made.</summary>
	public static void Wake()
	{
		List<GameObject> made = new List<GameObject>(roots);
		roots.Clear();
		foreach (GameObject go in made) if (go != null) go.SetActive(true);
	}

	public static GameObject Node(string name, Transform parent, Vector3 localPosition = default(Vector3), bool active = true)
	{
		GameObject go = new GameObject(name);
		if (!active) go.SetActive(false);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	public static GameObject Node(string name, GameObject parent, Vector3 localPosition = default(Vector3), bool active = true)
	{
		return Node(name, parent.transform, localPosition, active);
	}

	/// <summary>A prefab: a hierarchy that Instantiate copies and no message reaches; an asset, so loading a scene keeps it.</summary>
	public static GameObject Prefab(string name)
	{
		GameObject p = Engine.NewPrefab(name);
		UnityEngine.Object.DontDestroyOnLoad(p);
		return p;
	}

	/// <summary>Adds a component with its inspector fields as Unity loads them: lists, arrays and strings empty, not null.</summary>
	public static T Add<T>(GameObject go) where T : Component
	{
		T c = go.AddComponent<T>();
		Defaults(c, 0);
		return c;
	}

	static void Defaults(object target, int depth)
	{
		for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				if (f.GetValue(target) != null) continue;
				object value = Empty(f.FieldType, depth);
				if (value != null) f.SetValue(target, value);
			}
		}
	}

	static object Empty(Type type, int depth)
	{
		if (type == typeof(string)) return "";
		if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
		if (type == typeof(AnimationCurve)) return new AnimationCurve();
		if (depth < 3 && type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
			&& type.GetConstructor(Type.EmptyTypes) != null)
		{
			object made = Activator.CreateInstance(type);
			Defaults(made, depth + 1);
			return made;
		}
		return null;
	}

	// ---- placeholders for art ----------------------------------------------------------------------------------
	public static Mesh Mesh(PrimitiveType type)
	{
		Mesh m;
		if (meshes.TryGetValue(type, out m) && m != null) return m;
		GameObject temp = GameObject.CreatePrimitive(type);
		m = temp.GetComponent<MeshFilter>().sharedMesh;
		UnityEngine.Object.DestroyImmediate(temp);
		meshes[type] = m;
		return m;
	}

	public static Material Material(string name)
	{
		if (plain == null) plain = new Material(Shader.Find("Standard")) { name = "placeholder" };
		Material m = new Material(plain);
		m.name = name;
		return m;
	}

	/// <summary>A visible shape without a collider (art): a mesh filter and renderer of a primitive's mesh.</summary>
	public static MeshRenderer Shape(string name, Transform parent, PrimitiveType type, Vector3 localPosition, Vector3 scale)
	{
		GameObject go = Node(name, parent, localPosition);
		go.transform.localScale = scale;
		go.AddComponent<MeshFilter>().sharedMesh = Mesh(type);
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		r.sharedMaterial = Material(name);
		return r;
	}

	public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
	{
		BoxCollider b = go.AddComponent<BoxCollider>();
		b.center = center;
		b.size = size;
		b.isTrigger = trigger;
		return b;
	}

	public static Texture2D Texture(string name)
	{
		Texture2D t = new Texture2D(4, 4);
		t.name = name;
		return t;
	}

	public static AudioClip Clip(string name)
	{
		return AudioClip.Create(name, 22050, 1, 44100, false);
	}

	// ---- NGUI widgets ----------------------------------------------------------------------------------------
	public static UILabel Label(Transform parent, string name, string text = "", bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		UILabel l = Add<UILabel>(go);
		l.text = text;
		return l;
	}

	public static UISprite Sprite(Transform parent, string name, bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		UISprite s = Add<UISprite>(go);
		s.spriteName = name;
		return s;
	}

	/// <summary>A panel: a group of widgets that shows or hides as one (an empty GameObject with a UIPanel).</summary>
	public static GameObject Panel(Transform parent, string name, bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		Add<UIPanel>(go);
		return go;
	}

	/// <summary>A MooButton: a sprite with a label; a tap sends its string up to its menu (or its target).</summary>
	public static MooButton Button(Transform parent, string name, string myString, string text = null, bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		Add<UISprite>(go).spriteName = "button";
		MooButton b = Add<MooButton>(go);
		b.myString = myString;
		Label(go.transform, "label", text ?? myString);
		return b;
	}

	/// <summary>A MooButton that sends an int (its setCar message) instead of a string.</summary>
	public static MooButton IntButton(Transform parent, string name, int myInt, string text = null, bool active = true)
	{
		MooButton b = Button(parent, name, name, text, active);
		b.useString = false;
		b.myInt = myInt;
		return b;
	}

	public static UISlider Slider(Transform parent, string name, float value, bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		Add<UISprite>(go).spriteName = "slider_bg";
		UISlider s = Add<UISlider>(go);
		s.foregroundWidget = Sprite(go.transform, "foreground");
		s.value = value;
		return s;
	}

	/// <summary>A popup list with its items and the item the scene saved as chosen.</summary>
	public static UIPopupList Popup(Transform parent, string name, string[] items, string chosen, bool active = true)
	{
		GameObject go = Node(name, parent, Vector3.zero, active);
		Add<UISprite>(go).spriteName = "popup";
		UIPopupList p = Add<UIPopupList>(go);
		p.items.AddRange(items);
		if (chosen != null) p.value = chosen;
		Label(go.transform, "label", chosen ?? "");
		return p;
	}

	public static GameObject[] Sprites(Transform parent, string prefix, int count, bool active = true)
	{
		GameObject[] made = new GameObject[count];
		for (int i = 0; i < count; i++) made[i] = Sprite(parent, prefix + i, active).gameObject;
		return made;
	}
}
