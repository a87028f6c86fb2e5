/*
 * Drives a standing character that turns toward the player's last known position, picks an
 * animation from how far away the player is, and offers its mission through MissionStarter while
 * no mission is current. Entering the near bands and mid-speed bumps each call MissionManager,
 * sharing one 5-second cooldown kept in lastSoundTime. stateChanged ties the capsule collider and
 * the spinnyBit object to the enabled state. secondaryCheck hides the character during a mission,
 * when it is far away, or when it is outside the camera's view.
 */
using UnityEngine;

public class CStartPlayer : CObject
{
    public GameObject spinnyBit;
	public int myGroup;
	private CapsuleCollider capColl;

	public override void stateChanged(bool currVal)
	{
		// The collider and spinnyBit follow the new state, so collisions and the spinning object
		// exist only while the character is enabled.
		base.stateChanged(currVal);
		capColl.enabled = currVal;

		spinnyBit.SetActive(currVal);
	}

	public override void Start()
    {
        base.Start();
        capColl = GetComponent<CapsuleCollider>();
    }

    string anim = "idle";
	private bool inSweetSpot;
	private float stateChangeTimer;

	public Material[] materialList;
	public float turnSpeed = 42f;

	public bool publiclyVisible
	{
		get
		{
			// Falls back to the enabled flag when there is no SMRenderer to ask.
			if (SMRenderer != null)
			{
				return SMRenderer.isVisible;
			}
			return _currentlyEnabled;
		}
	}

    /// <summary>
    /// Visible within 10 units (squared 100) and hidden beyond 80 units or while any mission is
    /// current. In between it is visible only when the camera looks within about 37 degrees of it
    /// (dot 0.8).
    /// </summary>
    protected override bool secondaryCheck()
	{
		if (_thisTransform == null)
		{
			return true;
		}

		if( MissionManager.currentMission != null )
		{
			return false;
		}

		Vector2 toTarget = new Vector2 ( CObject.lastPlayerX - _thisTransform.position.x, CObject.lastPlayerZ - _thisTransform.position.z );

		if( toTarget.sqrMagnitude < 100f )
		{
			return true;
		}

		float distCutoff = 80 * 80;

		if( toTarget.sqrMagnitude > distCutoff )
		{
			return false;
		}

		float directnessCutoff = 0.8f;
		float dot = Vector3.Dot ( CamEffects.currentCamera.transform.forward, (_thisTransform.position - CamEffects.currentCamera.transform.position).normalized );

		if( dot < directnessCutoff )
		{
			return false;
		}

		return true;
	}


    public MissionHandler myMission;

	// Update is called once per frame
	public override void Tick()
	{
        base.Tick();

        if (firstFrame)
        {
            firstFrame = false;
        }

		if (!StateManager.shouldThingsTick)
		{
			return;
		}

        if (MissionManager.currentMission == null)
        {
            // Re-offers this mission on every tick while no mission is current.
            MissionStarter.SetCurrent(this, myMission);
        }

		float toPlayerX = lastPlayerX - _thisTransform.position.x;
		float toPlayerZ = lastPlayerZ - _thisTransform.position.z;

		// Atan2(x, z) gives a yaw measured from +Z, which matches Unity's rotation about Y.
		float targetAngle = Mathf.Atan2(toPlayerX, toPlayerZ);

		targetAngle *= Mathf.Rad2Deg;
		targetAngle = fixAngle(targetAngle);
		float lastAngle = fixAngle(_thisTransform.localEulerAngles.y);

		float deltaAngle = targetAngle - lastAngle;
		deltaAngle = fixAngle(deltaAngle);
		// Maps the wrapped difference from ±180 to ±4. With turnSpeed 42 and a 0.02 s step, a
		// 90-degree difference turns 2 × 0.02 × 42 = 1.68 degrees this tick.
		deltaAngle /= 180;
		deltaAngle *= 4;
		transform.localEulerAngles = new UnityEngine.Vector3(
				0,
				_thisTransform.localEulerAngles.y + (deltaAngle * Time.fixedDeltaTime * turnSpeed),
				0
			);

		float dist = new Vector2(toPlayerZ, toPlayerX).magnitude;

		// With the defaults the bands are: state 0 under 1.4, 1 under 20.7, 2 under 40, otherwise
		// 3. For example, 10 units away gives state 1.
		float midDist = (_minDistance+_maxDistance)*0.5f;
		int state = 3;

		if( dist < _maxDistance )
		{
			state = 2;
		}

		if( dist < midDist )
		{
			state = 1;
		}

		if( dist < _minDistance )
		{
			state = 0;
		}

		inSweetSpot = state <= 1;

		// Greets only on the tick the player first enters bands 0–1, and only once the shared
		// sound cooldown has passed.
		if( inSweetSpot == true && lastInSweetSpot == false )
		{
			timeSinceSound = Time.time - lastSoundTime;

			if( MissionManager.currentMission == null )
			{
				if( timeSinceSound > 5 )
				{
					lastSoundTime = Time.time;
					MissionManager.notifyHello();
				}
			}
		}

		stateChangeTimer += Time.fixedDeltaTime;

		// Animations can't change during the first 0.8 s. After a change the timer is set back to
		// 0.8, so the next tick is already past the threshold.
		if( stateChangeTimer > 0.8 )
		{
			if( state != lastState )
			{
				if( state == 3 && anim != "female_Idle" )
				{
					anim = "female_Idle";
					GetComponent<Animation>().CrossFade(anim);
				}

				if( state == 2 && anim != "female_dance happy" )
				{
					anim = "female_dance happy";
					GetComponent<Animation>().CrossFade(anim);
				}

				if( state == 1 && anim != "female_ahoy!!" )
				{
					anim = "female_ahoy!!";
					GetComponent<Animation>().CrossFade(anim);
				}


				if( state == 0 && anim != "female_talk1" )
				{
					anim = "female_talk1";
					GetComponent<Animation>().CrossFade(anim);
				}


				stateChangeTimer = 0.8f;
			}
		}

		lastInSweetSpot = inSweetSpot;
		lastState = state;
	}

	float lastSoundTime;
	float timeSinceSound;
	bool lastInSweetSpot;
	int lastState = -1;
	bool firstFrame = true;

	int iaztick;

	/// <summary>
	/// Wraps an angle into (-180, 180]: 370 becomes 10, 200 becomes -160, and -30 goes to 330 and
	/// back to -30.
	/// </summary>
	private float fixAngle( float inAngle )
	{
		while( inAngle > 360 )
		{
			inAngle -= 360;
		}

		while( inAngle < 0 )
		{
			inAngle += 360;
		}

		if( inAngle > 180 )
		{
			inAngle -= 360;
		}

		return inAngle;
	}

	public bool carInside = false;
	public void OnTriggerEnter( Collider coll )
	{
		// Set only for colliders that getMCFromParent links to a motorcycle controller.
		if( Motorcycle_Controller.getMCFromParent(coll.transform) != null )
		{
			carInside = true;
		}
	}


	public void OnTriggerExit( Collider coll )
	{
		if( Motorcycle_Controller.getMCFromParent(coll.transform) != null )
		{
			carInside = false;
		}
	}

	public float _maxDistance = 40;
	public float _minDistance = 1.4f;
	public float _maxStep = 0.2f;


	public void OnCollisionEnter( Collision coll )
	{
		if( currentlyEnabled == false )
		{
			return;
		}

		// Hits above 4.4 do nothing here. Between 2 and 4.4 the damage notice shares the 5-second
		// cooldown with the greeting.
		if( coll.relativeVelocity.magnitude > 4.4f )
		{
		}
		else if( coll.relativeVelocity.magnitude > 2 )
		{
			timeSinceSound = Time.time - lastSoundTime;

			if( MissionManager.currentMission == null )
			{
				if( timeSinceSound > 5 )
				{
					lastSoundTime = Time.time;
					MissionManager.notifyDamage();
				}
			}

			if( anim != "female_fright" )
			{
				// Plays the fright clip now, then queues the current clip to resume once it
				// finishes.
				GetComponent<Animation>().CrossFadeQueued("female_fright", 0.5f, QueueMode.PlayNow);
				GetComponent<Animation>().CrossFadeQueued(anim, 0.5f, QueueMode.CompleteOthers);
			}
		}
	}
}
