/*
 * Drives one AI vehicle on each physics step. It checks whether the vehicle stands on the
 * navigation mesh and picks a destination: a mission chase waypoint, an override target, or a
 * traffic waypoint chosen by group and index. It then computes a NavMesh path and takes the next
 * two path corners as steering points. FixedUpdate turns those points into wanted speed, steering,
 * brake and handbrake, adjusts them for nearby vehicles gathered from trigger contacts, and
 * reverses or recovers the vehicle when it stops moving. It passes the clamped values to the
 * Motorcycle_Controller. Setting updateReason to any value other than dontupdate acts as a
 * request: the next on-mesh step picks a new destination and clears the request.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using EVP;

public class AIHandler : MonoBehaviour
{

	/// <summary>
	/// Shared by all instances: while true, the path methods return at once, so every AI vehicle
	/// keeps its current points.
	/// </summary>
	public static bool disableEverything = false;

	/// <summary>
	/// Absolute local forward (z) distances from the vehicle to point1 and to the destination,
	/// refreshed by getPathPoints.
	/// </summary>
	public float vDistanceToNextPoint = 0f;
	public float vDistanceToDestination = 0f;

	/// <summary>
	/// Absolute local sideways (x) distances to the same two points.
	/// </summary>
	public float hDistanceToNextPoint = 0f;
	public float hDistanceToDestination = 0f;

	/// <summary>
	/// These flags record whether the stored path has corners at index 1 and 2. Braking uses them
	/// to tell a mid-path corner from the last leg.
	/// </summary>
	bool cornerOne = false;
	bool cornerTwo = false;

	/// <summary>
	/// nearPoint1 means point1 is within 4 units on both local axes and slowPoint1 means within 8;
	/// both shift steering weight toward point2 and enable corner braking.
	/// </summary>
	bool nearPoint1 = false;
	bool slowPoint1 = false;

	/// <summary>
	/// True when the destination is within 3 units ahead and 4 sideways, or within 4 units
	/// horizontally; it raises the nearCorner reason that advances the waypoint.
	/// </summary>
	bool nearDestination = false;

	/// <summary>
	/// Filled by OnTriggerEnter and consumed and emptied by ProcessTriggers on every physics step.
	/// </summary>
	public List<CollisionPacket> collisionPackets = null;

	/// <summary>
	/// When set, the NavMeshAgent is disabled and then destroyed, the vehicle counts as always on
	/// the mesh, and path computation is skipped.
	/// </summary>
	public bool simpleWaypointFollower = false;

    public bool playerTeam;
    /// <summary>
    /// Only nearCorner advances currentWaypoint; recover, reverseFinished and dontWantToTurn force
    /// getRandomPath onto a random traffic waypoint.
    /// </summary>
    public enum reasonType
    {
        init, nearCorner, recover, completed,targetMoved,dontupdate,dontWantToTurn,reverseFinished,onMesh,offMesh,onlyRepath,offMeshRepath,offMeshNoPath,timedRepath,water
    }

    private Motorcycle_Controller _myController;

    [HideInInspector]
    public MissionTarget overrideTarget;

	/// <summary>
	/// A parked vehicle brakes fully and skips all path and avoidance logic.
	/// </summary>
	public bool parked = false;

    public NavMeshAgent NavAgent;
	public AIGPSHandler NavGPS;

	EVP.VehicleController CarControlScript;
    public BikeControl bikeScript;

    /// <summary>
    /// Reused path object that recalcPath refills; getPathPoints reads its corners.
    /// </summary>
    [HideInInspector]
    public NavMeshPath StoredPath;

    /// <summary>
    /// noMoveTime grows while the vehicle barely moves, cornerBehindTime while point1 lies far
    /// behind, and offMeshTime while the vehicle is grounded off the mesh.
    /// </summary>
    public bool isReversing = false;
    public float noMoveTime = 0f;
    public float cornerBehindTime = 0f;
    public float offMeshTime = 0f;

    /// <summary>
    /// Spawn pose, restored by RecoverVehicle when it resets the position.
    /// </summary>
    Vector3 InitialPosition;
	Vector3 InitialRotation;

	bool gotStartPos = false;

    public reasonType _updateReason;
    /// <summary>
    /// Logs each new reason in debug mode, except the idle dontupdate value.
    /// </summary>
    public reasonType updateReason
    {
        get{return _updateReason;}
        set
        {
            _updateReason = value;
            if (debugMode && value != reasonType.dontupdate)
            {
                Debug.Log("Update Reason: " + _updateReason);
            }
        }
    }

    /// <summary>
    /// Reports false when no controller is cached, otherwise true once carHealth drops to zero or
    /// below.
    /// </summary>
    public bool IsVehicleDestroyed 
    { 
        get {
            if (_myController == null){
                return false;
            }
            return _myController.carHealth <= 0; 
        } 
    }

	private Transform _transform;

    /// <summary>
    /// lastOnMesh holds the previous step's onMesh so a change between on and off the mesh triggers
    /// a repath.
    /// </summary>
    public bool onMesh = false;
    public bool lastOnMehsh = false;
    public bool lastOnMesh = false;

    /// <summary>
    /// currentWaypoint indexes chase waypoints or traffic waypoints in currentGroup; RecoverVehicle
    /// restores it to initialWaypoint on a position reset.
    /// </summary>
    public int initialWaypoint = 0;
    public int currentWaypoint = 0;
    public int currentGroup = 0;

	/// <summary>
	/// PreviousDestination changes only when getRandomPath picks a different point;
	/// AfterDestination is the waypoint after StoredDestination and serves as the fallback for
	/// point2.
	/// </summary>
	public Vector3 PreviousDestination = Vector3.zero;
	public Vector3 StoredDestination = Vector3.zero;
    public Vector3 AfterDestination = Vector3.zero;

	/// <summary>
	/// -1 means not reversing. A positive value counts down to -1, so 1 gives 2 s of reversing and
	/// 2.6 gives 3.6 s. _timeSinceReverse stays at -1 during a reverse and counts up afterwards.
	/// </summary>
	public float _reverseTime = -1;
    public float _timeSinceReverse = -1f;
    public Vector3 lastNoMovePosition = Vector3.zero;

    /// <summary>
    /// Time of the last turn-around recovery; a second stall within 8 s of it resets the vehicle to
    /// its spawn pose.
    /// </summary>
    private float lastRestoredTime = -1;

	/// <summary>
	/// Steering targets: point1 is the next point to drive at and point2 the one after it.
	/// </summary>
	private Vector3 point1 = Vector3.zero;
    private Vector3 point2 = Vector3.zero;

    /// <summary>
    /// Steering as a signed fraction of a full turn, rebuilt every step and scaled or clamped in
    /// UpdateVehicleValues.
    /// </summary>
    public float _WantedAngle;
    public float WantedAngle
    {
        get
        {
            return _WantedAngle;
        }
        set
        {
            _WantedAngle = value;
        }
    }

    public float _WantedSpeed;

    public float WantedSpeed
    {
        get
        {
            return _WantedSpeed;
        }
        set
        {
            _WantedSpeed = value;
        }
    }

    public float WantedHandbrake = 0f;

    public float _WantedBrake = 0f;
    public float WantedBrake
    {
        get
        {
            return _WantedBrake;
        }
        set
        {
            _WantedBrake = value;
        }
    }

    /// <summary>
    /// 0 when the heading matches the direction from point1 to point2, 1 at 90 degrees and 2 when
    /// opposite; it scales braking for mid-path corners.
    /// </summary>
    public float dotAngleBetweenWaypoints;

    NavMeshHit sampledHitPosition;
    int fixedFrameCount = 0;

    /// <summary>
    /// False while the agent is still computing a path. True when no agent exists, as for a simple
    /// follower after its agent is destroyed. Otherwise true only for a complete path.
    /// </summary>
    private bool validState
    {
        get
        {
            if (NavAgent != null && NavAgent.pathPending) {
				return false;
			}
			if (NavAgent == null){
				return true;
			}
			if (NavAgent.pathStatus == NavMeshPathStatus.PathComplete){
				return true;
			}
			return false;
        }
    }

    /// <summary>
    /// artificialTurnForce scales the yaw rotation applied straight to the transform in
    /// FixedUpdate. tryNewPath sets minAcceptablePathAngle to 0.2 before comparing against it.
    /// </summary>
    public float artificialTurnForce = 200;
    public float artificialTurnThresh = 1600;
    public float minAcceptablePathAngle = 0.28f;
	/// <summary>
	/// Position at the end of the previous step, used for the squared-distance speed value.
	/// </summary>
	Vector3 lastPosition = Vector3.zero;

	/// <summary>
	/// Half-width of the avoidance zones; the forward distance of 6 puts the zone boundaries at 3.6
	/// and 9 units.
	/// </summary>
	public float m_AI_avoidance_check_side_distance = 5.0f;
	float m_AI_avoidance_check_forward_distance = 6f;
	public float m_AI_player_distance_threshold = 10f;

	public bool aggressiveDriving = true;
	/// <summary>
	/// Multiplies steering in aggressive mode when an EVP vehicle controller is present.
	/// </summary>
	float steeringMultiplier = 14f;

	Rigidbody _body;

	/// <summary>
	/// Runs once, guarded by unrestrainedCar: it caches the rigidbody that Start and FixedUpdate
	/// rely on and removes all of its constraints.
	/// </summary>
	void Awake(){
		if (!unrestrainedCar){
			unrestrainedCar = true;
			_body = GetComponent<Rigidbody>();
			_body.constraints = RigidbodyConstraints.None;
		}
	}

	/// <summary>
	/// Stops any motion, records the spawn pose, caches the controllers and allocates the reusable
	/// path.
	/// </summary>
	void Start()
	{
		_transform = transform;
		isReversing = false;

		StoredDestination = Vector3.zero;
		AfterDestination = Vector3.zero;
		
	
		_body.velocity = Vector3.zero;
		_body.angularVelocity = Vector3.zero;
		
		InitialPosition = transform.position;
		InitialRotation = transform.localEulerAngles;

		_myController = GetComponent<Motorcycle_Controller>();
		CarControlScript = GetComponent<EVP.VehicleController>();

		StoredPath = new NavMeshPath();

        NavAgent.radius = 6f;

		if (simpleWaypointFollower){
			NavAgent.enabled = false;
		}
	}
	
	/// <summary>
	/// Recalculates the path to the current StoredDestination and refreshes point1 and point2,
	/// without choosing a new destination.
	/// </summary>
	public void forceRepath(reasonType inReason)
    {
		if (disableEverything){
			return;
		}
		if (simpleWaypointFollower){
			return;
		}

        recalcPath();
        getPathPoints();
    }

	private int recalcCount = 0;

    /// <summary>
    /// NavMeshAgent.CalculatePath starts from the agent's position, and physics moves the vehicle,
    /// not the agent. Warping the agent first makes the path start at the vehicle.
    /// </summary>
    void recalcPath()
    {
		if (disableEverything){
			return;
		}
		if (simpleWaypointFollower){
			return;
		}

        recalcCount++;

        NavAgent.Warp(_transform.position);

        NavAgent.CalculatePath(StoredDestination, StoredPath);

		NavGPS.DrawLines = true;
		if (NavGPS != null && debugMode)
        {
			NavGPS.SetDestination(StoredDestination);
        }
    }

    void doLines()
    {
        NavGPS.DrawLines = true;
        if (NavGPS != null && debugMode)
        {
            NavGPS.SetDestination(StoredDestination);
        }
    }


    /// <summary>
    /// Derives point1 and point2 from StoredPath. Corner 0 is the path start, so corner 1 is the
    /// first real turn. With three or more corners both points come from the path. With two corners
    /// point2 becomes the destination. With fewer, both fall back to the destination pair. The
    /// method then sets the proximity flags and shifts the points sideways.
    /// </summary>
    void getPathPoints()
    {
		if (disableEverything){
			return;
		}

        cornerOne = false;
        cornerTwo = false;


        if (validState && StoredPath != null && StoredPath.corners.Length > 0 && onMesh)
        {
            for (int i = 0; i < StoredPath.corners.Length; i++)
            {
                if (i == 1)
                {
                    cornerOne = true;
                }
                if (i == 2)
                {
                    cornerTwo = true;
                }
            }

            if (cornerOne && cornerTwo && StoredPath.corners.Length >= 3)
            {
                point1 = StoredPath.corners[1];
                point2 = StoredPath.corners[2];
            }
            else
            {
                if (cornerOne && !cornerTwo)
                {
                    {
                        point1 = StoredPath.corners[1];
                        point2 = StoredDestination;
                    }
                }
                else
                {
                    {
                        point1 = StoredDestination;
                        point2 = AfterDestination;
                    }
                }
            }
        }

        NavMeshHit hit;
        // Grounded and off the mesh for over a second: both points snap to the nearest mesh spot
        // within 2.8 units, which steers the vehicle back onto the mesh.
        if (offMeshTime > 1 && _myController.isGrounded)
        {
            if (NavMesh.SamplePosition(_transform.position, out hit, 2.8f, NavMesh.AllAreas))
            {
                point1 = hit.position;
                point2 = hit.position;

                cornerOne = true;
                cornerTwo = true;
            }
        }

        // Local space makes z the distance ahead or behind and x the distance sideways, so the
        // boxes below follow the vehicle's heading.
        Vector3 localCornerPosition = _transform.InverseTransformPoint(point1);

        vDistanceToNextPoint = Mathf.Abs(localCornerPosition.z);
        hDistanceToNextPoint = Mathf.Abs(localCornerPosition.x);

        nearPoint1 = (vDistanceToNextPoint < 4 && hDistanceToNextPoint < 4);
        slowPoint1 = (vDistanceToNextPoint < 8 && hDistanceToNextPoint < 8);

        Vector3 localDestinationPosition = _transform.InverseTransformPoint(StoredDestination);

        vDistanceToDestination = Mathf.Abs(localDestinationPosition.z);
        hDistanceToDestination = Mathf.Abs(localDestinationPosition.x);

		// Height is dropped so a slope between the vehicle and the destination does not stop it
		// from counting as reached.
		Vector3 flatPos = StoredDestination - _transform.position;
		flatPos.Scale(new Vector3(1,0,1));

		nearDestination = (vDistanceToDestination < 3f && hDistanceToDestination < 4);
        if (!nearDestination)
        {
			nearDestination = (flatPos.sqrMagnitude < 16f);
        }

        // Shifts both points against the turn toward point2. For example, point2 at 0.05 turn to
        // the right gives 0.05 × -28 = -1.4, which moves both points 1.4 units to the left; the
        // shift is capped at 2 units.
        float ang = relativeAngleToPoint(point2);

		if (ang != 0 && onMesh){
            ang *= -28f;

			if (Mathf.Abs(ang) > 2){
				ang = 2 * Mathf.Sign(ang);
			}

			point1 += transform.right * ang;
			point2 += transform.right * ang;
		}

        // While recently off the mesh, point1 moves to a spot diagonally ahead and to the side of
        // the vehicle. For example, a raw angle of 0.1 gives 2.8 units, capped at 6.
        if (ang != 0 && offMeshTime > 1f && offMeshTime < 2.4f && !nearDestination && _myController != null && _myController.isGrounded)
        {

            ang *= 28f;

            if (Mathf.Abs(ang) > 6)
            {
                ang = 6 * Mathf.Sign(ang);
            }

            point1 = transform.position + transform.right * ang + transform.forward * ang;
        }
	}

    /// <summary>
    /// Makes up to 10 attempts. During a mission each attempt picks a fresh destination through
    /// getRandomPath; the path is then recomputed, and the first attempt whose point1 lies within
    /// 0.2 turn (72 degrees) of the heading is accepted. If every attempt fails, the last computed
    /// path stays.
    /// </summary>
    public void tryNewPath(reasonType inReason)
    {
		if (disableEverything){
			return;
		}
		if (simpleWaypointFollower){
			return;
		}

		if (debugMode){
			Debug.LogError("TryNewPath: " + inReason);
		}

		for (int i = 0; i < 10; i++){
            if (MissionManager.currentMission != null)
            {
			    getRandomPath(inReason);
            }
            recalcPath();
			getPathPoints();

			float ang = relativeAngleToPoint(point1);
			minAcceptablePathAngle = 0.2f;

			if (Mathf.Abs(ang) > minAcceptablePathAngle){
				if (debugMode){
					Debug.LogError("DECLINING waypoint on try..." + i + " ( " + this + " ) " + cornerOne + " " + cornerTwo + " a=" + ang);
				}
				if (debugMode){
					Debug.LogError("Ang = " + ang);
				}
				if (debugMode)
				{
					debugCube(point1, "NO GO " + i);
				}
				if (debugMode)
				{
					debugCube(StoredDestination, "NO GOEND " + i);
				}

				// Turns a rejected nearCorner into dontWantToTurn, so later attempts always take
				// the random traffic waypoint branch in getRandomPath.
				if (inReason == reasonType.nearCorner){
					if (debugMode){
						Debug.Log("Upgrading to noturn on try 1 " + i);
					}
					inReason = reasonType.dontWantToTurn;
				}

                continue;
			} else {
				if (debugMode){
					Debug.LogError("Accepted waypoint on try..." + i + " ( " + this + " ) " + cornerOne + " " + cornerTwo + " a=" + ang);
				}
				if (debugMode){
					Debug.LogError("Ang = " + ang);
				}
				if (debugMode && i > 2){
				    debugCube(point1, "ACCEPT");
				}
				break;
			}
		}
    }


	/// <summary>
	/// Debug marker; its collider is made a trigger so it does not physically block vehicles.
	/// </summary>
	void debugCube(Vector3 inPos, string inVal){
		GameObject newOb = GameObject.CreatePrimitive(PrimitiveType.Cube);
		newOb.transform.position = inPos;
		newOb.name = inVal;
        newOb.GetComponent<BoxCollider>().isTrigger = true;
	}

    /// <summary>
    /// Starts from the chase waypoint at currentWaypoint. Past waypoint 1 there is a 20 percent
    /// chance, or certainty for recovery, reverse and no-turn reasons, of using a random traffic
    /// waypoint near the vehicle instead.
    /// </summary>
    void getRandomPath(reasonType inReason)
    {
		if (disableEverything){
			return;
		}
		if (simpleWaypointFollower){
			return;
		}

		Vector3 newWaypoint = MissionManager.currentMission.getChaseWaypoint(currentWaypoint).position;
		float PercentChance = Random.value;

		if (inReason == reasonType.recover ||
            inReason == reasonType.reverseFinished ||
            inReason == reasonType.dontWantToTurn)
		{
			PercentChance = 1f;
		}
		
		if (currentWaypoint > 1 && PercentChance > 0.8f) {
			newWaypoint = SimpleTrafficSpawner.GetRandomWaypoint(_transform.position,10);
			if (debugMode && inReason == reasonType.dontWantToTurn){
				debugCube(newWaypoint, "NOTURN THING");
			}
		}

		if (newWaypoint != StoredDestination){
			PreviousDestination = StoredDestination;
		}

		StoredDestination = newWaypoint;
		// After is set equal to the destination, so getPathPoints' fallback leaves point1 and
		// point2 on the same spot.
		AfterDestination = newWaypoint;
	}

	/// <summary>
	/// Runs in this order: choose or refresh the destination, update turn and off-mesh timers, run
	/// the reverse countdown, read obstacles, brake for corners, steer, avoid obstacles, detect
	/// stalls, then send the values to the controller.
	/// </summary>
	void FixedUpdate()
	{
        fixedFrameCount++;

		// Without a player vehicle nothing runs, not even sending values to the controller.
		if (Motorcycle_Controller.playerCar == null)
		{
			return;
		}

        if (parked)
        {
            WantedAngle = 0f;
            WantedBrake = 1f;
            WantedHandbrake = 1f;

            WantedSpeed = 0f;

            UpdateVehicleValues();
            return;
        }

        // Once the agent is destroyed, NavAgent is null and validState reports true.
        if (simpleWaypointFollower && NavAgent != null && NavAgent.enabled)
        {
            NavAgent.enabled = false;
            DestroyImmediate(NavAgent);
        }

		if (!gotStartPos){
			gotStartPos = true;

			if (!simpleWaypointFollower){
				NavAgent.autoRepath = true;
			}
		}

        // Cleared every step; the code below rebuilds them, partly by adding to them.
        WantedAngle = 0f;
        WantedSpeed = 0f;
        WantedHandbrake = 0f;
        WantedBrake = 0f;

        // A squared distance per second rather than a speed: moving 0.2 units in 0.02 s gives 0.04
        // / 0.02 = 2. Corner braking uses it as a factor. speedVal is the local forward velocity
        // and is negative when rolling backward.
        float calcSpeed = (lastPosition - _transform.position).sqrMagnitude / Time.fixedDeltaTime;
		float speedVal = transform.InverseTransformVector(_body.velocity).z;

		isReversing = (_reverseTime > -1);
		// False from just after a reverse ends until _timeSinceReverse passes 1, which is about
		// two seconds, or one second after RecoverVehicle sets it to 0.
		bool notStillreversingForLong = (_timeSinceReverse > 1f) || (_timeSinceReverse == -1);


        cornerOne = false;
        cornerTwo = false;

            // Defaults that getPathPoints keeps when there is no valid path.
            point1 = StoredDestination;
            point2 = AfterDestination;

        int storedLayerMask = NavMesh.AllAreas;

        if (simpleWaypointFollower)
        {
            onMesh = true;
        }
        else
        {
            // Samples within 1 unit; a hit at the world origin also counts as off the mesh.
            onMesh = NavMesh.SamplePosition(_transform.position, out sampledHitPosition, 1f, storedLayerMask );
            if (sampledHitPosition.position == Vector3.zero)
            {
                onMesh = false;
            }
        }

        getPathPoints();

        // Reaching the destination requests the next waypoint, except while reversing or shortly
        // after a reverse.
        if (nearDestination && onMesh && !isReversing && notStillreversingForLong) {
			updateReason = reasonType.nearCorner;
		}

        // The reason is cleared before it is handled, so a reason raised later in this step, such
        // as dontWantToTurn, survives until the next step.
        if (updateReason != reasonType.dontupdate && onMesh)
        {
            reasonType storeReason = updateReason;
            updateReason = reasonType.dontupdate;

            if (MissionManager.currentMission != null && MissionManager.currentMission.chaseMode)
            {
                tryNewPath(storeReason);
            }
            else
            {
                if (overrideTarget != null)
                {
                    StoredDestination = overrideTarget.transform.position;
                    AfterDestination = StoredDestination;
                    recalcPath();
                    getPathPoints();
                }
                else
                {
                    if (debugMode)
                    {
                        Debug.Log(" this " + this + " cwp = " + currentWaypoint);
                    }

                    // Only the agent's own path is reset here. StoredPath is not recomputed, so
                    // getPathPoints still reads the previous corners until the next recalculation.
                    StoredDestination = SimpleTrafficSpawner.posForWaypoint(currentGroup, currentWaypoint);
                    AfterDestination = SimpleTrafficSpawner.posForWaypoint(currentGroup, currentWaypoint + 1);

                    if (!simpleWaypointFollower)
                    {
                        NavAgent.ResetPath();
                    }

                    getPathPoints();
                }
            }

            // The index advances after the destination was chosen, so this pass still targets the
            // old index; the new one is used the next time a reason is handled.
            if (storeReason == reasonType.nearCorner)
            {
                currentWaypoint++;
            }

            if (debugMode)
            {
                Debug.Log(" this " + this + " becomes " + currentWaypoint);
            }
        }
        //Not In chase...
		else if (onMesh && !isReversing && notStillreversingForLong && aggressiveDriving && (fixedFrameCount%10 == 0))
        {
			//check we have a okay route destination 5x per second when not reversing..
			forceRepath(reasonType.timedRepath);
		}

		// check if we are wanting to turn where we can't recover...		
		if (validState && aggressiveDriving && ! simpleWaypointFollower){
			
			// If point1 stays more than 0.4 turn (144 degrees) off the heading for 0.8 s in total,
			// a no-turn repath is requested. Otherwise the timer halves each step, so brief
			// glances fade.
			if (!isReversing && notStillreversingForLong && Mathf.Abs(relativeAngleToPoint(point1)) > 0.4f){
				cornerBehindTime += Time.fixedDeltaTime;
				if (cornerBehindTime > 0.8f){
					updateReason = reasonType.dontWantToTurn;
					cornerBehindTime = 0f;
				}
			} else {
				cornerBehindTime *= 0.5f;
			}

			//off-mesh checks
			if (_myController.isGrounded){
				// Off the mesh, the path is recalculated on every step between 1 and 8 seconds;
				// then the timer drops to 0 and the cycle starts again. storeTime only limits the
				// short log to its first crossing.
				if (!isReversing && notStillreversingForLong && !onMesh){
					float storeTime = offMeshTime;

					offMeshTime += Time.fixedDeltaTime;
					if (offMeshTime > 1f){
						if (offMeshTime > 8f){
							offMeshTime = 0f;

							if (debugMode){
								Debug.Log("OFFMESH LONG " + offMeshTime);
							}
						} else if (offMeshTime > 1f){
							if (debugMode && storeTime <= 1f){
								Debug.Log("OFFMESH SHORT");
							}
							forceRepath(reasonType.offMeshNoPath);
						}
					}
				} else {
					offMeshTime *= 0.5f;
				}

                // Any change between on and off the mesh while grounded forces a repath.
                if (onMesh != lastOnMesh)
                {
                    forceRepath(onMesh ? reasonType.onMesh : reasonType.offMesh);
                }
			}
		}


        // Counts down the reverse. When it ends, a new path is chosen and the bike gear returns to
        // 0.
        if (_reverseTime > -1f)
        {
            _reverseTime -= Time.fixedDeltaTime;

            if (_reverseTime <= -1f)
            {
                _reverseTime = -1f;

				if (!simpleWaypointFollower){
	                tryNewPath(reasonType.reverseFinished);
				}

                if (bikeScript)
                    bikeScript.currentGear = 0;
            }
        }

        if (_reverseTime == -1)
		{
			_timeSinceReverse += Time.fixedDeltaTime;
		} else  {
			_timeSinceReverse = -1f;
		}
        
        // Avoidance steering strength: 0.022, doubled to 0.044 in aggressive mode.
        float slideVal = 0.022f;
		float slideVal2 = 0.022f;
		if (aggressiveDriving){
			slideVal *= 2f;
			slideVal2 *= 2f;
		}

        // Obstacle flags must be fresh before the avoidance steering below reads them.
        ProcessTriggers();

		bool doRotateWhileIdle = false;

		//  INITIAL OBSTACLE AVOIDANCE [BEGIN]
		float steerVal = 0f;

        // The first matching zone wins: side, then front-side, then behind-side, with left checked
        // before right. An obstacle on the left gives a positive steerVal, and on the right a
        // negative one.
        if (!isReversing)
        {
            if (obstacleLeft)
            {
                steerVal = slideVal;
            }
            else if (obstacleRight)
            {
                steerVal = -slideVal;
            }
            else
                         if (obstacleFrontLeft)
            {
                steerVal = slideVal;
            }
            else if (obstacleFrontRight)
            {
                steerVal = -slideVal;
            }
            else
                         if (obstacleBehindLeft)
            {
                steerVal = slideVal;
            }
            else if (obstacleBehindRight)
            {
                steerVal = -slideVal;
            }
            else if (doRotateWhileIdle)
            {
                float checkSign = Mathf.Sign(steerVal);
                if (checkSign == 0)
                {
                    checkSign = 1;
                }
                steerVal = slideVal2 * checkSign;

                _myController.body.velocity *= 0.9f;
            }
        }
        else
        {
            // WantedSpeed is replaced further down unless the vehicle is destroyed, and it is
            // negated while reversing.
            WantedBrake = 0f;
            WantedHandbrake = 0f;
            WantedSpeed = 0.84f;
        }


		bool doDotCheck = true;
		if (doDotCheck){
			
			// Direction of the path segment, flattened so height differences do not change the dot
			// product.
			Vector3 vectorFacing = (point2 - point1).normalized;
			vectorFacing.y = 0;
			
			Vector3 vectorTarget = transform.forward;
			vectorTarget.y = 0;
			
			dotAngleBetweenWaypoints = 1f - Vector3.Dot(vectorFacing, vectorTarget);
		} 

        bool doBrakes = true;

        if (doBrakes)
        {
			float addFrontwardsStop = 0.0f;
			float endBrake = 0f;

            // Clamping to at least 1 keeps howMuchToSlow at 1 or below; 4 units away gives 0.25.
            float clampedDistance = Mathf.Clamp(vDistanceToNextPoint, 1f, float.PositiveInfinity);
            if (clampedDistance <= 1f)
            {
                clampedDistance = 1f;
            }
            float howMuchToSlow = 1f / clampedDistance;

            // For a mid-path corner, a dot value of 1 at 4 units with calcSpeed 2 adds 1 × 0.25 ×
            // 2 = 0.5. On the last leg the dot value is left out.
            if (cornerOne && cornerTwo && slowPoint1){
				addFrontwardsStop += dotAngleBetweenWaypoints * howMuchToSlow * calcSpeed;
			}

			//final few steps
			if (cornerOne && !cornerTwo && slowPoint1)
			{
				addFrontwardsStop += howMuchToSlow * calcSpeed;
			}

            if (addFrontwardsStop > 0)
            {
				
                // Braking applies only above half speed and is capped at 0.94.
                if (_myController.speedPercentClampedAbs > 0.5f)
                {
                    WantedBrake += Mathf.Clamp(addFrontwardsStop, 0f,0.94f);
                }
            }

            if (endBrake > 0) {
				WantedHandbrake = endBrake;
			}
		}

        float wantedAngle = relativeAngleToPoint(point1);
        float wantedAngle2 = relativeAngleToPoint(point2);

        float avgAng = wantedAngle;

        // Far from point1 steering follows it alone; within 8 units the weights are 0.8/0.2, and
        // within 4 units 0.6/0.4 toward point2.
        float point1Weight = 1f;
        float point2Weight = 0f;
        if (slowPoint1 && !nearPoint1)
        {
            point1Weight = 0.8f;
            point2Weight = 0.2f;
        }
        if (slowPoint1 && nearPoint1)
        {
            point1Weight = 0.6f;
            point2Weight = 0.4f;
        }

        avgAng = (point1Weight * wantedAngle) + (point2Weight * wantedAngle2);

        WantedAngle += avgAng;

		if (!isReversing && notStillreversingForLong) {
            float howMuchMove = _myController.speedPercentClampedAbs;

            // Rotates the body directly in proportion to speed, so a stopped vehicle does not
            // spin. For example, 0.02 s × 0.1 × 200 × 6 × 1 × 0.5 speed gives 1.2 degrees per
            // step.
            _transform.localEulerAngles += Vector3.up * Time.fixedDeltaTime * wantedAngle * artificialTurnForce * 6f * point1Weight * howMuchMove;
		}

        if (!IsVehicleDestroyed)
        {
            WantedSpeed = 1f;
            if (!simpleWaypointFollower)
            {
                // The result is clamped to 1 later, so any agent speed of 1 or more gives full
                // throttle.
                WantedSpeed *= NavAgent.speed;
            }
        }

        //  OBSTACLE AVOIDANCE [BEGIN]

        bool didAvoidance = false;

        // obstacleFront needs both front zones hit; it stops the vehicle fully unless it is
        // reversing.
        if (obstacleFront)
        {
            didAvoidance = true;

            if (!isReversing)
            {
                WantedBrake = 1f;
                WantedSpeed = 0f;
                WantedAngle = 0f;
            }
        }
        else if (obstacleLeft || obstacleFrontLeft || obstacleBehindLeft || obstacleRight || obstacleFrontRight || obstacleBehindRight)
        {
            // The route's steering is replaced by the avoidance steering and throttle is cut. A
            // half brake is added when the two steer in opposite directions and the route's turn
            // is under 2.5 times the avoidance value; for example, 0.05 against 0.044 gives about
            // 1.14.
            if (WantedAngle != 0)
            {
                didAvoidance = true;

                if (!isReversing)
                {
                    bool oppositeSides = (!(Mathf.Sign(steerVal) == Mathf.Sign(WantedAngle)));
                    float computedAngle = steerVal == 0 ? 1 : Mathf.Abs(WantedAngle) / Mathf.Abs(steerVal);

                    if (oppositeSides && computedAngle < 2.5f)
                    {
                        WantedBrake = 0.5f;
                    }
                    WantedSpeed = 0f;
                    WantedAngle = steerVal;
                }
            }
        }

        if (!IsVehicleDestroyed)
        {
            // Below 0.002 squared, roughly 0.045 units in a step, counts as not moving.
            float movedSquared = (lastNoMovePosition - transform.position).sqrMagnitude;
            if (movedSquared < 0.002f)
            {
                noMoveTime += Time.fixedDeltaTime;

                // After 1.44 s stalled and more than 4 s since the last reverse, the vehicle backs
                // up: for 2 s when avoiding an obstacle, otherwise 3.6 s.
                if (noMoveTime > 1.44f && !isReversing && _timeSinceReverse > 4f)
                {
                    _reverseTime = didAvoidance ? 1f : 2.6f;
                }

                // After 5 s stalled, a recent turn-around within 8 s leads to a spawn reset.
                // Otherwise the vehicle is turned around, or turned to face point1 if point1 lies
                // within 0.14 turn (about 50 degrees) of the heading.
                if (noMoveTime > 5)
                {
                    if (lastRestoredTime > -1 && Time.time < (lastRestoredTime + 8))
                    {
                        lastRestoredTime = -1;
                        RecoverVehicle(true, false, Vector3.zero);
                    }
                    else
                    {
                        if (Mathf.Abs(relativeAngleToPoint(point1)) > 0.14f)
                        {
                            lastRestoredTime = Time.time;
                            if (debugMode)
                            {
                                Debug.Log("EDITOR: recover + no position (hill/flipme)");
                            }
                            RecoverVehicle(false, true, transform.forward * -1);
                        }
                        else
                        {
                            lastRestoredTime = Time.time;
                            if (debugMode)
                            {
                                Debug.Log("EDITOR: recover + no position (turnme)");
                            }
                            RecoverVehicle(false, false, transform.forward);
                            transform.LookAt(point1);
                        }
                    }
                }
            }
            else
            {
                noMoveTime = 0f;
            }

            lastNoMovePosition = transform.position;
        }

        // Brakes are released for a short time after a reverse, so the vehicle can pull away.
        if (!notStillreversingForLong && WantedBrake > 0)
        {
            WantedBrake = 0f;
        }

        if (isReversing) {
			WantedSpeed *= -1f;
		}
		
		// When rolling backward, steering is mirrored, or centered while avoiding.
		if (speedVal < -0.1f){
			if (didAvoidance){
				WantedAngle = 0f;
			} else {
				WantedAngle *= -1f;
			}
		}

		// Saved for the speed value and mesh-change check on the next step.
		lastPosition = _transform.position;
        lastOnMesh = (onMesh);
        UpdateVehicleValues();
	}

    /// <summary>
    /// Two output mappings. With an EVP controller present, aggressive mode multiplies steering by
    /// 14, so 0.05 becomes 0.7 before the clamp. Otherwise steering is squared and the throttle
    /// scaled by 0.4.
    /// </summary>
    void UpdateVehicleValues()
    {
		if (CarControlScript != null){

			if (aggressiveDriving){
				WantedAngle *= steeringMultiplier;
			}

			_myController.setValues(
				Mathf.Clamp(WantedSpeed,-1f,1f),
				Mathf.Clamp(WantedAngle,-1f,1f),
				Mathf.Clamp(WantedBrake,-1f,1f),
				Mathf.Clamp(WantedHandbrake,-1f,1f),
				0f);

		} else {
			
			// The sign is kept and the magnitude squared: 0.02 × 28 = 0.56, squared gives 0.3136,
			// and × 20 is clamped to 1. Any angle above about 0.008 turn therefore saturates.
			float newBackAngle = Mathf.Pow(Mathf.Clamp(WantedAngle * 28f, -1f, 1f), 2) * Mathf.Sign(WantedAngle);
			
			// Reversing selects gear 0 and releases the brakes; driving forward moves the gear
			// from 0 to 1.
			if (isReversing) {
				_myController.gear = 0;
				WantedBrake = 0f;
				WantedHandbrake = 0f;
			} else  {
				if (_myController.gear == 0)
				{
					_myController.gear = 1;
				}
			}
			
			_myController.setValues(
				Mathf.Clamp(WantedSpeed * 0.4f, -1f, 1f),
				Mathf.Clamp(newBackAngle * 20f, -1f, 1f),
				Mathf.Clamp01(WantedBrake),
				Mathf.Clamp01(WantedHandbrake),
				0f);
		}
    }

    /// <summary>
    /// Wraps degrees into the range above -180 up to 180: 370 gives 10, and 200 gives -160.
    /// </summary>
    float fixAngle(float inAngle)
    {
        while (inAngle > 360)
        {
            inAngle -= 360;
        }

        while (inAngle < 0)
        {
            inAngle += 360;
        }

        if (inAngle > 180)
        {
            inAngle -= 360;
        }

        return inAngle;
    }

    /// <summary>
    /// Signed yaw from the heading to the point as a fraction of a full turn, between -0.5 and 0.5,
    /// ignoring height; a point 90 degrees clockwise (to the right) gives 0.25.
    /// </summary>
    float relativeAngleToPoint(Vector3 inPoint)
    {
        Vector3 relativePoint = inPoint - _transform.position;

        var angle = Mathf.Atan2(relativePoint.x, relativePoint.z) * Mathf.Rad2Deg;

        angle -= _transform.eulerAngles.y;

        angle = fixAngle(angle);

        return angle / 360f;
    }

	public void doDebug(){
		NavGPS.showTrail();
		debugMode = true;
	}

    public bool debugMode = false;

    //  OBSTACLE AVOIDANCE [BEGIN]

    private bool obstacleFront = false;

    private bool obstacleLeft = false;
    private bool obstacleRight = false;

    private bool obstacleFrontLeft = false;
    private bool obstacleFrontRight = false;

    private bool obstacleBehindLeft = false;
    private bool obstacleBehindRight = false;

    /// <summary>
    /// Rebuilds the obstacle flags from this step's trigger contacts and from the player's
    /// position, then empties the list. Contacts are only added when a trigger is entered, so a
    /// vehicle that stays inside counts for one step only.
    /// </summary>
    public void ProcessTriggers()
    {
        obstacleFront = false;

        obstacleLeft = false;
        obstacleRight = false;

        obstacleFrontLeft = false;
        obstacleFrontRight = false;

        obstacleBehindLeft = false;
        obstacleBehindRight = false;

		if (collisionPackets == null){
			collisionPackets = new List<CollisionPacket>();
		}

		for (int i = collisionPackets.Count - 1; i >= 0; i--)
        {
			processColliderPacket(collisionPackets[i].worldCollider.transform.position, true);
        }

        if (Motorcycle_Controller.playerCar != null)
        {
            processColliderPacket(Motorcycle_Controller.playerCar._thisTransform.position, false);
        }

		clearCollisionPackets();
	}


    /// <summary>
    /// Calls cleanup on each packet before removing them all.
    /// </summary>
    public void clearCollisionPackets()
    {
		if (collisionPackets != null){
			for (int i = 0; i < collisionPackets.Count; i++)
			{
				collisionPackets[i].cleanup();
			}
            collisionPackets.Clear();
        }
    }

	/// <summary>
	/// Sorts a position into local zones within 10 units and 6 units of height. Within 3.6 units
	/// ahead or behind it counts as a side obstacle. From 3.6 to 9 units ahead it counts as front,
	/// and from 3.6 to 9 behind as behind. A point exactly at x = 0 counts as left.
	/// </summary>
	public void processColliderPacket(Vector3 checkPos, bool isAI)
	{
        Vector3 colliderPosition = _transform.InverseTransformPoint(checkPos);
        float avoidance_check_forward_distance = m_AI_avoidance_check_forward_distance;
        if (colliderPosition.sqrMagnitude > (10 * 10))
        {
            return;
        }

        if (Mathf.Abs(colliderPosition.y) < 6.0f)
        {
            if (colliderPosition.z > -(avoidance_check_forward_distance * 0.6f) && colliderPosition.z < avoidance_check_forward_distance * 0.6f)
            {
                if (colliderPosition.x > -m_AI_avoidance_check_side_distance && colliderPosition.x <= 0f)
                {
                    obstacleLeft = true;
                }

                if (colliderPosition.x < m_AI_avoidance_check_side_distance && colliderPosition.x > 0f)
                {
                    obstacleRight = true;
                }
            }

            if (colliderPosition.z > avoidance_check_forward_distance * 0.6f && colliderPosition.z < avoidance_check_forward_distance * 1.5f)
            {
                if (colliderPosition.x > -m_AI_avoidance_check_side_distance && colliderPosition.x <= 0f)
                {
                    obstacleFrontLeft = true;
                }

                if (colliderPosition.x < m_AI_avoidance_check_side_distance && colliderPosition.x > 0f)
                {
                    obstacleFrontRight = true;
                }

                // The flags build up across packets, so two different vehicles, one front-left and
                // one front-right, also set obstacleFront.
                if (obstacleFrontLeft && obstacleFrontRight)
                {
                    obstacleFront = true;
                }
            }

            if (colliderPosition.z < -(avoidance_check_forward_distance * 0.6f) && colliderPosition.z > -(avoidance_check_forward_distance * 1.5f))
            {
                if (colliderPosition.x > -m_AI_avoidance_check_side_distance && colliderPosition.x <= 0f)
                {
                    obstacleBehindLeft = true;
                }

                if (colliderPosition.x < m_AI_avoidance_check_side_distance && colliderPosition.x > 0f)
                {
                    obstacleBehindRight = true;
                }
            }
        }
    }

    /// <summary>
    /// Resets the stall and reverse timers; a _timeSinceReverse of 0 holds off braking and turn
    /// checks for about a second. A reset restores the spawn pose and waypoint. In aggressive mode
    /// the vehicle is instead placed 1 unit above the destination, facing point1.
    /// </summary>
    public void RecoverVehicle(bool doResetPosition = false,	bool doPoint = false, Vector3 forwardOverride = new Vector3())
    {
        noMoveTime = 0;
        _reverseTime = -1;
        _timeSinceReverse = 0f;

        if (doResetPosition)
        {
            transform.position = InitialPosition;
            transform.localEulerAngles = InitialRotation;
            currentWaypoint = initialWaypoint;

			if (aggressiveDriving){
				transform.position = StoredDestination + Vector3.up;
				transform.LookAt(point1);
				doPoint = false;
			}
			GetComponent<CVehicle>().hideBecauseOfRespawnRequired();
		}

		// [BEGIN] RESET POINT TO TURN TO

		if (doPoint)
		{
            transform.forward = forwardOverride; 
		} else if (!doResetPosition) {
			transform.localEulerAngles += new Vector3(0f, 180f, 0f);
		}

        clearCollisionPackets();

        // Requests a new destination on the next on-mesh step.
        updateReason = reasonType.recover;
    }

	/// <summary>
	/// Yaw difference in degrees, not a fraction of a turn, between the collider's heading and this
	/// vehicle's.
	/// </summary>
	float roughAngleToCollider(Collider inCollider)
    {
        return fixAngle(inCollider.transform.eulerAngles.y - _transform.eulerAngles.y);
    }

    /// <summary>
    /// Guards the one-time constraint removal in Awake.
    /// </summary>
    bool unrestrainedCar = false;

    /// <summary>
    /// Runs only for AI-controlled vehicles and only once Start has cached the controller. Water
    /// raises the water reason. Vehicle triggers are recorded unless they belong to this vehicle or
    /// the player, because ProcessTriggers adds the player separately.
    /// </summary>
    public void OnTriggerEnter(Collider coll)
    {
        if (coll == null)
        {
            return;
        }

        if (_myController == null)
        {
            return; //called during init before controller has been added.
        }
        
        if (!_myController.isAI)
            return;
        if (coll.CompareTag("Water")) {
            updateReason = AIHandler.reasonType.water;
        }
        if (coll.CompareTag("AIVehicle") || coll.CompareTag("CarTriggers"))
        {
            bool addTrigger = true;

            if (coll.attachedRigidbody != null && coll.attachedRigidbody == _myController.body)
            {
                addTrigger = false;
            }

            if (coll.attachedRigidbody != null && Motorcycle_Controller.playerCar != null &&
            coll.attachedRigidbody == Motorcycle_Controller.playerCar.body)
            {
                addTrigger = false;
            }

			// Contacts are dropped while the list is still null.
			if (addTrigger && collisionPackets != null){
                collisionPackets.Add(new CollisionPacket(coll, false));
            }
        }


    }

	/// <summary>
	/// True when this vehicle's controller is the mission's first AI car.
	/// </summary>
	bool isFirstChaseVehicle
	{
		get {
            if (MissionManager.currentMission != null && _myController == MissionManager.currentMission.getFirstAICar())
            {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Per-axis Euler difference wrapped to plus or minus 180 degrees; going from 350 to 10 gives
	/// -340 + 360 = 20.
	/// </summary>
	Vector3 EulerAnglesBetween(Quaternion From, Quaternion To)
	{
		Vector3 e = To.eulerAngles - From.eulerAngles;
		e.x += (e.x > 180) ? -360 : (e.x < -180) ? 360 : 0;
		e.y += (e.y > 180) ? -360 : (e.y < -180) ? 360 : 0;
		e.z += (e.z > 180) ? -360 : (e.z < -180) ? 360 : 0;
		return e;
	}
}
