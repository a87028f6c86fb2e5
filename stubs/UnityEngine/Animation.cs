// Stand-in for Unity's legacy animation (Animation, AnimationState, AnimationClip): nothing moves; an Animation
// records the clips it plays and runs each for its length in game time, as the game's code reads it back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public partial class AnimationClip : Object
	{
		[field: SerializeField] public float length { get; set; }
		[field: SerializeField] public WrapMode wrapMode { get; set; }
	}

	public partial class AnimationState
	{
		internal float startedAt;
		internal bool playing;
		internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float length { get { return clip == null ? 0f : clip.length; } }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public bool enabled { get { return playing; } set { if (value && !playing) startedAt = Time.time; playing = value; } }
		public float time
		{
			get { return playing ? (Time.time - startedAt) * speed : 0f; }
			set { startedAt = Time.time - (speed == 0f ? 0f : value / speed); }
		}
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		// A clip that does not loop stops when it has run its length.
		internal bool Running(WrapMode animationWrap)
		{
			if (!playing) return false;
			WrapMode w = wrapMode != WrapMode.Default ? wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : animationWrap;
			bool loops = w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
			if (!loops && speed != 0f && Math.Abs(time) >= length) playing = false;
			return playing;
		}
	}

	public partial class Animation : Behaviour
	{
		[SerializeField] List<AnimationClip> clipList = new List<AnimationClip>();
		[SerializeField] List<string> clipNames = new List<string>();
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		readonly List<string> queued = new List<string>();

		readonly List<string> played = new List<string>();

		/// <summary>Every clip name that Play, CrossFade and the queue started, in order (the host and tests read it).</summary>
		public IReadOnlyList<string> Played { get { RunQueue(); return played; } }

		[field: SerializeField] public AnimationClip clip { get; set; }
		[field: SerializeField] public bool playAutomatically { get; set; } = true;
		[field: SerializeField] public WrapMode wrapMode { get; set; }

		Dictionary<string, AnimationState> States
		{
			get
			{
				for (int i = 0; i < clipNames.Count; i++)
					if (!states.ContainsKey(clipNames[i])) states[clipNames[i]] = new AnimationState(clipList[i], clipNames[i]);
				return states;
			}
		}
		public AnimationState this[string name] { get { RunQueue(); return State(name); } }
		AnimationState State(string name) { return States.TryGetValue(name, out AnimationState s) ? s : null; }
		public void AddClip(AnimationClip clip, string newName)
		{
			int i = clipNames.IndexOf(newName);
			if (i >= 0) { clipList[i] = clip; states.Remove(newName); }
			else { clipNames.Add(newName); clipList.Add(clip); }
		}

		/// <summary>
		/// Unity advances queued clips every frame. This stub starts the next one only when Played,
		/// isPlaying, the indexer or CrossFadeQueued reads the queue, and times it from that
		/// moment.
		/// </summary>
		void RunQueue()
		{
			if (queued.Count == 0 || States.Values.Any(s => s.Running(wrapMode))) return;
			string next = queued[0];
			queued.RemoveAt(0);
			Begin(States[next]);
		}
		/// <summary>
		/// Unity's PlayMode.StopSameLayer stops only animations on the same layer; this stub
		/// ignores mode and layers and stops every state.
		/// </summary>
		void Begin(AnimationState s)
		{
			foreach (AnimationState other in States.Values) other.playing = false;
			s.playing = true;
			s.startedAt = Time.time;
			played.Add(s.name);
		}
		AnimationState Find(string name)
		{
			AnimationState s = State(name);
			if (s == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + name + "' or call this function only for existing animations.");
			return s;
		}

		public bool isPlaying { get { RunQueue(); return States.Values.Any(s => s.Running(wrapMode)); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.Running(wrapMode); }

		public bool Play()
		{
			if (clip == null) return false;
			if (!clipNames.Contains(clip.name)) AddClip(clip, clip.name);
			return Play(clip.name);
		}
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = Find(animation);
			if (s == null) return false;
			queued.Clear();
			Begin(s);
			return true;
		}
		public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }
		/// <summary>
		/// fadeLength is ignored here: the target plays at once and the others stop outright, where
		/// Unity blends their weights over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState s = Find(animation);
			if (s == null) return;
			queued.Clear();
			if (!s.Running(wrapMode)) Begin(s);
			else foreach (AnimationState other in States.Values) if (other != s) other.playing = false;
		}
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return CrossFadeQueued(animation, fadeLength, queue, PlayMode.StopSameLayer); }
		/// <summary>
		/// Unity returns a newly created duplicate state for a queued clip; this stub returns the
		/// clip's one shared state.
		/// </summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode)
		{
			AnimationState s = Find(animation);
			if (s == null) return null;
			if (queue == QueueMode.PlayNow) { queued.Clear(); Begin(s); }
			else { queued.Add(animation); RunQueue(); }
			return s;
		}
		public void Stop() { queued.Clear(); foreach (AnimationState s in States.Values) s.playing = false; }
		public void Stop(string name) { AnimationState s = State(name); if (s != null) s.playing = false; }

		void OnEnable() { if (playAutomatically && clip != null && !isPlaying) Play(); }
		void OnDisable() { Stop(); }
	}
}
