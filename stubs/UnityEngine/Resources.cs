// Stand-in for Unity's Resources: the assets of a Resources folder are those that the host registered by path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Resources
	{
		static readonly Dictionary<string, List<Object>> registry = new Dictionary<string, List<Object>>();

		/// <summary>Puts an asset at a path under Resources (no extension, '/' separated), as the project's folder would hold it.</summary>
		public static void Register(string path, Object asset)
		{
			if (!registry.TryGetValue(path, out List<Object> list)) registry[path] = list = new List<Object>();
			list.Add(asset);
		}
		internal static void Reset() { registry.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			return registry.TryGetValue(path, out List<Object> list) ? list.FirstOrDefault(o => o != null && systemTypeInstance.IsInstanceOfType(o)) : null;
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1f, isDone = true }; }
	}
}
