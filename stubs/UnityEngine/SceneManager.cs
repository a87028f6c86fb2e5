// Stand-in for Unity's scene loading (UnityEngine.SceneManagement): scenes are not written; loading one clears
// what was not kept with DontDestroyOnLoad and calls the builder that the host registered for that scene's name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class AsyncOperation : YieldInstruction
	{
		public float progress { get; internal set; }
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static partial class Engine
	{
		static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		static void SceneLoading()
		{
			foreach (AsyncOperation op in loads.ToList())
			{
				SceneManagement.SceneManager.Loading load = (SceneManagement.SceneManager.Loading)op;
				// Progress grows by a fixed 0.1 on each pass, unlike Unity, where it follows the
				// real loading. An async load that starts at 0 finishes on the tenth pass. A load
				// queued by LoadScene starts at 0.9 and finishes on the next pass.
				op.progress = Mathf.Min(op.progress + 0.1f, op.allowSceneActivation ? 1f : 0.9f);
				if (op.progress < 1f) continue;
				loads.Remove(op);
				SceneManagement.SceneManager.Load(load.Index);
				op.isDone = true;
			}
		}
		internal static void QueueLoad(AsyncOperation op) { loads.Add(op); }
		internal static void ClearScene()
		{
			foreach (GameObject r in roots.ToList()) if (!r.keptOnLoad) DestroyNow(r);
			loads.Clear();
		}
		internal static bool InFrame { get { return inFrame; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public partial struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static partial class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
		static Scene active = new Scene { name = "", buildIndex = -1 };

		/// <summary>The host registers one builder a scene, in build order; index 0 is the first scene.</summary>
		public static void Register(string name, Action builder)
		{
			builders.RemoveAll(b => b.Key == name);
			builders.Add(new KeyValuePair<string, Action>(name, builder));
		}
		public static Scene GetActiveScene() { return active; }
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void LoadScene(string sceneName) { LoadScene(IndexOf(sceneName)); }
		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= builders.Count) { Debug.LogError("Scene '" + sceneBuildIndex + "' couldn't be loaded because it has not been added to the build settings"); return; }
			if (Engine.InFrame) { Engine.QueueLoad(new Loading { Index = sceneBuildIndex, progress = 0.9f }); }
			else Load(sceneBuildIndex);
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(IndexOf(sceneName)); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			Loading op = new Loading { Index = sceneBuildIndex };
			if (sceneBuildIndex < 0 || sceneBuildIndex >= builders.Count) { Debug.LogError("Scene '" + sceneBuildIndex + "' couldn't be loaded because it has not been added to the build settings"); return null; }
			Engine.QueueLoad(op);
			return op;
		}
		static int IndexOf(string sceneName)
		{
			int i = builders.FindIndex(b => b.Key == sceneName);
			if (i < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
			return i < 0 ? int.MaxValue : i;
		}
		internal sealed class Loading : AsyncOperation { public int Index; }

		internal static void Load(int index)
		{
			if (index < 0 || index >= builders.Count) return;
			Engine.ClearScene();
			active = new Scene { name = builders[index].Key, buildIndex = index };
			builders[index].Value();
			sceneLoaded?.Invoke(active, LoadSceneMode.Single);
		}
		internal static void Reset() { builders.Clear(); active = new Scene { name = "", buildIndex = -1 }; sceneLoaded = null; }
	}
}
