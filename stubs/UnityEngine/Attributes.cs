// Stand-in for Unity's inspector attributes, KeyCode and LayerMask: only what the game's scripts name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public readonly float height; public SpaceAttribute() { height = 8f; } public SpaceAttribute(float height) { this.height = height; } }
	/// <summary>
	/// Unity's RangeAttribute keeps min and max, and its TooltipAttribute keeps the text, in
	/// readonly fields; these stubs drop them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
	}

	public partial struct LayerMask
	{
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
		/// <summary>Layers beyond Unity's built-in ones are numbered as they are first named, as a project's layer list would hold them.</summary>
		public static int NameToLayer(string layerName)
		{
			// Unity's NameToLayer returns -1 for a name missing from the project's layers; this
			// stub appends the name instead and gives -1 only once 32 names are held.
			int i = layers.IndexOf(layerName);
			if (i < 0 && layers.Count < 32) { layers.Add(layerName); i = layers.Count - 1; }
			return i;
		}
		public static string LayerToName(int layer) { return layer >= 0 && layer < layers.Count ? layers[layer] : ""; }
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames) { int i = NameToLayer(n); if (i >= 0) m |= 1 << i; }
			return m;
		}
	}
}
