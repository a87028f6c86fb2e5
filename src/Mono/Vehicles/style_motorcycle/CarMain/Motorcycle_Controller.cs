/*
 * Acts as the central controller for one car or bike. Input comes in through setValues, which
 * clamps and caches it, starts drifts and NOS boosts on press edges, and passes it to the EVP
 * VehicleController or BikeControl that is present. Update runs once per frame and handles the
 * boost timer, drift state, cinematic and slow-motion effects, tutorial steps, NOS audio and
 * airtime. FixedUpdate needs the components cached by getSubParts and the wheel flags written by
 * updateWheelHits; it then retunes grip and drive force, applies upright and lean correction, and
 * runs flight. The static playerCar, pitchVal, rollVal, dontAlterCar, disableRestore and
 * closestCollectable are shared by every instance.
 */
using UnityEngine;
using System.Collections.Generic;
using EVP;

public class Motorcycle_Controller : MonoBehaviour
{
    /// <summary>
    /// Rewritten on each in-game FixedUpdate from the climb calculation, in the range m_climbFactor
    /// to 1. Because it is static, the last vehicle to run FixedUpdate in a step decides the value.
    /// </summary>
    public static float pitchVal = 1.0f;
    public static float rollVal = 1.0f;

    /// <summary>
    /// Created at runtime for non-AI vehicles, by getSubParts and by Start. Update plays clipNos
    /// for boost levels 1 and 2 and clipMoreNos for level 3.
    /// </summary>
    public AudioSource clipNos;
    public AudioSource clipMoreNos;

    /// <summary>
    /// When true, setMotorPerformance does nothing, and FixedUpdate skips the steering, grip and
    /// boost drive-force tuning for every vehicle.
    /// </summary>
    public static bool dontAlterCar = false;
    /// <summary>
    /// When true, nativeRestore returns at once, so neither falling out of the world nor the end of
    /// a cinematic moves or repairs the vehicle.
    /// </summary>
    public static bool disableRestore = false;
    //=============================================
    #region DEBUG

    #region Wheels Up Down

    [Header("Debug Wheel Up/Down")]
    [Space(4)]
    public bool wheelFLdown;
    /// <summary>
    /// The four wheel flags are copied each in-game FixedUpdate from wheel colliders 0 to 3 of the
    /// VehicleController, in the order front-left, front-right, rear-left, rear-right. For bikes
    /// the grouped checks use only the first two.
    /// </summary>
    public bool wheelFRdown;
    public bool wheelRLdown;
    public bool wheelRRdown;
    #endregion

    [Header("Unsorted Debug")]
    [Space(4)]
    public Rigidbody _body;
    /// <summary>
    /// Set in Start and again in getSubParts. getVerticalSpeed, isReversing, drift detection and
    /// the correction code read through it.
    /// </summary>
    public Transform _thisTransform;

    /// <summary>
    /// Once set, slow time, the restore at the end of a cinematic, and the camera-return flags for
    /// tunnel and gravity triggers are all skipped.
    /// </summary>
    public bool m_finishedRace;
    /// <summary>
    /// Counts unscaled seconds while no wheel is grounded, and is not advanced during the mission
    /// intro. On landing its last value is copied to lastTimeOffGround and it is reset to 0.
    /// </summary>
    public float timeOffGround;
    /// <summary>
    /// Grows by unscaled time while temporaryFlight is true and drops to 0 as soon as it turns
    /// false.
    /// </summary>
    public float temporaryFlightTime;
    public float lastTimeOffGround;
    public float timeOnGround;

    [Header("Input Debug")]
    [Space(4)]
    public float cachedInSpeed = 0;
    /// <summary>
    /// The cached values hold the last input given to setValues, clamped to -1..1 for speed and
    /// steer and to 0..1 for brake, handbrake and NOS. updateDrift and processFlight read them
    /// between calls.
    /// </summary>
    public float cachedInSteer = 0;
    public float cachedBrake = 0;
    public float cachedHandbrake = 0;
    public float cachedNOS = 0;
    /// <summary>
    /// The pressed state from the previous setValues call. It lets a held brake or NOS count only
    /// once, on the frame it goes from released to pressed.
    /// </summary>
    public bool lastBrake = false;
    public bool lastNOS = false;

    /// <summary>
    /// Cached by getSubParts. nativeRestore resets and repositions through it, and it supplies the
    /// accelerating flag.
    /// </summary>
    private CarMain _carMain;
    private CarSync _carSync;


    [Header("Colour Stuff")]
    [Space(4)]
    public Renderer colourRenderer = null;      //this is differnet for cycles.
    /// <summary>
    /// Index into colourRenderer's material array. setColor writes the paint to this slot and
    /// getOriginalColor reads from it, so it must be within the array's length.
    /// </summary>
    public int colourMaterialIndex = 0;         //this is differnet for cycles.

    [Header("Unlockystuff")]
    [Space(4)]
    public UNLOCKTYPE myUnlockType = UNLOCKTYPE.ALWAYS;
    public enum UNLOCKTYPE
    {
        ALWAYS,
        DISTANCE,
        COLLECTABLES,
        CHEEVIES,
    }
    public int distanceUnlockValue;
    public CollectableManager.COLLECTABLE_TYPES collectableUnlockType;
    public int nosUnlockValue;
    public CheevieManager.CHEEVIE_TYPES cheevieUnlockType;


    [Header("Sub Parts")]
    [Space(4)]
    public GameObject simpleMapMarker = null;       //Object for being spawned on the simple map.
    public GameObject hud_spawn_point = null;       //where to spawn a HUD if this is a competitor.
    
    public GameObject trailLeft = null;
    public GameObject trailRight = null;

    public TeamArrow teamArrow = null;
    public TeamArrow otherTeamArrow = null;

    [Header("Tweaks")]
    [Space(4)]
    public bool remoteNetworkVehicle = false;       //this vehicle is a networked remote vehicle.
    public bool isConvertible;                      //car becomes a convertible.

    public bool isAI = false;

    /// <summary>
    /// Chooses two-wheel checks in isAllGrounded and isAllUnGrounded, the bike lean correction in
    /// FixedUpdate, and a lateral slip maximum of 1.
    /// </summary>
    public bool isBike = false;

    public bool isInTeam = false;

    public bool isPlayerTeam = false;

    /// <summary>
    /// When false, Start treats the vehicle as a remote network vehicle and passes it to
    /// VehicleManager.configureVehicleStartup.
    /// </summary>
    public bool spawnedByVehicleManager = false;
    public int vehicleID;

    [Header("Weapon Stuff DEPRECATE")]
    [Space(4)]
    public GameObject weapon_spawn_point = null;       //where to spawn a weapon
    public GameObject weapon_spawn_point_rear = null;       //where to spawn a weapon    

    [HideInInspector]
    public Competitor competitor;
    [HideInInspector]
    public CarHud hudObject;

    //CACHED COMPONENT
    public static Motorcycle_Controller _playerCar = null;
    /// <summary>
    /// Fetched only when isAI is set. FixedUpdate reads its parked flag to damp motion.
    /// </summary>
    public AIHandler _aiHandler;
    private BikeControl _bikeControl;
    /// <summary>
    /// Code throughout indexes wheels 0 to 3 of this controller, so any vehicle that uses it needs
    /// at least four wheel entries.
    /// </summary>
    public EVP.VehicleController _vControl;
    private VehicleAudio _vAudio;
    [HideInInspector]
    public EVP.VehicleDamage _vDamage;
    /// <summary>
    /// 0 means no boost. 1 is a free boost earned from a drift, airtime, takedown or auto boost. 2
    /// is the first fuel-paid boost and 3 is a stacked fuel-paid boost. Update resets it to 0 when
    /// _boostTime runs out, and FixedUpdate turns it into a drive-force multiplier.
    /// </summary>
    public int boostLevel;

    private Camera rootCam;

    public bool canFly = false;

    [Header("Spinner Stuff")]
    [Space(4)]
    public GameObject spinner = null;

    /// <summary>
    /// updateDrift sets the target to half the steer angle while drifting and to 0 otherwise. The
    /// actual angle eases toward the target and is applied as the spinner's local yaw.
    /// </summary>
    public float spinnerAngleTarg;
    public float spinnerAngleActual;
    public float spinnerSpeed;
    private WheelHit hitter;

    //DRIFTING
    public bool drifting;
    /// <summary>
    /// Seconds of sustained sideways skid in a single direction. It resets whenever the skid flips
    /// side or the skid conditions fail.
    /// </summary>
    private float lateralSkidAccumulator;
    /// <summary>
    /// The sign of the local sideways velocity recorded when accumulation started. A skid to the
    /// other side resets the accumulator.
    /// </summary>
    private float lateralSkidDirection;
    /// <summary>
    /// A 0..1 value that rises while steering and falls when the stick is centred. FixedUpdate
    /// feeds it into the LeechManager slip and downforce curves.
    /// </summary>
    private float steeringAccumulator;
    /// <summary>
    /// Rises at twice frame time, up to 0.5, while steering beyond 0.1, and falls at frame time
    /// otherwise. A drift ends when it drops below 0.
    /// </summary>
    private float currentDriftSteerLockTime;
    private float currentDriftingTime;

    /// <summary>
    /// The _boostTime seen at the previous setValues call. For remote vehicles it is compared with
    /// the current value to detect a boost.
    /// </summary>
    private float lastBoostTime;
    /// <summary>
    /// Set when the brake is held during a drift. While it stays set the VehicleController gets
    /// zero brake, until the brake is fully released.
    /// </summary>
    private bool mustReleaseBrake;

    #endregion

    #region NetPlay Stuff
    [Header("NetPlay stuff - readonly")]
    public NetplayLabel myNetplayLabel;
    private bool _isBearer;
    #endregion

    #region StartPosition
    /// <summary>
    /// Captured from the transform position in Start.
    /// </summary>
    private Vector3 _startPosition = Vector3.zero;

    public Vector3 startPosition
    {
        get
        {
            Debug.Log("returning position " + gameObject);
            return _startPosition;
        }
    }
    #endregion


    #region restorPos
    /// <summary>
    /// Holds the position taken when a FrameTicker pause begins. Vector3.zero means nothing has
    /// been captured.
    /// </summary>
    Vector3 restorePos = Vector3.zero;
    #endregion
    /// <summary>
    /// Filled by getSeats, only for local non-AI vehicles outside the garage, with every descendant
    /// whose name contains "seat" in any letter case.
    /// </summary>
    [HideInInspector]
    public List<Transform> seats = new List<Transform>();

    /// <summary>
    /// Unscaled seconds in game outside tutorial pauses. The tutorial prompts need it to reach 3,
    /// 5, 7 and 9 seconds in turn.
    /// </summary>
    private float elapsedTime = 0;
    /// <summary>
    /// Remaining boost seconds. useNos adds to it, Update reduces it by scaled frame time, and
    /// endBoost zeroes it.
    /// </summary>
    [HideInInspector]
    public float _boostTime;

    /// <summary>
    /// Guards getSubParts so components are fetched, and trails and audio sources added, only once.
    /// </summary>
    private bool gotSubParts = false;

    /// <summary>
    /// Set on the first successful colour application, after which updateColour returns at once.
    /// </summary>
    private bool didApplyColour = false;
    /// <summary>
    /// Keeps Start from making this vehicle the static playerCar. Update also destroys the object
    /// on any frame when the player is not in game.
    /// </summary>
    public bool preventFromBecomingPlayerCar = false;

    public float frictionMultiplier = 1f;

    /// <summary>
    /// For competitors, returns false outside a race, while unsticking, during a cinematic, while
    /// flashing, or within 2 of the competitor's untick. Otherwise it is true only when airborne
    /// between 0.8 and 3.2 seconds and the velocity is within about 25.8 degrees of the nose (dot
    /// at least 0.9). For example, 1.5 s airborne flying straight ahead gives true, while 3.5 s
    /// gives false.
    /// </summary>
    public bool temporaryFlight
    {
        get
        {
            if (competitor != null)
            {
                if (RaceManager.currentRace == null)
                {
                    return false;
                }

                if (isWaitingForRestore)
                {
                    return false;
                }

                if (doingCinematic)
                {
                    return false;
                }

                if (competitor.isFlashing)
                {
                    return false;
                }

                if (competitor.timeSinceUntick < 2)
                {
                    return false;
                }
            }

            if (timeOffGround < 0.8f)
            {
                return false;
            }

            //DOt player amount forwards with velocity heading forwards, if pointing right forwards then temp flight on
            if (timeOffGround > 3.2f)
            {
                return false;
            }
            else
            {
                // A zero velocity normalises to a zero vector, so the dot is 0 and this returns
                // false.
                float dot = Vector3.Dot(body.velocity.normalized, body.transform.forward);
                if (dot >= 0.9f)
                {
                    return true;
                }

                else
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Converts a quaternion to three angles in radians. x and y come from atan2, in -π..π, and z
    /// from asin, in -π/2..π/2. For a 30 degree turn about z, q = (0, 0, sin15°, cos15°), the x and
    /// y atan2 terms are 0 and z = asin(2·sin15°·cos15°) = asin(sin30°), so 30° in radians.
    /// FixedUpdate uses the negated z, in degrees, as the bike's lean when both axles are not
    /// grounded.
    /// </summary>
    public static Vector3 getBikeRadians(Quaternion rotation)
    {
        float xRotation = Mathf.Atan2(2 * rotation.x * rotation.w - 2 * rotation.y * rotation.z, 1 - 2 * rotation.x * rotation.x - 2 * rotation.z * rotation.z);

        float yRotation = Mathf.Atan2(2 * rotation.y * rotation.w - 2 * rotation.x * rotation.z, 1 - 2 * rotation.y * rotation.y - 2 * rotation.z * rotation.z);

        float zRotation = Mathf.Asin(2 * rotation.x * rotation.y + 2 * rotation.z * rotation.w);

        return new Vector3(
           xRotation, 
           yRotation, 
           zRotation);
    }

    /// <summary>
    /// The same three angles as getBikeRadians, each multiplied by Rad2Deg.
    /// </summary>
    public static Vector3 getBikeDegrees(Quaternion rotation)
    {
        Vector3 getRads = getBikeRadians(rotation);
        return new Vector3(getRads.x * Mathf.Rad2Deg, getRads.y * Mathf.Rad2Deg, getRads.z * Mathf.Rad2Deg);
    }

    private float damagRepairTime = 0;

    /// <summary>
    /// Called from FixedUpdate, where Time.deltaTime gives the fixed step. Once more than 5 seconds
    /// have built up and VehicleDamage is not already repairing, it repairs and restarts the count.
    /// While a repair is running the count keeps growing, so the next repair starts on the first
    /// step after it ends.
    /// </summary>
    public void updateDamage()
    {
        if (_vDamage != null)
        {
            damagRepairTime += Time.deltaTime;
            if (damagRepairTime > 5 && !_vDamage.isRepairing)
            {
                damagRepairTime = 0;
                _vDamage.Repair();
            }
        }
    }

    /// <summary>
    /// Holds only wheel 0's ground contact. isOnRoad and isOnMud read it between physics steps.
    /// </summary>
    bool gotCachedHit = false;
    WheelHit cachedHit;

    /// <summary>
    /// Runs each in-game FixedUpdate before the grip tuning, so the grounded properties used there
    /// reflect this step.
    /// </summary>
    public void updateWheelHits()
    {
        if(_vControl != null)
        {
            wheelFLdown = _vControl.wheels[0].wheelCollider.isGrounded;
            wheelFRdown = _vControl.wheels[1].wheelCollider.isGrounded;
            wheelRLdown = _vControl.wheels[2].wheelCollider.isGrounded;
            wheelRRdown = _vControl.wheels[3].wheelCollider.isGrounded;

            //cache wheelhit
            if (_vControl.wheels[0].wheelCollider.GetGroundHit(out cachedHit)) {
                gotCachedHit = true;
            } else {
                //no collider found
                gotCachedHit = false;
            }
        }
    }

    /// <summary>
    /// Decided by wheel 0's contact alone. It is true only when that wheel touches a collider
    /// tagged "Road".
    /// </summary>
    public bool isOnRoad {
        get {
            if (gotCachedHit) {
                return cachedHit.collider.CompareTag("Road");
            }

            return false;
        }
    }

    /// <summary>
    /// Any non-Road surface under wheel 0 counts. With no contact both isOnRoad and isOnMud are
    /// false.
    /// </summary>
    public bool isOnMud {
        get {
            if (gotCachedHit) {
                return !cachedHit.collider.CompareTag("Road");
            }

            return false;
        }
    }


    /// <summary>
    /// For bikes only the first two flags are checked. Cars need all four to be off the ground.
    /// </summary>
    public bool isAllUnGrounded
    {
        get
        {
            if (isBike)
            {
                return !wheelFLdown && !wheelFRdown;
            }
            else
            {
                return !wheelFLdown && !wheelFRdown && !wheelRLdown && !wheelRRdown;
            }
        }
    }

    public bool isAllGrounded
    {
        get
        {

            if (isBike)
            {
                return wheelFLdown && wheelFRdown;
            }
            else
            {
                return wheelFLdown && wheelFRdown && wheelRLdown && wheelRRdown;
            }
        }
    }

    /// <summary>
    /// Uses all four flags whatever isBike is, so one grounded wheel is enough.
    /// </summary>
    public bool isGrounded
    {
        get
        {
            return (wheelFLdown || wheelFRdown || wheelRLdown || wheelRRdown);
        }
    }

    /// <summary>
    /// The local z component of the body's velocity, in the physics engine's units per second. It
    /// is negative when moving backward.
    /// </summary>
    public float getForwardSpeed() {
        return transform.InverseTransformDirection(body.velocity).z;
    }

    /// <summary>
    /// Reads through _thisTransform, so it depends on Start or getSubParts having run.
    /// </summary>
    public float getVerticalSpeed() {
        return _thisTransform.InverseTransformDirection(body.velocity).y;
    }

    //FOR SIMPLE DETECTION OF VELOCITY FORWARDS
    public bool isReversing {
        // True only when grounded, upright (up.y above 0) and moving backward faster than 4 units
        // per second. For example, -3 gives false and -5 gives true.
        get {
            if (isGrounded) {
                if (
                    _thisTransform.up.y > 0 &&  //Check if car is upright
                    getForwardSpeed() < -4) {
                    return true;    //Moving in reverse
                }
            }

            return false;
        }
    }

    #region Speed Percents
    //get 0.0 to 1.0 percentage clamped between the cars speed
    public float speedPercentClampedAbs
    {
        // The magnitude of speedPercentClamped. Forward 25 gives 0.25 and backward 150 gives 1.
        get
        {
            return Mathf.Abs(speedPercentClamped);
        }
    }

    //get speed clamped between -1 and 1
    public float speedPercentClamped
    {
        get
        {
            // Full scale is 100 units per second. Forward 40 gives 0.4 and backward 30 gives -0.3.
            return Mathf.Clamp(getForwardSpeed() / 100, -1, 1);
        }
    }

    /// <summary>
    /// Vertical speed over 100, clamped to -1..1 and keeping its sign.
    /// </summary>
    public float verticalSpeedPercentClampedAbs
    {
        get
        {
            return Mathf.Clamp(getVerticalSpeed() / 100, -1, 1);
        }
    }

    /// <summary>
    /// When fully airborne it adds the raw speeds without dividing by 100, so any combined
    /// magnitude of 1 or more gives 1. For example, forward 20 and vertical -5 gives |15|, clamped
    /// to 1. On the ground, forward 30 and vertical 2 gives 0.3 + 0.02 = 0.32. processFlight maps
    /// this onto its lift thresholds.
    /// </summary>
    public float twoSpeedClamped
    {
        get
        {
            if (isAllUnGrounded)
            {
                return Mathf.Clamp01(Mathf.Abs(getForwardSpeed() + getVerticalSpeed()));
            }
            return Mathf.Clamp01(Mathf.Abs(speedPercentClamped + verticalSpeedPercentClampedAbs));
        }
    }
    #endregion

    #region Rot and Roll

    /// <summary>
    /// Adds the difference between the target and the current roll. A current roll of 10 and a
    /// target of 30 gives a 20 degree addition.
    /// </summary>
    public void setRollDegrees(float inDegrees)
    {
        addRollDegrees(-getRollDegrees() + inDegrees);
    }

    public void addRollDegrees(float inDegrees)
    {
        // Multiplying on the right rotates about the body's own forward axis. The result is
        // written through the transform, not through Rigidbody.MoveRotation.
        Quaternion roll = Quaternion.AngleAxis(inDegrees, Vector3.forward);
        Quaternion curr = body.rotation;
        body.transform.eulerAngles = (curr * roll).eulerAngles;
    }

    //returns current roll in degrees
    public float getRollDegrees()
    {
        // Normalises the angle into 0..360 and then moves anything above 180 down by 360, giving
        // -180..180. For example, 350 becomes -10 and 180 stays 180.
        float returnDegrees = body.transform.localEulerAngles.z;
        while (returnDegrees < 0)
        {
            returnDegrees += 360;
        }
        while (returnDegrees >= 360)
        {
            returnDegrees -= 360;
        }

        if (returnDegrees > 180)
        {
            returnDegrees -= 360;
        }

        return returnDegrees;
    }

    //returns current pitch in degrees
    public float getPitchDegrees()
    {
        // The same wrap as getRollDegrees but about the local x axis, so 300 becomes -60.
        float returnDegrees = body.transform.localEulerAngles.x;
        while (returnDegrees < 0)
        {
            returnDegrees += 360;
        }
        while (returnDegrees >= 360)
        {
            returnDegrees -= 360;
        }

        if (returnDegrees > 180)
        {
            returnDegrees -= 360;
        }

        return returnDegrees;
    }
    #endregion

    /// <summary>
    /// Returns 0 when there is no static player car or the player is not in game.
    /// </summary>
    public static float getRemainingBoostTime()
    {
        if (playerCar != null && GameManager.playerInGame)
        {
            return playerCar.boostTime;
        }
        return 0;
    }

    /// <summary>
    /// True while boost time remains. Update keeps _boostTime at 0 or above.
    /// </summary>
    public bool boosting
    {
        get
        {
            return _boostTime > 0;
        }
    }

    public float boostTime
    {
        get
        {
            return _boostTime;
        }
    }

    /// <summary>
    /// A depth-first walk over every descendant. Matches are appended and the list is never
    /// cleared, so each call adds its matches again.
    /// </summary>
    private void getSeats(Transform inTransform)
    {
        foreach (Transform t in inTransform)
        {
            if (t.name.ToLowerInvariant().IndexOf("seat") > -1)
            {
                seats.Add(t);
            }
            getSeats(t);
        }
    }

    /// <summary>
    /// Stops descending once a spinner is set, but siblings at the current level are still checked
    /// and a later match replaces the earlier one. If spinner is already assigned, only the direct
    /// children are checked.
    /// </summary>
    private void getSpinner(Transform inTransform)
    {
        foreach (Transform t in inTransform)
        {
            if (t.name.ToLowerInvariant().IndexOf("_spinner") > -1)
            {
                spinner = t.gameObject;
            }

            if (spinner == null)
            {
                getSpinner(t);
            }
        }
    }

    [HideInInspector]
    public int myMarkerId = -1;
    [HideInInspector]
    public bool cachedNearPlayer = true;
    /// <summary>
    /// Does nothing without a MinimapManager. In chase missions the mission's first AI car gets the
    /// red arrow and every other vehicle the blue one; otherwise isFriendly chooses. The marker
    /// always uses the fourstar type, and its id is kept so Update can move it.
    /// </summary>
    public void addMarker(bool isFriendly = true)
    {
        if (MinimapManager.Instance == null)
        {
            return;
        }
        MinimapManager.MarkerType mType = MinimapManager.MarkerType.ng_tex_4star_fourstar;
        MinimapManager.MarkerSprites markerType;
        if (MissionManager.currentMission != null && MissionManager.currentMission.chaseMode)
        {
            markerType = (this == MissionManager.currentMission.getFirstAICar()) ? MinimapManager.MarkerSprites.ng_tex_ally_arrowRED : MinimapManager.MarkerSprites.ng_tex_enemyBLUE_arrowBLUE;
        } else
        {
            markerType = isFriendly ? MinimapManager.MarkerSprites.ng_tex_ally_arrowRED : MinimapManager.MarkerSprites.ng_tex_enemyBLUE_arrowBLUE;
        }
        myMarkerId = MinimapManager.Instance.CreateMarker(mType, transform.position);
        MinimapManager.Instance.SetMarkerAlwaysVisible(mType, myMarkerId, true);
        MinimapManager.Instance.SetMarkerRotateAway(mType, myMarkerId, false);
        MinimapManager.Instance.SetMarkerRotateAwayOffScreen(mType, myMarkerId, false);

        MinimapManager.Instance.SetMarkerSprite(mType, myMarkerId, markerType);
        MinimapManager.Instance.SetMarkerOffScreenSprite(mType, myMarkerId, markerType);
    }

    [Header("Camera Distances")]
    [Space(4)]
    public float regularChaseDistance = -1;
    public float regularChaseHeight = -1;
    public float regularLookHeight = -1;

    public float _garageCameraDistance = 4;
    public float _garageCameraHeight = 1;
    public float _garageCameraTargHeight = 1;

    public float _garageSliderSpeed = 0.5f;
    public float _garageSliderAccel = 0.5f;
    public float _garageSliderTraction = 0.5f;

    [Header("Climbing DEPRECATE")]
    [Space(4)]
    public float m_climbFactor = 0.01f;

    public float m_climbFactorCutoffAngle = 64;
    
    [Header("Boost Stuff")]
    [Space(4)]
    private float boostFuelMin = 0.1f;
    /// <summary>
    /// Boost fuel from 0 to 1. Writes through boostFuel are clamped, but writes to this field
    /// directly are not.
    /// </summary>
    public float _boostFuel = 0.2f;

    [Header("Health (start Value)")]
    [Space(4)]
    public float carHealth = 1.0f;

    [HideInInspector]
    public List<MonitorJoint> breakableParts = new List<MonitorJoint>();

    /// <summary>
    /// The order is: reset the CarMain values, repair damage, reset inputs, then in a race unstick
    /// the competitor or elsewhere reset through CarMain, and finally restore every registered part
    /// that still exists.
    /// </summary>
    public void nativeRestore(bool toStart = false)
    {
        //no restoring if disabled.
        if (disableRestore) {
            return;
        }

        if (_carMain) {
            _carMain.resetValues();
        }

        if (_vDamage) {
            _vDamage.Repair();
        }

        // Sets throttle to full and clears steering, brake, handbrake and NOS. If controls are
        // paused, setValues still zeroes them.
        setValues(1, 0, 0, 0, 0);

        // Human racers get a "GO!" flash before the competitor unsticks. Outside a race, CarMain
        // moves the vehicle, to its start when toStart is set.
        if (RaceManager.currentRace != null && competitor != null)
        {
            if (!isAI)
            {
                Instructor.flash("");
                Instructor.flash("");
                Instructor.flash("GO!");
            }
            competitor.doUnstick(true);
        }
        else if (_carMain)
        {
            _carMain.resetVehicle(toStart);
        }

        foreach (MonitorJoint mj in breakableParts)
        {
            // A destroyed part compares equal to null in Unity and is skipped.
            if (mj != null)
            {
                mj.restoreSelf();
            }
        }
    }

    /// <summary>
    /// Each joint is stored once, however many times it registers.
    /// </summary>
    public void registerBreakable(MonitorJoint inJoint)
    {
        if (!breakableParts.Contains(inJoint))
        {
            breakableParts.Add(inJoint);
        }
    }

    /// <summary>
    /// Does nothing outside a race or without a competitor. Otherwise every registered part runs
    /// breakSequence whatever joint is passed in.
    /// </summary>
    public void notifyBreakage(MonitorJoint inJoint = null)
    {
        if (RaceManager.currentRace != null && competitor != null)
        {
            competitor.notifyBreakage();
            foreach (MonitorJoint mj in breakableParts)
            {
                if (mj != null)
                {
                    mj.breakSequence();
                }
            }
        }
    }

    /// <summary>
    /// Disables both driving components that are present. Input given through setValues still
    /// reaches the VehicleController.
    /// </summary>
    public void disableAI()
    {
        if(_carMain != null) {
            _carMain.enabled = false;
        }

        if(_bikeControl != null) {
            _bikeControl.enabled = false;
        }
    }

    #region Properties

    public bool isBearer
    {
        get { return _isBearer; }
        set { _isBearer = value; }
    }
    public static Motorcycle_Controller playerCar
    {
        get
        {
            return _playerCar;
        }
        set
        {
            _playerCar = value;
        }
    }
    /// <summary>
    /// Fetches the Rigidbody lazily on first read and caches it.
    /// </summary>
    public Rigidbody body
    {
        get
        {
            if (_body == null)
            {
                _body = this.GetComponent<Rigidbody>();
            }
            return _body;
        }
        set
        {
            _body = value;
        }
    }

    public CarSync getCarSync() {
        return _carSync;
    }

    /// <summary>
    /// Searches in order for the first available vehicle whose name appears anywhere in this
    /// object's name. For example, "Bike(Clone)" matches an entry named "Bike". It returns -1
    /// without a VehicleManager or without a match, and that -1 then becomes part of the
    /// saved-colour keys.
    /// </summary>
    public int myIndex {
        get {
            if (VehicleManager.self == null) {
                return -1;
            }

            for (int i = 0; i < VehicleManager.self.availableVehicles.Count; i++) {
                if (gameObject.name.IndexOf(VehicleManager.self.availableVehicles[i].name) > -1) {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Stored per vehicle index as 1 or 0 under "has_saved_colour_" plus the index.
    /// </summary>
    public bool hasSavedColour
    {
        get
        {
            return PlayerPrefs.GetInt("has_saved_colour_" + myIndex, 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt("has_saved_colour_" + myIndex, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Each channel is stored as its own float. Missing keys fall back to 0.5 grey. Alpha is not
    /// saved, and the returned colour has alpha 1.
    /// </summary>
    public Color savedColor
	{
		get{
			float red = PlayerPrefs.GetFloat("saved_color_red_" + myIndex, 0.5f);
			float green = PlayerPrefs.GetFloat("saved_color_green_" + myIndex, 0.5f);
            float blue = PlayerPrefs.GetFloat("saved_color_blue_" + myIndex, 0.5f);

			return new Color (red, green, blue);
		} 
		set{
			PlayerPrefs.SetFloat ("saved_color_red_" + myIndex, value.r);
			PlayerPrefs.SetFloat ("saved_color_green_" + myIndex, value.g);
			PlayerPrefs.SetFloat ("saved_color_blue_" + myIndex, value.b);
		}
	}

    /// <summary>
    /// With editorSetActualValue it writes the shared material assets, which changes every renderer
    /// using them. Otherwise it writes this renderer's own instance materials. The reflection
    /// colour is the diffuse times 1.4, so (0.5, 0.2, 0.1) gives (0.7, 0.28, 0.14). Local vehicles
    /// then save the colour as their paint.
    /// </summary>
    public void setColor(float inRed, float inGreen, float inBlue, bool editorSetActualValue = false) {
        Color diffuse = new Color(inRed, inGreen, inBlue);

        Material[] allMaterials = (editorSetActualValue) ? colourRenderer.sharedMaterials : colourRenderer.materials;

        allMaterials[colourMaterialIndex].SetColor("_DiffuseColor", diffuse);
        allMaterials[colourMaterialIndex].SetColor("_ReflectionColor", diffuse * 1.4f);
        if (editorSetActualValue)
        {
            colourRenderer.sharedMaterials = allMaterials;
        } else
        {
            colourRenderer.materials = allMaterials;
        }

        if (remoteNetworkVehicle) return;      //another player's colour is not this player's saved paint.
        savedColor = diffuse;
        hasSavedColour = true;
    }

    /// <summary>
    /// Falls back to the shared material's diffuse when no paint has been saved for this vehicle
    /// index.
    /// </summary>
    public Color getColor() {
		if (hasSavedColour) {
			return savedColor;
		}
		else {
            return getOriginalColor();
        }
    }

    /// <summary>
    /// Reads the shared materials, so it shows the asset value. That value changes only if setColor
    /// was called with editorSetActualValue.
    /// </summary>
    public Color getOriginalColor() {
        Material[] allMaterials = colourRenderer.sharedMaterials;

        float red = allMaterials[colourMaterialIndex].GetColor("_DiffuseColor").r;
        float green = allMaterials[colourMaterialIndex].GetColor("_DiffuseColor").g;
        float blue = allMaterials[colourMaterialIndex].GetColor("_DiffuseColor").b;
        return new Color(red, green, blue);
    }

    /// <summary>
    /// True for every local human-driven vehicle, not only the one held in the static playerCar.
    /// </summary>
    public bool isPlayerCar {
        get {
            return (!isAI && !remoteNetworkVehicle);
        }
    }

    /// <summary>
    /// Returns a value between 0 and 1
    /// designed for feeding the skidmark alpha / length
    /// </summary>
    public float skidValue {
        // Prefers BikeControl's skid value, then VehicleAudio's ratio, and returns 0 when
        // airborne. The value is passed through without clamping, and updateDrift compares it with
        // 1.28.
        get {
            if (isGrounded) {
                if (_bikeControl != null) {
                    return _bikeControl.skidValue;
                } else if (_vAudio != null) {
                    return _vAudio.m_skidRatio;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Clamps to 0..1, so drift gains stop at 1 and subtractions stop at 0.
    /// </summary>
    public float boostFuel {
        get {
            return _boostFuel;
        }
        set {
            _boostFuel = Mathf.Clamp01(value);
        }
    }

    #endregion

    /// <summary>
    /// Use nitro
    /// </summary>
    /// <param name="wasShake">was shake.</param>
    public void useNos(bool wasShake = false, bool driftOverride = false, bool airtimeOverride = false, bool takedownOverride = false, bool autoBoost = false)
    {
        // Does nothing during the mission intro, a race intro, or a screen load-in. A call without
        // override flags is a manual, fuel-paid boost. Override and auto calls are free boosts.
        if (Moo_MissionStart.doingIntro) {
            return;
        }

        if (RaceManager.currentRace != null && RaceManager.currentRace.myState == RaceHandler.RaceState.INTRO) {
            return;
        }

        if (Screen_Manager.loadInTimer > -1) {
            return;
        }

        // A manual press while any boost is active still reports boosted, which completes the
        // first boost tutorial step even when no new level is reached.
        if (boostLevel > 0 && !driftOverride && !airtimeOverride && !takedownOverride && !autoBoost)
        {
            boosted();
        }

        //only use NOS if there's any
        if (boostFuel > boostFuelMin || driftOverride || airtimeOverride || takedownOverride || autoBoost) {
            //check BOOST.. old NOS... is valid.
            bool needsFuel = false;
            // Set only when a player boost level is granted. Together with needsFuel it decides
            // whether fuel is charged.
            bool gotBoost = false;

            // A manual boost also needs forward speed above 0.01, so pressing NOS while stopped or
            // reversing does nothing.
            if (!driftOverride && !airtimeOverride && !takedownOverride && !autoBoost) {
                needsFuel = true;

                //don't boost if going backwards...
                if (getForwardSpeed() <= 0.01f) {
                    return;
                }
            }

            bool doShake = false;
            // AI vehicles get 1.4 seconds added per call, with no level change and no fuel charge.
            if(isAI) {
                _boostTime += 1.4f; //bonus time for AI cars.
            } else {
                // From level 0, a fuel-paid boost gives level 2 with time capped at 2.84 s. A free
                // boost gives level 1 with time capped at 1.84 s and a flash unless it is an auto
                // boost.
                if (boostLevel == 0) {
                    if (needsFuel) {
                        if (boostFuel >= boostFuelMin) {
                            boostLevel = 2;
                            _boostTime = Mathf.Clamp(boostTime + 2.84f, 0, 2.84f);
                            gotBoost = true;
                            boosted();      //first NOS.
                        }
                    } else {
                        boostLevel = 1;
                        _boostTime = Mathf.Clamp(boostTime + 2.84f, 0, 1.84f);
                        doShake = !autoBoost;
                        gotBoost = true;
                    }
                } else if (boostLevel == 1) {
                    // At levels 1 to 3 only a fuel-paid boost does anything. It sets level 3 and
                    // refills the time to at most 2.84 s. Free boosts are ignored here.
                    if (needsFuel) {
                        if (boostFuel >= boostFuelMin) {
                            boostLevel = 3;

                            _boostTime = Mathf.Clamp(boostTime + 2.84f, 0, 2.84f);
                            gotBoost = true;
                            doubleBoosted();       //SECOND NOS!
                        }
                    } else {
                        //do nothing, no fuel!
                    }
                } else if (boostLevel == 2) {
                    if (needsFuel) {
                        if (boostFuel >= boostFuelMin) {
                            boostLevel = 3;

                            _boostTime = Mathf.Clamp(boostTime + 2.84f, 0, 2.84f);
                            gotBoost = true;
                            doubleBoosted();       //SECOND NOS!
                        }
                    } else {
                        //do nothing, no fuel!
                    }
                } else if (boostLevel == 3) {
                    if (needsFuel) {
                        if (boostFuel >= boostFuelMin) {
                            boostLevel = 3;

                            _boostTime = Mathf.Clamp(boostTime + 2.84f, 0, 2.84f);
                            gotBoost = true;
                            doubleBoosted();       //SECOND NOS!
                        }
                    } else {
                        //do nothing, no fuel!
                    }
                }
            }

            // Charges 0.1 fuel and ends any drift. For example, 0.35 fuel allows three manual
            // boosts (0.25, 0.15, 0.05) before the fuel check blocks a fourth.
            if (gotBoost && needsFuel) {
                Instructor.self.fuelConsumed(0.1f);     //notify instructor that boost was entered
                SoundHandler.playClip(SoundHandler.Sounds.weap_rocket);
                boostFuel -= 0.1f;

                if (needsFuel) {
                    endDrift();
                }

                if (RaceManager.currentRace != null) {
                    RaceManager.currentRace.notifyNOSBoost();
                }

            }

            // Set only by a free boost from level 0. Takedown, drift and airtime each choose their
            // own flash or race notification.
            if (doShake) {
                Instructor.flash("");
                Instructor.flash("");
                if (takedownOverride) {
                    Instructor.flash(TT.red("TAKEDOWN!"));
                    if (RaceManager.currentRace != null) {
                        RaceManager.currentRace.notifyTakedown();
                    }
                } else if (driftOverride) {
                    Instructor.flash(TT.red("DRIFT BOOST!"));
                } else if (airtimeOverride) {
                    if (RaceManager.currentRace != null) {
                        RaceManager.currentRace.notifyAirtimeBoost();
                    }
                } else if (wasShake) {
                    Instructor.flash(TT.red("SHAKE!"));
                } else {
                    Instructor.flash(TT.red("BOOST!"));
                }
            }
        }
    }

    /// <summary>
    /// VehicleAudio's simulated gear takes priority over the bike's. The setter affects only
    /// BikeControl.
    /// </summary>
    public int gear {
        get {
            if (_vAudio != null) {
                return _vAudio.simulatedGear;
            }

            if (_bikeControl != null) {
                return _bikeControl.currentGear;
            }

            return 0;
        }
        set {
            if (_bikeControl != null) {
                _bikeControl.currentGear = value;
            }
        }
    }

    /// <summary>
    /// Human-driven only. Puffs come from four car wheel positions and from the bike's front and
    /// back wheels when each controller is present.
    /// </summary>
    public void puffWheels() {
        if (_vControl != null && !isAI) {

            if (_vControl != null) {
                Puff.makePuff(_vControl.wheels[0].wheelCollider.transform.position);
                Puff.makePuff(_vControl.wheels[1].wheelCollider.transform.position);
                Puff.makePuff(_vControl.wheels[2].wheelCollider.transform.position);
                Puff.makePuff(_vControl.wheels[3].wheelCollider.transform.position);
            }
        }

        if (_bikeControl != null && !isAI) {
            Puff.makePuff(_bikeControl.bikeWheels.wheels.wheelBack.transform.position);
            Puff.makePuff(_bikeControl.bikeWheels.wheels.wheelFront.transform.position);
        }
    }

    /// <summary>
    /// Start a drift   
    /// </summary>
    public void startDrift(bool wasLateralStart = false) {
        //this takes PRIORITY over Forward boost, so cancel that.

        if (drifting || boostLevel > 1) {
            // Refused while already drifting or during a fuel-paid boost (level 2 or 3).
            return;
        }
        drifting = true;
    }

    /// <summary>
    /// End a drift
    /// </summary>
    public void endDrift() {
        // Reports the drift to the race only if one was running. Zeroing the steer lock time means
        // a new drift needs more than 0.05 s of fresh steering before the 0.1 threshold is passed
        // again.
        if (!drifting) {
            return;
        }

        if (RaceManager.currentRace != null) {
            RaceManager.currentRace.notifyDriftBoost();
        }
        
        currentDriftSteerLockTime = 0;
        drifting = false;
    }

    /// <summary>
    /// Runs from Update each frame using the input cached by setValues. It keeps the lateral-skid
    /// and steer-lock counters, ends or starts drifts, pays out or drains fuel, and drives the
    /// spinner.
    /// </summary>
    private void updateDrift() {
        // A drift can only start when not drifting, not reversing, grounded, and faster than 25
        // units per second (25% of full scale).
        bool shouldTestDrift = !drifting && !isReversing && isGrounded && speedPercentClampedAbs > 0.25f;

        //don't do this if in TUTORIAL and waiting for prompts.
        if (RaceManager.lastRace != null && !RaceManager.midRace) {
            shouldTestDrift = false;
        }

        // Set while the competitor is unsticking, which holds the lateral-skid count at 0.
        bool useMultiplier = false;
        if (competitor != null) {
            if (isWaitingForRestore) {
                useMultiplier = true;
            }
        }

        // Adds one fixed step per call while the skid value exceeds 1.28 and the sideways
        // direction stays the same.
        if (shouldTestDrift && !useMultiplier && skidValue > 1.28f) {
            // Mathf.Sign returns 1 for exactly 0, so no sideways motion counts as the positive
            // side.
            float torqueDirection = Mathf.Sign(_thisTransform.InverseTransformDirection(body.velocity).x);

            if (lateralSkidAccumulator == 0) {
                lateralSkidDirection = torqueDirection;     //torque set, do accumulation.
                lateralSkidAccumulator += Time.fixedDeltaTime;
            } else if (lateralSkidDirection == torqueDirection) {
                lateralSkidAccumulator += Time.fixedDeltaTime;
            } else {
                lateralSkidAccumulator = 0;               //wrong direction, reset lateral skid effect.
            }
        } else {
            lateralSkidAccumulator = 0;               //not grounded, reset lateral skid effect.
        }

        float deltaTime = Time.deltaTime;

        //drift state should be modified by steer input
        if (Mathf.Abs(cachedInSteer) > 0.1f) {
            // With the 0.5 cap and a fall at frame time, releasing the steering ends a drift a
            // little over 0.5 s later, when the value goes below 0.
            currentDriftSteerLockTime = Mathf.Clamp(currentDriftSteerLockTime + deltaTime * 2, 0, 0.5f);
        } else {
            currentDriftSteerLockTime -= deltaTime;
        }

        if (drifting) {
            currentDriftingTime += Time.deltaTime;

            // A drift ends below 14 units per second. Several end checks can run in one frame;
            // endDrift returns early once drifting is false.
            if (speedPercentClampedAbs < 0.14f) {
                endDrift();
            }

            if (currentDriftSteerLockTime < 0) {
                endDrift();
            }

            if (lateralSkidAccumulator < 0) {
                endDrift();
            }

            spinnerAngleTarg = _vControl.steerAngle * 0.5f;
            // Checked again because an endDrift call above may already have cleared it.
            if (drifting) {
                if (boostLevel <= 1) {
                    // Drifting at boost level 1 or less earns 0.2 fuel per second, so a 2.5 s
                    // drift earns 0.5, up to the clamp at 1.
                    boostFuel += Time.deltaTime * 0.2f;             //generate nitro from drifting!
                } else {
                    //cancel drift if boosting if 2+x since drift is lower priority.
                    endDrift();
                }
            }
        } else {
            currentDriftingTime = 0;
            spinnerAngleTarg = 0;

            if(boosting && boostLevel > 1) {
                // Outside a drift a fuel-paid boost drains 0.1 fuel per second, so a full 2.84 s
                // boost uses about 0.28 on top of its 0.1 cost.
                boostFuel -= Time.deltaTime * 0.1f; //drain double NOS
            }

            // Starting a drift needs the test conditions, more than 0.1 s of steer lock, and the
            // brake held.
            if(shouldTestDrift && currentDriftSteerLockTime > 0.1f &&  cachedBrake > 0) {
                //drifting!
                startDrift();
            }
        }

        // Eases the spinner toward its target by a share of the gap each frame, spinLerp times
        // frame time. In the air the target is 0 and the rate doubles, so at 60 fps about 13% of
        // the gap closes per frame instead of about 7%.
        var spinLerp = 4f;
        if (!isGrounded) {
            spinnerAngleTarg = 0;
            spinLerp = 8;
        }

        spinnerAngleActual += (spinnerAngleTarg - spinnerAngleActual) * spinLerp * Time.deltaTime;

        if (spinner != null) {
            spinner.transform.localEulerAngles = new Vector3(0, spinnerAngleActual, 0);
        }
    }

    /// <summary>
    /// True only online in scavenge or race modes while the server is predicted to be in
    /// countdown-buffer, init or countdown mode and the dispatcher has synced. In the garage or out
    /// of game it is false.
    /// </summary>
    public bool pauseForIntro {
        get {
            if (GameManager.playerInGarage) {
                return false;
            }

            if (!GameManager.playerInGame) {
                return false;
            }

            if (NetplayManager.onlineMode) {
                if (Game_Scavenge.active || Game_Race.active) {
                    if (NetplayManager.dispatcherInstance != null) {
                        if (NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_COUNTDOWNBUFFER ||
                            NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_INIT ||
                            NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_COUNTDOWN) {
                            if (NetplayManager.dispatcherInstance.hasSynceed) {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }

    public bool pauseControls {
        get {
            //cut off controls while doing a cinematic.
            if (doingCinematic) {
                return true;
            }

            if (pauseForIntro) {
                return true;
            }

            return false;
        }
    }

    private bool lastPaused = false;
    /// <summary>
    /// The single entry point for driver input from any source. Drift steering is doubled and
    /// paused controls are replaced before clamping. Then the press edges of brake and NOS are
    /// handled, and finally the values are written to the VehicleController and the BikeControl.
    /// </summary>
    public void setValues(float inSpeed, float inSteer, float inBrake, float inHandBrake, float inNos)
    {
        if (drifting) {
            // Doubling before the clamp below means half a stick already gives full steering lock
            // in a drift: 0.3 becomes 0.6, and 0.7 becomes 1.4, which is clamped to 1.
            inSteer = Mathf.Clamp(inSteer * 2, -2, 2);
        }

        // While paused, speed, steer, brake and NOS are zeroed and the handbrake is fully on.
        if (pauseControls) {
            inSpeed = 0;
            inSteer = 0;
            inBrake = 0;
            inHandBrake = 1;
            inNos = 0;
        }

        cachedInSpeed = Mathf.Clamp(inSpeed, -1, 1);
        cachedInSteer = Mathf.Clamp(inSteer, -1, 1);
        cachedBrake = Mathf.Clamp01(inBrake);
        cachedHandbrake = Mathf.Clamp01(inHandBrake);
        cachedNOS = Mathf.Clamp01(inNos);

        // For remote vehicles, a boost timer that fell since the previous call forces NOS input
        // on.
        if (remoteNetworkVehicle && lastBoostTime > _boostTime) {
            cachedNOS = 1;
        }

        lastBoostTime = _boostTime;

        // A new brake press cancels a fuel-paid boost (level above 1) and any drift. A free level
        // 1 boost survives braking.
        if (cachedBrake > 0 && !lastBrake) {
            if (boosting && boostLevel > 1) {
                endBoost();
            }
            if (drifting) {
                endDrift();
            }
        }

        // Only the press edge triggers useNos, so holding the button gives one attempt.
        if (cachedNOS > 0 && !lastNOS) {
            useNos();
        }

        // Once the brake is held during a drift, the VehicleController gets zero brake until the
        // brake reaches exactly 0.
        if (drifting && cachedBrake > 0) {
            mustReleaseBrake = true;
        }

        if (cachedBrake == 0) {
            mustReleaseBrake = false;
        }

        if (_vControl != null) {
            _vControl.throttleInput = cachedInSpeed;
            // Steering eases toward the target by 8 times frame time per call. At 60 fps about 13%
            // of the gap closes each call.
            _vControl.steerInput += (cachedInSteer - _vControl.steerInput) * Time.deltaTime * 8;
            if (drifting || mustReleaseBrake) {
                _vControl.brakeInput = 0;
            } else {
                _vControl.brakeInput = cachedBrake;
            }
            _vControl.handbrakeInput = cachedHandbrake;
        }

        // BikeControl gets the clamped values directly, without steer smoothing or brake
        // suppression.
        if (_bikeControl != null) {
            _bikeControl.AI_ACCEL = cachedInSpeed;
            _bikeControl.AI_STEER = cachedInSteer;
            _bikeControl.AI_BRAKE = cachedBrake;
            _bikeControl.AI_HANDBRAKE = cachedHandbrake;
        }

        lastBrake = cachedBrake > 0;
        lastNOS = cachedNOS > 0;
    }

    /// <summary>
    /// Blocked by dontAlterCar. For human cars with a VehicleController, FixedUpdate rewrites
    /// maxDriveForce from initialPower each step unless dontAlterCar is set.
    /// </summary>
    public void setMotorPerformance(float inVal) {
        if (dontAlterCar) {
            return;
        }

        if (_vControl != null) {
            _vControl.maxDriveForce = inVal;
        }

        if (_bikeControl != null) {
            _bikeControl.bikeSetting.bikePower = inVal;
        }
    }

    public bool accelerating {
        get {
            if (_carMain != null) {
                return _carMain.isForwardDown;
            }

            if (_bikeControl != null) {
                return _bikeControl.isForwardDown;
            }
            return false;
        }
    }
    /// <summary>
    /// Reads and writes the drive force directly, without the dontAlterCar check that
    /// setMotorPerformance makes.
    /// </summary>
    public float motorPerformance {
        get {
            if (_vControl != null) {
                return _vControl.maxDriveForce;
            }

            if (_bikeControl != null) {
                return _bikeControl.bikeSetting.bikePower;
            }

            return 0;
        }
        set {
            if (_vControl != null) {
                _vControl.maxDriveForce = value;
            }

            if (_bikeControl != null) {
                _bikeControl.bikeSetting.bikePower = value;
            }
        }
    }

    /// <summary>
    /// Creates an empty child at the given local position with zero local rotation.
    /// </summary>
    public GameObject addSub(string inName, Vector3 inPos) {
        GameObject returnable = new GameObject(inName);
        returnable.transform.parent = transform;
        returnable.transform.localPosition = inPos;
        returnable.transform.localEulerAngles = Vector3.zero;
        return returnable;
    }

    //all competitors have this
    public void makeCompetitor(int racerID, int charID) {
        // Getting the component cache first ensures later calls find their cached components. It
        // does nothing after the first run.
        getSubParts();

        // Missing spawn points are created: the weapon 1.4 up, the rear weapon 3 behind, and the
        // HUD 3 behind.
        if (weapon_spawn_point == null) {
            weapon_spawn_point = addSub("weapon_spawn", Vector3.up * 1.4f);
        }

        if (weapon_spawn_point_rear == null) {
            weapon_spawn_point_rear = addSub("weapon_spawn_rear", Vector3.forward * -3.0f);
        }

        if (hud_spawn_point == null) {
            hud_spawn_point = addSub("hud_spawn", Vector3.forward * -3.0f);
        }

        // The Competitor, its weapon detail objects and the HUD are created only once. Later calls
        // only re-run init and the arrow setup.
        if (competitor == null) {
            competitor = gameObject.AddComponent<Competitor>();
            // the competitor drives a racer, not the traffic AI
            AIHandler trafficAI = GetComponent<AIHandler>();
            if (trafficAI != null) {
                trafficAI.enabled = false;
            }
            // added at runtime, so its weapon parts are made here
            competitor.weapon_spawn_point = weapon_spawn_point;
            competitor.weapon_spawn_point_rear = weapon_spawn_point_rear;
            competitor.weapon_detail_rocketlauncher = addSub("weapon_detail_rocketlauncher", Vector3.up * 1.4f);
            competitor.weapon_detail_cannon = addSub("weapon_detail_cannon", Vector3.up * 1.4f);
            competitor.weapon_detail_stopsign = addSub("weapon_detail_stopsign", Vector3.forward * -2.0f);
            competitor.weapon_detail_oilslick = addSub("weapon_detail_oilslick", Vector3.forward * -2.0f);

            hudObject = Instantiate(VehicleManager.self.CarHudPrefab).GetComponent<CarHud>();
            hudObject.myController = this;
            hudObject.transform.localEulerAngles = Vector3.zero;
            hudObject.transform.localPosition = hud_spawn_point.transform.localPosition;
            hudObject.targObject = hud_spawn_point;
        }

        competitor.init(racerID, charID);
        setInitialArrowConditions();
    }


    /// <summary>
    /// Requires a NetplayManager. The map marker is raised 0.8, its renderer hidden and its layer
    /// set to Default. CarSync is cached, which updateColour needs for remote vehicles. Remote
    /// vehicles also get a NetplayLabel that follows the marker and shows the photon owner id.
    /// </summary>
    public void makeNetworkVehicle() {
        if(NetplayManager.self == null) {
            return;
        }

        GameObject markerObj = simpleMapMarker;

        if (simpleMapMarker != null) {
            simpleMapMarker.transform.localPosition += (Vector3.up * 0.8f);
            Renderer _markerRend = simpleMapMarker.GetComponent<Renderer>();
            if (_markerRend != null) {
                _markerRend.enabled = false;
            }
            simpleMapMarker.layer = LayerMask.NameToLayer("Default");
            markerObj = simpleMapMarker;
        }

        _carSync = GetComponent<CarSync>();
        if (remoteNetworkVehicle) {
            NetplayLabel label = Instantiate(NetplayManager.self.prefab_NetplayLabel).GetComponent<NetplayLabel>();
            label.initialise(markerObj, _carSync.photonView.ownerId);
            Debug.Log("Creating label for owner: " + _carSync.photonView.ownerId);
        }
    }

    public void hitMine()
    {
    }

    /// <summary>
    /// A local human vehicle falling below y = -44 is restored to its start.
    /// </summary>
    public void updateYPos() {
        if (isPlayerCar) {
            if (transform.position.y < -44) {
                nativeRestore(true);
            }
        }
    }

    /// <summary>
    /// Ends any boost at once. The NOS audio fades out through Update.
    /// </summary>
    public void endBoost() {
        _boostTime = 0;
        boostLevel = 0;
    }

    public void sendToCamera(bool instant = false) {

        if (GetComponent<CarMain>() != null) {
            GetComponent<CarMain>().sendToCamera();
        }
    }

    /// <summary>
    /// In chase missions both arrows must be set. The mission's first AI car shows teamArrow, its
    /// second shows otherTeamArrow, and everyone else shows neither. Otherwise AI cars on the
    /// player's team show teamArrow, other AI cars show otherTeamArrow, and human cars show
    /// neither.
    /// </summary>
    public void setInitialArrowConditions() {
        isBearer = false; //override initial bearer status.

        if (MissionManager.currentMission != null && MissionManager.currentMission.chaseMode)
        {
            if(teamArrow != null && otherTeamArrow != null)
            {
                if (isAI)
                {
                    //CHECK 1
                    if (MissionManager.currentMission.getFirstAICar() == this)
                    {
                        teamArrow.gameObject.SetActive(true);
                    } else
                    {
                        teamArrow.gameObject.SetActive(false);
                    }

                    //CHECK 2
                    if (MissionManager.currentMission.getSecondAICar() == this)
                    {
                        otherTeamArrow.gameObject.SetActive(true);
                    }
                    else
                    {
                        otherTeamArrow.gameObject.SetActive(false);
                    }

                }
                else
                {
                    otherTeamArrow.gameObject.SetActive(false);
                    teamArrow.gameObject.SetActive(false);
                }
            }
            
        } else
        {
            //outidicate player team
            if (otherTeamArrow != null) {
                if (!isPlayerTeam && isAI) {
                    otherTeamArrow.gameObject.SetActive(true);
                } else {
                    otherTeamArrow.gameObject.SetActive(false);
                }
            }

            //indicate enemy team.
            if (teamArrow != null) {
                teamArrow.gameObject.SetActive(false);

                if (isPlayerTeam && isAI) {
                    teamArrow.gameObject.SetActive(true);
                } else {
                    teamArrow.gameObject.SetActive(false);
                }
            }

        }
    }

    /// <summary>
    /// Runs at most once. It caches the driving, audio and damage components. For VehicleController
    /// cars it adds a SuspensionLeech to human cars and a trail on each of the four wheels. Bikes
    /// get front and back trails. Human vehicles also get boost trails, a wind trail and two NOS
    /// audio sources.
    /// </summary>
    private void getSubParts() {
        if (gotSubParts) {
            return;
        }

        gotSubParts = true;

        _thisTransform = transform;

        _bikeControl = GetComponent<BikeControl>();

        _carMain = GetComponent<CarMain>();

        _vControl = GetComponent<VehicleController>();
        _vAudio = GetComponent<VehicleAudio>();
        _vDamage = GetComponent<VehicleDamage>();

        if (isAI) {
            _aiHandler = GetComponent<AIHandler>();
        }

        if (_vControl != null) {
            if (!isAI) {
                gameObject.AddComponent<SuspensionLeech>();
            }
            WheelTrail.addTo(this, _vControl.wheels[0].wheelTransform);
            WheelTrail.addTo(this, _vControl.wheels[1].wheelTransform);
            WheelTrail.addTo(this, _vControl.wheels[2].wheelTransform);
            WheelTrail.addTo(this, _vControl.wheels[3].wheelTransform);
        }

        if (_bikeControl != null) {
            WheelTrail.addTo(this, _bikeControl.bikeWheels.wheels.wheelFront);
            WheelTrail.addTo(this, _bikeControl.bikeWheels.wheels.wheelBack);
        }

        if (!isAI) {
            BoostTrail.addTo(this, trailLeft);
            BoostTrail.addTo(this, trailRight);
            WindTrail.addTo(this, _thisTransform, new Vector3(0, 0.8f, -2.6f));

            clipNos = gameObject.AddComponent<AudioSource>();
            clipNos.playOnAwake = false;
            clipNos.loop = false;
            // getClip returns an array, and the first clip is used.
            clipNos.clip = SoundHandler.getClip(SoundHandler.Sounds.clip_nos)[0];

            clipMoreNos = gameObject.AddComponent<AudioSource>();
            clipMoreNos.playOnAwake = false;
            clipMoreNos.loop = false;
            clipMoreNos.clip = SoundHandler.getClip(SoundHandler.Sounds.clip_morenos)[0];
        }
    }

	/// <summary>
	/// Retried until it succeeds. A remote vehicle waits until CarSync exists and has received a
	/// network colour, then uses that colour instead of the saved paint. Without a colourRenderer
	/// the flag stays unset.
	/// </summary>
	public void updateColour() {

        bool doDebugColour = true;
        if (doDebugColour) {
            //update color every frame until we get a colour
            if (didApplyColour) {
                return;
            }

            //is a remote vehicle, so we must set up the colour from the network sync script.
            if (remoteNetworkVehicle) {

                //wait until net player has got colour...
                if (_carSync == null) {
                    return;
                }

                if (_carSync.gotNetworkColor == false) {
                    return;
                }
            }

            if (colourRenderer != null) {
                didApplyColour = true;

                Color _col = getColor();
                if (remoteNetworkVehicle) {
                    _col = GetComponent<CarSync>().networkColor;
                }

                setColor(_col.r, _col.g, _col.b, false);
            }
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start() {
        // Vehicles placed without VehicleManager become remote and non-AI here, before the checks
        // below, so the human-player branch skips them.
        if (!spawnedByVehicleManager) {
            isAI = false;
            isInTeam = false;
            isPlayerTeam = false;
            remoteNetworkVehicle = true;
            //very important.
            VehicleManager.configureVehicleStartup(this);
        }

        
		// The body and transform are cached before anything below reads them.
		body = GetComponent<Rigidbody> ();
        _boostTime = 0;

		_thisTransform = transform;

		// Applies colour now. Local human cars retry from Update until it succeeds.
		updateColour ();

        // A local human vehicle outside the garage starts with full fuel, becomes the static
        // playerCar unless prevented, and collects its seats.
        if (!isAI && !remoteNetworkVehicle && !GameManager.playerInGarage) {
            boostFuel = 1;

            if (!preventFromBecomingPlayerCar){
                playerCar = this;
            }

            CollectableManager.setCacheDirty(false);

            getSeats(_thisTransform);
        }

        // Every vehicle looks up its spinner, not only human ones.
        getSpinner(_thisTransform);

        // Outside game and garage, FixedUpdate fetches the sub-parts later, once the player is in
        // game.
        if (GameManager.playerInGame || GameManager.playerInGarage) {
            getSubParts();
        }

        if (!isAI && !GameManager.playerInGarage && GameManager.levelWasSelected) {
            clipNos = gameObject.AddComponent<AudioSource>();
            clipNos.playOnAwake = false;
            clipNos.loop = false;
            clipNos.clip = SoundHandler.getClip(SoundHandler.Sounds.clip_nos)[0];

            clipMoreNos = gameObject.AddComponent<AudioSource>();
            clipMoreNos.playOnAwake = false;
            clipMoreNos.loop = false;
            clipMoreNos.clip = SoundHandler.getClip(SoundHandler.Sounds.clip_morenos)[0];
        }

        if (simpleMapMarker != null) {
            simpleMapMarker.SetActive(true);
        }

        _startPosition = _thisTransform.position;


        _startPosition = _thisTransform.position;

        elapsedTime = 0;

        // Tutorial races start with no fuel, which overrides the full tank given above.
        if (RaceManager.isTutorialRace)
        {
            boostFuel = 0;
        }

        // VehicleAudio is turned off for vehicles created while the player is not in game.
        if (!GameManager.playerInGame) {
            var audioSys = GetComponent<VehicleAudio>();
            if (audioSys != null) {
                audioSys.enabled = false;
            }
        }

        hasInitialised = true;
    }

    public bool hasInitialised = false;

    public static Collectable closestCollectable = null;
    public float lastCheckTime = 0;

    #region Box Locator

    void updateBoxLocator()
    {
    }

    public static void clearClosestCollectable()
    {
        closestCollectable = null;
    }

    /// <summary>
    /// Returns false and clears the static when the collectable or its subObject is gone. Unity's
    /// null check also catches destroyed objects.
    /// </summary>
    public static bool closestCollectableIsAvailable()
    {
        if (closestCollectable == null) {
            clearClosestCollectable();
            return false;
        }

        if (closestCollectable.subObject == null) {
            clearClosestCollectable();
            return false;
        }

        return true;
    }

    #endregion


    /// <summary>
    /// Per-frame work, in this order: the pause position hold, drift, slow time, human-only
    /// tutorial, cinematic, colour and height checks, the boost countdown, NOS audio, the brake
    /// tutorial, the airtime counters, and the minimap marker.
    /// </summary>
    void Update() {

        // A vehicle flagged preventFromBecomingPlayerCar is destroyed on any frame when the player
        // is not in game.
        if (preventFromBecomingPlayerCar && !GameManager.playerInGame) {
            Destroy(gameObject);
            return;
        }

        //pause physics engine.
        if (FrameTicker.doingPause && !lastPaused) {
            // The first paused frame records the position and later paused frames pin the
            // transform there. Because zero means nothing captured, a vehicle paused exactly at
            // the origin is not pinned.
            restorePos = body.transform.position;
        } else if (FrameTicker.doingPause && lastPaused && restorePos != Vector3.zero) {
            body.transform.position = restorePos;
        }
        lastPaused = FrameTicker.doingPause;

        updateDrift();

        updateSlowTime();

        updateBoxLocator();

        // Only local human vehicles run the tutorial, cinematic, colour and fall-out checks.
        if (isPlayerCar) {
            updateNonRaceTutorial();
            updateCinematic();

            updateColour();
            updateYPos();
        }

        // The boost counts down in scaled time, so slow motion stretches it. The level returns to
        // 0 once it expires.
        _boostTime -= Time.deltaTime;
        if (_boostTime <= 0) {
            _boostTime = 0;
            boostLevel = 0;
        }

        //manage engine sounds..
        bool shouldPlay = !GameManager.liteMode && competitor != null && !doingTimeeffects && StateManager.allClear && !MooManager.activeMenus;
        // Level 3 plays clipMoreNos and levels 1 and 2 play clipNos, each at full volume. An idle
        // clip fades by 0.2 of its volume per second, so going from 1 to 0.01 takes about 23 s
        // before it stops. When play is not allowed both clips pause.
        if (!isAI && clipNos != null && clipMoreNos != null) {
            if (shouldPlay) {
                //manage NOS clips
                if(boostLevel == 3) { //extra nitro
                    if (!clipMoreNos.isPlaying && shouldPlay) {
                        clipMoreNos.Play();
                    }
                    clipMoreNos.volume = 1f;
                } else {
                    clipMoreNos.volume += (0 - clipMoreNos.volume) * Time.deltaTime * 0.2f;
                    if (clipMoreNos.volume < 0.01f && clipMoreNos.isPlaying) {
                        clipMoreNos.Stop();
                    }
                }

                if(boostLevel == 2 || boostLevel == 1) {
                    if (!clipNos.isPlaying && shouldPlay) {
                        clipNos.Play();
                    }
                    clipNos.volume = 1f;
                } else {
                    clipNos.volume += (0 - clipNos.volume) * Time.deltaTime * 0.2f;
                    if (clipNos.volume < 0.01f && clipNos.isPlaying) {
                        clipNos.Stop();
                    }
                }
            } else {
                clipNos.volume = 0;
                clipNos.Pause();
                clipMoreNos.Pause();
            }
        }

        // Feeds the current brake state to the drift tutorial timers each frame.
        doubleBraked(cachedBrake > 0);

        if(temporaryFlight) {
            temporaryFlightTime += Time.unscaledDeltaTime;
        } else {
            temporaryFlightTime = 0;
        }

        // Airtime counts in unscaled time. Landing after more than 1 s in the air grants a free
        // airtime boost. lastTimeOffGround keeps the last non-zero airtime.
        if (!isGrounded)
        {
            if (!Moo_MissionStart.doingIntro) {
                timeOffGround += Time.unscaledDeltaTime;
            }
            timeOnGround = 0;
        }
        else
        {
            timeOnGround += Time.unscaledDeltaTime;

            if (timeOffGround > 1f && !Moo_MissionStart.doingIntro) {
                //landed!
                useNos(false, false, true);
            }

            if(timeOffGround != 0) {
                lastTimeOffGround = timeOffGround;
            }

            timeOffGround = 0;
        }

        // Runs only for vehicles that have a marker. A negative health shrinks the marker to zero
        // and forgets its id. Otherwise the marker follows the position, except during race
        // evaluation, and turns with the vehicle unless this is the static player car.
        if (myMarkerId != -1 && MinimapManager.Instance != null)
        {
            bool showStatus = true;
            if(Moo_Eval.doingRaceEval) {
                showStatus = false;
            }

            if (myMarkerId > -1 && carHealth < 0)
            {
                Debug.Log("removing my marker");
                MinimapManager.Instance.SetMarkerScale(MinimapManager.MarkerType.ng_tex_4star_fourstar, myMarkerId, Vector3.zero);
                myMarkerId = -1;
            }

            if (showStatus && myMarkerId > -1 && MinimapManager.Instance.MarkerIsValid(MinimapManager.MarkerType.ng_tex_4star_fourstar, myMarkerId))
            {
                MinimapManager.Instance.SetMarkerLocation(MinimapManager.MarkerType.ng_tex_4star_fourstar, myMarkerId, _thisTransform.position);
                if (this != playerCar)
                {
                    MinimapManager.Instance.SetMarkerRotation(MinimapManager.MarkerType.ng_tex_4star_fourstar, myMarkerId, _thisTransform.localEulerAngles.y);
                }
            }
        }
    }

    /// <summary>
    /// -1 means no cinematic. doCinematic sets it to 1, and updateCinematic lowers it by the fixed
    /// step per frame until it reaches -1. With a 0.02 step that is 100 frames.
    /// </summary>
    public float cinematicTimer = -1;
    public bool doingCinematic {
        get {
            return cinematicTimer > -1;
        }
    }

    public bool doingTakedown {
        get {
            return doingTimeeffects && wasTakedown;
        }
    }

    #region Time Settings

    /// <summary>
    /// The slow-motion scale and its target. updateSlowTime eases one toward the other and passes
    /// the result to FrameTicker.doTutorial each frame.
    /// </summary>
    private float timeScale = 1;
    private float timeTarg = 1;
    public bool doingTimeeffects
    {
        get
        {
            return (isSlowing || isReturning);
        }
    }

    public bool isFlashing
    {
        get
        {
            if(competitor != null)
            {
                return competitor.isFlashing;
            }
            return false;
        }
    }

    /// <summary>
    /// True while the competitor is unsticking. It blocks drift accumulation, temporary flight and
    /// new cinematics.
    /// </summary>
    public bool isWaitingForRestore {
        get {
            if (competitor != null) {
                return competitor.isUnsticking;
            }
            return false;
        }
    }

    /// <summary>
    /// Only mid-race, when not flashing and not already in a cinematic. It cancels slow time. Human
    /// drivers get hidden prefabs and a saturation timer. Each angular velocity component is set to
    /// a random value from 0 to 400.
    /// </summary>
    public void doCinematic() {
        if (!isFlashing && !doingCinematic && RaceManager.midRace) {
            cancelSlowTime();
            cinematicTimer = 1.0f;

            if (!isAI) {
                GameManager.Instance.hideAllPrefabs();
                FrameTicker.saturationTimer = 4;
            }

            body.angularVelocity = new Vector3(Random.value, Random.value, Random.value) * 400f;
        }
    }

    /// <summary>
    /// Mid-race only. The rigidbody hit in the collision must carry this controller, which is told
    /// of breakage. If no time effect is running, this vehicle gains 0.4 fuel and starts takedown
    /// slow motion.
    /// </summary>
    public void doTakedown(Collision coll) {
        if (RaceManager.midRace) {
            if (coll != null) {
                //notify mission breakage! Breaks HUD elements!
                Motorcycle_Controller mc = coll.rigidbody.GetComponent<Motorcycle_Controller>();
                mc.notifyBreakage();
            }

            if (!doingTimeeffects) {
                doSlowTime(true);
                boostFuel += 0.4f;
            }
            if (!isAI) {
                SoundHandler.playClip(SoundHandler.Sounds.clip_smash);
            }

            Instructor.flash("");
            Instructor.flash("");
            Instructor.flash(TT.red("TAKEDOWN"));
        }
    }

    /// <summary>
    /// A local human vehicle tipped past 120 degrees from upright (up.y below -0.5) mid-race starts
    /// a cinematic. This is blocked while the static player car is already in a cinematic or time
    /// effect. The timer then runs down in fixed steps until endCinematic.
    /// </summary>
    public void updateCinematic() {
        //do not do HIT CAMERA if there's another vehicle doing cinematic...
        bool preventNewCinematic = false;
        if(playerCar != null && playerCar.competitor != null) {
            if (playerCar.doingCinematic || playerCar.doingTimeeffects) {
                preventNewCinematic = true;
            }
        }

        if (!isFlashing && !doingCinematic && RaceManager.midRace && !isWaitingForRestore && !preventNewCinematic) {
            if (transform.up.y < -0.5) {
                if (!isAI) {
                    doCinematic();
                } else {
                    nativeRestore();
                }
            }
        }

        if (cinematicTimer > -1) {
            cinematicTimer -= Time.fixedDeltaTime;

            if (cinematicTimer <= -1) {
                //restore vehicle.
                endCinematic();
            }
        }
    }

    /// <summary>
    /// Human drivers still racing get the prefabs back and the saturation reset, then a restore and
    /// an auto boost. The auto boost gives level 1 for 1.84 s with no flash.
    /// </summary>
    public void endCinematic() {
        cinematicTimer = -1;

        if (!isAI && !m_finishedRace) {
            GameManager.Instance.unHideAllPrefabs();
            FrameTicker.saturationTimer = 0;

            //restore
            nativeRestore();
            useNos(false, false, false, false, true);
        }
    }

    /// <summary>
    /// Human only. Slowing eases the scale toward 0.25 by 4 times frame time per frame, so 1.0
    /// first steps to 0.95 at 60 fps and gets within 0.01 of the target in about 1.1 s. Returning
    /// then eases back to the default and snaps to it. Tutorial examples push the scale toward near
    /// zero. Otherwise it stays at the default.
    /// </summary>
    public void updateSlowTime() {
        if (isAI) {
            return;
        }

        if (isSlowing) {
            timeTarg = 0.25f;
            timeScale += (timeTarg - timeScale) * Time.unscaledDeltaTime * 4;

            if (timeScale <= timeTarg + 0.01f) {
                isSlowing = false;
                isReturning = true;
            }
        } else if (isReturning) {
            timeTarg = FrameTicker.defaultScale;
            timeScale += (timeTarg - timeScale) * Time.unscaledDeltaTime * 4;

            if (timeScale >= timeTarg - 0.01f) {
                isReturning = false;
                timeScale = FrameTicker.defaultScale;
            }
        } else if (RaceManager.doingBoostExample || RaceManager.doingBoostExample2 || RaceManager.doingDriftExample || RaceManager.doingDriftExample2) {
            timeTarg = 0.000001f;
            timeScale += (timeTarg - timeScale) * Time.unscaledDeltaTime * 4;
        } else {
            timeTarg = FrameTicker.defaultScale;
            timeScale = FrameTicker.defaultScale;
        }

        FrameTicker.doTutorial(timeScale);
    }

    /// <summary>
    /// Human only, and refused while flashing, during a time effect, or after finishing.
    /// </summary>
    public void doSlowTime(bool inWasTakedown = false) {

        if (isAI) {
            return;
        }

        if (isFlashing || doingTimeeffects || m_finishedRace) {
            return;
        }

        //give boost
        if (!wasTakedown) {
            useNos(false, false, false, true);
        } else {
            boostFuel += 0.2f;
        }


        isSlowing = true;
        isReturning = false;
        wasTakedown = inWasTakedown;
    }

    [HideInInspector]
    public bool wasTakedown = false;
    public bool isSlowing = false;
    public bool isReturning = false;

    /// <summary>
    /// Clears both phases. The next updateSlowTime then snaps the scale back to the default, unless
    /// a tutorial example is running.
    /// </summary>
    public void cancelSlowTime() {
        isSlowing = false;
        isReturning = false;
    }

    #endregion
    

    /// <summary>
    /// Any boost, even a repeated press, completes the first boost tutorial example while it is
    /// active.
    /// </summary>
    public void boosted() {
        if (RaceManager.doingBoostExample) {
            RaceManager.doneBoostExample = true;
            RaceManager.doingBoostExample = false;
        }
    }

    public void doubleBoosted() {
        if (RaceManager.doingBoostExample2) {
            RaceManager.doneBoostExample2 = true;
            RaceManager.doingBoostExample2 = false;
        }
    }

    private float driftExampleBrakeTime = 0;
    private float driftExample2BrakeTime = 0;
    /// <summary>
    /// Brake hold time is counted in unscaled time because tutorial examples bring the time scale
    /// near zero. Holding 0.14 s completes the first drift example. Holding 0.5 s completes the
    /// second and clears the "tutorialRace" preference.
    /// </summary>
    public void doubleBraked(bool state) {
        if (isAI) {
            return;
        }

        if (!GameManager.playerInGame) {
            return;
        }

        if (state) {
            driftExampleBrakeTime += Time.unscaledDeltaTime;
        } else {
            driftExampleBrakeTime = 0;
        }

        if (RaceManager.doingDriftExample && driftExampleBrakeTime >= 0.14f) {
            RaceManager.doneDriftExample = true;
            RaceManager.doingDriftExample = false;
        }

        if (state) {
            driftExample2BrakeTime += Time.unscaledDeltaTime;
        } else {
            driftExample2BrakeTime = 0;
        }

        if (RaceManager.doingDriftExample2 && driftExample2BrakeTime >= 0.5f) {
            RaceManager.doneDriftExample2 = true;
            RaceManager.doingDriftExample2 = false;
            PlayerPrefs.SetInt("tutorialRace", 0);
        }
    }

    private float timeSinceLastTutorial = 0;
    /// <summary>
    /// The timers advance whenever in game outside a tutorial pause. Prompts run only in a tutorial
    /// race, with no post-race overlay, no load-in, a human driver and StateManager clear, and only
    /// above 20 units per second. Any example still active after 8 s completes itself. Each next
    /// example needs more than 2 s since the last prompt and an elapsed time of at least 3, 5, 7 or
    /// 9 s, in order.
    /// </summary>
    public void updateNonRaceTutorial() {
        if (!GameManager.playerInGame) {
            return;
        }

        if (!FrameTicker.doingTutorial) {
            elapsedTime += Time.unscaledDeltaTime;
            timeSinceLastTutorial += Time.unscaledDeltaTime;
        }

        //do not check during post-race tutorial overlays.
        if (RaceManager.lastRace != null) {
            return;
        }

        if (!RaceManager.isTutorialRace)
            return;

        if (Screen_Manager.loadInTimer > -1) {
            return;
        }

        if (isAI) {
            return;
        }

        if (!StateManager.allClear) {
            return;
        }

        if (speedPercentClampedAbs > 0.2f) {
            if (timeSinceLastTutorial > 8 && RaceManager.doingBoostExample) {
                RaceManager.doneBoostExample = true;
                RaceManager.doingBoostExample = false;
            }

            if (timeSinceLastTutorial > 8 && RaceManager.doingBoostExample2) {
                RaceManager.doneBoostExample2 = true;
                RaceManager.doingBoostExample2 = false;
            }

            if (timeSinceLastTutorial > 8 && RaceManager.doingDriftExample) {
                RaceManager.doneDriftExample = true;
                RaceManager.doingDriftExample = false;
            }

            if (timeSinceLastTutorial > 8 && RaceManager.doingDriftExample2) {
                RaceManager.doneDriftExample2 = true;
                RaceManager.doingDriftExample2 = false;
            }


            if (timeSinceLastTutorial > 2 && elapsedTime >= 3 && !(RaceManager.doingTutorialEffect) && !(RaceManager.doneBoostExample)) {
                RaceManager.doingBoostExample = true;

                Instructor.flash("", false, false);
                Instructor.flash("", false, false);

                Instructor.flash("");

                // Each boost example supplies 0.5 fuel and clears any running boost, so the player
                // can complete it from a known state.
                boostFuel = 0.5f;
                Instructor.forceCheck();
                endBoost();
                timeSinceLastTutorial = 0;
            }

            if (timeSinceLastTutorial > 2 && elapsedTime >= 5 && !(RaceManager.doingTutorialEffect) && !(RaceManager.doneBoostExample2) && RaceManager.doneBoostExample) {
                RaceManager.doingBoostExample2 = true;

                Instructor.flash("", false, false);
                Instructor.flash("", false, false);

                Instructor.flash("");
                Instructor.forceCheck();
                boostFuel = 0.5f;
                endBoost();
                timeSinceLastTutorial = 0;
            }

            if (timeSinceLastTutorial > 2 && elapsedTime >= 7 && !(RaceManager.doingTutorialEffect) && RaceManager.doneBoostExample && RaceManager.doneBoostExample2 && !(RaceManager.doneDriftExample)) {
                RaceManager.doingDriftExample = true;

                Instructor.flash("", false, false);
                Instructor.flash("", false, false);

                Instructor.flash("");
                Instructor.forceCheck();
                endBoost();
                timeSinceLastTutorial = 0;
            }

            if (timeSinceLastTutorial > 2 && elapsedTime >= 9 && !(RaceManager.doingTutorialEffect) && RaceManager.doneBoostExample && RaceManager.doneBoostExample2 && RaceManager.doneDriftExample && !(RaceManager.doneDriftExample2)) {
                RaceManager.doingDriftExample2 = true;

                Instructor.flash("", false, false);
                Instructor.flash("", false, false);

                Instructor.flash("");
                Instructor.forceCheck();
                endBoost();
                timeSinceLastTutorial = 0;
            }
        }

    }

    /// <summary>
    /// Vehicles that are not competitors always count as near the player.
    /// </summary>
    public bool nearPlayer() {
        if (competitor) {
            return competitor.nearPlayer;
        }

        return true;
    }


    public float flyTriggerForceHorz = 10;
    public float flyTriggerForceVert = 10;

    #region Suspension Stiffening Method 1
    /// <summary>
    /// processFlight maps twoSpeedClamped between these two values onto a lift percentage from 0 to
    /// 1, so 0.16 gives 0.5.
    /// </summary>
    public float liftThreshStart = 0.14f;
    public float liftThreshEnd = 0.18f;

    //ypitch control
    public float pitchMaxAngle = 14;
    /// <summary>
    /// The roll reached at full steer and full lift. Roll error is measured as a fraction of this
    /// angle.
    /// </summary>
    public float rollMaxAngle = 12;
    /// <summary>
    /// Scales the upward acceleration from speed and lift. The result is capped at 9.8.
    /// </summary>
    public float antigravMultiplier = 6.4f;
    public float maxForwardReferenceSpeed = 6;
    public float forwardFlyForce = 1000;

    public float linearDampingValue = 0.04f;
    public float rotationalDampingValue = 0.07f;

    public float externalPitchSpeed = 0.28f;
    public float externalYawSpeed = -0.044f;
    public float externalRollSpeed = 0.18f;

    public float input_horz;
    public float input_vert;
    public float input_handbrake;

    public float currentPitchPercent;

    public float pitchTargetAngle;
    public float currentPitchAngle;
    public float rollTargetAngle;
    public float currentRollAngle;

    public float engineTargetValue;
    public float engineTargetPercent;

    private List<WheelCollider> mywheels = new List<WheelCollider>();
    private List<float> originalFrontCurves = new List<float>();
    private List<float> originalSideCurves = new List<float>();
    
    public float antigravTarg;

    public float currentForwardSpeed;

    /// <summary>
    /// Called from FixedUpdate when canFly or temporaryFlight is set. It computes an engine share,
    /// pushes the body forward by that share, damps motion, steers pitch and roll toward targets,
    /// yaws when fully airborne, and for flyers adds lift against gravity.
    /// </summary>
    public void processFlight() {
        float steerValue = -cachedInSteer;
        // Throttle plus brake, so the pitch input runs from -1 to 2.
        input_vert = cachedInSpeed + cachedBrake;
        input_handbrake = cachedHandbrake;

        // Vehicles that cannot fly get a fixed pitch input of 0.25 and no handbrake, which keeps a
        // temporary flight gliding.
        if (!canFly) {
            input_vert = 0.25f;
            input_handbrake = 0;
        }

        bool airborne = !isAllGrounded;

        // For example, twoSpeedClamped 0.17 gives (0.17 - 0.14) / 0.04 = 0.75.
        currentPitchPercent = Mathf.Clamp01((twoSpeedClamped - liftThreshStart) / (liftThreshEnd - liftThreshStart));
        float speedFactor = currentPitchPercent;
        float flightMultiplier = 1;

        float yawSpeed = externalYawSpeed * speedFactor * 1.5f * flightMultiplier;
        float rollSpeed = externalRollSpeed * speedFactor * 0.5f * flightMultiplier;
        float pitchSpeed = externalPitchSpeed * speedFactor * 0.5f * flightMultiplier;

        //engine target
        engineTargetValue = currentPitchPercent;
        // The handbrake removes up to 0.8 and non-flyers are quartered. Pitch away from level
        // removes 0.4 per full pitchMaxAngle. The result is floored at 0, so full lift with a 7
        // degree pitch gives 1 - 0.5 × 0.4 = 0.8.
        engineTargetValue -= input_handbrake * 0.8f;
        if (!canFly) {
            engineTargetValue *= 0.25f;
        }
        engineTargetValue -= Mathf.Abs(getPitchDegrees() / pitchMaxAngle) * 0.4f;
        if (engineTargetValue < 0) {
            engineTargetValue = 0;
        }

        if (engineTargetValue < 0 && engineTargetPercent > 0) {
            engineTargetPercent += (engineTargetValue - engineTargetPercent) / 120;
        } else if (engineTargetValue != 0) {
            if (airborne) {
                if (engineTargetPercent > 0.2f) {
                    engineTargetPercent += (engineTargetValue - engineTargetPercent) / 400;
                } else {
                    engineTargetPercent += (engineTargetValue - engineTargetPercent) / 200;
                }
            } else {
                engineTargetPercent += (engineTargetValue - engineTargetPercent) / 400;
            }
        } else if (engineTargetPercent > 0.55f) {
            if (engineTargetValue < engineTargetPercent) {
                engineTargetPercent += (engineTargetValue - engineTargetPercent) / 200;
            } else {
                engineTargetPercent += (engineTargetValue - engineTargetPercent) / 400;
            }
        } else if (engineTargetPercent > 0.1f) {
            engineTargetPercent += (engineTargetValue - engineTargetPercent) / 144;
        } else {
            engineTargetPercent += (engineTargetValue - engineTargetPercent) / 10;
        }

        // engineTargetPercent is assigned outright here, so the force applied below depends only
        // on this branch. With any wheel down, forward input gives a small backward push: a value
        // of 0.8 with input 1 gives -0.08.
        if (!isAllUnGrounded) {
            float groundMultiplier = 1;
            if (input_vert > 0) {
                groundMultiplier = 0.1f;
            }
            engineTargetPercent = engineTargetValue * -input_vert * groundMultiplier;
        } else {
            engineTargetPercent = engineTargetValue;
        }

        // Scaled by mass, so the acceleration does not depend on vehicle weight. With mass 1000, a
        // 0.02 step and a share of 0.5, the force is 10000, about 10 units per second squared for
        // that step.
        Vector3 flyForce = body.transform.forward * Time.fixedDeltaTime * forwardFlyForce * engineTargetPercent * body.mass;
        body.AddForce(flyForce);

        //damping
        if (canFly) {
            // Flyers lose up to 4% of their velocity per step at full lift.
            float linearDamping = linearDampingValue * currentPitchPercent;
            body.velocity *= 1 - Mathf.Clamp01(linearDamping);
        }

        // Rotational damping also applies during temporary flight by non-flyers.
        float rotationalDamping = rotationalDampingValue * currentPitchPercent;
        body.angularVelocity *= 1 - Mathf.Clamp01(rotationalDamping);

        //pitch
        currentPitchAngle = getPitchDegrees();
        // A proportional pull toward the target pitch. Input 1 at full lift targets 14 degrees.
        // From 4 degrees the error is 10/14 ≈ 0.71, and with a pitch speed of 0.14 that adds about
        // 0.1 rad/s about the local right axis.
        pitchTargetAngle = pitchMaxAngle * input_vert * currentPitchPercent;
        float pitchError = (pitchTargetAngle - currentPitchAngle) / pitchMaxAngle;
        body.angularVelocity += Quaternion.identity * (body.transform.right * pitchSpeed * pitchError);

        //roll
        currentRollAngle = getRollDegrees();
        // Steer sets a roll target as a fraction of rollMaxAngle. The error is applied about the
        // local forward axis in the same way as pitch.
        rollTargetAngle = rollMaxAngle * steerValue * currentPitchPercent;
        float rollError = (rollTargetAngle - currentRollAngle) / rollMaxAngle;
        body.angularVelocity += Quaternion.identity * (body.transform.forward * rollSpeed * rollError);

        //yaw
        if (Mathf.Abs(steerValue) > 0.1f && isAllUnGrounded) {
            // Yaw only applies when fully airborne and steering beyond 0.1, with a small pitch
            // term in proportion to the steer.
            body.angularVelocity += Quaternion.identity * (body.transform.right * (-pitchSpeed * 0.1f) * steerValue);
            body.angularVelocity += Quaternion.identity * (body.transform.up * yawSpeed * steerValue);
        }

        //antigravity
        if (canFly) {
            // With full lift, a speed share of 0.2 and a multiplier of 6.4, the value is 12.5,
            // capped to 9.8. Reversing gives a negative value, which pushes down.
            float antigrav = currentPitchPercent * 9.8f * speedPercentClamped * antigravMultiplier;
            if (antigrav > 9.8f) {
                antigrav = 9.8f;
            }
            body.AddForce(Vector3.up * antigrav, ForceMode.Acceleration);
        }
    }

    bool gotSuspensions = false;
    /// <summary>
    /// Collects, once, every WheelCollider among the descendants with its original forward and
    /// sideways stiffness at matching indices.
    /// </summary>
    public void getSuspensions() {
        if (!gotSuspensions) {
            gotSuspensions = true;
            foreach (Transform t in transform) {
                subAdd(t);
            }
        }
    }

    void subAdd(Transform t) {
        var subCollider = t.GetComponent<WheelCollider>();
        if (subCollider != null) {
            mywheels.Add(subCollider);
            originalFrontCurves.Add(subCollider.forwardFriction.stiffness);
            originalSideCurves.Add(subCollider.sidewaysFriction.stiffness);
        }
        foreach (Transform t2 in t) {
            subAdd(t2);
        }
    }


    public float bikeFollowRotation = 0;
    public float bikeTargRotation;

    /// <summary>
    /// Scales friction from the stored originals, so repeated calls do not compound. The loop stops
    /// at the first destroyed collider.
    /// </summary>
    void setSuspensions(float pitchMultiplier, float rollMultiplier) {

        if (!gotSuspensions) {
            getSuspensions();
        }

        for (int i = 0; i < mywheels.Count; i++) {
            if (mywheels[i] == null) {
                return;
            }

            var originalCurve = originalFrontCurves[i];
            var newCurve = originalCurve * pitchMultiplier;
            WheelFrictionCurve _fFriction = mywheels[i].forwardFriction;
            _fFriction.stiffness = newCurve;
            mywheels[i].forwardFriction = _fFriction;

            var originalSideCurve = originalSideCurves[i];
            var newSideCurve = originalSideCurve * rollMultiplier;
            WheelFrictionCurve _sFriction = mywheels[i].sidewaysFriction;
            _sFriction.stiffness = newSideCurve;
            mywheels[i].sidewaysFriction = _sFriction;
        }
    }

    #endregion
    #region Fixed Update
    public bool fudgePatronus = false;
    public bool unFudgePatronus = false;
    /// <summary>
    /// Physics-step work. The wheel colliders are off for the first step and back on from the
    /// second, once per component life. Then, in game only: caches, wheel hits, damage repair, grip
    /// and drive tuning, upright and lean correction, climb values, flight, and parked damping.
    /// </summary>
    void FixedUpdate() {
        if (_vControl != null) {
            if (!fudgePatronus) {
                fudgePatronus = true;
                foreach (var wheel in _vControl.wheels) {
                    wheel.wheelCollider.enabled = false;
                }
            } else if (!unFudgePatronus) {
                unFudgePatronus = true;
                foreach (var wheel in _vControl.wheels) {
                    wheel.wheelCollider.enabled = true;
                }
            }
        }

        // Nothing below runs without a GameManager or when the player is not in game.
        if (GameManager.Instance != null && GameManager.playerInGame) {
            if (!gotSubParts) {
                getSubParts();
            }

            updateWheelHits();

            updateDamage();

            //Find out if this AI is near.
            if (isAI) {
                cachedNearPlayer = CObject.s_isNearPlayer(_thisTransform);
            }

            // -1 marks the base drive force as not yet captured. If a bike controller is also
            // present, its power replaces the VehicleController value. The boost multiplier is
            // applied to this base.
            if (initialPower == -1) {
                if (_vControl != null) {
                    initialPower = _vControl.maxDriveForce;
                }

                if (_bikeControl != null) {
                    initialPower = _bikeControl.bikeSetting.bikePower;
                }
            }

            if (!dontAlterCar) {

                //TUNE FOR SIDEWAYS STABILITY
                if (_vControl != null) {
                    // Human cars take the steering limit from LeechManager, with a separate ratio
                    // while drifting. AI cars use a fixed ratio of 0.1.
                    if (!isAI) {
                        _vControl.steeringLimit = LeechManager.self.steerLimitEnabled;
                        _vControl.steeringLimitRatio = (drifting) ? LeechManager.self.steerLimitDrift : LeechManager.self.steerLimitNormal;
                    } else
                    {
                        _vControl.steeringLimit = true;
                        _vControl.steeringLimitRatio = 0.1f;
                    }


                    if (Mathf.Abs(cachedInSteer) < 0.1f) {
                        steeringAccumulator = Mathf.Clamp01(steeringAccumulator - Time.deltaTime * LeechManager.self.steeringAccumulatorResetSpeed);
                    } else {
                        steeringAccumulator = Mathf.Clamp01(steeringAccumulator + Time.deltaTime * LeechManager.self.steeringAccumulatorSpeed * Mathf.Abs(cachedInSteer));
                    }

                    // Below 1 unit per second the heading falls back to the body's forward
                    // direction, which avoids normalising a tiny velocity.
                    var tmpBodyVelo = body.velocity.normalized;
                    if (body.velocity.sqrMagnitude < 1) {
                        tmpBodyVelo = body.transform.forward;
                    }

                    float cachedForwardDotProduct = 1 - Mathf.Clamp01(Mathf.Abs(
                         Vector3.Dot(
                            body.transform.forward,
                             tmpBodyVelo
                             ))
                        );

                    // The slip target comes from the steering accumulator curve. It is forced to 1
                    // while drifting, during a competitor's cinematic, and for the first second on
                    // the ground after landing or spawning.
                    float targSlip = LeechManager.self.slipMultiplierCurve.Evaluate(steeringAccumulator);

                    if (drifting) {
                        targSlip = 1;
                    }

                    if(competitor != null) {
                        if (doingCinematic) {
                            targSlip = 1;
                        }
                    }

                    if(timeOnGround < 1) {
                        targSlip = 1;
                    }

                    targSlip = Mathf.Clamp01(targSlip);

                    // A non-zero override wins. Otherwise the multiplier is interpolated from the
                    // default toward the maximum (1 for bikes) by the slip target. For example, a
                    // default of 0.3, a maximum of 0.8 and a target of 0.5 give 0.55.
                    if (LeechManager.self.lateralSlipOverride != 0) {
                        _vControl.lateralSlipMultiplier = LeechManager.self.lateralSlipOverride;
                    } else {
                        float targMax = (isBike) ? 1 : LeechManager.self.lateralSlipMultiplierMax;
                        float diffVal = targMax - LeechManager.self.lateralSlipMultiplierDefault;
                        float multVal = LeechManager.self.lateralSlipMultiplierDefault + (diffVal * targSlip);
                        _vControl.lateralSlipMultiplier = multVal;
                    }

                    // Friction is the steering friction shaped by the downforce curve plus a base,
                    // unless a non-zero override is set.
                    if (LeechManager.self.tireFrictionOverride != 0) {
                        _vControl.tireFriction = LeechManager.self.tireFrictionOverride;
                    } else {
                        _vControl.tireFriction = LeechManager.self.steeringTireFriction * LeechManager.self.steeringDownforceCurve.Evaluate(steeringAccumulator);
                        _vControl.tireFriction += LeechManager.self.baseTireFriction;
                    }

                    // Downforce is doubled, drifting cars use the drift value, and AI-enabled
                    // competitors scale it by 1 + 2|steer|, so steer 0.5 doubles it. It is zero
                    // unless all wheels are grounded.
                    float applyDownforce = LeechManager.self.guaranteedMinDownForce * 2;
                    if (drifting && !isBike) {
                        applyDownforce = LeechManager.self.guaranteedMinDownForceDrifting * 2;
                    }

                    if (competitor != null && competitor.m_AIEnabled) {
                        applyDownforce *= 1f + (Mathf.Abs(cachedInSteer * 2));
                    }

                    _vControl.guaranteedMinDownForce = LeechManager.self.steeringDownforceCurve.Evaluate(steeringAccumulator) * ((isAllGrounded) ? applyDownforce : 0);
                    if (LeechManager.self.tireFrictionBalanceOverride != 0) {
                        _vControl.tireFrictionBalance = LeechManager.self.tireFrictionBalanceOverride;
                    }
                }

                //BOOST LOGIC
                if (_vControl != null && !isAI) {

                    // The drive force becomes initialPower × (1 + level × 0.5), with level 0 using
                    // 0.24: 1.24× with no boost, then 1.5×, 2× and 2.5×.
                    float extraMultiplier = boostLevel * 0.5f;
                    if (extraMultiplier == 0) {
                        extraMultiplier = 0.24f;
                    }

                    _vControl.maxDriveForce = initialPower * (1 + extraMultiplier);
                }
            }

            //UPRIGHT CORRECTION
            if (timeOffGround > 0.24f && timeOffGround < 0.5f && !canFly && !temporaryFlight) {
                // Each step between 0.24 and 0.5 s of airtime raises the correction timer by 0.01
                // from its idle -1, when neither flying nor in temporary flight.
                airCorrectTimer += 0.01f;
            }

            if (!isBike && !isGrounded) {
                // An upside-down car that has been airborne more than 2.8 s and is steering gets a
                // full correction window of 1.
                if (_thisTransform.up.y < 0 && cachedInSteer != 0 && timeOffGround > 2.8f) {
                    airCorrectTimer = 1;
                }
            }

            if (RaceManager.currentRace != null && competitor != null) {
                // Cinematics and takedown slow motion cancel the correction so the tumble plays
                // out.
                if (doingCinematic) {
                    airCorrectTimer = -1;
                }

                if (isSlowing || isReturning) {
                    if (wasTakedown) {
                        airCorrectTimer = -1;
                    }
                }
            }

            // Bike lean correction applies only to bikes with a VehicleController, not in
            // temporary flight, and with the correction timer idle. In the air it first replaces
            // angular velocity to pull the pitch back.
            if (isBike && _vControl != null && !temporaryFlight && airCorrectTimer <= -1) {
                if (!isGrounded) {
                    float bikePitch = getPitchDegrees();
                    if (Mathf.Abs(bikePitch) > airCorrectXThreshB) {
                        // For example, a 20 degree pitch gives -0.04 × 20 = -0.8 rad/s about the
                        // local right axis.
                        float pitchForce = airCorrectXForceB * -1 * (bikePitch / airCorrectXCoeffB) * 1;
                        body.angularVelocity = Quaternion.identity * (body.transform.right * pitchForce);
                    }
                }

                WheelHit frontHit, rearHit;
                // The front contact comes from wheel 0, or wheel 1 if that misses. The rear
                // contact comes from wheel 2, or wheel 3.
                bool frontGrounded = _vControl.wheels[0].wheelCollider.GetGroundHit(out frontHit);
                if (!frontGrounded) {
                    frontGrounded = _vControl.wheels[1].wheelCollider.GetGroundHit(out frontHit);
                }

                bool rearGrounded = _vControl.wheels[2].wheelCollider.GetGroundHit(out rearHit);
                if (!rearGrounded) {
                    rearGrounded = _vControl.wheels[3].wheelCollider.GetGroundHit(out rearHit);
                }

                float groundAngle = 0;
                // With both axles down, the cross product of the averaged normal and the
                // rear-to-front offset gives the slope's sideways direction. Its angle to the
                // bike's right axis, signed and clamped to ±90, is the lean relative to the
                // ground.
                if (frontGrounded && rearGrounded) {
                    Vector3 groundNormal = frontHit.normal * 0.5f + rearHit.normal * 0.5f;
                    Vector3 wheelDelta = frontHit.point - rearHit.point;
                    Vector3 groundSide = Vector3.Cross(groundNormal, wheelDelta);
                    Vector3 sideCross = Vector3.Cross(transform.right, groundSide);
                    float angleSign = Mathf.Sign(Vector3.Dot(wheelDelta, sideCross));
                    groundAngle = Vector3.Angle(groundSide, transform.right) * angleSign;
                    groundAngle = Mathf.Clamp(groundAngle, -90, 90);
                    _body.angularDrag = 16;
                } else {
                    // With either axle off the ground, the lean is measured from the bike's own
                    // rotation instead of the surface.
                    groundAngle = -getBikeDegrees(_thisTransform.rotation).z;
                    _body.angularDrag = 16;
                }

                // Lean correction is skipped while grounded inside a gravity trigger, or while
                // LeftShift is held.
                bool skipLean = (_in_gravity && isGrounded) || Input.GetKey(KeyCode.LeftShift);

                // Steering leans the bike into turns in proportion to speed. Steer 1 at half speed
                // adds -10 degrees with the default multiplier of 20.
                bikeTargRotation = groundAngle + cachedInSteer * speedPercentClampedAbs * -bikeCorrectLeanMultiplier;
                // The followed angle eases toward the target by 2 times frame time per frame,
                // which smooths sudden changes in lean.
                bikeFollowRotation += (bikeTargRotation - bikeFollowRotation) * Time.deltaTime * bikeRotationLerpSpeedX;

                float leanCorrection = bikeFollowRotation;
                // When the nose points within about 26 degrees of straight down or up after 1.4 s
                // in the air, the torque is applied about the right axis instead of the forward
                // axis.
                float downDot = Vector3.Dot(_thisTransform.forward, Vector3.down);
                bool pointingVertical = Mathf.Abs(downDot) > 0.9f;

                if (!skipLean) {
                    if (timeOffGround > 1.4f && pointingVertical) {
                        _body.AddTorque(Quaternion.identity * transform.right * leanCorrection * bikeCorrectTorque);
                    } else if (Mathf.Abs(leanCorrection) > 0.01f) {
                        _body.AddTorque(Quaternion.identity * transform.forward * leanCorrection * bikeCorrectTorque);
                    }
                }
            } else {
                _body.angularDrag = 0;
            }

            // Bikes never run the generic air correction below.
            if (isBike) {
                airCorrectTimer = -1;
            }

            // Active while the timer is above -1. It ends on reaching -1 or touching the ground.
            // Each step it replaces angular velocity with pulls back toward level: a roll of 30
            // degrees gives -1.2 rad/s about the forward axis.
            if (airCorrectTimer > -1) {
                airCorrectTimer -= Time.fixedDeltaTime;
                if (airCorrectTimer <= -1 || isGrounded) {
                    airCorrectTimer = -1;
                }

                bool correctPitch = false;
                bool correctRoll = false;
                Vector3 correction = Vector3.zero;

                float airRoll = getRollDegrees();
                if (Mathf.Abs(airRoll) > airCorrectZThreshB) {
                    float rollForce = airCorrectZForceB * -1 * (airRoll / airCorrectXCoeffB) * 1;
                    correction += Quaternion.identity * (body.transform.forward * rollForce);
                    correctRoll = true;
                }

                float airPitch = getPitchDegrees();
                if (Mathf.Abs(airPitch) > airCorrectXThreshB) {
                    float pitchForce = airCorrectXForceB * -1 * (airPitch / airCorrectXCoeffB) * 1;
                    correction += Quaternion.identity * (body.transform.right * pitchForce);
                    correctPitch = true;
                }

                if (correctPitch || correctRoll) {
                    body.angularVelocity = correction;
                }
            }

            //CLIMBING
            float climbFactor = m_climbFactor;
            // The climb value is m_climbFactor plus the remaining share scaled by how far the
            // vehicle is from tilted. A 32 degree pitch with a cutoff of 64 and a factor of 0.01
            // gives 0.01 + 0.5 × 0.99 = 0.505.
            float climbRange = 1 - climbFactor;
            float pitchClimb = 1 - Mathf.Clamp(Mathf.Abs(getPitchDegrees() / m_climbFactorCutoffAngle), 0, 1);
            pitchClimb = climbFactor + pitchClimb * climbRange;
            float rollClimb = 1 - Mathf.Clamp(Mathf.Abs(getRollDegrees() / m_climbFactorCutoffAngle), 0, 1);
            rollClimb = climbFactor + rollClimb * climbRange;
            pitchVal = pitchClimb;
            rollVal = rollClimb;

            // Flight runs after the correction code in the same step.
            if (canFly || temporaryFlight) {
                processFlight();
            }

            // A parked AI car loses 20% of its linear and angular velocity each step.
            if (isAI && _aiHandler != null && _aiHandler.parked) {
                _body.velocity *= 0.8f;
                _body.angularVelocity *= 0.8f;
            }
        }

    }
    #endregion

    #region Old Upright Logic

    /// <summary>
    /// airCorrectTimer is -1 when idle. Triggers and airtime raise it, and the generic air
    /// correction runs while it is above -1.
    /// </summary>
    [Header("Upright Correction")]
    public float airCorrectTimer = -1;
    /// <summary>
    /// These flags come from counts of overlapping triggers, so nested or overlapping volumes stay
    /// active until the last one is left.
    /// </summary>
    private bool _in_tunnel {
        get {
            return _tunnelCount > 0;
        }
    }
    public bool _in_hoop {
        get {
            return _hoopCount > 0;
        }
    }
    public bool _in_gravity {
        get {
            return _gravityCount > 0;
        }
    }
    #endregion

    [Header("Skiddage!")]
    [Space(4)]
    public float skiddageMaxA = 50f;

    /// <summary>
    /// -1 until FixedUpdate captures the base drive force.
    /// </summary>
    private float initialPower = -1;

    /// <summary>
    /// Thresholds in degrees and pull strengths for the generic air correction, shared by pitch and
    /// roll.
    /// </summary>
    private float airCorrectZThreshB = 1.0f;
    private float airCorrectZForceB = 0.04f;
    private float airCorrectXCoeffB = 1.0f;

    private float airCorrectXThreshB = 1.0f;
    private float airCorrectXForceB = 0.04f;

    /// <summary>
    /// The torque strength, steer lean amount and easing rate for the bike lean correction.
    /// </summary>
    public float bikeCorrectTorque = 20;
    public float bikeCorrectLeanMultiplier = 20;
    public float bikeRotationLerpSpeedX = 2;

    /// <summary>
    /// Remote vehicles ignore trigger entry. Their motion comes from the network.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (remoteNetworkVehicle) {
            return;
        }
        ProcessTriggers(other);
    }
    private void ProcessTriggers(Collider other, bool stay = false) {
        // Starts about 5 s of air correction (from 4 down to -1), ending sooner if the vehicle
        // touches the ground.
        if (other.tag == "AirCorrectTrigger") {
            airCorrectTimer = 4f;
        }

        if (other.tag == "FlyTriggerForward") {
            // The trigger object's name must be a number string. It is read as the force strength,
            // and float.Parse throws for a non-number.
            float horz = float.Parse(other.name);
            body.AddForce(other.transform.forward * horz);
        }

        // Keeps the speed but points it along the trigger's forward axis, trims spin by 1%, and
        // starts a short correction window.
        if (other.tag == "MinVeloTrigger") {
            airCorrectTimer = 1f;
            body.velocity = body.velocity.magnitude * other.transform.forward;
            body.angularVelocity = body.angularVelocity * 0.99f;
        }

        // Reverses velocity. If the speed is below the minimum given in the name, it sets a
        // horizontal velocity of that length and drops the vertical part. For example, speed 5
        // with minimum 12 uses the horizontal parts of a 12-long vector.
        if (other.tag == "NegateVeloTrigger" && !stay) {
            //reverse velocity
            body.velocity *= -1;
            float minSpeed = float.Parse(other.name);
            float spd = GetComponent<Rigidbody>().velocity.magnitude;
            if (spd < minSpeed) {
                Vector3 veloTarg = body.velocity.normalized * minSpeed;
                body.velocity = new Vector3(veloTarg.x, 0, veloTarg.z);
            }
        }

        // Launches along the trigger's forward axis at the speed given in the name, scaled by
        // 0.7488 when a CarMain instance exists, so "50" gives 37.44. Spin is cleared.
        if (other.tag == "CannonTrigger" && !stay) {
            //redirect velocity to forward
            float speedVal = float.Parse(other.name);

            if(CarMain.Instance != null) {
                speedVal *= 0.7488f;
            }
            body.velocity = other.transform.forward * speedVal;

            body.angularVelocity = Vector3.zero;
        }

        // Keeps the current speed but points it along the trigger's forward axis.
        if (other.tag == "RedirectTrigger" && !stay) {
            float currVeloMag = body.velocity.magnitude;
            body.velocity = other.transform.forward * currVeloMag;
        }

        // Only local human vehicles count tunnels, gravity and loops, mark the camera for return,
        // or reset in water.
        if (isPlayerCar) {
            if (!stay && other.tag == "TunnelTrigger") {
                _tunnelCount++;

                if (CamSmoothFollow.targetIndex == 0 && !m_finishedRace) {
                    _must_return_camera_after_tunnel = true;
                }
            }

            if (!stay && other.tag == "GravityTrigger") {
                _gravityCount++;

                if (!isAI && CameraSwitch.Instance != null && CamSmoothFollow.targetIndex == 0 && !m_finishedRace) {
                    _must_return_camera_after_gravity = true;
                }
            }

            if (!stay && other.tag == "LoopTrigger") {
                _hoopCount++;
            }

            if (other != null && other.CompareTag("Water") && _carMain)
            {
                GetComponent<CarMain>().resetVehicle(true);
            }
        }
    }

    // a hit on the player's car goes to the running mission (steal-back, chase damage) and race
    void OnCollisionEnter(Collision coll) {
        if (isPlayerCar) {
            MissionManager.notifyHit(this, coll);
            RaceManager.notifyHit(this, coll);
        }
    }

    //this section is used to detect characteristics of the 3rd person par ofthe cameras.
    private bool _must_return_camera_after_tunnel = false;
    /// <summary>
    /// Entry and exit counters. Exit floors them at 0 so an unmatched exit cannot go negative.
    /// </summary>
    private int _tunnelCount = 0;

    private int _hoopCount = 0;

    private bool _must_return_camera_after_gravity = false;
    private int _gravityCount = 0;

    #region Physics
    /// <summary>
    /// Counts decrease only for local human vehicles, and remote ones are not filtered here.
    /// Leaving water clears the camera's stuck flag only for the static player car.
    /// </summary>
    void OnTriggerExit(Collider other) {

        if (isPlayerCar) {

            if (this == playerCar) {
                if (other != null && other.CompareTag("Water")) {
                    CamSmoothFollow.stuckInWater = false;
                }
            }

            if (other.tag == "TunnelTrigger") {
                _tunnelCount--;

                if (_tunnelCount <= 0) {
                    _tunnelCount = 0;
                }

                // The camera-return flag is cleared once the last tunnel is left.
                if (!_in_tunnel && !isAI && _must_return_camera_after_tunnel && !m_finishedRace) {
                    _must_return_camera_after_tunnel = false;
                }
            }

            if (other.tag == "LoopTrigger") {
                _hoopCount--;

                if (_hoopCount <= 0) {
                    _hoopCount = 0;
                }
            }

            if (other.tag == "GravityTrigger") {
                _gravityCount--;

                if (_gravityCount <= 0) {
                    _gravityCount = 0;
                }

                if (!_in_gravity && !isAI && _must_return_camera_after_gravity && !m_finishedRace) {
                    _must_return_camera_after_gravity = false;
                }
            }
        }
    }

    /// <summary>
    /// A new array each call, in the order front-left, front-right, rear-left, rear-right.
    /// </summary>
    public bool[] checkWheelsGrounded() {
        return new bool[] { wheelFLdown, wheelFRdown, wheelRLdown, wheelRRdown };
    }

    #endregion

    /// <summary>
    /// Walks up from t to the root and returns the first Rigidbody found, or null if none.
    /// </summary>
    public static Rigidbody getBodyFromParent(Transform t) {
        if (t.GetComponent<Rigidbody>() != null) {
            return t.GetComponent<Rigidbody>();
        } else if (t.parent != null) {
            return getBodyFromParent(t.parent);
        }

        return null;
    }

    public static Motorcycle_Controller getMCFromParent(GameObject go) {
        return getMCFromParent(go.transform);
    }

    /// <summary>
    /// Walks up from t to the root and returns the first controller found, or null. This lets a hit
    /// on any child collider be traced back to its vehicle.
    /// </summary>
    public static Motorcycle_Controller getMCFromParent(Transform t) {
        if (t.GetComponent<Motorcycle_Controller>() != null) {
            return t.GetComponent<Motorcycle_Controller>();
        } else if (t.parent != null) {
            return getMCFromParent(t.parent);
        }

        return null;
    }
}
