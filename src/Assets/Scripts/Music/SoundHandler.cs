using UnityEngine;

// The game's sound effects: the scene's SoundHandler holds the clips of each sound and an AudioSource to play them on.
public class SoundHandler : MonoBehaviour
{
	public enum Sounds
	{
		clip_nos,
		clip_morenos,
		clip_smash,
		clip_happyup,
		clip_countdown_321,
		clip_countdown_go,
		popcone,
		woo,
		letsgo,
		thanks,
		police_thanks,
		toobad,
		police_doitnow,
		weap_rocket,
		weap_missile,
		weap_cannon,
		weap_oil,
		weap_stopsign,
	}

	[System.Serializable]
	public class SoundClips
	{
		public Sounds sound;
		public AudioClip[] clips;
	}

	public SoundClips[] sounds;
	public AudioSource source;

	static SoundHandler self;

	void Awake()
	{
		self = this;
		if( source == null )
		{
			source = GetComponent<AudioSource>();
		}
		if( source == null )
		{
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.loop = false;
		}
	}

	// the clips of a sound; a sound that has none set answers one empty slot (no clip), as an unfilled inspector array would
	public static AudioClip[] getClip( Sounds inSound )
	{
		if( self != null && self.sounds != null )
		{
			foreach( SoundClips s in self.sounds )
			{
				if( s != null && s.sound == inSound && s.clips != null && s.clips.Length > 0 )
				{
					return s.clips;
				}
			}
		}
		return new AudioClip[1];
	}

	public static AudioClip randomClip( Sounds inSound )
	{
		AudioClip[] clips = getClip( inSound );
		return clips[Random.Range( 0, clips.Length )];
	}

	public static void playClip( Sounds inSound )
	{
		if( self == null || self.source == null ) return;

		AudioClip clip = randomClip( inSound );
		if( clip != null )
		{
			self.source.PlayOneShot( clip );
		}
	}
}
