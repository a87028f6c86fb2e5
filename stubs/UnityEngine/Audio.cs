// Stand-in for Unity's sound (AudioSource, AudioClip): no sound is made; a source records the clips it plays and
// plays for the clip's length in real time, as the game's code reads it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AudioClip : Object
	{
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }

		/// <summary>A clip of lengthSamples at frequency (the host makes its placeholder sounds this way).</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			// Unity throws for a length, channel count or frequency below 1; this stub accepts
			// them.
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public partial class AudioSource : Behaviour
	{
		bool playing, paused;
		float startedAt, pausedAt, delayUntil;

		readonly List<AudioClip> played = new List<AudioClip>();

		/// <summary>Every clip that Play, PlayDelayed and PlayOneShot started, in order (the host and tests read it).</summary>
		public IReadOnlyList<AudioClip> Played { get { return played; } }

		[field: SerializeField] public AudioClip clip { get; set; }
		public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
		[SerializeField] float vol = 1f;
		[field: SerializeField] public float pitch { get; set; } = 1f;
		[field: SerializeField] public bool loop { get; set; }
		[field: SerializeField] public bool playOnAwake { get; set; } = true;

		float Now { get { return Time.unscaledTime; } }
		float Elapsed { get { return Math.Max(0f, ((paused ? pausedAt : Now) - startedAt) * Math.Abs(pitch)); } }
		// True from Play until Stop or Pause, or until a clip that does not loop has run its length.
		public bool isPlaying
		{
			get
			{
				if (!playing || paused || clip == null) return false;
				if (Now < delayUntil) return true;
				if (!loop && Elapsed > clip.length) playing = false;
				return playing;
			}
		}

		bool CanPlay(AudioClip c)
		{
			if (c == null) return false;
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return false; }
			return true;
		}
		public void Play()
		{
			if (!CanPlay(clip)) return;
			playing = true; paused = false;
			startedAt = delayUntil = Now;
			played.Add(clip);
		}
		public void PlayDelayed(float delay)
		{
			if (!CanPlay(clip)) return;
			playing = true; paused = false;
			delayUntil = Now + delay;
			startedAt = delayUntil;
			played.Add(clip);
		}
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		/// <summary>
		/// Unity logs an error for a null clip; here it is skipped silently.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (CanPlay(clip)) played.Add(clip); }
		public void Stop() { playing = paused = false; }
		public void Pause() { if (playing && !paused) { paused = true; pausedAt = Now; } }

		void OnEnable() { if (playOnAwake && clip != null) Play(); }
		void OnDisable() { Stop(); }
	}
}
