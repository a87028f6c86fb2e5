/*
 * Runs one pooled projectile from launch to explosion: deploy or launch arms it and hands it to
 * physics, and Update steers it each frame while it flies. It then explodes on contact with
 * another bike or after about 4.4 seconds, and returns itself to the pool. The isCannon flag picks
 * between two flight modes. A cannon shot gets a short fixed burst of speed and then flies under
 * physics alone. A missile matches its launcher's speed, turns toward its target and cruises at a
 * fixed speed. resetPoolable restores the idle state that launch expects.
 */
using UnityEngine;

public class Missile : Weapon
{
	new public bool isDummy = true;
	private float _startTime = 0;

	private stateType _currentState = stateType.ready;
	public bool isCannon = false;

	private Motorcycle_Controller _launchedBy;

	private Motorcycle_Controller _currentTarget;

	/// <summary>
	/// Puts the missile back in its idle state for reuse: no target, no launcher, state ready.
	/// Physics is frozen with isKinematic and the trail is off, so an idle pooled copy neither
	/// moves nor draws.
	/// </summary>
	public override void resetPoolable()
	{
		base.resetPoolable();

		isDummy = true;
		_startTime = 0;
		_currentState = stateType.ready;
		_currentTarget = null;
		_launchedBy = null;

		GetComponent<Rigidbody>().isKinematic = true;

		GetComponent<TrailRenderer>().enabled = false;

	}

	override public void deploy(Motorcycle_Controller inTarget, Motorcycle_Controller inLaunchedBy)
	{
		
		base.deploy(inTarget, inLaunchedBy);
		launch(inTarget, inLaunchedBy);
	}

	/// <summary>
	/// Arms the missile and gives it to physics. The parent is cleared so it no longer follows the
	/// launcher. Both velocities are zeroed so leftover motion from the pool cannot carry into the
	/// new flight.
	/// </summary>
	public void launch(Motorcycle_Controller inTarget, Motorcycle_Controller inLaunchedBy)
	{
		if(!initialised) resetPoolable();

		GetComponent<Renderer>().enabled = true;

		Puff.makeManyPuffs(transform.position, false, 1f);

		isDummy = false;
		_currentTarget = inTarget;
		_currentState = stateType.flying;
		_startTime = Time.time;
		_launchedBy = inLaunchedBy;

		transform.parent = null;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		GetComponent<Rigidbody>().velocity = Vector3.zero;

		GetComponent<TrailRenderer>().enabled = true;

		// face at spawn point
		if(inTarget != null)
		{
			// A cannon shot starts at the launcher's weapon spawn point and aims 2 units above the
			// target's origin. A missile keeps its current pose, and Update steers it later.
			if(isCannon)
			{
				transform.position = _launchedBy.weapon_spawn_point.transform.position;
				if(_currentTarget != null)
					transform.LookAt(_currentTarget.transform.position +  (Vector3.up * 2f) );
			}
		}
	}
	enum stateType{
		ready,
		flying,
		exploding,
		finished	
	}

	void Update()
	{
		// Time since launch drives each phase of flight. Example for a missile: up to 0.1 s it
		// matches the launcher's speed, from 0.1 s it flies at 44, from 0.5 s it homes on the
		// target, and past 4.444 s it explodes.
		if(!isDummy && _currentState == stateType.flying)
		{
			float flightTime = Time.time - _startTime;

			bool canDie = flightTime > 0.5f;
			if(isCannon)
			{
				// A cannon shot is held at a forward speed of 74 for its first 0.2 s only. After
				// that, gravity and the Rigidbody carry it.
				if(flightTime < 0.2f){
					GetComponent<Rigidbody>().velocity = transform.forward * 74f;
				}
			}
			else{
				// rotate towards target
				if(_currentTarget != null && canDie)
				{
					Quaternion rotation = Quaternion.LookRotation(_currentTarget.transform.position - transform.position);
					// Lerp with a factor of 3.4 * deltaTime turns the missile only part of the way
					// each frame. At 60 fps that is about 5.7% of the remaining angle, so it
					// curves toward the target instead of snapping.
					transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 3.4f * Time.deltaTime);
				}
				if(flightTime < 0.1f){
					GetComponent<Rigidbody>().velocity = transform.forward * (_launchedBy.body.velocity.magnitude );
				}else{
					GetComponent<Rigidbody>().velocity = transform.forward * (44f );
				}
				// force up
				GetComponent<Rigidbody>().AddForce(Vector3.up, ForceMode.Acceleration);

			}

			// A timeout explosion passes true, so the target gets no slowdown, spin-out or sound,
			// only a puff where the missile is.
			if(flightTime > 4.444f)
			{
				asplode(true);
				Puff.makePuff(transform.position, false);
			}
		}
	}

	/// <summary>
	/// Takes the missile out of play and, unless ignoreTarget is set, hits the current target. The
	/// hit reduces its velocity, makes a wide puff and sets a 1.4 s spin-out. The cannon sound
	/// plays only when isNearPlayer is true. isDummy is set first so Update and OnTriggerEnter
	/// ignore the missile from here on.
	/// </summary>
	public void asplode(bool ignoreTarget = false)
	{
		isDummy = true;

		if(_currentState == stateType.flying)
			_currentState = stateType.exploding;

		_currentState = stateType.finished;
		
		if(_currentTarget != null && !ignoreTarget)
		{
			_currentTarget.competitor.reduceVelocity();

			Puff.makePuffWide(_currentTarget.transform.position, _currentTarget.transform.forward);
			
			_currentTarget.competitor.weaponSpinoutTime = 1.4f;
			if(isNearPlayer()){
				_currentTarget.competitor.source_weapon.clip = SoundHandler.randomClip(SoundHandler.Sounds.weap_cannon);
				_currentTarget.competitor.source_weapon.Play();

			}
		}

		removeThreat();
	}

	public void removeThreat()
	{
		PoolManager.unMake(this.gameObject);
	}

	void OnTriggerEnter(Collider other)
	{
		// Only an armed missile with a target reacts to contact. The Motorcycle_Controller is
		// looked up on the collider's parent, and the launcher's own bike is ignored.
		if(!isDummy && _currentTarget != null && other.gameObject != null)
		{
			if(other.gameObject.transform.parent != null)
			{
				Motorcycle_Controller MC = other.gameObject.transform.parent.gameObject.GetComponent<Motorcycle_Controller>();
				if(MC != null && MC != _launchedBy)
				{
					// The target becomes whatever bike was hit. If that bike has no competitor,
					// the target is set to null, so asplode does no target effects.
					_currentTarget = MC.competitor != null ? MC : null;
					asplode();
				}
			}
		}
	}
}
