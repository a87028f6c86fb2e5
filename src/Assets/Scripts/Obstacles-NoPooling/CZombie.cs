/*
 * Runs a zombie that stands on the ground, turns toward the player, walks at them inside a
 * distance band, and attacks when close or blocked. Three WheelColliders act as probes: wheel_down
 * finds the ground underneath, wheel_proj checks that the ground ahead is within _maxStep, and
 * wheel_forwards reports an object in front, which becomes bangObject and is hit on a timer. Hard
 * collisions are passed to the linked Collectable, while setKnockout strips the physics and probes
 * and disables the component. stateChanged shows or hides the GameObject. When it is shown again
 * more than 4 seconds after a knockout, it respawns through the Collectable or hides its renderer.
 */
using System;
using UnityEngine;


public class CZombie : CObject
{

	// Use this for initialization
	public override void Start()
	{
		base.Start();

		SkinnedMeshRenderer skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();

		if( skinnedMesh != null )
		{
			// The int overload of Range excludes the top, so random picks skip the last two
			// materials, which groups 1 and 3 use. With 5 materials, other groups get 0–2, group 1
			// gets 3 and group 3 gets 4, and both of those groups are scaled by 1.8.
			int targetID = UnityEngine.Random.Range(0,materialList.Length-2);

			if( myGroup == 1 )
			{
				targetID = 3;
				transform.localScale = Vector3.one * 1.8f;
			}

			if (myGroup == 3)
			{
				targetID = 4;
				transform.localScale = Vector3.one * 1.8f;
            }

			skinnedMesh.sharedMaterial = materialList[targetID];
		}
	}

	public void setKnockout( bool doAnimation = false )
	{
		// The animated path snaps to the last known ground spot. The other path raycasts down and
		// tilts to the ground normal with a random yaw. Both record KOTime, which stateChanged
		// uses for its 4-second check.
		if( doAnimation )
		{
			_thisTransform.position = idealGroundPosition;
			GetComponent<Animation>().Play("Hit_Win");
			name += "_knockingout";
			knockingOut = true;

			KOTime = Time.time;
		}
		else
		{
			placeOnGround(true);

			if( GetComponent<Animation>() != null)
			{
				GetComponent<Animation>().CrossFade("Hit_Win", 0.5f );
			}

			name += "_knockedout";
			isKnockedOut = true;

			KOTime = Time.time;
		}

		if( GetComponent< Collider >() )
		{
			GetComponent<Collider>().isTrigger = true;
		}

		if(wheel_down)
		{
			Destroy(wheel_down);
		}
		if(wheel_proj)
		{
			Destroy(wheel_proj);
		}
		if(wheel_forwards)
		{
			Destroy(wheel_forwards);
		}

		if(wheel_down)
		{
			Destroy(wheel_down.gameObject);
		}
		if(wheel_proj)
		{
			Destroy(wheel_proj.gameObject);
		}
		if(wheel_forwards)
		{
			Destroy(wheel_forwards.gameObject);
		}

		// Removing the collider and body and disabling the component ends further collisions and
		// physics for this zombie.
		Destroy(GetComponent<Collider>());
		Destroy(GetComponent<Rigidbody>());
		enabled = false;



	}

	public void placeOnGround( bool doNormals = false )
	{
		// Raycasts down up to 24 units, starting scanHeight above the origin (1 unit until the
		// first Tick, 0.4 after), against the bases, ground_terrain and Default layers. Nothing
		// moves if nothing is hit.
		int wheelLayerMask = (
			(1 << LayerMask.NameToLayer("bases")) |
			(1 << LayerMask.NameToLayer("ground_terrain")) |
			(1 << LayerMask.NameToLayer("Default"))
			);
		
		RaycastHit hit;
		hit = new RaycastHit();
		Ray ray = new Ray( transform.position + scanHeight, Vector3.down );
		
		if( Physics.Raycast( ray, out hit, 24, wheelLayerMask ) )
		{
			transform.position = hit.point;

			if( doNormals )
			{
				transform.up = hit.normal;
				// The int overload of Range gives a whole-degree yaw from -40 to 39.
				transform.localEulerAngles += Vector3.up * UnityEngine.Random.Range(-40,40);
			}
		}
	}
	string anim = "idle";
	private Vector3 scanHeight = Vector3.up;

	/// <summary>
	/// Same rule as the start character, minus the mission check: visible inside 10 units, hidden
	/// past 80, and in between only within about 37 degrees of the camera's forward.
	/// </summary>
	protected override bool secondaryCheck()
	{
		if (_thisTransform == null )
		{
			return true;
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

	public override void stateChanged( bool currVal )
	{
		base.stateChanged( currVal );

		// Turning off deactivates the whole GameObject as well as this component.
		enabled = currVal;
		this.gameObject.SetActive( currVal );

		if( currVal == true )
		{
			if( knockingOut || isKnockedOut )
			{
				// A KOTime above -1 means a knockout was recorded. After 4 seconds the zombie
				// respawns through the Collectable; without one, its renderer is hidden and, if
				// there is no body, this component is destroyed. Re-shows before that replay
				// Last_Frame.
				if( KOTime > -1 && (Time.time > KOTime + 4) )
				{
					if( triggerObject != null )
					{
						triggerObject.despawnRespawn( false );
					}
					else
					{
						GetComponent<Renderer>().enabled = false;

						if (_body == null)
						{
							Destroy(this);
							return;
						}
					}
				}
				else
				{
					if( GetComponent<Animation>() )
					{
						GetComponent<Animation>().Play("Last_Frame");
					}
				}
			}
		}
	}

	private bool isWalking;
	private bool lastWalking;

	private bool isAttacking;
	private bool lastAttacking;

	private bool bangingShit;
	public Collectable triggerObject;

	public GameObject bangObject;
	public float _maxDistance = 1600;
	public float _minDistance = 1.96f;
	public float _maxStep = 0.2f;

	public float _walkSpeed = 2;

	float groundTimer;
	float lastGroundY = -1;
	bool onGround;

	bool inSweetSpot;
	bool inAttackSpot;

	float stateChangeTimer;

	public bool knockingOut;
	public bool isKnockedOut;
	public int myGroup;

	public float applyForceTimer = 0.5f;
	public float applyForceMax = 1.16f;

	public Material[] materialList;

	public WheelCollider wheel_down;
	public WheelCollider wheel_proj;
	public WheelCollider wheel_forwards;
	public float turnSpeed = 42f;

	public Vector3 bangPoint = Vector3.zero;
	bool firstFrame = true;

	public Vector3 idealGroundPosition = Vector3.zero;
	bool gotIdealGroundPosition = false;
	float scanDistance = 0.2f;
    private float KOTime = -1;

	// Update is called once per frame
	public override void Tick()
	{
		base.Tick();

		// The first tick snaps to the ground using the initial 1-unit scan height.
		if (firstFrame == true)
		{
			firstFrame = false;
			placeOnGround();
		}

		// Knocked-out zombies, and any zombie while there is no player car, skip all movement.
		if (knockingOut || isKnockedOut || Motorcycle_Controller.playerCar == null)
		{
			return;
		}

		scanHeight = Vector3.up*0.4f;

		// Per-tick damping keeps 94% of velocity but only 10% of angular velocity, so spinning
		// stops almost at once.
		if (_body.isKinematic == false)
		{
			_body.velocity *= 0.94f;
			_body.angularVelocity *= 0.1f;
		}

		float toPlayerX = lastPlayerX - _body.position.x;
		float toPlayerZ = lastPlayerZ - _body.position.z;

		float targetAngle = Mathf.Atan2(toPlayerX, toPlayerZ);

		targetAngle *= Mathf.Rad2Deg;
		targetAngle = fixAngle( targetAngle );
		float lastAngle = fixAngle( _thisTransform.localEulerAngles.y );

		float deltaAngle = targetAngle - lastAngle;
		deltaAngle = fixAngle( deltaAngle );
		deltaAngle /= 180;
		// With turnSpeed 42 and a 0.02 s step, a 90-degree difference turns 90 / 180 × 4 × 0.02 ×
		// 42 = 1.68 degrees this tick.
		deltaAngle *= 4;
		transform.localEulerAngles = new Vector3(
				0,
				_thisTransform.localEulerAngles.y + (deltaAngle * Time.fixedDeltaTime * turnSpeed),
				0
			);

		WheelHit hit;
		hit = new WheelHit();


		groundTimer += Time.fixedDeltaTime;

		// Ground is sampled every 0.2 s. Without wheel_down contact the zombie drops by scanHeight
		// (0.4), about 2 units per second, and falling below y -4 returns it to its start
		// position.
		if( groundTimer > 0.2f )
		{
			groundTimer = 0;
			lastGroundY = -1;

			if( wheel_down.isGrounded )
			{
				onGround = true;
				wheel_down.GetGroundHit( out hit );
				lastGroundY = hit.point.y;
			}
			else
			{
				onGround = false;
				_thisTransform.position -= scanHeight;
				if (_thisTransform.position.y < -4)
				{
					_thisTransform.position = _startPos;
				}
			}
		}

		// idealGroundPosition keeps the last grounded spot at ground height. Before any grounding
		// it just follows the current position.
		if (onGround)
		{
			gotIdealGroundPosition = true;
			idealGroundPosition = new Vector3( _thisTransform.position.x, lastGroundY, _thisTransform.position.z );
		}
		else if( gotIdealGroundPosition == false )
		{
			idealGroundPosition = _thisTransform.position;
		}

		bool canGoForwards = false;
		bool atEdge = false;

		if ( onGround )
		{
			float targetY = lastGroundY;

			float ourY = _body.position.y;

			// Eases height toward the ground by 2 × fixedDeltaTime of the gap each tick, for
			// example 4% with a 0.02 s step.
			ourY = ourY + (targetY - ourY)  * Time.fixedDeltaTime * (2f);

			_body.MovePosition( new Vector3(
					_body.position.x,
					ourY,
					_body.position.z
					) );


			inSweetSpot = false;
			inAttackSpot = false;

			// This is a squared distance, so the defaults 1.96 and 1600 mean 1.4 and 40 units.
			float distance = toPlayerZ*toPlayerZ + toPlayerX*toPlayerX;

			if ( distance > _minDistance && distance < _maxDistance )
			{
				inSweetSpot = true;
			}

			if ( distance <= _minDistance )
			{
				inAttackSpot = true;
			}
			
			if ( inSweetSpot || inAttackSpot )
			{
				// wheel_proj is on only while the player is in range. Walking is allowed only if
				// the ground it hits is within _maxStep of the ground below.
				wheel_proj.enabled = true;

				if ( wheel_proj.isGrounded )
				{
					wheel_proj.GetGroundHit( out hit );
					
					float projGroundY = hit.point.y;

					if ( Mathf.Abs( projGroundY - lastGroundY ) < _maxStep )
					{
						canGoForwards = true;
					}
				}

				// Any ground hit on wheel_forwards counts as an object in front to attack.
				if( wheel_forwards.isGrounded )
				{
					wheel_forwards.GetGroundHit( out hit );

					bangingShit = true;

					bangObject = hit.collider.gameObject;
					bangPoint = hit.point;
				}
				else
				{
					bangingShit = false;
					bangObject = null;
					bangPoint = Vector3.zero;
				}
			}
			else
			{
				bangingShit = false;
				bangObject = null;
				bangPoint = Vector3.zero;

				canGoForwards = false;



				wheel_proj.enabled = false;
			}

			Vector3 scanPosition = _body.position + (transform.forward * scanDistance);

			float posX = scanPosition.x;
			float posZ = scanPosition.z;

			// atEdge is true when a point 0.2 units ahead lies within 1 unit of any inherited
			// bound.
			atEdge = ( Mathf.Abs( posX - lowBoundX ) < 1 ||
			          Mathf.Abs( posX - highBoundX ) < 1 ||
			          Mathf.Abs( posZ - lowBoundY ) < 1 ||
			          Mathf.Abs( posZ - highBoundY ) < 1 );
		}

		//walk near player - animate
		isWalking = onGround && inSweetSpot && canGoForwards && !atEdge && !bangingShit;
		// Attacking overrides walking. Being in range with walkable ground but at an edge or
		// blocked also counts as attacking.
		isAttacking = onGround && (inAttackSpot||bangingShit);

		if ( onGround && inSweetSpot && canGoForwards )
		{
			if( atEdge || bangingShit == true )
			{
				isAttacking = true;
			}
		}

		if (isAttacking)
		{
			isWalking = false;
		}

		if ( isWalking )
		{
			// Moves the body position directly: 2 × 0.02 = 0.04 units per tick with the defaults.
			_body.position += transform.forward * _walkSpeed * Time.fixedDeltaTime;
		}


		stateChangeTimer += Time.fixedDeltaTime;

		// Animation changes need 0.8 s since the last change. The last-flag values are stored only
		// once the timer has passed, so a flip during the wait is still seen afterward.
		if( stateChangeTimer > 0.8 )
		{
			if (lastWalking != isWalking || isAttacking != lastAttacking)
			{
				stateChangeTimer = 0;
				if (isWalking == true && anim != "Walk" && anim != "Shamble")
				{
					// Walk and Shamble are picked with even odds, and so are Attack01 and Attack02
					// below.
					float valueRand = UnityEngine.Random.value;
					
					if (valueRand > 0.5f)
					{
						anim = "Walk";
					}
					else
					{
						anim = "Shamble";
					}
					
					GetComponent<Animation>().CrossFade(anim);
				}

				if (isWalking == false)
				{
					if (isAttacking == true)
					{
						if (anim != "Attack01" && anim != "Attack02")
						{
							float valueRand = UnityEngine.Random.value;

							if (valueRand > 0.5f)
							{
								anim = "Attack01";
							}
							else
							{
								anim = "Attack02";
							}

							GetComponent<Animation>().CrossFade(anim);
						}
					}
					else if (anim != "Idle")
					{
						anim = "Idle";
						GetComponent<Animation>().CrossFade("Idle", 1);
					}
				}
			}

			lastWalking = isWalking;
			lastAttacking = isAttacking;
		}


		if (isAttacking)
		{
			// applyForceTimer starts at 0.5, so the first hit lands after about 0.66 s of
			// attacking and later ones every 1.16 s.
			applyForceTimer += Time.fixedDeltaTime;

			if( applyForceTimer > applyForceMax )
			{
				applyForceTimer = 0;

				if (bangObject != null)
				{
					GetComponent<AudioSource>().Play();
					var fence = bangObject.GetComponent<FenceCollider>();

					if (fence != null)
					{
						// Fences are hit through their own collision handler with a null
						// collision. They are then pushed with force 50 at the contact point if
						// their body is non-kinematic.
						fence.OnCollisionEnter(null);


						if (fence != null && fence.GetComponent<Rigidbody>() != null && fence.GetComponent<Rigidbody>().isKinematic == false)
						{
							fence.GetComponent<Rigidbody>().AddForceAtPosition(transform.forward * 50, bangPoint);
						}
					}

					var mc = Motorcycle_Controller.getMCFromParent(bangObject.transform);

					if (mc != null)
					{
						// The motorcycle push uses the contact point jittered by up to 0.1
						// sideways and -0.1 to 0.48 vertically, and a slightly jittered forward
						// direction scaled by 10000.
						Vector3 realPoint = bangPoint + new Vector3(
							UnityEngine.Random.Range(-0.1f, 0.1f),
							UnityEngine.Random.Range(-0.1f, 0.48f),
							UnityEngine.Random.Range(-0.1f, 0.1f)
						);
						
						Vector3 realForward = transform.forward + new Vector3(
							UnityEngine.Random.Range(-0.04f, 0.04f),
							UnityEngine.Random.Range(-0.04f, 0.04f),
							UnityEngine.Random.Range(-0.04f, 0.04f)
						);

						Debug.LogError("TODO: manually apply damage!");

						if (mc.GetComponent<Rigidbody>())
						{
							mc.GetComponent<Rigidbody>().AddForceAtPosition(realForward * 10000, realPoint);
						}
					}
				}
			}
		}
	}

	public void OnCollisionEnter( Collision coll )
	{
		if( isKnockedOut || knockingOut )
		{
			return;
		}

		if( currentlyEnabled == false )
		{
			return;
		}

		// Impacts above 4.4 are handed to the Collectable as a trigger. Impacts between 2 and 4.4
		// play Hit_Light and then resume the current clip.
		if( coll.relativeVelocity.magnitude > 4.4f )
		{
			xOnTriggerEnter( coll.collider );
		}
		else if( coll.relativeVelocity.magnitude > 2 )
		{
			if( anim != "Hit_Light" )
			{
				GetComponent<Animation>().CrossFadeQueued("Hit_Light", 0.5f, QueueMode.PlayNow);
				GetComponent<Animation>().CrossFadeQueued(anim, 0.5f, QueueMode.CompleteOthers);
			}
		}
	}

	public void xOnTriggerEnter( Collider coll )
	{
		if( currentlyEnabled == false )
		{
			return;
		}

		if( isKnockedOut || knockingOut )
		{
			return;
		}

		// Forwards only while the Collectable has not been collected.
		if( triggerObject != null && triggerObject.alreadyCollected == false )
		{
			triggerObject.OnTriggerEnter( coll );
		}
	}

	/// <summary>
	/// Wraps an angle into (-180, 180]: 370 becomes 10, 200 becomes -160, and -30 comes back as
	/// -30.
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
}
