/*
 * Drives the player vehicle's per-frame input, its stunt, distance and achievement tracking, and
 * its resets. Update turns keyboard, tilt and on-screen button state (set through setKey) into
 * throttle, steer, brake, handbrake and NOS values for Motorcycle_Controller.setValues.
 * FixedUpdate runs checkStunts, which compares the car's position and orientation with the
 * previous physics step. It reports ongoing stunts to SimpleBonusHandler and unlocks
 * CheevieManager entries when they end. resetVehicle moves and stops the car and starts a cooldown
 * that pauses stunt tracking and blocks further resets; getValues caches components and is called
 * first by Start and resetVehicle.
 */
using UnityEngine;
using EVP;

public class CarMain : MonoBehaviour
{
    /// <summary>
    /// Set in Start, and only when this component sits on the player car.
    /// </summary>
    public static CarMain Instance;
    /// <summary>
    /// Passed through SendInput every frame; SendInput hands its second argument back unchanged, so
    /// this keeps its value.
    /// </summary>
    private bool m_bBrakeRelease = false;


    /// <summary>
    /// On-screen button states written by setKey and read by SendInput and the read-only properties
    /// below.
    /// </summary>
    bool forwardButton;
    bool backwardButton;
    bool leftButton;
    bool rightButton;
    bool handbrakeButton;
    bool nosButton;
    
    private float health;
    public bool healthEnabled = true;
    public float maxHealth = 20000f;
    public bool lastKeyWasJoypad = false;

    [Header("Readonly")]
    public CarCamPoints extraSpawnPoints;

    public bool enableCarReset = true;
	public bool repairOnReset = true;

	public Motorcycle_Controller myController;
	public Transform thisTransform;
	public Rigidbody body;
	private bool gotValues = false;

	public Transform dashTarget;
	public Transform followTarget;

    /// <summary>
    /// State machines for checkStunts: 0 means restarted, 1 and 2 are the two resting bands, and 3
    /// and 4 are the in-between band entered from 1 or from 2.
    /// </summary>
    public int barrelRollPos;
    public int flipPos;
    /// <summary>
    /// True when the roll angle was in the 140..220 degree band at the last barrel-roll check; the
    /// flip check reads the value left from the previous step.
    /// </summary>
    public bool flipped;

    public GameObject bonusText;
    private string[] stuntText;

    public float stuntTimer = 0f;
    public float lastStuntTime = 0f;
    public int stuntComboCount = 0;
    public bool leftWheelsStuntActive = false;
    public bool rightWheelsStuntActive = false;
    public bool simpleStunts = false;
    public bool combosEnabled = false;
    public int totalStuntComboTime = 9;

    /// <summary>
    /// lastCarPosition is where the car was at the end of the last checkStunts that got past its
    /// early returns, and every per-step distance is measured from it.
    /// </summary>
    private bool gotLastPosition = false;
    public Vector3 lastCarPosition = Vector3.zero;

    public bool jumpStuntActive = false;
    private float jumpDistanceTimer = 0f;
    public bool glideStuntActive = false;
    private float glideDistanceTimer = 0f;
    private float timeSinceWooHoo = 0f;
    private float lastWooHooTime = 0f;

    private float jumpStartHeight = 0f;
    private float highestJumpHeight = 0f;
    private bool highJumpActive = false;
    private bool justInAir = false;

    private bool lastDrifting = false;
    private float currentDriftLength = 0f;
    private bool lastBoosting = false;
    private float currentBoostLength = 0f;

    private int vandalismCount = 0;
    private float vandalismTimer = 0f;

    /// <summary>
    /// Seconds left before stunt tracking and resets resume; it keeps counting down below zero, so
    /// only its sign matters.
    /// </summary>
    private float carResetCooldown = 0f;

	/// <summary>
	/// Caches the controller, rigidbody and transform once. A car without Motorcycle_Controller
	/// removes this component at once, so code after a getValues call can find myController null.
	/// </summary>
	private void getValues() {
		if(gotValues) {
			return;
		}
		gotValues = true;
		myController = GetComponent<Motorcycle_Controller>();
		body = GetComponent<Rigidbody>();
		thisTransform = transform;
		if(myController == null) {
			DestroyImmediate(this);
			return;
		}
	}

	// Use this for initialization
	void Start ()
	{
		getValues();
		if(myController != null && myController.isPlayerCar) {
			Instance = this;
		}
	}

	/// <summary>
	/// Gives the follow camera its points in a fixed order: the rigidbody's transform at index 0,
	/// dashTarget at 1, then every extra camera point. A CarCamPoints set is created on first use
	/// if none was assigned.
	/// </summary>
	public void sendToCamera() {
		if(extraSpawnPoints == null) {
			extraSpawnPoints = CarCamPoints.addTo(myController, transform, Vector3.zero);
		}

		Transform[] allCamPoints = new Transform[2 + extraSpawnPoints.cameraPoints.Length];

		allCamPoints[0] = GetComponent<Rigidbody>().transform;
		allCamPoints[1] = dashTarget;

		for (int i = 0; i < extraSpawnPoints.cameraPoints.Length; i++)
		{
			allCamPoints[i + 2] = extraSpawnPoints.cameraPoints[i];
		}

        CamSmoothFollow.setTarget(allCamPoints, true);
    }

    /// <summary>
    /// Runs once per physics step for the player car only. It does nothing during reset cooldown,
    /// without a bonus handler, before a level is selected, or while Moo_NetEval is showing. Each
    /// tracker follows the same pattern: register the running value while the stunt is active, then
    /// unlock entries and close it on the step it ends.
    /// </summary>
    void checkStunts()
    {
        if (myController != Motorcycle_Controller.playerCar)
        {
            return;
        }
        if (carResetCooldown > 0f)
        {
            return;
        }
        if (SimpleBonusHandler.Instance == null)
        {
            return;
        }
        if (!GameManager.levelWasSelected)
        {
            return;
        }
        if (Moo_NetEval.showing)
        {
            return;
        }

        // Milestones are tested on every step, not only on the step the stat crosses them.
        if (CheevieManager.stat_distance >= 1000)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.DRIVE_1);
        }
        if (CheevieManager.stat_distance >= 5000)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.DRIVE_2);
        }
        if (CheevieManager.stat_distance >= 50000)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.DRIVE_3);
        }

        if (CollectableManager.getCollCache() >= 10)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.COLLECT_1);
        }
        if (CollectableManager.getCollCache() >= 20)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.COLLECT_2);
        }
        if (CollectableManager.getCollCache() >= 50)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.COLLECT_3);
        }
        if (CollectableManager.getCollCache() >= 100)
        {
            CheevieManager.setCheevieUnlocked(CheevieManager.CHEEVIE_TYPES.COLLECT_4);
        }

        // The first pass seeds the previous position, so the first measured distance is zero.
        if (!gotLastPosition)
        {
            lastCarPosition = thisTransform.position;
            gotLastPosition = true;
        }
        // Only horizontal movement counts: a step of (3, 5, 4) adds 5.
        Vector3 dist = (thisTransform.position - lastCarPosition);
        dist.Scale(new Vector3(1, 0, 1));
        float distToAdd = dist.magnitude;

        // A gap of more than 40 units in one step adds nothing, including the stale gap left after
        // early returns such as a reset cooldown.
        if (distToAdd > 40)//teleported?
        {
            distToAdd = 0;
        }

        float newDist = CheevieManager.stat_distance;
        newDist += distToAdd;
        CheevieManager.stat_distance = newDist;

        // The flag is read and cleared together, so only the first step that sees it acts on it.
        // While set, drift, boost, jump, glide and height tracking treat their stunt as ended, and
        // the flip states restart.
        bool deconstructed = mobileHUD_handler.pendingRestore;
        mobileHUD_handler.pendingRestore = false;

        // STUNT DETECT
        bool[] checkWheels = myController.checkWheelsGrounded();
        // DISTANCE
        bool isAllWheelsInAir = !checkWheels[0] && !checkWheels[1] && !checkWheels[2] && !checkWheels[3];
        bool isWheelOnGround = (checkWheels[0] || checkWheels[1] || checkWheels[2] || checkWheels[3]);

        //Logic:
        //Pos 1: Not flipped, upside up
        //Pos 2: Flipped, upside down
        //Pos 3: Not flipped, upside down
        //Pos 4: Flipped, upside up
        //When we go from 1 > 3 > 1 we do a barrel roll.
        //When we go from 1 > 2 > 1 we do a front flip.
        //When we go from 1 > 4 > 1 we do a back flip.
        //We can apply this stunt to cars that are in the air.

        if (FenceCollider.pendingHit)
        {
            // Each fence hit restarts a 1.4 second window and raises the running count sent to the
            // bonus handler.
            vandalismTimer = 1.4f;
            vandalismCount++;
            FenceCollider.pendingHit = false;
            SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_VANDAL, vandalismCount);
        }

        if (vandalismTimer > 0f)
        {
            vandalismTimer -= Time.fixedDeltaTime;

            // The window ran out with no new hit, so the combo closes: 10 hits unlock the first
            // vandalism entry, 15 the second, and the count restarts from zero.
            if (vandalismTimer <= 0f)
            {
                if (vandalismCount >= 10)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.VANDALISM_1);
                }
                if (vandalismCount >= 15)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.VANDALISM_2);
                }
                SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_VANDAL);
                vandalismTimer = 0f;
                vandalismCount = 0;
            }
        }

        //Drifting
        bool isDrifting = myController.drifting;

        // A drift's length starts at zero on its first step and grows by the full 3D distance
        // moved each step. The running total is reported on every step.
        if (!deconstructed && isDrifting)
        {
            if (isDrifting && (!lastDrifting))
            {
                currentDriftLength = 0;
            }
            currentDriftLength += (thisTransform.position - lastCarPosition).magnitude;
            SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_DRIFT, currentDriftLength);
        }
        else if (lastDrifting)
        {
            // Runs on the step drifting stops, or when deconstructed. Thresholds of 40, 60, 80 and
            // 100 units unlock the drift entries before the stunt is closed.
            if (currentDriftLength >= 40)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.DRIFT_1);
            }
            if (currentDriftLength >= 60)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.DRIFT_2);
            }
            if (currentDriftLength >= 80)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.DRIFT_3);
            }
            if (currentDriftLength >= 100)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.DRIFT_4);
            }
            SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_DRIFT);
        }

        // Stored after both branches so the next step can see where a drift starts and ends.
        lastDrifting = isDrifting;


        //Boosting
        bool isBoosting = myController.boosting;

        // Uses the same start and end pattern as drifting, with boost thresholds at 40, 80 and 100
        // units.
        if (!deconstructed && isBoosting)
        {
            if (isBoosting && (!lastBoosting))
            {
                currentBoostLength = 0;
            }
            currentBoostLength += (thisTransform.position - lastCarPosition).magnitude;
            SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_BOOST, currentBoostLength);
        }
        else if (lastBoosting)
        {
            if (currentBoostLength >= 40)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.BOOST_1);
            }
            if (currentBoostLength >= 80)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.BOOST_2);
            }
            if (currentBoostLength >= 100)
            {
                CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.BOOST_3);
            }
            SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_BOOST);
        }

        lastBoosting = isBoosting;

        //JUMP DISTANCE
        if (isAllWheelsInAir && !deconstructed)
        {
            // A jump counts only while the car moves and is not in temporary flight; flight is
            // tracked separately as a glide below.
            if (myController.body.velocity.magnitude > 0.01f && !myController.temporaryFlight)
            {
                // Adds horizontal distance, and the stunt turns active past 15 units: 16 units
                // airborne registers 16.
                jumpDistanceTimer += distToAdd;
                jumpStuntActive = jumpDistanceTimer > 15;
                if (jumpStuntActive)
                {
                    SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_LENGTH, jumpDistanceTimer);
                }

                // Past 25 units during a mission, the big-jump notice is sent at most once per 8
                // seconds of game time.
                if (jumpDistanceTimer > 25 && MissionManager.currentMission != null)
                {
                    timeSinceWooHoo = Time.time - lastWooHooTime;
                    if (timeSinceWooHoo > 8)
                    {
                        lastWooHooTime = Time.time;
                        MissionManager.notifyBigJump();
                    }
                }
            }
            else
            {
                // The jump ended because the car stopped or switched to flight. An active jump of
                // 20 or more unlocks the first jump entry and 40 or more the second, then the
                // stunt closes. The distance resets either way.
                if (jumpStuntActive)
                {
                    if (jumpDistanceTimer >= 20)
                    {
                        CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.JUMP_1);
                    }
                    if (jumpDistanceTimer >= 40)
                    {
                        CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.JUMP_2);
                    }
                    SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_LENGTH);
                    jumpStuntActive = false;
                }

                jumpDistanceTimer = 0f;
            }
        }
        else
        {
            // Closes the jump in the same way when a wheel touches down or the state was
            // deconstructed.
            if (jumpStuntActive)
            {
                if (jumpDistanceTimer >= 20)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.JUMP_1);
                }
                if (jumpDistanceTimer >= 40)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.JUMP_2);
                }
                SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_LENGTH);
                jumpStuntActive = false;
            }

            jumpDistanceTimer = 0f;
        }

        //GLIDE DISTANCE
        if (isAllWheelsInAir && !deconstructed)
        {
            // Glide mirrors the jump logic but needs temporary flight, with entries at 25 and 40
            // units; here the 8-second throttle only moves its timestamp.
            if (myController.body.velocity.magnitude > 0.01f && myController.temporaryFlight)
            {
                glideDistanceTimer += distToAdd;
                glideStuntActive = glideDistanceTimer > 15;
                if (glideStuntActive)
                {
                    SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_GLIDE, glideDistanceTimer);
                }
                if (glideDistanceTimer > 25 && MissionManager.currentMission != null)
                {
                    timeSinceWooHoo = Time.time - lastWooHooTime;
                    if (timeSinceWooHoo > 8)
                    {
                        lastWooHooTime = Time.time;
                    }
                }
            }
            else
            {
                if (glideStuntActive)
                {
                    if (glideDistanceTimer >= 25)
                    {
                        CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.FLY_1);
                    }
                    if (glideDistanceTimer >= 40)
                    {
                        CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.FLY_2);
                    }
                    SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_GLIDE);
                    glideStuntActive = false;
                }

                glideDistanceTimer = 0f;
            }
        }
        else
        {
            if (glideStuntActive)
            {
                if (glideDistanceTimer >= 25)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.FLY_1);
                }
                if (glideDistanceTimer >= 40)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.FLY_2);
                }
                SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_GLIDE);
                glideStuntActive = false;
            }

            glideDistanceTimer = 0f;
        }

        //JUMP HEIGHT
        if (isAllWheelsInAir && !deconstructed)
        {
            // Remembers that the car was airborne, so the next touchdown closes the roll stunt.
            justInAir = true;

            // Height is measured from y at the last step with a wheel down: leaving at y=2 and
            // reaching y=11 gives 9, which passes 8 and activates the stunt.
            float height = (thisTransform.position.y - jumpStartHeight);
            if (height > 8 || highestJumpHeight > 8)
            {
                highJumpActive = true;
            }
            if (highJumpActive)
            {
                // When the player car can fly, the reported value follows the current height, even
                // on the way down; otherwise it keeps the peak.
                if ((height > highestJumpHeight) || (Motorcycle_Controller.playerCar != null && Motorcycle_Controller.playerCar.canFly))
                {
                    highestJumpHeight = height;
                }
                SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_AIR, highestJumpHeight);
            }
        }
        // Touchdown or deconstruction closes a high jump, unlocking entries at 10 and 20 units of
        // peak height. It also moves the height baseline to the current y.
        if (isWheelOnGround || deconstructed)
        {
            if (highJumpActive)
            {
                highJumpActive = false;
                if (highestJumpHeight >= 10)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.BIGAIR_1);
                }
                if (highestJumpHeight >= 20)
                {
                    CheevieManager.setCheevieUnlocked (CheevieManager.CHEEVIE_TYPES.BIGAIR_2);
                }
                SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_AIR);
            }
            jumpStartHeight = thisTransform.position.y;
            highestJumpHeight = 0f;
            // Any airborne period, high or not, ends the roll stunt on touchdown.
            if (justInAir)
            {
                justInAir = false;
                SimpleBonusHandler.Instance.finishedJump (SimpleBonusHandler.ID_ROLL);
            }
        }

        //FLIPS
        if (deconstructed)
        {
            // Forgets the flip sequence, so no flip is scored across a deconstruction.
            flipPos = 0;
        }
        // eulerAngles.x is in 0..360, so below 35 or at least 270 is the near-level pitch band. A
        // flip scores on 1 to 3 to 2 or on 2 to 4 to 1, where 1 and 2 differ by the previous
        // step's flipped value.
        if (((transform.eulerAngles.x < 35f) && !flipped) || ((transform.eulerAngles.x >= 270f) && !flipped && !deconstructed))
        {
            if (flipPos == 4)
            {
                SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_ROLL, 1f);
            }
            flipPos = 1;
        }
        else if (((transform.eulerAngles.x < 35f) && flipped) || ((transform.eulerAngles.x >= 270f) && flipped))
        {
            if (flipPos == 3)
            {
                SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_ROLL, 1f);
            }
            flipPos = 2;
        }
        else
        {
            // Leaving the level pitch band cancels any barrel roll in progress.
            barrelRollPos = 0;
            if (flipPos == 1)
            {
                flipPos = 3;
            }
            else if (flipPos == 2)
            {
                flipPos = 4;
            }
        }

        if (deconstructed)
        {
            barrelRollPos = 0;
        }
        // Roll angles below 140 or above 220 are the two resting bands, and between them the car
        // is upside down. Rolling through upside down from one band to the other (1 to 3 to 2, or
        // 2 to 4 to 1) scores a roll; rolling back to the same band does not.
        if (transform.eulerAngles.z < 140f)
        {
            flipped = false;
            if (barrelRollPos == 4)
            {
                SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_ROLL, 1f);
            }
            barrelRollPos = 1;
        }
        else if (transform.eulerAngles.z > 220f)
        {
            flipped = false;
            if (barrelRollPos == 3)
            {
                SimpleBonusHandler.Instance.registerStunt (SimpleBonusHandler.ID_ROLL, 1f);
            }
            barrelRollPos = 2;
        }
        else
        {
            flipped = true;
            if (barrelRollPos == 1)
            {
                barrelRollPos = 3;
            }
            else if (barrelRollPos == 2)
            {
                barrelRollPos = 4;
            }
        }
        // Updated only here, after every tracker has read the old value.
        lastCarPosition = thisTransform.position;
    }

    /// <summary>
    /// Inside FixedUpdate Unity reports the fixed step as Time.deltaTime, so the cooldown counts
    /// simulated physics time.
    /// </summary>
    void FixedUpdate()
    {
        carResetCooldown -= Time.deltaTime;

        checkStunts();
    }

    private void Update()
    {
        // Only the player car reads input.
        if (myController == Motorcycle_Controller.playerCar)
        {
            m_bBrakeRelease = SendInput(false, m_bBrakeRelease);
        }
    }


    /// <summary>
    /// Converts a quaternion into three angles in radians with atan2 and asin; the identity
    /// rotation (0, 0, 0, 1) gives (0, 0, 0).
    /// </summary>
    public static Vector3 getLocalRadians(Quaternion rotation)
    {
        float roll = Mathf.Atan2(2 * rotation.x * rotation.w - 2 * rotation.y * rotation.z, 1 - 2 * rotation.x * rotation.x - 2 * rotation.z * rotation.z); //x
        float pitch = Mathf.Atan2(2 * rotation.y * rotation.w - 2 * rotation.x * rotation.z, 1 - 2 * rotation.y * rotation.y - 2 * rotation.z * rotation.z);//y
        float yaw = Mathf.Asin(2 * rotation.x * rotation.y + 2 * rotation.z * rotation.w); //z
        return new Vector3(roll, pitch, yaw);
    }
    /// <summary>
    /// The same angles in degrees, each component scaled by Rad2Deg.
    /// </summary>
    public static Vector3 getLocalDegrees(Quaternion rotation)
    {
        Vector3 local = getLocalRadians(rotation);

        return new Vector3(local.x * Mathf.Rad2Deg, local.y * Mathf.Rad2Deg, local.z * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Wraps an angle into (-180, 180]: 370 gives 10, 200 gives -160, and -30 goes to 330 and back
    /// to -30.
    /// </summary>
    private float fixDegrees(float iVal)
    {
        float val = iVal;
        while (val < 0)
        {
            val += 360f;
        }
        while (val > 360f)
        {
            val -= 360f;
        }

        if (val > 180f)
        {
            val -= 360f;
        }

        return val;
    }

    /// <summary>
    /// Releases the on-screen steering, pedal and handbrake buttons and leaves NOS as it is.
    /// </summary>
    public void resetValues()
    {
        leftButton = false;
        rightButton = false;
        forwardButton = false;
        backwardButton = false;
        handbrakeButton = false;
    }

    //If (reset) then return to the start position.
    public void resetVehicle(bool toStart = false)
    {
        // Input is released first, even when the cooldown then blocks the reset.
        getValues();
        resetValues();
        if(carResetCooldown > 0f) {
            return;
        }

        // The first argument is 0 on the stunt screen and 1 otherwise.
        CrashLogger.registerRestore(Screen_Manager.currentlyStunt ? 0 : 1, transform.position, transform.forward, transform.up, true);

        // A reset to start waits 3 seconds and an in-place reset 0.5 seconds. checkStunts is
        // paused meanwhile, so the move below is not scored.
        carResetCooldown = toStart ? 3f : 0.5f;
        if (toStart)
        {
            // Start positions are tried in this order: the race sync start during a race, then
            // LevelManager.lastRestorePoint when getNearestRestorePoint returns true, then the
            // controller's start position, then the CObject start position.
            if (Game_Race.active && myController.getCarSync() != null)
            {
                myController.getCarSync().applyStartPosition();
            }
            else if (LevelManager.getNearestRestorePoint(transform.position))
            {
                transform.position = LevelManager.lastRestorePoint;
            }
            else if (myController != null)
            {
                transform.position = myController.startPosition;
            }
            else
            {
                transform.position = GetComponent<CObject>().getStartPosition();
            }
        }

        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        // Zeroes pitch and roll and keeps only the local heading.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);

        // Applied to both kinds of reset, so an in-place reset also lifts the car 1.6 units and
        // shifts it 0.5 on x and z.
        transform.position += new Vector3(0.5f, 1.6f, 0.5f);

        if(repairOnReset) {
			VehicleDamage vD = GetComponent<VehicleDamage>();
			if(vD) {
				vD.Repair();
			}
		}

        // The mission notice goes out for the player car only, and that car's camera is
        // re-targeted only after a return to start.
        if(myController == Motorcycle_Controller.playerCar) {
            MissionManager.notifyFlip();
            if(toStart) {
                sendToCamera();
            }
        }
    }

    public bool isLeftDown
    {
        get
        {
            return leftButton;
        }
    }


    public bool isRightDown
    {
        get
        {
            return rightButton;
        }
    }

    public bool isForwardDown
    {
        get
        {
            return forwardButton;
        }
    }

    public bool isBackwardDown
    {
        get
        {
            return backwardButton;
        }
    }
    public bool isHandbrakedown
    {
        get
        {
            return handbrakeButton;
        }
    }

    public bool isNOSDOWN
    {
        get
        {
            return nosButton;
        }
    }


    /// <summary>
    /// Key names not listed are ignored, but every call still overwrites lastKeyWasJoypad.
    /// </summary>
    public void setKey(string key, bool state, bool inLastJoypad = false)
    {
        lastKeyWasJoypad = inLastJoypad;
        switch (key)
        {
            case "NOS":
                nosButton = state;
                break;
            case "forward":
                forwardButton = state;
                break;
            case "backward":
                backwardButton = state;
                break;
            case "left":
                leftButton = state;
                break;
            case "right":
                rightButton = state;
                break;
            case "handbrake":
                handbrakeButton = state;
                break;
        }
    }

    /// <summary>
    /// Global switch between tilt steering and button steering, written by SetAccelerometer.
    /// </summary>
    public static bool accelerometerControls = true;

    /// <summary>
    /// Speed in the car's forward/right plane, ignoring motion along its local up axis: 3 forward
    /// and 4 sideways give 5.
    /// </summary>
    public float getSpeed()
    {
        return new Vector2(Vector3.Dot(body.velocity, thisTransform.forward), Vector3.Dot(body.velocity, thisTransform.right)).magnitude;
    }

    /// <summary>
    /// Sends the input.
    /// </summary>
    public bool SendInput(bool inRevRequiresStop, bool brakeRelease)
    {
        // Builds one frame of driving input and passes it to the controller. Keyboard axes come
        // first, then tilt or on-screen buttons override them, then race and menu states can force
        // the car to hold still.
        float H = Mathf.Clamp(Input.GetAxisRaw("Horizontal"), -1.0f, 1.0f);
        // UP and DOWN split the vertical axis into two 0..1 pedals: an axis of -0.6 gives UP 0 and
        // DOWN 0.6.
        float UP = Mathf.Clamp01(Input.GetAxisRaw("Vertical"));
        float DOWN = Mathf.Abs(Mathf.Clamp(Input.GetAxisRaw("Vertical"), -1f, 0f));
        float hbDownRaw = 0f;


        // Space sets the same NOS flag as the on-screen button.
        if(Input.GetKeyDown(KeyCode.Space)) {
            setKey("NOS", true);
        }
        if(Input.GetKeyUp(KeyCode.Space)) {
            setKey("NOS", false);
        }

        if (accelerometerControls)
        {
            if (TiltQuat.self != null)
            {
                // With a zero dead zone, any nonzero tilt replaces the keyboard steer, taking its
                // sign from xPos and its size from weightedXPos. A tilt of exactly zero keeps the
                // keyboard value.
                float turnDeadZone = 0f;
                //Left
                if (TiltQuat.self.xPos < -turnDeadZone)
                {
                    H = -Mathf.Abs(TiltQuat.self.weightedXPos);
                }
                //Right
                if (TiltQuat.self.xPos > turnDeadZone)
                {
                    H = (Mathf.Abs(TiltQuat.self.weightedXPos));
                }
            }
        }
        else
        {
            // Left wins when both buttons are held; with neither held, the keyboard steer stays.
            H = leftButton ? -1f : rightButton ? 1f : H;
        }

        hbDownRaw = handbrakeButton ? 1f : hbDownRaw;

        if (RaceManager.currentRace != null)
        {
            // During a race intro or setup the car is held with full handbrake and no pedals,
            // whatever the buttons say.
            if (RaceManager.currentRace.myState == RaceHandler.RaceState.INTRO || RaceManager.currentRace.myState == RaceHandler.RaceState.INIT)
            {
                UP = 0f;
                DOWN = 0f;
                hbDownRaw = 1f;
            }
            else
            {
                // A held button forces its pedal to full, overriding a partial axis value.
                UP = forwardButton ? 1f : UP;
                DOWN = backwardButton ? 1f : DOWN;
            }
        }
        else
        {
            UP = forwardButton ? 1f : UP;
            DOWN = backwardButton ? 1f : DOWN;
        }

        float forwardSpeed = Vector3.Dot(body.velocity, body.transform.forward);

        float UPi = UP;
        float DOWNi = DOWN;

        float angularSpeed = body.angularVelocity.magnitude;

        // Pedals are mapped by motion. Above 0.1 forward speed, the down pedal brakes and cuts
        // throttle; otherwise it becomes negative throttle for reverse. Stopped with DOWN at 1
        // gives throttle -1 and brake 0.
        if (forwardSpeed > 0.1f)
        {
            if (DOWN > 0)
            {//brake
                DOWNi = DOWN;
                UPi = 0f;
            }
            else
            {// accelerate
                UPi = UP;
                DOWNi = 0;
            }
        }
        else
        {
            if (DOWN > 0)
            {//reverse
                DOWNi = 0;
                UPi = -DOWN;
            }
            else
            {//nothing
                DOWNi = 0;
                UPi = UP;
            }
        }

        // In the garage or outside the game, all driving input is zeroed and the handbrake is set.
        if (GameManager.playerInGarage || !GameManager.playerInGame)
        {
            UPi = 0;
            DOWNi = 0;
            H = 0;
            hbDownRaw = 1f;
        }

        // NOS is sent as 1 or 0.
        myController.setValues(UPi, H, DOWNi, hbDownRaw, nosButton ? 1 : 0);

        return brakeRelease;
    }

    /// <summary>
    /// Bearing of a point relative to the car's heading, as a fraction of a full turn in (-0.5,
    /// 0.5]. A point straight to the right of a car facing +z gives 90 degrees, so 0.25.
    /// </summary>
    private float relativeAngleToPoint(Vector3 inPoint)
    {
        Vector3 toPoint = inPoint - transform.position;
        float pointAngle = Mathf.Atan2(toPoint.x, toPoint.z) * Mathf.Rad2Deg;
        pointAngle -= transform.eulerAngles.y;

        return fixAngle(pointAngle) / 360f;
    }

    /// <summary>
    /// Wraps into (-180, 180] in the same way as fixDegrees.
    /// </summary>
    private float fixAngle(float inAngle)
    {
        while (inAngle > 360f)
            inAngle -= 360f;
        while (inAngle < 0)
            inAngle += 360f;

        if (inAngle > 180f)
            inAngle -= 360f;

        return inAngle;
    }
}
