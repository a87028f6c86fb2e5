/*
 * A chase camera that follows one transform from a list and steers its own Rigidbody. setTarget
 * stores a pending array and the first entry's Motorcycle_Controller, and checkForNewTarget adopts
 * that array and refreshes the chase distances. FixedUpdate, only while _targetIndex is 0, eases
 * the shake and drift offsets, then doChase moves the body behind the target and doTracking turns
 * it toward a point above the target. LateUpdate applies layer culling, snaps onto targets whose
 * index is above 0, runs orbit dragging in checkOrbit, counts down cinematics and eases the field
 * of view with speed. Targets, switches and shake state are static and reach the instance through
 * `self`.
 */
using UnityEngine;
using System.Linq;

[RequireComponent (typeof (Camera))]
public class CamSmoothFollow : MonoBehaviour
{

	public float rotationDamping;

	// The following variables are public, but they serve the purpose of reference, and should not be manually adjusted unless you know what you're doing

	public static bool trackingSwitch = true;
	public static bool chaseSwitch = true;

	public static bool allowOrbit = true;

	/// <summary>
	/// The countdown stops at -1, not 0, so setCinematicTime(2) keeps the switches off for about 3
	/// seconds.
	/// </summary>
	public static float cinematicTimer = -1f; // This gets set to a new time when a camera-sequence happens. It will allow the camera to do what it's told before letting the camera
	// go back to normal

	public static Transform currentTarget;
	public static Rigidbody currentTargetRigidBody;

	public static Transform[] cachedTargetPositions;
	/// <summary>
	/// checkForNewTarget compares this with cachedTargetPositions by reference, so passing the same
	/// array again does not rerun updateDistances.
	/// </summary>
	private static Transform[] pendingTargetPositions; // used to set a new setTarget when one is waiting
	/// <summary>
	/// Taken from the first target; while null, LateUpdate returns right after the cull-distance
	/// step, and the distance getters fall back to the defaults.
	/// </summary>
	private static Motorcycle_Controller cachedVehicle;

	public static CamSmoothFollow self;

	public static Vector3 startPos;
	public static Vector3 startAngle;
	
	/// <summary>
	/// 0 means the normal chase; above 0 the camera is snapped onto that target in LateUpdate and
	/// FixedUpdate does nothing.
	/// </summary>
	public static int _targetIndex = 0;

	private static float targX, targY, targZ;

	private static float followX, followY, followZ;

	/// <summary>
	/// When true, the next read of shakeEnabled reloads the value from PlayerPrefs.
	/// </summary>
	static bool _shakeEnabledDirty = true;
	static bool _shakeEnabled = true;

	[Header( "Cam Rotation (Readonly)" )]
	public float orbitOffset; // this is used for orbiting around the target vs this follow camera thing
	public float orbitOffsetY; // this is used for orbiting around the target vs this follow camera thing

	/// <summary>
	/// -1 means idle; a drag sets it to dragDelay, and checkOrbit counts it down to -1 before
	/// resetting the orbit target.
	/// </summary>
	public static float orbitAutoResetCountdown = -1;
	public static bool autoResetCam = false;

	public float m_camAdditionalFollowHeight;

	public float m_camAdditionalLookHeight;

	#region Vars

	/// <summary>
	/// How quickly the tracking rotation follows its target
	/// </summary>
	public float m_TrackingLerpFactor = 1f;
    

	/// <summary>
	/// The position vector Lerp
	/// </summary>
	public float m_vectorLerp = 2.8f;

	/// <summary>
	/// The overall Lerp
	/// </summary>
	public float m_mainLerp = 1f;

	/// <summary>
	/// How much extra lerp is added as speed goes up
	/// </summary>
	public float m_cheeseFactor = 40f;


	[Header( "Default (when no vehicle)" )]
	public float m_DefaultChaseDistance = 10f;

	public float m_DefaultChaseHeight = 1.44f;
	public float m_DefaultLookHeight = 1.44f;

	[Header( "Global Tweaks" )]
	public float m_camAdditionalChaseDistance = 1f; // how much further away the cam will go from your car, *compared* to the individual value

	[Header( "Readonly" )]
	public float m_camChaseDistance = 10f;

	public float m_camChaseHeight = 1.4444f;
	public float m_camLookheight = 1.4444f;


	public float m_defaultFOV = 54.4f;
	public float m_FOVSpeed = 0.28f;
	public float m_CarspeedFOVMul = 80f;
	public float m_FOVThreshhold = 0.18f;


	public float cutoffDistance = -1;
	public float lastCutoffDistance = -1;
	#endregion


	#region drags
	/// <summary>
	/// A drag sets this to -0.5, so after release it takes half a second of unscaled time to return
	/// to -1; until then, any nonzero mouse movement counts as a drag.
	/// </summary>
	float drag_lifted_countdown = -1;

	public float drag_threshhold_garage = 0.01f;
	public float drag_threshhold_ingame = 0.01f;

	public float drag_x_speed = 5f;
	public float drag_y_speed = 5f;

	public float drag_lerp_x = 1f;
	public float drag_lerp_y = 1f;
	#endregion


	/// <summary>
	/// driftyTarg is a sideways offset along the target's right axis, scaled by steering while
	/// drifting; driftyActual eases toward it and shifts both chase position and look point.
	/// </summary>
	Vector3 driftyTarg = Vector3.zero;
	Vector3 driftyActual = Vector3.zero;

	/// <summary>
	/// The previous chase offset, which Vector3.Lerp in doChase eases from so that the offset
	/// changes smoothly.
	/// </summary>
	Vector3 lastRelativeVector = Vector3.zero;
	public Camera myCamera;

	public static Transform _thisTransform;
	public static Rigidbody _thisRigidBody;
	bool lastTakedown;


	public float shakeVectorSize = 1f;
	public float shakeUpdateTime = 0.44f;
	public float shakeLerpSpeed = 1f;

	public float timeSinceBoost = 0f;

	private static Vector3 targetShakeVector = Vector3.zero;
	private static Vector3 actualShakeVector = Vector3.zero;

	private static bool _isShakeing;

	/// <summary>
	/// Fixed-step time since the last new shake target; it resets whenever a new target is picked
	/// or shaking stops.
	/// </summary>
	private static float totalShakingTime = 0f;

	/// <summary>
	/// Mouse state of this and the previous frame; both must be down for a drag to move the orbit,
	/// so the first pressed frame only records lastX and lastY.
	/// </summary>
	bool mouseDown;
	bool lastMouseDown;

	float lastX;
	float lastY;
	public float autoRotateyThingie;
	public int lastNumTouches;

    /// <summary>
    /// Set while the camera is inside a "Water" trigger; doChase then keeps the camera from moving
    /// down.
    /// </summary>
    public static bool stuckInWater = false;
	/// <summary>
	/// Clears cachedVehicle and stuckInWater before anything else, so a null array leaves the old
	/// pending targets in place but with no vehicle. Only the first entry is searched for a
	/// vehicle.
	/// </summary>
	public static void setTarget( Transform[] inTargetPositions, bool instant = false )
	{

		cachedVehicle = null;
		stuckInWater = false;


		if( inTargetPositions != null ) {
			pendingTargetPositions = inTargetPositions;

			if( inTargetPositions.Length > 0 ) {
				cachedVehicle = inTargetPositions[ 0 ].GetComponent<Motorcycle_Controller>();

			}
		}

		if( instant && self != null ) {
			self.checkForNewTarget( instant );
		}
	}

	float upsidedowntarg, upsidedownval;

	float lerpYaw, lerpPitch;

	public float tiltLerpTarg;
	public float tiltLerpActual;



	/// <summary>
	/// Called each LateUpdate without arguments, so pending targets are taken up one frame after
	/// setTarget unless instant was passed.
	/// </summary>
	public void checkForNewTarget( bool goInstantly = false )
	{
		bool changing = false;

		if( pendingTargetPositions != cachedTargetPositions ) {
			changing = true;
			cachedTargetPositions = pendingTargetPositions;

		}


		if( changing ) {
			updateDistances();

		}


		if( goInstantly ) {
			chaseSwitch = true;
			trackingSwitch = true;
			cinematicTimer = 0f;
			// The setter picks entry 0 as currentTarget, which the following placement then reads.
			targetIndex = 0; // Foces a target index update
			// Puts the camera 4 up and 4 behind the target; a target at the origin facing +z puts
			// it at (0,4,-4) looking along +z.
			transform.position = currentTarget.transform.position + Vector3.up * 4f - currentTarget.transform.forward * 4f;
			transform.forward = currentTarget.transform.forward; // For now, just force the vector to look as though they're instantly in game
		}
	}


	public static int numTargets {
		get {
			if( cachedTargetPositions != null ) {

				return cachedTargetPositions.Length;
			}

			return 0;
		}
	}

	/// <summary>
	/// The getter searches for currentTarget in the list and gives 0 when it is missing, so it can
	/// differ from _targetIndex. The setter turns any index out of range into 0 and updates
	/// currentTarget only when that entry is not null.
	/// </summary>
	public static int targetIndex {
		get {

			int newTargetIndex = 0;

			if( cachedTargetPositions != null ) {
				newTargetIndex = cachedTargetPositions.ToList().IndexOf( currentTarget );
				if( newTargetIndex == -1 ) {
					newTargetIndex = 0;
				}
			}

			return newTargetIndex;
		}
		set {

			if( cachedTargetPositions != null ) {


				int newTargetIndex = value;

				if( newTargetIndex >= 0 && newTargetIndex < cachedTargetPositions.Length ) {
					newTargetIndex = value;
				}
				else {

					newTargetIndex = 0;
				}

				_targetIndex = newTargetIndex;


				Transform posTarget = cachedTargetPositions[ newTargetIndex ];

				if( posTarget != null ) {
					currentTarget = posTarget;
					currentTargetRigidBody = posTarget.GetComponent<Rigidbody>();

				}



				if( self == null ) {
					Debug.Log( "CamSmoothFollow: Self is not yet valid" );

				}




			}

			else {

				Debug.Log( "CamSmoothFollow: Invalid position index" );
			}
		}
	}

	/// <summary>
	/// Has an effect only while chaseSwitch is true, so a second call during a running cinematic
	/// does not extend it.
	/// </summary>
	public static void setCinematicTime( float inSwitchVal )
	{
		if( chaseSwitch ) {
			chaseSwitch = false;
			cinematicTimer = inSwitchVal;
		}
	}

	/// <summary>
	/// Sets a time for the cinematic, as well as the positions of the camera and looking for it to go to
	/// </summary>
	/// <param name="posObject">Position object.</param>
	/// <param name="lookObject">Look object.</param>
	/// <param name="howLong">How long.</param>
	public static void doIntroOverride( GameObject posObject, GameObject lookObject, float howLong )
	{
		self.orbitOffset = 0;
		self.orbitOffsetY = 0;
		self.orbitOffsetTarg = 0;
		self.orbitOffsetTargY = 0;

		// Runs before chaseSwitch is cleared, because setCinematicTime ignores the call once
		// chaseSwitch is false.
		setCinematicTime( howLong );

		chaseSwitch = false;
		trackingSwitch = false;

		_thisTransform.position = posObject.transform.position;
		_thisTransform.rotation = posObject.transform.rotation;
	}



	#region CamRotatation
	/// <summary>
	/// Static access to the live instance's orbit; reads give 0 and writes are dropped while self
	/// is null.
	/// </summary>
	public static float staticOrbitOffset {
		get {
			if( self != null ) {
				return self.orbitOffset;
			}
			return 0;
		}
		set {
			if( self != null ) {
				self.orbitOffset = value;
			}
		}
	}

	public float orbitOffsetTarg;
	public float orbitOffsetTargY;

	#endregion

	/// <summary>
	/// Runs on every FixedUpdate while _targetIndex is 0, so changes to the vehicle or the global
	/// tweaks take effect the next step.
	/// </summary>
	public void updateDistances()
	{
		m_camChaseDistance = getChaseDistance();
		m_camChaseHeight = getChaseHeight();
		m_camLookheight = getLookHeight();
	}

	/// <summary>
	/// -1 on the vehicle means it has no value of its own. Example: a regularChaseDistance of 6
	/// plus the extra 1 gives 7, and 8.4 while the player car pauses for its intro.
	/// </summary>
	public float getChaseDistance()
	{

		if( cachedVehicle != null && cachedVehicle.regularChaseDistance != -1 ) {

			float pureDistance = cachedVehicle.regularChaseDistance + m_camAdditionalChaseDistance;




			//adjust for intro


			if( Motorcycle_Controller.playerCar != null ) {
				if( Motorcycle_Controller.playerCar.pauseForIntro ) {
					pureDistance += 1.4f;
				}

			}

			return pureDistance;
		}

		return m_DefaultChaseDistance;
	}

	/// <summary>
	/// Adds m_camAdditionalFollowHeight on both paths, unlike chase distance, whose global extra
	/// applies only to a vehicle's own value.
	/// </summary>
	public float getChaseHeight()
	{

		if( cachedVehicle != null && cachedVehicle.regularChaseHeight != -1 ) {
			return cachedVehicle.regularChaseHeight + m_camAdditionalFollowHeight;
		}

		return m_DefaultChaseHeight + m_camAdditionalFollowHeight;
	}

	public float getLookHeight()
	{

		if( cachedVehicle != null && cachedVehicle.regularLookHeight != -1 ) {
			return cachedVehicle.regularLookHeight + m_camAdditionalLookHeight;
		}

		return m_DefaultLookHeight + m_camAdditionalLookHeight;
	}


	/// <summary>
	/// The first instance claims self; Start later assigns self again unconditionally.
	/// </summary>
	void Awake()
	{
		if( self == null ) {
			self = this;
		}

		_thisTransform = transform;
		_thisRigidBody = GetComponent<Rigidbody>();


		myCamera = GetComponent<Camera>();
	}

	/// <summary>
	/// Only drops the static instance reference; targets and switches keep their values.
	/// </summary>
	public static void cleanup()
	{



		if( self != null ) {
			self = null;
		}
	}

	/// <summary>
	/// Reads the Rigidbody pose when there is one, since MovePosition and MoveRotation update the
	/// body before the transform.
	/// </summary>
	public Vector3 rigidPos {
		get {
			if( _thisRigidBody != null ) {
				return _thisRigidBody.position;
			}
			return transform.position;
		}
	}

	public Quaternion rigidRot {
		get {
			if( _thisRigidBody != null ) {
				return _thisRigidBody.rotation;
			}
			return transform.rotation;
		}
	}



	/// <summary>
	/// Tracking applies only to target index 0, in game, with a target and trackingSwitch set.
	/// </summary>
	public bool isTracking()
	{
		return currentTarget != null && GameManager.playerInGame && trackingSwitch && _targetIndex == 0;
	}

	public bool isFollowing()
	{
		return currentTarget != null && GameManager.playerInGame && chaseSwitch && _targetIndex == 0;
	}


	/// <summary>
	/// Reads _thisRigidBody without a null check, so the camera must carry a Rigidbody.
	/// </summary>
	void Start()
	{
		startPos = _thisRigidBody.position;
		startAngle = _thisRigidBody.rotation.eulerAngles;


		self = this;

		stuckInWater = false;
	}



	void LateUpdate()
	{
		if( cutoffDistance != lastCutoffDistance ) {

			// One entry for each of Unity's 32 layers; entries left at 0 use the camera's far clip
			// plane, so only "navlayer" gets the cutoff.
			float[] distances = new float[ 32 ];
			int layerCullLayer = LayerMask.NameToLayer( "navlayer" );
			distances[ layerCullLayer ] = cutoffDistance;
			GetComponent<Camera>().layerCullDistances = distances;


		}
		lastCutoffDistance = cutoffDistance;


		if( cachedVehicle == null ) {
			return;
		}


		// For targets above index 0 the camera takes the target's exact pose, through the
		// Rigidbody when the target has one.
		if( currentTarget != null && _targetIndex > 0 ) {

			if( currentTargetRigidBody != null ) {
				_thisRigidBody.MoveRotation( currentTargetRigidBody.rotation );

			}
			else {
				transform.rotation = currentTarget.transform.rotation;
			}

			if( currentTargetRigidBody != null ) {
				_thisRigidBody.MovePosition( currentTargetRigidBody.position );


			}

			else {

				_thisTransform.position = currentTarget.transform.position;
			}

		}


		checkOrbit();

		// During a cinematic with tracking off, the camera drifts left at 0.4 units per second.
		if( !trackingSwitch && cinematicTimer > -1 ) {

			transform.position += _thisTransform.right * 0.4f * -Time.deltaTime;
		}

		checkForNewTarget();
		if( cinematicTimer > -1 ) {


			cinematicTimer -= Time.deltaTime;

			// Reaching -1 ends the cinematic and turns both chase and tracking back on.
			if( cinematicTimer <= -1f ) {
				cinematicTimer = -1f;
				chaseSwitch = true;
				trackingSwitch = true; //In case it wasn't already on
			}
		}


		// While a cinematic is running, keep the FOV at its default
		if( cinematicTimer > -1 ) {
			myCamera.fieldOfView = m_defaultFOV;
		}


		if( cachedVehicle != null ) {

			float fovmodifier = 0;

			// Below m_FOVThreshhold there is no widening; at speed 0.5 the modifier is 40, aiming
			// at about 94.4 degrees.
			if( GameManager.playerInGame && cachedVehicle.speedPercentClampedAbs >= m_FOVThreshhold ) {

				fovmodifier = Mathf.Abs( cachedVehicle.speedPercentClamped ) * m_CarspeedFOVMul;
			}


			// After 3.2 seconds grounded and not boosting, 60 is taken off the target, which lands
			// below the 50 clamp unless speed widening makes up for it.
			if( !cachedVehicle.boosting && cachedVehicle.isAllGrounded ) {
				timeSinceBoost += Time.deltaTime;

				if( timeSinceBoost > 3.2f ) {
					fovmodifier -= 60f;
				}
			}
			else {
				timeSinceBoost = 0f;
			}

			float actualFOV = myCamera.fieldOfView;

			float targetedFOV = m_defaultFOV + fovmodifier;



			if( cachedVehicle.competitor != null ) {
				bool takedown = cachedVehicle.doingTakedown;
				if( takedown ) {
					// On the first takedown frame the start value drops to 5.44, so the clamp puts
					// the FOV at 50 at once; the takedown target of 27.2 keeps it there.
					if( !lastTakedown ) {
						actualFOV = m_defaultFOV * 0.1f;
					}


					targetedFOV = m_defaultFOV * 0.5f;
				}

				lastTakedown = takedown;
			}


			// Eases by the gap times deltaTime times m_FOVSpeed, then holds the result within 50
			// to 144 degrees.
			actualFOV += ( targetedFOV - myCamera.fieldOfView ) * Time.deltaTime * m_FOVSpeed;
			myCamera.fieldOfView = Mathf.Clamp( actualFOV, 50f, 144f );
		}
		else {


			myCamera.fieldOfView = m_defaultFOV;
		}
	}


	/// <summary>
	/// Snaps the FOV straight to the default, with no easing.
	/// </summary>
	public void dropFOV()
	{
		myCamera.fieldOfView = m_defaultFOV;
	}

	void FixedUpdate()
	{
		if( _targetIndex > 0 ) {
			return;
		}

		updateDistances();
		updateShakeVector();



		if( currentTarget == null ) {
			return;
		}

		// While drifting, driftyActual eases toward the steering offset at rate 2. While steering
		// without drifting, it eases to zero at 2.125. Otherwise it eases toward the previous
		// target at 0.5, and the target is then cleared.
		if( cachedVehicle != null && cachedVehicle.drifting ) {
			driftyTarg = currentTarget.transform.right * cachedVehicle.cachedInSteer;
			driftyActual += ( driftyTarg - driftyActual ) * Time.deltaTime * 2;
		}
		else if( cachedVehicle != null && cachedVehicle.cachedInSteer != 0 ) {
			driftyTarg = Vector3.zero;
			driftyActual += ( driftyTarg - driftyActual ) * Time.deltaTime * 2.125f;
		}
		else {
			driftyActual += ( driftyTarg - driftyActual ) * Time.deltaTime * 0.5f;
			driftyTarg = Vector3.zero;
		}


		/* For future maintainers who are confused,
		 * this does the thing where the camera trails behind
		 * */
		if( isFollowing() ) {

			bool inHoop = false;

			if( cachedVehicle != null ) {
				inHoop = cachedVehicle._in_hoop;
			}

			// No chase while the vehicle is in a hoop, so the camera holds its place while
			// tracking may still turn it.
			if( !inHoop ) {
				doChase();
			}

		}

		if( isTracking() ) {

			doTracking();
		}
	}


	/// <summary>
	/// The garage's resting orbit comes from Moo_Purchase; everywhere else it is 0.
	/// </summary>
	float defaultOrbit {
		get {
			if( GameManager.playerInGarage && Moo_Purchase.self != null ) {

				return Moo_Purchase.self.defaultOrbit;
			}

			return 0;
		}
	}

	float defaultOrbitY {
		get {
			return 0;
		}
	}

	#region toggleorbit

	public void checkOrbit()
	{

		mouseDown = Input.GetMouseButton( 0 );

		// Dragging starts allowed in the garage, screenshot mode or in game, and any nonzero
		// driving input from the player car blocks it.
		bool allowanceToDrag = ( GameManager.playerInGarage || ClearSettings.inScreenieMode || GameManager.playerInGame );

		if( Motorcycle_Controller.playerCar != null ) {
			if( Motorcycle_Controller.playerCar.cachedInSpeed != 0 ) {
				allowanceToDrag = false;
			}

			if( Motorcycle_Controller.playerCar.cachedInSteer != 0 ) {
				allowanceToDrag = false;
			}

			if( Motorcycle_Controller.playerCar.cachedHandbrake != 0 ) {
				allowanceToDrag = false;
			}

			if( Motorcycle_Controller.playerCar.cachedBrake != 0 ) {
				allowanceToDrag = false;
			}

		}

		// On the frame a multi-touch gesture drops below two touches, dragging is blocked so the
		// leftover finger does not jerk the orbit.
		if( Input.touchCount < 2 && lastNumTouches >= 2 ) {
			allowanceToDrag = false;
		}

		if( Input.touchCount > 1 ) {
			allowanceToDrag = false;
		}

		// Touching or selecting a UI object whose name contains "thumb" does not drag the camera.
		if( UICamera.hoveredObject != null && UICamera.hoveredObject.name.ToLowerInvariant().IndexOf( "thumb" ) > -1 ) {
			allowanceToDrag = false;
		}

		if( UICamera.selectedObject != null && UICamera.selectedObject.name.ToLowerInvariant().IndexOf( "thumb" ) > -1 ) {
			allowanceToDrag = false;
		}

		// Dragging is blocked for one second after a colour change in Moo_Purchase.
		if( Time.time < Moo_Purchase.lastColourUpdateTime + 1f ) {
			allowanceToDrag = false;
		}



		float dragDelay = ( GameManager.playerInGarage ? 1.48f : 2.8f );

		float dragThreshhold = GameManager.playerInGarage ? drag_threshhold_garage : drag_threshhold_ingame;

		if( GameManager.playerInGarage == false ) {
			if( MooManager.showingMenu ) {
				mouseDown = false;
			}

			// While a screen is loading outside the garage, the orbit is zeroed and input is
			// ignored.
			if( Screen_Manager.loadInTimer > 0 ) {
				mouseDown = false;

				orbitOffset = 0f;
				orbitOffsetTarg = 0f;
				orbitOffsetY = 0f;
				orbitOffsetTargY = 0f;
			}
		}

		// Lock counter can be used as an evaluator (if greater than -1 do things)
		if( !mouseDown && drag_lifted_countdown > -1 ) {
			drag_lifted_countdown -= Time.unscaledDeltaTime;

			if( drag_lifted_countdown <= -1 ) {
				drag_lifted_countdown = -1;
			}
		}

		// This is just a half second countdown to allow you to start dragging the camera without jump-cutting on drag movement

		if( !mouseDown ) {

			// On release, when no drag happened in the last half second, the orbit target snaps
			// back to the default; the garage keeps its angle.
			if( lastMouseDown && drag_lifted_countdown == -1 && !GameManager.playerInGarage ) {
				orbitOffsetTarg = defaultOrbit;
				orbitOffsetTargY = defaultOrbitY;
			}
		}


		// If we're in the 'reset later' part of 'reset' mode,
		// and we're close to our orbit, (could trigger underneath 'drag_lifted_countdown == -1' as well I think)
		if( orbitOffsetTarg != 0 && orbitAutoResetCountdown > -1 && !mouseDown ) {
			orbitAutoResetCountdown -= Time.unscaledDeltaTime;

			if( orbitAutoResetCountdown <= -1 ) {


			
				orbitAutoResetCountdown = -1;
				orbitOffsetTarg = defaultOrbit;
				orbitOffsetTargY = defaultOrbitY;
			

				autoRotateyThingie = 0;
			}

		}

		// This is the actual reset, that happens after the time between dragging finishes
		// Now, we also set it to rotate automatically

		if( orbitAutoResetCountdown == -1 && GameManager.playerInGarage ) {
			if( orbitAutoResetCountdown == -1 ) {
				autoRotateyThingie += Time.unscaledDeltaTime;

				autoRotateyThingie = fixOrbit( autoRotateyThingie );

				orbitOffsetTarg = autoRotateyThingie + defaultOrbit;
			}
		}


		// if mouse is down, and it was down last frame. We're still dragging!
		if( ( mouseDown && lastMouseDown ) && allowanceToDrag ) {


			// Deltas are divided by screen size, so a drag across the full width adds drag_x_speed
			// (5) to the orbit target.
			float mouseDifX = Input.mousePosition.x - lastX;
			float mouseDifY = Input.mousePosition.y - lastY;

			mouseDifX /= Screen.width;
			mouseDifY /= Screen.height;


			// A move counts when it passes the threshold, or when it is any nonzero amount within
			// half a second of the last drag.
			if( Mathf.Abs( mouseDifX ) > dragThreshhold || ( Mathf.Abs( mouseDifX ) > 0 && drag_lifted_countdown != -1 ) ) {
				orbitOffsetTarg += mouseDifX * drag_x_speed;
				orbitAutoResetCountdown = dragDelay;
				drag_lifted_countdown = -0.5f;

			}



			if( Mathf.Abs( mouseDifY ) > dragThreshhold || ( Mathf.Abs( mouseDifY ) > 0 && drag_lifted_countdown != -1 ) ) {
				orbitOffsetTargY += mouseDifY * drag_y_speed;
				orbitAutoResetCountdown = dragDelay;
				drag_lifted_countdown = -0.5f;

			}

		}



		//Get the positions on the last frame
		if( mouseDown ) {
			lastX = Input.mousePosition.x;
			lastY = Input.mousePosition.y;
		}

		orbitOffset += ( orbitOffsetTarg - orbitOffset ) * Time.deltaTime * drag_lerp_x; // New orbit variable stuff
		orbitOffsetY += ( orbitOffsetTargY - orbitOffsetY ) * Time.deltaTime * drag_lerp_y; // New orbit variable stuff

		// The vertical orbit is held within 1.4 up and 1.4 down, or only 0.336 down in the garage;
		// the horizontal orbit has no limit.
		float limit = 1.4f;
		float limitNeg = -limit;

		if( GameManager.playerInGarage ) {
			limitNeg *= 0.24f;
		}

		if( orbitOffsetTargY < limitNeg ) {
			orbitOffsetTargY = limitNeg;
		}

		if( orbitOffsetTargY > limit ) {
			orbitOffsetTargY = limit;
		}

		if( orbitOffsetY < limitNeg ) {
			orbitOffsetY = limitNeg;
		}

		if( orbitOffsetY > limit ) {
			orbitOffsetY = limit;
		}

		lastMouseDown = mouseDown;

		lastNumTouches = Input.touchCount;
	}


	#endregion

	/// <summary>
	/// Aims at a point m_camLookheight above the target plus twice the drift offset. A camera
	/// straight behind on -z gives yaw 0. Pitch is atan2 of the height gap over the full distance,
	/// about 31 degrees for 3 up and 4 back.
	/// </summary>
	public void doTracking( bool instant = false )
	{
		Vector3 myPos = _thisRigidBody.position;
		Vector3 targetPos = currentTarget.transform.position;
		if( currentTargetRigidBody != null ) {
			targetPos = currentTargetRigidBody.position;
		}

		targetPos += Vector3.up * m_camLookheight; // how high the camera looks at the target

		targetPos += driftyActual * 2;


		Vector3 difference = myPos - targetPos;
		float yaw = Mathf.Atan2( difference.z, difference.x ) * Mathf.Rad2Deg * -1 - 90;
		float pitch = Mathf.Atan2( difference.y, difference.magnitude ) * 180 / Mathf.PI;




		if( cachedVehicle != null && cachedVehicle._in_gravity ) {
			// In a gravity zone with the vehicle's up axis pointing down, the roll target becomes
			// 180 so the view flips with it.
			if( cachedVehicle._thisTransform.up.y < -0.1f ) {
				upsidedowntarg = 180f;
			}
			else {
				upsidedowntarg = 0;
			}
		}
		else {
			upsidedowntarg = 0;
		}



		// Keep the yaw within half a turn of the last yaw
		if( yaw - lerpYaw > 180 ) {
			yaw -= 360;
		}

		if( yaw - lerpYaw < -180 ) {
			yaw += 360;
		}




		// Pitch eases by m_TrackingLerpFactor; yaw is later set straight to the raw value, as the
		// existing comment says.
		lerpYaw += ( yaw - lerpYaw ) * m_TrackingLerpFactor;
		lerpPitch += ( pitch - lerpPitch ) * m_TrackingLerpFactor;

		// Roll toward the upside-down target eases ten times slower than pitch.
		upsidedownval += ( upsidedowntarg - upsidedownval ) * m_TrackingLerpFactor * 0.1f;


		lerpYaw = yaw; // NO LERP FOR XZ ROTATION OR EVERYTHING BREAKS!
		float roll = 0f;
		roll += upsidedownval * 1;

		// With accelerometer steering mid-race, the view rolls against the device tilt:
		// weightedXPos times 35 degrees, eased at rate 4.
		if( CarMain.accelerometerControls && TiltQuat.self != null && RaceManager.midRace && trackingSwitch ) {
			tiltLerpTarg = TiltQuat.self.weightedXPos * 35f;
			tiltLerpActual += ( tiltLerpTarg - tiltLerpActual ) * Time.deltaTime * 4f;
		}

		else {
			tiltLerpTarg = 0f;
			tiltLerpActual = 0f;
		}


		roll -= tiltLerpActual;

		if( instant ) {
			_thisRigidBody.MoveRotation( Quaternion.Euler( new Vector3( yaw, pitch, roll ) ) );
		}
		else {
			_thisRigidBody.MoveRotation( Quaternion.Euler( new Vector3( lerpPitch, lerpYaw, roll ) ) );
		}


		if( instant ) {
			transform.LookAt( currentTarget );
		}
	}


	/// <summary>
	/// Maps any angle into -180 to 180: 370 becomes 10, 270 becomes -90, and -30 stays -30.
	/// </summary>
	public static float fixAngle( float inAngle )
	{
		while( inAngle > 360 ) {
			inAngle -= 360;
		}
		while( inAngle < 0 ) {
			inAngle += 360;
		}
		if( inAngle > 180 ) {
			inAngle -= 360; // return the angle within -180 to 180
		}


		return inAngle;
	}

	/// <summary>
	/// Wraps into 0 to 360 without recentering: 361 becomes 1 and -10 becomes 350.
	/// </summary>
	public static float fixOrbit( float inAngle )
	{
		while( inAngle > 360 ) {
			inAngle -= 360;
		}

		while( inAngle < 0 ) {
			inAngle += 360;
		}



		return inAngle;
	}

	/// <summary>
	/// Set while the vehicle reverses and cleared the next call it is not reversing; doChase then
	/// places the camera in front of the target.
	/// </summary>
	bool returnCameraAfterReversing;

	/// <summary>
	/// Always returns m_camChaseDistance; its effect is zeroing the orbit target while reversing
	/// and on the first call after.
	/// </summary>
	private float overrideChaseDistance()
	{


		if( GameManager.playerInGame && cachedVehicle != null ) {
			if( cachedVehicle.isReversing ) {
				orbitOffsetTarg = 0;
				returnCameraAfterReversing = true;
			}
			else if( returnCameraAfterReversing ) {

				returnCameraAfterReversing = false;
				orbitOffsetTarg = 0;
			}
			return m_camChaseDistance;
		}

		return m_camChaseDistance;
	}



	/// <summary>
	/// Defaults to enabled when nothing is saved. Setting saves at once and marks the cache dirty,
	/// so the next read comes from PlayerPrefs.
	/// </summary>
	public static bool shakeEnabled {
		get {

			if( _shakeEnabledDirty ) {
				_shakeEnabledDirty = false;
				_shakeEnabled = PlayerPrefs.GetInt( "shakeEnabled", 1 ) > 0;
			}

			return _shakeEnabled;
		}
		set {
			_shakeEnabledDirty = true;
			_shakeEnabled = value;
			PlayerPrefs.SetInt( "shakeEnabled", _shakeEnabled ? 1 : 0 );
			PlayerPrefs.Save();
		}
	}


	#region chases

	public void doChase( bool instant = false ) // this goes behind the car
	{

		if( currentTarget != null ) {
			float newChaseDistance = overrideChaseDistance();


			Transform usedTarget = currentTarget; // Transform has operator==

			// The base direction points backward from the target before any orbit or orientation
			// change.
			Vector3 targetedVector = usedTarget.transform.forward * -1;

			// Adds eight times the orbit direction, so orbit dominates. With orbitOffset 0 and
			// target yaw 0, the angle is -90, giving (0,0,-1), the same as straight behind.
			if( orbitOffsetTarg != 0 ) {
				float orbitAngle = orbitOffset - 90f + -usedTarget.transform.eulerAngles.y;
				targetedVector += new Vector3( Mathf.Cos( orbitAngle * Mathf.Deg2Rad ), 0, Mathf.Sin( orbitAngle * Mathf.Deg2Rad ) ) * 8;
				targetedVector.Normalize();
			}

			bool in_gravityAndUpsidedown = false;
			bool freeWheelingAndUpsideDown = false;
			bool freeWheelingAlignedToCar = false;

			float targForwX = usedTarget.transform.forward.x;
			float targForwY = usedTarget.transform.forward.y;

			bool freeWheeling = false;
			bool inGravity = false;

			if( cachedVehicle != null ) {
				// Doubling y makes this test |y| > |x|, so it is true when grounded with the nose
				// pitched more than about 30 degrees and steeper than it points along x.
				freeWheeling = cachedVehicle.isGrounded && ( Mathf.Abs( targForwY ) > 0.5f ) && ( Mathf.Abs( targForwY + targForwY ) > Mathf.Abs( targForwX ) + Mathf.Abs( targForwY ) );

				inGravity = cachedVehicle._in_gravity && cachedVehicle._thisTransform.up.y < -0.1f;
			}




			if( inGravity && !returnCameraAfterReversing ) {
				in_gravityAndUpsidedown = true;
				// Upside down in gravity, the camera sits mostly along the vehicle's up axis and
				// slightly behind, then is pulled down by the chase height below.
				targetedVector = usedTarget.transform.up * 2f + usedTarget.transform.forward * -1f;
				orbitOffsetTarg = 0;
				returnCameraAfterReversing = false;
			}
			else if( freeWheeling && !returnCameraAfterReversing ) {
				if( Mathf.Abs( targForwY ) > 0.94f ) {

					// Looking straight up or down
					freeWheelingAndUpsideDown = true;
					targetedVector = usedTarget.transform.up + usedTarget.transform.forward * -1f;
				}
				else {
					// Less extreme, where the Vec is rotated back
					freeWheelingAlignedToCar = true;
					targetedVector = usedTarget.transform.up * 0.2f + usedTarget.transform.forward * -0.8f;
				}
				targetedVector.Normalize();


				orbitOffsetTarg = 0;
				returnCameraAfterReversing = false;
			}

			else if( returnCameraAfterReversing ) {

				// Scaling by one keeps the height, so while reversing the offset is only
				// normalized.
				targetedVector.Scale( new Vector3( 1, 1, 1 ) );
				targetedVector.Normalize();
			}


			else {
				// The height part of the direction is removed so the chase height alone sets
				// elevation.
				targetedVector.Scale( new Vector3( 1, 0, 1 ) ); //This ignores the extra height bit
				targetedVector.Normalize();
			}


			targetedVector += driftyActual * -0.5f; // driftyActual is how much we SHOULD look towards, relative to driftyTarg we are ACTUALLY looking towards....  use close to the value of targ


			// Scale the offset depending on how the vehicle is oriented

			if( in_gravityAndUpsidedown ) {
				targetedVector *= newChaseDistance * 1;
				targetedVector -= Vector3.up * m_camChaseHeight * 1;
			}
			else if( freeWheelingAndUpsideDown ) {
				targetedVector *= newChaseDistance * 3;
			}

			else if( freeWheelingAlignedToCar ) {
				targetedVector *= newChaseDistance * 2;
			}

			else if( returnCameraAfterReversing ) {
				float DIST_MULTIPLIER = 1.4f;

				// The negative scale flips the backward direction, putting the camera 1.4 times
				// the chase distance ahead of the target while reversing.
				targetedVector *= -newChaseDistance * DIST_MULTIPLIER;
				targetedVector += Vector3.up * m_camChaseHeight;
			}


			else {
				targetedVector *= newChaseDistance;
				targetedVector += Vector3.up * m_camChaseHeight;
			}

			targetedVector += Vector3.up * orbitOffsetY;


			if( m_vectorLerp != 0 ) {
				// The blend per step is m_vectorLerp times deltaTime, about 0.056 at a 0.02 step;
				// a value of 0 turns smoothing off.
				targetedVector = Vector3.Lerp( lastRelativeVector, targetedVector, m_vectorLerp * Time.deltaTime );
			}


			// Storing latest camera vector to make lerping smoother

			lastRelativeVector = targetedVector;
			Vector3 positionToGo = usedTarget.position + targetedVector;



			// We do this to allow variance in the magnitude lerping based on speed,
			// so we can compensate for the weird FOV effects
			float customizableLerp = m_mainLerp;

			if( cachedVehicle != null ) {
				float speedPercent = Mathf.Abs( cachedVehicle.speedPercentClampedAbs );

				// Closing speed grows with vehicle speed: at speed 0.5 the factor is 1 + 40 × 0.5
				// = 21, closing 42 percent of the gap per 0.02 step.
				customizableLerp += m_cheeseFactor * speedPercent;
			}


			bool alwaysInstant = false;
			// 2500 is 50 squared, so a camera more than 50 units from its goal snaps there.
			if( ( positionToGo - _thisRigidBody.position ).sqrMagnitude > 2500f ) {
				alwaysInstant = true;
			}


			if( instant || alwaysInstant ) {
				_thisRigidBody.MovePosition( usedTarget.position + targetedVector );
			}
			else {

				Vector3 nextPosition = ( positionToGo - _thisRigidBody.position ) * customizableLerp * Time.deltaTime;

				nextPosition += _thisRigidBody.position;

				// In water the camera may rise but not sink.
				if( stuckInWater ) {
					if( nextPosition.y < _thisRigidBody.position.y ) {
						nextPosition.y = _thisRigidBody.position.y;
					}
				}

				// Shake is added only on the smoothed path; instant moves are exact.
				if( !GameManager.liteMode && shakeEnabled ) {
					nextPosition += _thisTransform.right * actualShakeVector.x;
					nextPosition += _thisTransform.up * actualShakeVector.y;
				}

				_thisRigidBody.MovePosition( nextPosition );
			}
		}
	}
	#endregion



	#region shake


	/// <summary>
	/// Only grounded mid-race with a vehicle. Shake is on while drifting, at boost level 2, on a
	/// hard landing, or during a vehicle cinematic, and at a tenth strength after 2.6 seconds
	/// without boost. The tutorial effect turns it off.
	/// </summary>
	public Vector3 updateShakeVector()
	{
		if( cachedVehicle != null && cachedVehicle.isGrounded && RaceManager.midRace ) {

			bool shouldReduceShake = false;

			isShaking = false;


			if( cachedVehicle.drifting ) {
				isShaking = true;
			}
			if( cachedVehicle.boostLevel == 2 ) {
				isShaking = true;
			}

			if( cachedVehicle.timeOnGround < 0.5f && cachedVehicle.lastTimeOffGround > 1.4f ) {
				isShaking = true;
			}

			if( cachedVehicle.doingCinematic ) {
				isShaking = true;
			}


			if( timeSinceBoost > 2.6f && !isShaking ) {

				shouldReduceShake = true;
				isShaking = true;
			}


			if( RaceManager.doingTutorialEffect ) {
				isShaking = false;
			}




			if( isShaking ) {

				totalShakingTime += Time.fixedDeltaTime;

				// A new random target is picked every shakeUpdateTime seconds of fixed time, 0.44
				// by default.
				if( totalShakingTime > shakeUpdateTime ) {
					totalShakingTime = 0;
					targetShakeVector = createShakevector();

					if( shouldReduceShake ) {
						targetShakeVector *= 0.1f;
					}
				}

			}


		}

		else {
			targetShakeVector = Vector3.zero;
			totalShakingTime = 0;
		}


		// Lerp towards the target so the shake stays smooth
		actualShakeVector += ( targetShakeVector - actualShakeVector ) * shakeLerpSpeed;



		return actualShakeVector;
	}

	/// <summary>
	/// On the step shaking starts, a fresh shake target is picked at once, so the first movement
	/// does not wait shakeUpdateTime.
	/// </summary>
	static bool isShaking {
		get {
			return _isShakeing;
		}
		set {
			if( value && !_isShakeing ) {
				totalShakingTime = 0;
				targetShakeVector = createShakevector();
			}

			if( !value && _isShakeing ) {
				totalShakingTime = 0;
			}

			_isShakeing = value;

		}
	}

	/// <summary>
	/// Each axis is uniform in -0.5 to 0.5 times shakeVectorSize; zero while there is no instance.
	/// </summary>
	static Vector3 createShakevector()
	{

		if( self != null ) {
			return new Vector3( Random.Range( -0.5f, 0.5f ), Random.Range( -0.5f, 0.5f ), Random.Range( -0.5f, 0.5f ) ) * self.shakeVectorSize;
		}

		return Vector3.zero;
	}


	/// <summary>
	/// Entering a "Water" trigger flags the camera as stuck and calls nativeRestore on the vehicle
	/// only when it is the player's car.
	/// </summary>
	void OnTriggerEnter( Collider coll )
	{
		if( coll != null && coll.CompareTag( "Water" ) ) {
			stuckInWater = true;

			if( cachedVehicle != null && Motorcycle_Controller.playerCar != null && cachedVehicle == Motorcycle_Controller.playerCar ) {
				cachedVehicle.nativeRestore( true );
			}

		}
	}

	/// <summary>
	/// Leaving water lets doChase lower the camera again.
	/// </summary>
	void OnTriggerExit( Collider coll ) {
		if( coll != null && coll.CompareTag( "Water" ) ) {
			stuckInWater = false;
			Debug.Log( "UNstuck in water" );
		}
	}

	#endregion
}
