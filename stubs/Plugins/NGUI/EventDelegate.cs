// Stand-in for NGUI's EventDelegate: a call kept in a widget's list (onChange) as its target and method name,
// so that Instantiate points a copy at the copied target, as Unity's serialisation does; added once, run in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
		mTarget = call == null ? null : call.Target as MonoBehaviour;
		mMethodName = mTarget == null ? null : call.Method.Name;
	}

	/// <summary>A call to a method of a target by name, as NGUI's inspector sets it up.</summary>
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public bool Execute()
	{
		Callback call = Current();
		if (call == null) return false;
		call();
		return true;
	}

	// A delegate bound to a target that was copied with Instantiate is bound again to the copy.
	Callback Current()
	{
		if (mMethodName == null) return mCallback;
		if (mTarget == null) return null;
		if (mCallback != null && ReferenceEquals(mCallback.Target, mTarget)) return mCallback;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m != null && m.ReturnType == typeof(void)) return mCallback = (Callback)m.CreateDelegate(typeof(Callback), mTarget);
		}
		Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
		return null;
	}

	bool Same(Callback call)
	{
		if (mTarget != null && call != null && ReferenceEquals(call.Target, mTarget)) return call.Method.Name == mMethodName;
		return mCallback == call;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list) if (d.Same(callback)) return d;
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}
