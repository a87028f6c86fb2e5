/*
 * Base for pooled weapons: Start calls resetPoolable only while initialised is false, and
 * subclasses set that flag in their own reset.
 */
using UnityEngine;

public class Weapon : Poolable
{
	public AudioSource m_AudioSource;
	protected bool initialised;

	public virtual void deploy( Motorcycle_Controller inTarget, Motorcycle_Controller inLaunchedBy )
	{
	}
	public virtual void Start()
	{
		if( !initialised ) resetPoolable();
	}
	protected bool isNearPlayer()
	{
		return CObject.s_isNearPlayer( transform );
	}
}
