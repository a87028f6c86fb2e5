// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour):
// destroyed objects equal null, Instantiate clones a hierarchy, messages reach private and most-derived methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public partial class Object
	{
		static int lastId;
		int instanceId = ++lastId;
		internal void NewId() { instanceId = ++lastId; }
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceId; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other)
		{
			if (other == null) return destroyed;
			return ReferenceEquals(this, other);
		}
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) Engine.DestroyLater(obj, t); else Engine.Destroy(obj, false);
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.Destroy(obj, true); }
		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keptOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, null, null, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, position, rotation, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Engine.Clone(original, position, rotation, parent); }
		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation, null); }

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Engine.FindAll(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Engine.FindAll(type);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}
	}

	public partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool keptOnLoad;
		internal bool prefab;
		Transform trans;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asPrefab)
		{
			this.name = name;
			prefab = asPrefab;
			trans = new Transform();
			trans.owner = this;
			components.Add(trans);
			Engine.Register(this);
		}

		public Transform transform { get { return trans; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here; Unity throws when a tag that is not defined in the
		/// project is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy
		{
			get { return activeFlag && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); }
		}
		internal bool IsPrefab { get { return trans.root.gameObject.prefab; } }
		internal bool Live { get { return !destroyed && !IsPrefab && activeInHierarchy; } }

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			List<Behaviour> before = value ? null : Engine.LiveBehaviours(this);
			List<Component> wasLive = value ? Engine.ComponentsInTree(this).Where(c => c.gameObject.Live).ToList() : null;
			activeFlag = value;
			if (value) Engine.Activated(this, wasLive);
			else Engine.Deactivated(this, before);
		}

		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			Engine.Attached(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Engine.ComponentsInTree(this).Where(c => c is T && (includeInactive || c.gameObject.activeInHierarchy)).Cast<T>().ToArray();
		}
		public T GetComponentInParent<T>()
		{
			// Inactive objects on the way up are searched too here; Unity's GetComponentInParent
			// without includeInactive finds components only on active objects.
			for (Transform t = trans; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !((object)c as Object).destroyed) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			// Inactive objects receive the message too here; Unity sends no messages to inactive
			// objects.
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed && Engine.Call(c, methodName, value, true)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored here, so a missing receiver logs nothing; Unity logs
			// an error under RequireReceiver when no object on the way up receives it.
			for (Transform t = trans; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored here, so a missing receiver logs nothing; Unity logs
			// an error under RequireReceiver when no script in the hierarchy receives it.
			foreach (Component c in Engine.ComponentsInTree(this).ToArray())
				if (c is MonoBehaviour && c.gameObject.activeInHierarchy) Engine.Call(c, methodName, value, true);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in Engine.Roots())
				{
					if (root.name != parts[0] || !root.Live) continue;
					Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.AllObjects().FirstOrDefault(g => g.name == name && g.Live);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.AllObjects().Where(g => g.tag == tag && g.Live).ToArray(); }

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Engine.MakePrimitive(go, type);
			return go;
		}
	}

	public partial class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner == null ? null : owner.transform; } }
		public override string name { get { return owner == null ? base.name : owner.name; } set { if (owner != null) owner.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public bool CompareTag(string t) { return owner.tag == t; }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(methodName, value, options); }
	}

	public partial class Behaviour : Component
	{
		bool enabledFlag = true;
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				Engine.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return enabledFlag && owner != null && owner.Live; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		public bool useGUILayout { get; set; } = true;

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result = Engine.Invoke(this, methodName, value);
			return result is IEnumerator e ? Engine.StartCoroutine(this, e, methodName) : null;
		}
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.MethodName == methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return Engine.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
	}
}
