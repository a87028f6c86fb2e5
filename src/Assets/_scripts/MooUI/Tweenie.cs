using UnityEngine;
using System;

// A value tween on its own GameObject: each frame it eases the value from start towards end at speed and hands it
// to the callback, until it reaches end. Time is unscaled, so menus still pop while the game runs slowed.
public class Tweenie : MonoBehaviour
{
	const float sprite_speed = 8f;

	Action<float> callback;
	float value;
	float target;
	float speed;
	bool destroyWhenDone;
	bool running;

	public static Tweenie makeTweenie()
	{
		return new GameObject( "Tweenie" ).AddComponent<Tweenie>();
	}

	// destroyWhenDone: the tween removes its GameObject when it has reached end (for tweens that nobody keeps);
	// inName names that GameObject
	public void tween( float start, float end, Action<float> inCallback, bool inDestroyWhenDone, float inSpeed, string inName = "Tweenie" )
	{
		gameObject.name = inName;
		value = start;
		target = end;
		callback = inCallback;
		destroyWhenDone = inDestroyWhenDone;
		speed = inSpeed;
		running = true;
	}

	// scales a sprite's GameObject (x and y) from start to end, then goes away
	public void scaleTweenSprite( float start, float end, GameObject inSprite )
	{
		tween( start, end, delegate( float inScale ) {
			if( inSprite != null )
			{
				inSprite.transform.localScale = new Vector3( inScale, inScale, inSprite.transform.localScale.z );
			}
		}, true, sprite_speed, "Tweenie:" + ( inSprite != null ? inSprite.name : "" ) );
	}

	void Update()
	{
		if( !running ) return;

		// a callback on a component that has been destroyed ends the tween
		UnityEngine.Object owner = callback != null ? callback.Target as UnityEngine.Object : null;
		// Unity's == reports a destroyed object as null while the reference is still held. A
		// static callback, or one not owned by a Unity object, has no owner and keeps running.
		if( callback == null || ( (object)owner != null && owner == null ) )
		{
			finish();
			return;
		}

		// With speed 8 at 60 fps, each frame covers about 13% of the remaining gap. The Min stops
		// a long frame from overshooting end.
		value += ( target - value ) * Mathf.Min( 1f, speed * Time.unscaledDeltaTime );
		// The ease never reaches end exactly, so it snaps within 0.001, which lets the equality
		// below end the tween.
		if( Mathf.Abs( target - value ) < 0.001f )
		{
			value = target;
		}

		callback( value );

		if( value == target )
		{
			finish();
		}
	}

	void finish()
	{
		running = false;
		// Without destroyWhenDone, the GameObject stays and can be reused by calling tween again.
		if( destroyWhenDone )
		{
			Destroy( gameObject );
		}
	}
}
