// Stand-in for NGUI's UICamera: it delivers a player's touches to widgets as messages (OnPress, OnClick, OnSelect)
// sent to their GameObjects; here the host names the widget touched instead of a raycast finding it.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	static GameObject pressed;

	public static GameObject hoveredObject { get; private set; }

	public static GameObject selectedObject { get; private set; }

	/// <summary>A tap on a widget: OnPress(true), OnPress(false), OnClick; false if it is missing or inactive.</summary>
	public static bool Click(GameObject go)
	{
		if (!Press(go, true)) return false;
		Press(go, false);
		return true;
	}

	/// <summary>A finger down on a widget (OnPress(true)) or lifted (OnPress(false), OnClick if pressed there); false if inactive.</summary>
	public static bool Press(GameObject go, bool isPressed)
	{
		if (go == null || !go.activeInHierarchy) return false;
		if (isPressed)
		{
			pressed = go;
			hoveredObject = go;
			Select(go);
			Notify(go, "OnPress", true);
		}
		else
		{
			bool click = go == pressed;
			pressed = null;
			Notify(go, "OnPress", false);
			if (click) Notify(go, "OnClick", null);
			hoveredObject = null;
		}
		return true;
	}

	static void Select(GameObject go)
	{
		if (selectedObject == go) return;
		GameObject old = selectedObject;
		selectedObject = go;
		Notify(old, "OnSelect", false);
		Notify(go, "OnSelect", true);
	}

	static void Notify(GameObject go, string message, object arg)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}
}
