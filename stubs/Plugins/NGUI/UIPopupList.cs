// Stand-in for NGUI's UIPopupList: holds its items and the chosen one; choosing runs onChange with current set to it.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;
	bool executing;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			mSelectedItem = value;
			if (mSelectedItem != null) TriggerCallbacks();
		}
	}

	public void AddItem(string text) { items.Add(text); }

	public void Clear() { items.Clear(); }

	/// <summary>What a player's pick of an item in the opened list does: sets value, which runs onChange.</summary>
	public void Choose(string item)
	{
		if (!items.Contains(item)) Debug.LogWarning("UIPopupList " + name + " has no item \"" + item + "\"");
		else value = item;
	}

	// NGUI chooses the first item when none is chosen.
	void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem) && items.Count > 0) value = items[0];
	}

	void TriggerCallbacks()
	{
		if (executing) return;
		executing = true;
		UIPopupList old = current;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = old; executing = false; }
	}
}
