/*
 * A pooled weapon dropped behind the launching bike. The plain kind calls reduceVelocity on the
 * racer who hits it; the oil slick sets skid and spin-out times. launch places it on the ground
 * with a downward raycast. OnTriggerEnter applies payload to the bike that touches it and returns
 * the weapon to the pool, and Update removes it after 244 seconds otherwise. isDummy stays true
 * from each pool reset until launch, so copies that were never launched ignore contacts and time.
 */
using UnityEngine;

public class Stopper : Weapon
{
	public bool isOilSlick = false;

	private enum stateType
	{
		ready,
		placed,
		finished,
	}

	public LayerMask placementMask;
	public bool isDummy = true;
	float _startTime;
	stateType _currentState;
	public Motorcycle_Controller _launchedBy;
	public Motorcycle_Controller _currentTarget;

	/// <summary>
	/// Returns the copy to its unlaunched state with a trigger collider, ready to be launched
	/// again.
	/// </summary>
	public override void resetPoolable()
	{
		base.resetPoolable();

		initialised = true;
		isDummy = true;

		_startTime = 0;
		_currentState = stateType.ready;

		_currentTarget = null;
		_launchedBy = null;

		GetComponent<Collider>().isTrigger = true;

	}

	public override void deploy( Motorcycle_Controller inTarget, Motorcycle_Controller inLaunchedBy )
	{
		base.deploy( inTarget, inLaunchedBy );
		launch( inTarget, inLaunchedBy );
	}

	public void launch( Motorcycle_Controller inTarget, Motorcycle_Controller inLaunchedBy )
	{
		if( !initialised ) resetPoolable();

		gameObject.SetActive( true );

		isDummy = false;

		_currentTarget = inTarget;
		_currentState = stateType.placed;
		_startTime = Time.time;
		_launchedBy = inLaunchedBy;

		//now we have been initialised - we need to move ourselves to the bike
		transform.parent = null;

		// Starts one unit above the launcher's rear spawn point, so _launchedBy must have a
		// competitor with that point set.
		transform.position = _launchedBy.competitor.weapon_spawn_point_rear.transform.position + Vector3.up;

		if( isOilSlick )
		{
			RaycastHit hit;		

			// Casts from 10 units higher straight down against placementMask; if nothing is hit,
			// the weapon stays at the spawn point.
			Ray ray = new Ray( transform.position + Vector3.up * 10, Vector3.up * -1 );

			if( Physics.Raycast( ray, out hit, Mathf.Infinity, placementMask ) )
			{
				transform.position = hit.point;
				transform.forward = hit.normal;
			}
		}
		else
		{
			//flat to the ground
			transform.up = Vector3.up;
			//aligned to the player for some reason...
			transform.eulerAngles = new Vector3( 0, _launchedBy.transform.eulerAngles.y, 0 );

			RaycastHit hit;		
		
			Ray ray = new Ray( transform.position + Vector3.up * 10, Vector3.up * -1 );
			
			if( Physics.Raycast( ray, out hit, Mathf.Infinity, placementMask ) )
			{
				transform.position = hit.point;
			}
			// Only the plain kind switches to a solid collider; the slick stays a trigger.
			GetComponent<Collider>().isTrigger = false;
		}
	}

	void Update()
	{
		if( isDummy == true ) return;

		if( _currentState == stateType.placed )
		{
			float dTime = Time.time - _startTime;

			if( dTime > 244 )
			{
				Puff.makePuff( transform.position, false );
				removeThreat();
			}
		}
	}

	public void payload()
	{
		if( isOilSlick )
		{
			// AI racers get half the player's skid and spin-out times.
			_currentTarget.competitor.weaponSkidTime = _currentTarget.isAI ? 2.222f : 4.444f;
			_currentTarget.competitor.weaponSpinoutTime = _currentTarget.isAI ? 0.7f : 1.4f;
		}
		else
		{
			_currentTarget.competitor.reduceVelocity();
		}

		//The audio should only play for player or if near them
		if( isNearPlayer() )
		{
			if( isOilSlick )
			{
				_currentTarget.competitor.source_weapon.clip = SoundHandler.randomClip( SoundHandler.Sounds.weap_oil );
				_currentTarget.competitor.source_weapon.Play();
			}
			else
			{
				_currentTarget.competitor.source_weapon.clip = SoundHandler.randomClip( SoundHandler.Sounds.weap_stopsign );
				_currentTarget.competitor.source_weapon.Play();
			}
		}

		Puff.makePuffWide( _currentTarget.transform.position, _currentTarget.transform.forward );

		if( _currentTarget.isAI == false )
		{
			CamSmoothFollow.self.dropFOV();
		}
	}

	public void asplode()
	{
		_currentState = stateType.finished;
		removeThreat();
	}

	public void removeThreat()
	{
		PoolManager.unMake ( this.gameObject );
	}

	void OnTriggerEnter( Collider other )
	{
		if( isDummy == true ) return;

		if( other.gameObject != null && other.gameObject.transform.parent != null )
		{
			// Only the collider's direct parent is checked for a Motorcycle_Controller, and
			// colliders without a parent are ignored.
			Motorcycle_Controller car = other.gameObject.transform.parent.gameObject.GetComponent<Motorcycle_Controller>();
			if( car != null )
			{
				_currentTarget = car;

				if( isOilSlick )
				{
					// For slicks, contacts within 0.24 seconds of launch are ignored.
					if( Time.time > _startTime + 0.24f )
					{
						payload();
						asplode();
					}
				}
				else
				{
					payload();
					asplode();
				}
			}
		}
	}

}
