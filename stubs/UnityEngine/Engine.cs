// Stand-in for Unity's player loop, which the host calls frame by frame: object registry, Awake/OnEnable/Start,
// FixedUpdate and physics, Update, coroutines, Invoke, LateUpdate, rendering messages, OnGUI, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<Component> live = new List<Component>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> enabledSent = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Object> pendingDestroys = new List<Object>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo> methodCache = new Dictionary<Tuple<Type, string>, MethodInfo>();
		static bool inFrame;
		static float fixedAccumulator;

		/// <summary>The time step of one frame that the host runs; 60 frames a second unless it says otherwise.</summary>
		public static float FrameTime = 1f / 60f;

		// ---- registry -------------------------------------------------------------------------------------
		internal static void Register(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
		internal static void Unroot(GameObject go) { roots.Remove(go); }
		internal static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed).ToList(); }
		internal static IEnumerable<GameObject> AllObjects()
		{
			foreach (GameObject r in roots.ToList()) foreach (GameObject g in Tree(r)) if (!g.destroyed) yield return g;
		}
		internal static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.children.ToList()) foreach (GameObject g in Tree(c.gameObject)) yield return g;
		}
		internal static List<Component> ComponentsInTree(GameObject go)
		{
			return Tree(go).SelectMany(g => g.components).Where(c => !c.destroyed).ToList();
		}
		internal static List<Object> FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject g in AllObjects())
			{
				if (!g.Live) continue;
				if (type.IsInstanceOfType(g)) found.Add(g);
				foreach (Component c in g.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (Object a in assets) if (!a.destroyed && type.IsInstanceOfType(a)) found.Add(a);
			return found;
		}
		static readonly List<Object> assets = new List<Object>();
		/// <summary>Objects that are not in a scene (materials, meshes, textures) and that FindObjectsOfType sees.</summary>
		internal static void AddAsset(Object asset) { assets.Add(asset); }

		/// <summary>A prefab: a hierarchy that no message reaches and that Instantiate copies into the scene.</summary>
		public static GameObject NewPrefab(string name) { return new GameObject(name, true); }

		// ---- lifecycle ------------------------------------------------------------------------------------
		internal static void Attached(Component c)
		{
			if (c.gameObject.Live) Wake(c);
		}
		static void Wake(Component c)
		{
			if (!(c is Behaviour)) { OnComponentLive(c); return; }
			if (!live.Contains(c)) live.Add(c);
			if (awoken.Add(c)) Call(c, "Awake", null, false);
			if (!c.destroyed && c.gameObject.Live && ((Behaviour)c).enabled && enabledSent.Add(c)) Call(c, "OnEnable", null, false);
		}
		static void Sleep(Component c)
		{
			if (enabledSent.Remove(c)) Call(c, "OnDisable", null, false);
		}
		static partial void OnComponentLive(Component c);

		internal static List<Behaviour> LiveBehaviours(GameObject go)
		{
			return ComponentsInTree(go).OfType<Behaviour>().Where(b => enabledSent.Contains(b)).ToList();
		}
		internal static void Activated(GameObject go, List<Component> wasLive)
		{
			foreach (Component c in ComponentsInTree(go))
				if (!wasLive.Contains(c) && c.gameObject.Live && !c.destroyed) Wake(c);
		}
		internal static void Deactivated(GameObject go, List<Behaviour> wereEnabled)
		{
			foreach (Behaviour b in wereEnabled)
			{
				if (b.gameObject.Live) continue;
				Sleep(b);
				coroutines.RemoveAll(co => co.Owner == b);
			}
		}
		internal static void ParentChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy && !go.IsPrefab;
			if (now) foreach (Component c in ComponentsInTree(go)) { if (c.gameObject.Live) Wake(c); }
			else if (wasActive) foreach (Behaviour b in ComponentsInTree(go).OfType<Behaviour>()) if (!b.gameObject.Live) Sleep(b);
		}
		internal static void EnabledChanged(Behaviour b)
		{
			if (!b.gameObject.Live) return;
			if (b.enabled) Wake(b); else Sleep(b);
		}

		internal static void DestroyLater(Object obj, float t) { timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		internal static void Destroy(Object obj, bool immediate)
		{
			// Outside Frame the object is destroyed at once. Inside a frame it waits for the end
			// of Frame, after OnGUI and the end-of-frame coroutines. Unity defers Destroy past the
			// current Update loop but finishes it before rendering.
			if (immediate || !inFrame) DestroyNow(obj);
			else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
		}
		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (GameObject g in Tree(go).Reverse().ToList())
					foreach (Component c in g.components.ToList()) DestroyComponent(c);
				foreach (GameObject g in Tree(go).ToList()) g.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform here destroys its whole GameObject. Unity refuses to
				// destroy a Transform and logs an error instead.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b) Sleep(b);
			if (awoken.Remove(c)) Call(c, "OnDestroy", null, false);
			c.destroyed = true;
			live.Remove(c); started.Remove(c);
			coroutines.RemoveAll(co => co.Owner == c);
			invokes.RemoveAll(i => i.Owner == c);
			OnComponentDestroyed(c);
		}
		static partial void OnComponentDestroyed(Component c);

		// ---- messages -------------------------------------------------------------------------------------
		internal static MethodInfo Method(Type type, string name)
		{
			Tuple<Type, string> key = Tuple.Create(type, name);
			if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			methodCache[key] = found;
			return found;
		}
		/// <summary>Calls a message on a component by name, private or public, most-derived first; false when it has none.</summary>
		internal static bool Call(Component c, string name, object arg, bool withArg)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			object result;
			try { result = m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return true; }
			if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, name);
			return true;
		}
		internal static object Invoke(Component c, string name, object arg)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) { Debug.LogError("Coroutine '" + name + "' couldn't be started!"); return null; }
			return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
		}
		/// <summary>Sends a message to every live script that has it (the host uses this for OnApplicationPause and the like).</summary>
		public static void Broadcast(string name, object arg = null)
		{
			foreach (Component c in live.ToList()) if (!c.destroyed && ((Behaviour)c).isActiveAndEnabled) Call(c, name, arg, arg != null);
		}

		// ---- coroutines and Invoke ------------------------------------------------------------------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
		{
			Coroutine co = new Coroutine(owner, routine, methodName);
			if (!owner.gameObject.Live) { Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!"); co.Done = true; return co; }
			coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines.Where(c => c.Owner == owner && which(c)).ToList()) { co.Done = true; coroutines.Remove(co); }
		}
		static void Step(Coroutine co)
		{
			co.Waiting = null;
			bool more;
			try { more = co.Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { co.Done = true; coroutines.Remove(co); return; }
			object y = co.Routine.Current;
			if (y is WaitForSeconds w) co.WakeTime = Time.time + w.seconds;
			else if (y is IEnumerator nested) co.Waiting = StartCoroutine((MonoBehaviour)co.Owner, nested);
			co.Waiting = co.Waiting ?? y;
			co.StepFrame = Time.frameCount;
		}
		static void RunCoroutines(Func<object, bool> phase, bool sameFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.Done || co.Owner.destroyed || co.StepFrame == Time.frameCount && !sameFrame) continue;
				if (phase(co.Waiting) && Ready(co)) Step(co);
			}
		}
		static bool Ready(Coroutine co)
		{
			switch (co.Waiting)
			{
				case WaitForSeconds _: return Time.time >= co.WakeTime;
				case Coroutine inner: return inner.Done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
		class InvokeEntry { public MonoBehaviour Owner; public string Name; public float Time; public float Repeat; }
		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { Owner = owner, Name = name, Time = Time.time + time, Repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string name) { invokes.RemoveAll(i => i.Owner == owner && (name == null || i.Name == name)); }
		internal static bool IsInvoking(MonoBehaviour owner, string name) { return invokes.Any(i => i.Owner == owner && (name == null || i.Name == name)); }
		static void RunInvokes()
		{
			foreach (InvokeEntry i in invokes.OrderBy(i => i.Time).ToList())
			{
				if (i.Time > Time.time || !invokes.Contains(i)) continue;
				if (i.Repeat > 0f) i.Time += i.Repeat; else invokes.Remove(i);
				if (!i.Owner.destroyed && i.Owner.isActiveAndEnabled) Call(i.Owner, i.Name, null, false);
			}
		}

		// ---- the frame ------------------------------------------------------------------------------------
		static IEnumerable<Behaviour> Running()
		{
			return live.ToList().OfType<Behaviour>().Where(b => !b.destroyed && b.enabled && b.gameObject.Live);
		}
		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (Behaviour b in Running())
					if (started.Add(b)) { any = true; Call(b, "Start", null, false); }
			}
		}
		// Unity calls a behaviour's Start before its first FixedUpdate, Update, LateUpdate or OnGUI: one made during a frame waits for the next frame's Starts
		static void Each(string message) { foreach (Behaviour b in Running()) if (started.Contains(b) && !b.destroyed && b.enabled && b.gameObject.Live) Call(b, message, null, false); }

		/// <summary>Runs one frame of the player loop.</summary>
		public static void Frame() { Frame(FrameTime); }
		public static void Frame(float dt)
		{
			inFrame = true;
			try
			{
				Time.BeginFrame(dt);
				RunStarts();
				fixedAccumulator += Time.deltaTime;
				// Nothing limits the fixed steps in one frame: a long frame runs every step the
				// accumulator holds. Unity limits how far a frame catches up by
				// Time.maximumDeltaTime.
				while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.inFixedStep = true;
					Time.fixedTime += Time.fixedDeltaTime;
					Each("FixedUpdate");
					PhysicsStep(Time.fixedDeltaTime);
					RunCoroutines(w => w is WaitForFixedUpdate, true);
					Time.inFixedStep = false;
				}
				Each("Update");
				RunInvokes();
				RunCoroutines(w => !(w is WaitForEndOfFrame) && !(w is WaitForFixedUpdate), false);
				SceneLoading();
				Each("LateUpdate");
				RenderCameras();
				Each("OnGUI");
				RunCoroutines(w => w is WaitForEndOfFrame, true);
				foreach (KeyValuePair<Object, float> d in timedDestroys.Where(d => d.Value <= Time.time).ToList())
				{
					timedDestroys.Remove(d);
					DestroyNow(d.Key);
				}
				while (pendingDestroys.Count > 0)
				{
					Object o = pendingDestroys[0];
					pendingDestroys.RemoveAt(0);
					DestroyNow(o);
				}
				Input.EndFrame();
			}
			finally { Time.inFixedStep = false; inFrame = false; }
		}
		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
		/// <summary>Runs frames for the given seconds of game time.</summary>
		public static void Run(float seconds) { Frames(Mathf.CeilToInt(seconds / FrameTime)); }

		static partial void PhysicsStep(float dt);
		static partial void RenderCameras();

		/// <summary>Clears every object, timer and setting the engine holds, for a new world (tests build one each).</summary>
		public static void Reset()
		{
			foreach (GameObject r in roots.ToList()) DestroyNow(r);
			roots.Clear(); live.Clear(); awoken.Clear(); enabledSent.Clear(); started.Clear(); coroutines.Clear(); invokes.Clear();
			timedDestroys.Clear(); pendingDestroys.Clear(); assets.Clear(); fixedAccumulator = 0f;
			Time.Reset();
			Input.Reset();
			SceneManagement.SceneManager.Reset();
			ResetModules();
		}
		static partial void ResetModules();
	}

	public static partial class Time
	{
		static float unscaledDelta, scaledDelta;
		internal static bool inFixedStep;
		/// <summary>
		/// time does not change inside the fixed steps, so FixedUpdate reads the frame's time here.
		/// Unity gives fixedTime when time is read from FixedUpdate.
		/// </summary>
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : scaledDelta; } }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		internal static void BeginFrame(float dt)
		{
			unscaledDelta = dt;
			// The scaled step is dt times timeScale with no upper limit. Unity caps deltaTime by
			// Time.maximumDeltaTime.
			scaledDelta = dt * timeScale;
			time += scaledDelta;
			unscaledTime += dt;
			frameCount++;
		}
		internal static void Reset()
		{
			time = unscaledTime = fixedTime = 0f;
			unscaledDelta = scaledDelta = 0f;
			timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Component Owner;
		internal readonly IEnumerator Routine;
		internal readonly string MethodName;
		internal object Waiting;
		internal float WakeTime;
		internal bool Done;
		internal int StepFrame;
		internal Coroutine(Component owner, IEnumerator routine, string methodName) { Owner = owner; Routine = routine; MethodName = methodName; }
	}
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
}
