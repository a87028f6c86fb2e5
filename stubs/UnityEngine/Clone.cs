// Stand-in for Unity's Instantiate: copies a GameObject with its children and its components' fields, pointing
// references inside the copied hierarchy at their copies, as Unity's serialisation does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CloneAsset(original);
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = CopyTree(source, map, true);
			copy.name = source.name + "(Clone)";
			Transform t = copy.transform;
			if (parent != null) t.SetParent(parent, false);
			if (position.HasValue) t.position = position.Value;
			if (rotation.HasValue) t.rotation = rotation.Value;
			foreach (KeyValuePair<object, object> pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			if (copy.Live) foreach (Component c in ComponentsInTree(copy)) if (c.gameObject.Live) Wake(c);
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, bool root)
		{
			GameObject copy = new GameObject(source.name, false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.tag = source.tag; copy.layer = source.layer; copy.isStatic = source.isStatic;
			copy.activeFlag = source.activeFlag;
			Transform from = source.transform, to = copy.transform;
			if (!root)
			{
				roots.Remove(copy);
				to.parentTransform = null;
			}
			to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.owner = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in from.children)
			{
				GameObject cg = CopyTree(child.gameObject, map, false);
				cg.transform.parentTransform = to;
				to.children.Add(cg.transform);
			}
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && Serialized(f.FieldType)));
			return fieldCache[type] = list.ToArray();
		}
		/// <summary>What Unity serialises, and so copies: values, strings, objects, arrays and lists of them, [Serializable] types.</summary>
		static bool Serialized(Type t)
		{
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			// Unity does not serialise nested collections such as arrays of arrays or lists of
			// lists, so it drops them; this recursion accepts them and copies them.
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
			if (from is Behaviour b) ((Behaviour)to).SetEnabledQuietly(b.enabled);
		}
		static object CopyValue(object value, Dictionary<object, object> map)
		{
			// Unity cannot keep null in a field of a [Serializable] class and gives the copy a new
			// instance there; this stub keeps null.
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type type = value.GetType();
			if (type.IsPrimitive || value is string || type.IsEnum) return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.IsValueType) return value;
			object clone = MemberwiseCopy(value);
			foreach (FieldInfo f in Fields(type)) f.SetValue(clone, CopyValue(f.GetValue(value), map));
			return clone;
		}
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object MemberwiseCopy(object value) { return memberwiseClone.Invoke(value, null); }

		static Object CloneAsset(Object original)
		{
			// This copy is shallow, so arrays, lists and nested objects are shared with the
			// original, whereas Unity's Instantiate gives an asset's copy its own serialised
			// fields.
			Object copy = (Object)MemberwiseCopy(original);
			copy.NewId();
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}

	public partial class Behaviour
	{
		internal void SetEnabledQuietly(bool value) { enabledFlag = value; }
	}
}
