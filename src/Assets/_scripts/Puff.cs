using UnityEngine;

// A puff of smoke: a pooled effect (PoolManager pool "puff") that swells for a moment and goes back to its pool.
public class Puff : MonoBehaviour
{
	public const string POOL_NAME = "puff";

	public float lifeTime = 0.6f;
	public float growth = 1.5f;

	float timeLeft;
	Vector3 startScale;

	// skipInLiteMode: a cosmetic puff that lite mode leaves out; callers pass false for the puffs that must show
	public static void makePuff( Vector3 inPos, bool skipInLiteMode = true )
	{
		// In lite mode, only puffs made with skipInLiteMode false appear.
		if( skipInLiteMode && GameManager.liteMode ) return;
		spawn( inPos, Quaternion.identity, 1f );
	}

	// a cloud of puffs around inPos; inScale sizes the puffs and their spread
	public static void makeManyPuffs( Vector3 inPos, bool skipInLiteMode = true, float inScale = 1f )
	{
		if( skipInLiteMode && GameManager.liteMode ) return;
		for( int i = 0; i < 5; i++ )
		{
			// Five puffs are placed within ±inScale sideways and 0 to inScale upwards.
			Vector3 offset = new Vector3( Random.Range( -1f, 1f ), Random.Range( 0f, 1f ), Random.Range( -1f, 1f ) ) * inScale;
			spawn( inPos + offset, Quaternion.identity, inScale );
		}
	}

	// a row of puffs across a vehicle, side to side of its forward direction
	public static void makePuffWide( Vector3 inPos, Vector3 inForward )
	{
		// Puffs are spaced 1 unit apart, from -2 to +2, across a horizontal side direction. A
		// vertical inForward gives a zero side, so all five land on inPos.
		Vector3 side = Vector3.Cross( Vector3.up, inForward ).normalized;
		for( int i = -2; i <= 2; i++ )
		{
			spawn( inPos + side * i, Quaternion.identity, 1f );
		}
	}

	// a row of puffs along a vehicle's length, as it is put back on the road
	public static void makePuffBus( Vector3 inPos, Quaternion inRotation )
	{
		Vector3 along = inRotation * Vector3.forward;
		for( int i = -2; i <= 2; i++ )
		{
			// Puffs are spaced 1.5 units apart, from -3 to +3 along the rotation's forward
			// direction.
			spawn( inPos + along * ( i * 1.5f ), inRotation, 1.5f );
		}
	}

	static void spawn( Vector3 inPos, Quaternion inRotation, float inScale )
	{
		GameObject g = PoolManager.make( POOL_NAME );
		if( g == null ) return;

		Puff p = g.GetComponent<Puff>();
		// A pooled object made from a prefab without a Puff gets one added here.
		if( p == null ) p = g.AddComponent<Puff>();

		g.transform.position = inPos;
		g.transform.rotation = inRotation;
		// This restarts the timer on a reused puff, which would otherwise go back to its pool on
		// its first frame.
		p.begin( inScale );
	}

	void begin( float inScale )
	{
		startScale = Vector3.one * inScale;
		transform.localScale = startScale;
		timeLeft = lifeTime;
	}

	void Update()
	{
		// The timer uses scaled time, so puffs slow down with the game.
		timeLeft -= Time.deltaTime;
		float done = 1f - Mathf.Clamp01( timeLeft / lifeTime );
		// The puff grows from 1× to 1 + growth. With growth 1.5, it ends at 2.5× and is at 1.75×
		// halfway.
		transform.localScale = startScale * ( 1f + growth * done );

		if( timeLeft <= 0 )
		{
			// unMake deactivates the puff, so Update stops until it is spawned again.
			PoolManager.unMake( gameObject );
		}
	}
}
