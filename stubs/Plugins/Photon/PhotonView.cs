// Stand-in for Photon PUN classic's PhotonView, Photon.MonoBehaviour, PhotonStream, PhotonMessageInfo and PunRPC: RPCs to all run locally, streams are lists read in order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView pvCache;
		public PhotonView photonView
		{
			get
			{
				if (pvCache == null) pvCache = GetComponent<PhotonView>();
				return pvCache;
			}
		}
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : Photon.MonoBehaviour
{
	[SerializeField] int viewIdField;
	public int ownerId;
	/// <summary>The components whose OnPhotonSerializeView writes and reads this view's state, as the inspector lists them; when empty, every script on the object that has it.</summary>
	public List<Component> ObservedComponents = new List<Component>();
	internal int instantiationId;

	public int viewID
	{
		get { return viewIdField; }
		set { ownerId = value / PhotonNetwork.MAX_VIEW_IDS; viewIdField = value; }
	}
	public PhotonPlayer owner { get { return PhotonNetwork.FindPlayer(ownerId); } }
	public bool isMine
	{
		get
		{
			if (ownerId == PhotonNetwork.player.ID) return true;
			bool ownerActive = ownerId != 0 && PhotonNetwork.FindPlayer(ownerId) != null;
			return !ownerActive && PhotonNetwork.isMasterClient;
		}
	}

	/// <summary>The stream that OnPhotonSerializeView last wrote for this view (each sendRateOnSerialize tick while others are in the room, or Write).</summary>
	public PhotonStream lastWritten { get; private set; }

	/// <summary>Calls OnPhotonSerializeView on the observed components with a writing stream, as PUN does for views that are mine; keeps it in lastWritten.</summary>
	public PhotonStream Write()
	{
		PhotonStream stream = new PhotonStream(true, null);
		Serialize(stream, new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.ServerTimestamp, this));
		lastWritten = stream;
		return stream;
	}

	/// <summary>Delivers values to this view as if received from its owner: OnPhotonSerializeView on the observed components with a reading stream (held while isMessageQueueRunning is false).</summary>
	public void Deliver(params object[] values)
	{
		PhotonStream stream = new PhotonStream(false, values);
		PhotonNetwork.Incoming(() => { if (this != null) Serialize(stream, new PhotonMessageInfo(owner, PhotonNetwork.ServerTimestamp, this)); });
	}

	void Serialize(PhotonStream stream, PhotonMessageInfo info)
	{
		string name = PhotonNetworkingMessage.OnPhotonSerializeView.ToString();
		IEnumerable<Component> observed = ObservedComponents.Any(c => c != null) ? ObservedComponents.Where(c => c != null)
			: GetComponents<UnityEngine.MonoBehaviour>().Where(c => Serializer(c, name) != null).Cast<Component>();
		foreach (Component c in observed.ToList())
		{
			MethodInfo m = Serializer(c, name);
			if (m == null) continue;
			try { m.Invoke(c, new object[] { stream, info }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}
	static MethodInfo Serializer(Component c, string name)
	{
		return PhotonNetwork.FindMethod(c.GetType(), name, m =>
		{
			ParameterInfo[] ps = m.GetParameters();
			return ps.Length == 2 && ps[0].ParameterType == typeof(PhotonStream) && ps[1].ParameterType == typeof(PhotonMessageInfo);
		});
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		object[] args = parameters ?? new object[0];
		if (!PhotonNetwork.connected) { Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return; }
		if (PhotonNetwork.room == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
		bool toMaster = target == PhotonTargets.MasterClient;
		bool local = !toMaster && target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered || toMaster && PhotonNetwork.isMasterClient;
		// PUN sends the call over the network to these players, and buffers it for later joiners
		// on the buffered targets; this stub only logs their names. The local call also runs at
		// once here for targets that PUN routes through the server first.
		PhotonPlayer[] remote = toMaster ? PhotonNetwork.otherPlayers.Where(p => p.isMasterClient).ToArray() : PhotonNetwork.otherPlayers;
		if (remote.Length > 0) Debug.Log("RPC " + methodName + " of " + this + " sent to " + string.Join(", ", remote.Select(p => p.ToString())));
		if (local) ExecuteRpc(methodName, args, PhotonNetwork.player);
	}

	void ExecuteRpc(string methodName, object[] args, PhotonPlayer sender)
	{
		PhotonMessageInfo info = new PhotonMessageInfo(sender, PhotonNetwork.ServerTimestamp, this);
		bool named = false, called = false;
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			object[] callArgs = null;
			MethodInfo m = PhotonNetwork.FindMethod(mb.GetType(), methodName, c =>
			{
				if (!c.IsDefined(typeof(PunRPC), true)) return false;
				named = true;
				callArgs = Arguments(c.GetParameters(), args, info);
				return callArgs != null;
			});
			if (m == null) continue;
			called = true;
			object result;
			try { result = m.Invoke(mb, callArgs); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); continue; }
			if (result is IEnumerator routine) mb.StartCoroutine(routine);
		}
		if (called) return;
		string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
		if (!named) Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
		else Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + types);
	}
	static object[] Arguments(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
	{
		if (ps.Length == 1 && ps[0].ParameterType == typeof(object[])) return new object[] { args };
		bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != args.Length && !withInfo) return null;
		for (int i = 0; i < args.Length; i++)
		{
			Type t = ps[i].ParameterType;
			if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return null;
		}
		return withInfo ? args.Concat(new object[] { info }).ToArray() : args;
	}

	void OnDestroy() { PhotonNetwork.ViewDestroyed(this); }

	public override string ToString()
	{
		return "View " + viewID + " on " + (gameObject != null ? gameObject.name : "GO==null") + (ownerId == 0 ? " (scene)" : "");
	}
}

public class PhotonStream
{
	readonly bool write;
	readonly List<object> data;
	int currentItem;

	public PhotonStream(bool write, object[] incomingData)
	{
		this.write = write;
		data = incomingData == null ? new List<object>() : new List<object>(incomingData);
	}

	public bool isWriting { get { return write; } }
	public bool isReading { get { return !write; } }
	public int Count { get { return data.Count; } }

	public void SendNext(object obj)
	{
		if (!write) { Debug.LogError("Error: you cannot write/send to a stream that's isReading!"); return; }
		data.Add(obj);
	}
	public object ReceiveNext()
	{
		if (write) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
		object obj = data[currentItem];
		currentItem++;
		return obj;
	}
	public object[] ToArray() { return data.ToArray(); }
}

public struct PhotonMessageInfo
{
	readonly int timeInt;
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
	{
		sender = player;
		timeInt = timestamp;
		photonView = view;
	}

	public double timestamp { get { return (uint)timeInt / 1000.0; } }
}
