/*
 * Runs one racer in a waypoint race: it tracks progress, drives the AI, handles weapons and pulls
 * stuck vehicles back onto the track. Progress is held in currentID and targetID, which keep
 * counting across laps and are wrapped to real waypoint indices only when needed. Trigger hits
 * advance them through findNextWaypoint and setWaypoint. Each FixedUpdate, doControls turns the
 * waypoints, nearby vehicles and pickups into Wanted* steering, throttle and brake values, and
 * updateVehicleValues sends them to the controller. It then runs blinking, elasticity, unstick and
 * distance reporting. Update handles weapon selection, the tutorial and player input. init must
 * run first, because the rest relies on _transform, myController and the cached lists it sets up.
 */
using UnityEngine;
using System.Collections.Generic;
using EVP;

public class Competitor : MonoBehaviour {
	/// <summary>
	/// Progress fraction of the player vehicle, shared by all instances. It is written only by the
	/// player's updatePercent and reset in the player's init. AI instances read it in updateOffset
	/// to choose their offset range.
	/// </summary>
	public static float playerPercentFinished = 0;

	/// <summary>
	/// Racer index. It indexes RaceManager position queries and the cachedVehicle lists, and
	/// together with a non-AI controller, 0 marks the player vehicle.
	/// </summary>
	public int myID;
	/// <summary>
	/// Delays automatic boosting in launchCurrentWeapon: nitro is used only past waypoint 6 + 3 *
	/// myCharacter.
	/// </summary>
	public int myCharacter;
	[HideInInspector]
	public Motorcycle_Controller myController;
	[HideInInspector]
	public CarHud myHud;
	public float initialMaxSpeed;
	public float initialMotorPerformance;
	/// <summary>
	/// Set after the first weapon hint is shown to the player in setWeapon; this class never clears
	/// it.
	/// </summary>
	bool didShowWeaponMessage;

	Transform _transform;

	[HideInInspector]
	public AudioSource source_weapon;

	/// <summary>
	/// Makes sure the player's AI is turned off only once, when the race first reaches PLAYING.
	/// </summary>
	bool switchedPlayerControls;

	/// <summary>
	/// Base motor output, captured once in init. calculatePositionAndElasticity multiplies it by
	/// _elastic_AI_multiplier before passing it to setMotorPerformance.
	/// </summary>
	private float originalMotorPerformance;

	/// <summary>
	/// weapon_random is a request to run the flicker selection. That selection only ever settles on
	/// missile, cannon, stopsign, oilslick or boost (indices 0 to 4 in updateRandomWeapon).
	/// </summary>
	public enum WeaponType
	{
		weapon_none,
		weapon_random,
		weapon_missile,
		weapon_cannon,
		weapon_stopsign,
		weapon_oilslick,
		weapon_boost,
		weapon_spare
	}

	/// <summary>
	/// Per-racer caches indexed by racer ID and sized to MAX_COMPETITORS in init, with -1 or null
	/// meaning not yet measured. Only the player instance fills them, in doControls: squared
	/// distances and angles as fractions of a full turn. AI instances read the player's distance
	/// entry in FixedUpdate.
	/// </summary>
	public List<float> cachedVehicleDistances;
	public List<float> cachedVehicleAngles;
	public List<Transform> cachedVehicleTransforms;

	/// <summary>
	/// currentID divided by the total number of waypoint passes in the race; see updatePercent.
	/// </summary>
	public float percentFinished = 0;

	/// <summary>
	/// Target gap between the player's race position and this AI's position, compared in
	/// calculatePositionAndElasticity. It is re-rolled at most every 8 seconds in updateOffset.
	/// </summary>
	private float myOffset = 0;

	/// <summary>
	/// 0 means not chosen yet. The first updateOffset picks 1 or 2, and that value selects which
	/// offset table is used.
	/// </summary>
	public int raceType = 0;

	/// <summary>
	/// Keeps originalMotorPerformance from being captured again if init runs more than once.
	/// </summary>
	bool racingModified;

	private EVP.VehicleAudio vehicleAudio;

	/// <summary>
	/// Sets up the racer and must run before Update or FixedUpdate. It wires the controller, HUD
	/// and weapon audio, records base motor power, places the racer before the first waypoint,
	/// fills the per-racer caches with sentinels and collects the renderers that are hidden when
	/// far away.
	/// </summary>
	public void init(int inID, int inCharacter)
	{
		FrameTicker.doTutorial (FrameTicker.defaultScale);

		myID = inID;

		myCharacter = inCharacter;
		myController = gameObject.GetComponent<Motorcycle_Controller> ();
		myHud = myController.hudObject;

		_transform = transform;

		// Weapon sounds get their own non-looping source that does not play on its own;
		// launchCurrentWeapon sets its clip and calls Play.
		source_weapon = gameObject.AddComponent<AudioSource> ();
		source_weapon.playOnAwake = false;
		source_weapon.loop = false;

		updateOffset();

		if (!racingModified)
		{
			racingModified = true;

			EVP.VehicleController vehicleController = GetComponent<EVP.VehicleController>();
			if (vehicleController != null)
			{
				originalMotorPerformance = vehicleController.maxDriveForce;
			}

			// BikeControl is read after VehicleController, so if both components exist the bike
			// power is the value kept.
			BikeControl bikeControl = GetComponent<BikeControl>() ;
			if (bikeControl != null)
			{
				racingModified = true;
				originalMotorPerformance = bikeControl.bikeSetting.bikePower;
			}
		}

		// currentID -1 and targetID 0 mean nothing has been passed yet. findNextWaypoint(true)
		// then calls setWaypoint(0), which leaves currentID 0 and targetID 1.
		currentID = -1;
		targetID = 0;

		_instantRepath = false;

		switchedPlayerControls = false;

		// Seeds currentWaypoint with the lookup for waypoint index 0 near the controller, with no
		// error factor and no side preference.
		currentWaypoint = RaceManager.currentRace.getClosestWaypoint(myController.transform.position,0,0, RaceWaypoint.WaypointLocation.loc_either);

		findNextWaypoint(true);

		// applyTractionControl ignores the first 0.25 s after this time so the vehicle can settle.
		_startTime = Time.time;

		if (doDebug) Debug.Log ("init done");

		cachedVehicleDistances = new List<float> ();
		cachedVehicleAngles = new List<float> ();
		cachedVehicleTransforms = new List<Transform> ();

		// Pre-sizes the caches so doControls can write to them by index without growing them.
		for (int i = 0; i < RaceManager.MAX_COMPETITORS; i++)
		{
			cachedVehicleAngles.Add (-1);
			cachedVehicleDistances.Add (-1);
			cachedVehicleTransforms.Add (null);
		}

		// Renderers that FixedUpdate turns off for AI cars far from the player. This needs at
		// least four wheels and a VehicleVisuals steering wheel on the controller.
		hideyBits.Add (myController._vControl.wheels [0].wheelTransform.GetComponent<Renderer>());
		hideyBits.Add (myController._vControl.wheels [1].wheelTransform.GetComponent<Renderer>());
		hideyBits.Add (myController._vControl.wheels [2].wheelTransform.GetComponent<Renderer>());
		hideyBits.Add (myController._vControl.wheels [3].wheelTransform.GetComponent<Renderer>());
		hideyBits.Add (myController.GetComponent<VehicleVisuals>().steeringWheel.GetComponent<Renderer>());


		vehicleAudio = GetComponent <EVP.VehicleAudio> ();

		// Clears the shared progress left over from a previous race.
		if (isPlayerVehicle)
		{
			playerPercentFinished = 0;
		}
	}

	/// <summary>
	/// Progress fraction, worked through: with highestWaypointIndex 20 and MAX_LAPS 3 the total is
	/// 60, so currentID 30 gives 0.5. lapPoints is a float, so the division is not integer
	/// division. The player copies the value into the static only while midOrOutro is set, and
	/// otherwise leaves it at 0.
	/// </summary>
	void updatePercent() {
		if(RaceManager.lastRace != null) {
			int wayCount = RaceManager.lastRace.highestWaypointIndex;
			float lapPoints = wayCount * RaceManager.MAX_LAPS;
			float myPoints = currentID;
			percentFinished = myPoints / lapPoints;
			if(isPlayerVehicle) {
				if(RaceManager.midOrOutro) {
					playerPercentFinished = percentFinished;
				} else {
					playerPercentFinished = 0;
				}
			}
		}
	}

	/// <summary>
	/// Called from init and every FixedUpdate; it refreshes progress first. For AI cars it rolls a
	/// new myOffset once the last roll is more than 8 seconds old, or on the first call, when
	/// lastOffsetUpdateTime is -1.
	/// </summary>
	void updateOffset() {
		updatePercent();
		if (RaceManager.lastRace != null && !isPlayerVehicle) {
			if (Time.time > lastOffsetUpdateTime + 8 || lastOffsetUpdateTime == -1) {
				lastOffsetUpdateTime = Time.time;
				int wayCount = RaceManager.lastRace.highestWaypointIndex;
				if (raceType == 0) {
					// The integer Random.Range excludes the maximum, so this yields 1 or 2.
					raceType = UnityEngine.Random.Range (1, 3);
				}
				// The first 7 waypoints use a fixed range. After that the range depends on the
				// player's progress. For example, raceType 1 with the player at 0.6 gives an
				// offset drawn from -4 to 4.
				if (raceType == 1) {
					if (currentID < 7) {
						myOffset = UnityEngine.Random.Range (-4f, 1f);
					} else if (playerPercentFinished > 0.78f) {
						myOffset = UnityEngine.Random.Range (-5f, 1f);
					} else if (playerPercentFinished > 0.58f) {
						myOffset = UnityEngine.Random.Range (-4f, 4f);
					} else if (playerPercentFinished > 0.07f) {
						myOffset = UnityEngine.Random.Range (-1f, 6f);
					} else {
						myOffset = UnityEngine.Random.Range (-6f, 1f);
					}
				} else {
					if (currentID < 7) {
						myOffset = UnityEngine.Random.Range (-2f, 3f);
					} else if (playerPercentFinished > 0.78f) {
						myOffset = UnityEngine.Random.Range (-3f, 2f);
					} else if (playerPercentFinished > 0.58f) {
						myOffset = UnityEngine.Random.Range (-2f, 1f);
					} else if (playerPercentFinished > 0.07f) {
						myOffset = UnityEngine.Random.Range (-2f, 2f);
					} else {
						myOffset = UnityEngine.Random.Range (-6f, 1f);
					}
				}
			}
		}
	}

	/// <summary>
	/// doFlash sets flashTimer to 2 and updateFlasing counts it down to -1, so blinking lasts 3
	/// seconds of fixed time.
	/// </summary>
	public bool isFlashing {
		get {
			return flashTimer > -1;
		}
	}

	/// <summary>
	/// Integer division of the lap-spanning currentID. With 20 waypoints, currentID 45 gives lap 2,
	/// counting from 0. A count of 0 returns 0 rather than dividing.
	/// </summary>
	public int currentLap
	{
		get {
			int wayCount = RaceManager.lastRace.highestWaypointIndex;
			if (wayCount != 0) {
				return currentID / wayCount;
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// Consecutive applyTractionControl calls made while rolled past 70 degrees.
	/// </summary>
	int _upsideDownCount;

	public bool isUnsticking
	{
		get {
			return _isUnsticking;
		}
	}
	
	/// <summary>
	/// The setter takes a duration and stores the absolute end time. While Time.time is before that
	/// end, doControls pulses the handbrake.
	/// </summary>
	public float weaponSkidTime {
		get {
			return _weaponSkidTime;
		}
		set {
			_weaponSkidTime = Time.time + value;
		}
	}

	/// <summary>
	/// A new left or right direction is drawn only when no spinout is running, so extending an
	/// active spinout keeps its direction.
	/// </summary>
	public float weaponSpinoutTime {
		get
		{
			return _weaponSpinoutTime;
		}
		set
		{
			if (_weaponSpinoutTime < Time.time)
			{
				_nextSpinoutLeft = Random.value > 0.5f;
			}

			_weaponSpinoutTime = Time.time + value;
		}
	}

	/// <summary>
	/// Torque applied about the body's up axis during a spinout; its sign comes from
	/// _nextSpinoutLeft.
	/// </summary>
	public float m_Steering_Spinout_Torque = 500;

	Weapon _currentWeaponObject;

	float _weaponSkidTime;
	float _weaponSpinoutTime;

	bool _nextSpinoutLeft;

	/// <summary>
	/// Hides every weapon model and the hook, checking each one for null first, and clears the
	/// player's HUD icon.
	/// </summary>
	void hideWeaponDetails()
	{
		if (weapon_detail_rocketlauncher) weapon_detail_rocketlauncher.gameObject.SetActive (false);
		if (weapon_detail_cannon) weapon_detail_cannon.gameObject.SetActive (false);
		if (weapon_detail_oilslick) weapon_detail_oilslick.gameObject.SetActive (false);
		if (weapon_detail_stopsign) weapon_detail_stopsign.gameObject.SetActive (false);

		if (weapon_detail_hookholder) weapon_detail_hookholder.gameObject.SetActive (false);

		if (weapon_hook) weapon_hook.gameObject.SetActive (false);

		if (isPlayerVehicle) myHud.showWeaponIcon (WeaponType.weapon_none);

	}

	bool _isUnsticking;
	float _unstickDropTime;

	/// <summary>
	/// Waypoint claimed while this vehicle hangs above it during an unstick. updateUnstick releases
	/// it, and findUnclaimedWaypoint avoids it for other racers meanwhile.
	/// </summary>
	RaceWaypoint _unstickRestorationPoint;

	/// <summary>
	/// Restored vehicles are placed this far above the waypoint. The waypoint search also starts
	/// this far below the vehicle.
	/// </summary>
	private float m_UnstickHeight = 2;

	public bool m_UnstickEnabled = true;
	public float m_UnstickTime = 2;

	/// <summary>
	/// Start of the AI hold timer. After m_AI_maximum_weapon_hold_time the AI fires even with no
	/// target.
	/// </summary>
	float _timeWeaponWasAccquired;

	/// <summary>
	/// Recomputed every fixed step in calculatePositionAndElasticity; 1 means unchanged motor
	/// power.
	/// </summary>
	private float _elastic_AI_multiplier = 1;

	/// <summary>
	/// When true, doControls skips the scan for nearby vehicles, so no obstacle flags get set.
	/// </summary>
	public bool _ignoreOtherCars = false;

	float _startTime;

	#region aiVars

	public enum NavState
	{
		navstate_launching,
		navstate_setting_up,
		navstate_racing,
		navstate_leading
	}
	
	public float m_AIMinimumSteeringAngle = 5;
	
	public float m_AI_elasticity_Speedup = 0.1f;
	public float m_AI_elasticity_Slowdown = 0.15f;
	
	/// <summary>
	/// Radius for the nearest-pickup search. It also caps how far ahead a pickup may be and still
	/// be steered toward.
	/// </summary>
	public float m_AI_bonus_check_radius = 24;
	
	/// <summary>
	/// A pickup further than this to either side is not steered toward.
	/// </summary>
	public float m_AI_bonus_check_side_distance = 7;
	
	/// <summary>
	/// Half-width of the avoidance boxes. With the forward distance of 6, side checks cover |z|
	/// &lt; 3.6, the front box 3.6 &lt; z &lt; 9 and the rear box -9 &lt; z &lt; -3.6.
	/// </summary>
	public float m_AI_avoidance_check_side_distance = 5;
	private float m_AI_avoidance_check_forward_distance = 6;
	
	public float m_AI_maximum_weapon_hold_time = 6;
	
	/// <summary>
	/// Distance below which an AI counts as near the player; it is compared squared.
	/// </summary>
	public float m_AI_player_distance_threshold = 10;

	/// <summary>
	/// Random error passed to waypoint lookups. findNextWaypoint sets it to 0 early in lap 0 and
	/// whenever a vehicle is beside or ahead.
	/// </summary>
	public float m_SteeringErrorFactor = 0.25f;

	/// <summary>
	/// Flicker timing: the first step comes after 0.05 s and each later gap is 10% longer (0.05,
	/// 0.055, 0.0605 ...), until 1.4 s have passed.
	/// </summary>
	float _weapon_flicker_delay_current;
	public float m_weapon_flicker_delay_start = 0.05f;
	public float m_weapon_flicker_totalTime = 1.4f;

	float _weapon_flicker_end_time;

	float _weapon_flicker_next_time;


	/// <summary>
	/// While this is true, setWeapon ignores all requests. _tempWeaponSelection holds the index, 0
	/// to 4, currently shown.
	/// </summary>
	bool _chosingWeapon;
	int _tempWeaponSelection;

	/// <summary>
	/// Set when the throttle was let go during the current checkIfStuck interval. An interval with
	/// a release never counts as stuck.
	/// </summary>
	bool _accelWasReleased;

	/// <summary>
	/// Counts FixedUpdate calls. The skid handbrake is on every fourth one.
	/// </summary>
	int _fixedFrameCount;
	#endregion

	/// <summary>
	/// Debug markers for the next and future targets, created in FixedUpdate only when doDebug is
	/// set.
	/// </summary>
	GameObject beacon4;
	GameObject beacon5;

	/// <summary>
	/// Starts the flicker selection unless one is already running. With no weapon held it picks a
	/// random start index 0 to 3, each with a chance of one in four. updateRandomWeapon then cycles
	/// the index and settles it.
	/// </summary>
	public void setRandomWeapon()
	{
		if (!_chosingWeapon)
		{
			_weapon_flicker_delay_current = m_weapon_flicker_delay_start;
			_weapon_flicker_end_time = Time.time + m_weapon_flicker_totalTime;
			_weapon_flicker_next_time = Time.time + _weapon_flicker_delay_current;

			_chosingWeapon = true;

			if (_currentWeapon == WeaponType.weapon_none)
			{
				float r = Random.value;


				if (r > 0.75f)
				{
					_tempWeaponSelection = 0;
				}
				else if (r > 0.5f)
				{
					_tempWeaponSelection = 1;
				}
				else if (r > 0.25f)
				{
					_tempWeaponSelection = 2;
				}
				else
				{
					_tempWeaponSelection = 3;
				}
			}
		}
	}

	/// <summary>
	/// Called every Update, and from doUnstick with forceCurrent set to end the flicker at once.
	/// While running, it advances the shown index on a growing delay. When time runs out it gives
	/// the vehicle the weapon matching the final index.
	/// </summary>
	private void updateRandomWeapon(bool forceCurrent = false)
	{
		if (_chosingWeapon)
		{
			if (Time.time > _weapon_flicker_end_time || forceCurrent)
			{
				// Cleared before setWeapon is called, because setWeapon refuses every request
				// while a selection is running.
				_chosingWeapon = false;
				//force current and end the chosing
				if (forceCurrent) _weapon_flicker_end_time = Time.time;

				if (_tempWeaponSelection == 0) setWeapon (WeaponType.weapon_missile);
				if (_tempWeaponSelection == 1) setWeapon (WeaponType.weapon_cannon);
				if (_tempWeaponSelection == 2) setWeapon (WeaponType.weapon_stopsign);
				if (_tempWeaponSelection == 3) setWeapon (WeaponType.weapon_oilslick);
				if (_tempWeaponSelection == 4) setWeapon (WeaponType.weapon_boost);
			}
			else if (Time.time > _weapon_flicker_next_time)
			{
				// Cycles through 0 to 4 and wraps, so boost can come up here even though the
				// random start never picks it.
				_tempWeaponSelection++;
				if (_tempWeaponSelection >= 5)
				{
					_tempWeaponSelection = 0;
				}

				//hide all

				weapon_detail_rocketlauncher.gameObject.SetActive(false);
				weapon_detail_cannon.gameObject.SetActive(false);
				weapon_detail_stopsign.gameObject.SetActive(false);
				weapon_detail_oilslick.gameObject.SetActive(false);
				if (isPlayerVehicle && !m_finishedRace)
				{
					if (_tempWeaponSelection == 0) myHud.showWeaponIcon(WeaponType.weapon_missile);			
					if (_tempWeaponSelection == 1) myHud.showWeaponIcon(WeaponType.weapon_cannon);			
					if (_tempWeaponSelection == 2) myHud.showWeaponIcon(WeaponType.weapon_stopsign);			
					if (_tempWeaponSelection == 3) myHud.showWeaponIcon(WeaponType.weapon_oilslick);		
					if (_tempWeaponSelection == 4) myHud.showWeaponIcon(WeaponType.weapon_boost);		
					SoundHandler.playClip(SoundHandler.Sounds.popcone);
				}

				// Each step waits 10% longer, so the flicker visibly slows before it stops.
				_weapon_flicker_delay_current *= 1.1f;
				_weapon_flicker_next_time = Time.time + _weapon_flicker_delay_current;
			}
		}
	}
	
	/// <summary>
	/// Looks up a spawned car by index through the last race.
	/// </summary>
	public Motorcycle_Controller getCar(int inCar)
	{
		if (RaceManager.lastRace == null) Debug.Log ("No race in progress.");
		return RaceManager.lastRace.getCar (inCar);
	}
	
	WeaponType _currentWeapon;

	public WeaponType currentWeapon
	{
		get {
			return _currentWeapon;
		}
	}

	/// <summary>
	/// Accepts a request only when no selection is running and the request clears the slot, the
	/// slot is empty, or force is set. weapon_random starts the flicker instead. Any other weapon
	/// returns the held pooled object, takes the new one from the pool by name, shows its detail
	/// model and HUD icon, and mounts it at weapon_spawn_point facing along the body.
	/// </summary>
	public void setWeapon(WeaponType inWeapon, bool force = false)
	{
		if (!_chosingWeapon && (inWeapon == WeaponType.weapon_none || currentWeapon == WeaponType.weapon_none || force))
		{
			if (inWeapon == WeaponType.weapon_random) setRandomWeapon ();
			else
			{
				//remove lastWeapon

				if (_currentWeaponObject != null)
				{
					PoolManager.unMake(_currentWeaponObject.gameObject);
				}

				hideWeaponDetails ();

				_currentWeaponObject = null;
				
				_currentWeapon = inWeapon;


				if (_currentWeapon == WeaponType.weapon_missile)
				{
					_currentWeaponObject = PoolManager.make ("weapon_missile").GetComponent<Weapon> ();

					// Missiles and cannons stay active but invisible until deployed. Stop signs
					// and oil slicks are deactivated instead.
					_currentWeaponObject.GetComponent<Renderer>().enabled = false;

					weapon_detail_rocketlauncher.gameObject.SetActive (true);
					if (isPlayerVehicle && !m_finishedRace) myHud.showWeaponIcon(WeaponType.weapon_missile);
					Puff.makeManyPuffs (weapon_spawn_point.transform.position);
				}
				if (_currentWeapon == WeaponType.weapon_cannon)
				{
					_currentWeaponObject = PoolManager.make ("weapon_cannon").GetComponent<Weapon> ();
					_currentWeaponObject.GetComponent<Renderer>().enabled = false;
					weapon_detail_cannon.gameObject.SetActive (true);
					if (isPlayerVehicle && !m_finishedRace) myHud.showWeaponIcon(WeaponType.weapon_cannon);
					Puff.makeManyPuffs (weapon_spawn_point.transform.position);
				}
				if (_currentWeapon == WeaponType.weapon_stopsign)
				{
					_currentWeaponObject = PoolManager.make ("weapon_stopsign").GetComponent<Weapon> ();
					_currentWeaponObject.gameObject.SetActive (false);
					weapon_detail_stopsign.gameObject.SetActive (true);
					if (isPlayerVehicle && !m_finishedRace) myHud.showWeaponIcon(WeaponType.weapon_stopsign);
					Puff.makeManyPuffs (weapon_detail_stopsign.transform.position);
				}
				if (_currentWeapon == WeaponType.weapon_oilslick)
				{
					_currentWeaponObject = PoolManager.make ("weapon_oilslick").GetComponent<Weapon> ();
					_currentWeaponObject.gameObject.SetActive (false);
					weapon_detail_oilslick.gameObject.SetActive (true);
					if (isPlayerVehicle && !m_finishedRace) myHud.showWeaponIcon(WeaponType.weapon_oilslick);
					Puff.makeManyPuffs (weapon_detail_stopsign.transform.position);
				}
				// Boost has no pooled object; launchCurrentWeapon handles it by calling useNos.
				if (_currentWeapon == WeaponType.weapon_boost)
				{
					_currentWeaponObject = null;
					if (isPlayerVehicle && !m_finishedRace) myHud.showWeaponIcon(WeaponType.weapon_boost);
				}

				if (_currentWeaponObject != null)
				{
					// Parents the held weapon to the spawn point at zero local offset, so it moves
					// with the vehicle until deploy.
					_currentWeaponObject.transform.parent = weapon_spawn_point.transform;
					_currentWeaponObject.transform.localPosition = Vector3.zero;
					_currentWeaponObject.transform.forward = myController.body.transform.forward;
				}

				if (_currentWeaponObject != null && !didShowWeaponMessage && isPlayerVehicle)
				{
					didShowWeaponMessage = true;
					PlayerPrefs.SetInt ("didShowWeaponMessage", 1);
					Instructor.flash("");
					Instructor.flash("");
					Instructor.flash("Tap or shake to deploy weapon!");
				}


				// Starts the AI hold timer and plays the pickup sound for every real weapon, boost
				// included.
				if (_currentWeaponObject != null || _currentWeapon == WeaponType.weapon_boost)
				{
					_timeWeaponWasAccquired = Time.time;
					if (isPlayerVehicle && !m_finishedRace) SoundHandler.playClip(SoundHandler.Sounds.popcone);
				}
			}
		}
	}

	int launcFrameCount;

	/// <summary>
	/// Two separate jobs. First it may fire nitro: fuel must be above 0.1, the car grounded, not
	/// blinking, reversing or in a cinematic, more than 4 s must have passed since reversing, and
	/// targetID must be past 6 + 3 * myCharacter (myCharacter 2 means after waypoint 12). Then it
	/// fires the held weapon, aiming it through TargetLocator's cone check.
	/// </summary>
	public void launchCurrentWeapon(bool isAI = false, bool isNetwork = false, Motorcycle_Controller networkTargetOverride = null, int networkWeaponsOwnIDOverride = 0)
	{
		if (myController.boostFuel > 0.1f && myController.isGrounded && !isFlashing && !myController.doingCinematic && !isReversing && _timeSinceReverse > 4)
		{
			int nosAfterWaypoint = 6 + myCharacter*3;
			if (targetID > nosAfterWaypoint)
			{
				myController.useNos (false, false, false, false, false);
			}
		}

		if (_currentWeapon != WeaponType.weapon_none && _currentWeapon != WeaponType.weapon_random)
		{
			if (!isAI || (isAI && (launcFrameCount % 1 == 0)))
			{
				// Cone sizes by weapon: missile 45/20/100 radius/height/forward, cannon 44/14/60,
				// and dropped items and boost 20/30/54. For AI cars radius and forward distance
				// grow by 1.4 and height shrinks by 0.8, so an AI missile uses 63/16/140.
				float deployRadius = 45;
				float deployHeight = 20;
				float deployForwardOffset = 100;
				if (currentWeapon == WeaponType.weapon_cannon)
				{
					deployRadius = 44;
					deployHeight = 14;
					deployForwardOffset = 60;
				}
				if (currentWeapon == WeaponType.weapon_oilslick || currentWeapon == WeaponType.weapon_stopsign || currentWeapon == WeaponType.weapon_boost)
				{
					deployRadius = 20;							
					deployHeight = 30;												
					deployForwardOffset = 54;
				}

				if (!isPlayerVehicle)
				{
					deployRadius *= 1.4f;
					deployHeight *= 0.8f;
					deployForwardOffset *= 1.4f;
				}


				// Dropped items and boost search behind the vehicle (negated forward); missiles
				// and cannons search ahead.
				if (currentWeapon == WeaponType.weapon_stopsign || currentWeapon == WeaponType.weapon_oilslick || currentWeapon == WeaponType.weapon_boost)
				{
					TargetLocator.checkConeOfInfluence(gameObject,_transform.forward*-1, deployRadius, deployHeight, deployForwardOffset);
				}
				else if(currentWeapon == WeaponType.weapon_missile || currentWeapon == WeaponType.weapon_cannon)
				{
					TargetLocator.checkConeOfInfluence(gameObject,_transform.forward, deployRadius, deployHeight, deployForwardOffset);
				}



				// The player always fires. An AI fires only when TargetLocator found a central
				// target, or once it has held the weapon longer than
				// m_AI_maximum_weapon_hold_time.
				bool hitTarget = !isAI || (isAI && TargetLocator.most_central_target != null) || (isAI && Time.time > ( _timeWeaponWasAccquired + m_AI_maximum_weapon_hold_time));


				if (hitTarget)
				{
					if (currentWeapon == WeaponType.weapon_stopsign || currentWeapon == WeaponType.weapon_oilslick)
					{
						if (isPlayerVehicle && !m_finishedRace)
						{
							if (currentWeapon == WeaponType.weapon_stopsign)
							{
								source_weapon.clip = SoundHandler.randomClip(SoundHandler.Sounds.weap_stopsign);
								source_weapon.Play();
							}
							else
							{
								source_weapon.clip = SoundHandler.randomClip(SoundHandler.Sounds.weap_oil);
								source_weapon.Play();
							}
						}
					}
					if (currentWeapon == WeaponType.weapon_missile || currentWeapon == WeaponType.weapon_cannon)
					{
						if (isPlayerVehicle && !m_finishedRace)
						{
							if (currentWeapon == WeaponType.weapon_missile)
							{
								source_weapon.clip = SoundHandler.randomClip(SoundHandler.Sounds.weap_missile);
								source_weapon.Play();
							}
							else
							{
								source_weapon.clip = SoundHandler.randomClip(SoundHandler.Sounds.weap_cannon);
								source_weapon.Play();
							}
						}
					}
					if (currentWeapon == WeaponType.weapon_boost)
					{
						if (!m_finishedRace)
						{
							myController.useNos(false, false, false, false, true);
							if (isPlayerVehicle) SoundHandler.playClip(SoundHandler.Sounds.weap_rocket);

							if (m_AI_near_player) Puff.makeManyPuffs (transform.position);
						}
					}

					// Hands the pooled object to the weapon along with the chosen target, which
					// may be null, and drops this racer's reference so setWeapon does not return
					// it to the pool.
					if (_currentWeaponObject != null)
					{
						_currentWeaponObject.deploy(TargetLocator.most_central_target, myController);

						_currentWeaponObject = null;
					}

					// Clearing to none always passes setWeapon's guard, because no selection is
					// running at this point.
					setWeapon (WeaponType.weapon_none);
				}
			}
		}
	}
	
	/// <summary>
	/// Waypoints passed, counting across laps without wrapping. wrapWaypoint turns it into a track
	/// index.
	/// </summary>
	public int currentID = -1;

	/// <summary>
	/// Next waypoint to reach, also unwrapped. ProcessTriggers compares its wrapped value with the
	/// trigger's index.
	/// </summary>
	public int targetID {
		get {
			return _targetID;
		}
		set {
			_targetID = value;
			if (doDebug) Debug.Log ("Setting val... " + value);
		}
	}

	/// <summary>
	/// currentWaypoint is the last one reached, nextWaypoint the one being driven toward, and
	/// futureWaypoint the one after. doControls blends the last two for steering.
	/// </summary>
	public RaceWaypoint currentWaypoint;
	public RaceWaypoint nextWaypoint;
	public RaceWaypoint futureWaypoint;


	/// <summary>
	/// Unscaled seconds since the last tutorial prompt. After 8 seconds, updateTutorial marks the
	/// active example as done.
	/// </summary>
	public float timeSinceLastTutorial;

	/// <summary>
	/// Sets currentID to inIndex and targetID to inIndex + 1, then looks up the next and future
	/// waypoint objects with the given error factor and side. For example, with 20 waypoints,
	/// inIndex 19 targets wrapped index 0 and looks ahead to index 1.
	/// </summary>
	public void setWaypoint(int inIndex = -1, float errorFactor = 0, RaceWaypoint.WaypointLocation locType = RaceWaypoint.WaypointLocation.loc_either)
	{
		if (doDebug) Debug.Log (" SWP IN  inindex=" + inIndex + "  CURn=" + currentID + " TARg="  + targetID);

		currentID = inIndex;
		targetID = inIndex + 1;

		if (doDebug) Debug.Log (" cur=" + currentID + " targ="  + targetID + " wrap=" + wrapWaypoint(currentID) + " wraptarg=" + wrapWaypoint(targetID));


		// The old next waypoint becomes current only when the target has really changed. A
		// recalculation of the same index keeps currentWaypoint as it is.
		if (nextWaypoint != null && nextWaypoint.m_Index != wrapWaypoint(targetID))
		{
			currentWaypoint = nextWaypoint;
		}
		nextWaypoint = RaceManager.lastRace.getClosestWaypoint (_transform.position, wrapWaypoint(targetID), errorFactor, locType);

		recalcFutureWaypoint (targetID + 1, errorFactor, locType);
	}

	public void recalcFutureWaypoint(int id, float errorFactor, RaceWaypoint.WaypointLocation locType =RaceWaypoint.WaypointLocation.loc_either)
	{
		futureWaypoint = RaceManager.lastRace.getClosestWaypoint (_transform.position, wrapWaypoint(id), errorFactor, locType);
	}

	/// <summary>
	/// Requires a non-zero highestWaypointIndex, since integer modulo by zero throws. C# % keeps
	/// the sign of the left operand, so negative results are shifted up. With 20 waypoints, 45
	/// gives 5 and -3 gives 17.
	/// </summary>
	public int wrapWaypoint(int inPoint)
	{
		int wPoint = inPoint%RaceManager.lastRace.highestWaypointIndex;

		if (wPoint < 0) wPoint += RaceManager.lastRace.highestWaypointIndex;

		return wPoint;
	}

	/// <summary>
	/// doControls overwrites artificialTurnForce with 4 every fixed step.
	/// </summary>
	public float artificialTurnForce = 200;
	public float artificialTurnThresh = 1600;

	/// <summary>
	/// Advances the target (or, with inRecalcCurrentIndex, re-resolves the current one) and
	/// finishes the race once the lap count reaches MAX_LAPS. Advancing with currentID 4 calls
	/// setWaypoint(5), which leaves target 6. A recalculation calls setWaypoint(4), keeping both
	/// IDs and only choosing new waypoint objects with the current error and side preference.
	/// </summary>
	private void findNextWaypoint(bool isInitialising = false, bool inRecalcCurrentIndex = false)
	{
		float errFact = m_SteeringErrorFactor;

		// No random error during the first five waypoints of the opening lap, or while a vehicle
		// is beside or just ahead.
		if (currentID < 5 && currentLap == 0)
		{
			errFact = 0;
		}



		if (obstacleLeft || obstacleRight || obstacleFrontLeft || obstacleFrontRight)
		{
			errFact = 0;
		}
		


		RaceWaypoint.WaypointLocation loc = RaceWaypoint.WaypointLocation.loc_either;


		if (obstacleFrontRight || obstacleRight || obstacleBehindRight)
		{
			if (doDebug) Debug.Log ("OBST : going left " + obstacleFrontRight + " " + obstacleRight + " " + obstacleBehindRight);
			loc = RaceWaypoint.WaypointLocation.loc_left;
		}

		// A vehicle on the right sends this racer left and one on the left sends it right. If both
		// sides are blocked, the right-hand choice wins because it is assigned last.
		if (obstacleFrontLeft || obstacleLeft || obstacleBehindLeft)
		{
			if (doDebug) Debug.Log ("OBST : going right " + obstacleFrontLeft + " " + obstacleLeft + " " + obstacleBehindLeft);
			loc = RaceWaypoint.WaypointLocation.loc_right;
		}


		if (doDebug)
		{
			Debug.Log ("PRESWP  curr="  + currentID + " targ=" + targetID);

		}


		setWaypoint (inRecalcCurrentIndex ? currentID : targetID, errFact, loc);

		if (!m_finishedRace && currentLap == RaceManager.MAX_LAPS)
		{
			finishRace();
		}
	}
	
	/// <summary>
	/// Uses squared distances, so the result is a ratio of squares. Points 10 apart (100) with the
	/// car 5 from the next point (25) give 1 - 0.25 = 0.75. Being further away than the gap clamps
	/// to 0. Without both waypoints it returns 0.
	/// </summary>
	public float percentToNextWaypoint()
	{
		if (nextWaypoint != null && currentWaypoint != null)
		{
			float distanceBetweenWaypoints = (nextWaypoint.transform.position - currentWaypoint.transform.position).sqrMagnitude;
			
			float distanceFromThisWaypoint = (nextWaypoint.transform.position - gameObject.transform.position).sqrMagnitude;
			
			return 1-Mathf.Clamp01(distanceFromThisWaypoint/distanceBetweenWaypoints);
		}
		
		return 0;
	}

	/// <summary>
	/// Reset to 0 by doUnstick and grown in FixedUpdate. notifyBreakage is ignored until it passes
	/// 4.
	/// </summary>
	public float timeSinceUntick;

	public Vector3 apple;

	/// <summary>
	/// Seconds spent nearly stationary mid-race; doControls uses it to trigger reversing and
	/// restores.
	/// </summary>
	public float noMoveTime;


	/// <summary>
	/// Counts doControls calls. It paces repathing (every 7th), blinking (every 3rd) and handbrake
	/// pulses.
	/// </summary>
	public int ffc = 0;
	/// <summary>
	/// Acts on the passed controller's own Competitor, not necessarily this one: it sets that
	/// racer's waypoint and calls its nativeRestore.
	/// </summary>
	public void setWaypointAndRestore(Motorcycle_Controller inController, int inWaypoint, int inLap = 0)
	{
		inController.competitor.setWaypoint (inWaypoint);
		inController.nativeRestore ();
	}

	public bool isPlayerVehicle {
		get {
			return !myController.isAI && myID == 0;
		}
	}

	public float enginePitch;
	public float altitude;
	public int _targetID;

	public bool _instantRepath;

	/// <summary>
	/// Per-frame work: clamping runaway rigidbody motion, weapon flicker, and for the player the
	/// tutorial and weapon input.
	/// </summary>
	void Update () {

		if (RaceManager.lastRace == null) return;

		dumpPeakVelocity ();

		updateRandomWeapon ();

		if (isPlayerVehicle)
		{
			updateTutorial();
			// a tap or a shake deploys the weapon held
			if (_currentWeapon != WeaponType.weapon_none && (Input.GetMouseButtonDown(0) || Input.acceleration.sqrMagnitude > 4f)) launchCurrentWeapon();
		}
	}

	/// <summary>
	/// Makes sure the one-time start boost fires only once, after all four tutorial examples are
	/// done.
	/// </summary>
	bool doneIntroBoost = false;

	/// <summary>
	/// Staged prompts in tutorial races, gated by targetID and the RaceManager flags: boost at
	/// waypoint 3, a second boost at 5, drift at 7 and a second drift at 15, each only after the
	/// earlier stage is done. Any stage still active 8 unscaled seconds after its prompt is marked
	/// done. The tutorial race ends once the last drift is done and lap 1 is reached, unless an
	/// evaluation is running.
	/// </summary>
	void updateTutorial()
	{
		if (isPlayerVehicle && RaceManager.isTutorialRace && !myController.isWaitingForRestore && !myController.doingCinematic)
		{
			timeSinceLastTutorial += Time.unscaledDeltaTime;

			if (timeSinceLastTutorial > 8)
			{
				if (RaceManager.doingBoostExample)
				{
					RaceManager.doneBoostExample = true;
					RaceManager.doingBoostExample = false;
				}
				
				if (RaceManager.doingBoostExample2)
				{
					RaceManager.doneBoostExample2 = true;
					RaceManager.doingBoostExample2 = false;
				}
				
				if (RaceManager.doingDriftExample)
				{
					RaceManager.doneDriftExample = true;
					RaceManager.doingDriftExample = false;
				}
				
				if (RaceManager.doingDriftExample2)
				{
					RaceManager.doneDriftExample2 = true;
					RaceManager.doingDriftExample2 = false;
				}
			}

			if (targetID >= 3 && !RaceManager.doingBoostExample && !RaceManager.doneBoostExample)
			{
				RaceManager.doingBoostExample = true;
				Instructor.flash("");
				Instructor.flash("");
				Instructor.flash("");
				
				// Gives half a tank of fuel so the boost example can be tried right away.
				myController.boostFuel = 0.5f;
				Instructor.forceCheck ();
				myController.endBoost ();
				timeSinceLastTutorial = 0;
			}
			else if (targetID >= 5 && !RaceManager.doingBoostExample2 && !RaceManager.doneBoostExample2 && RaceManager.doneBoostExample)
			{
				RaceManager.doingBoostExample2 = true;
				Instructor.flash("");
				Instructor.flash("");
				Instructor.flash("");
				Instructor.forceCheck ();
				myController.boostFuel = 0.5f;
				myController.endBoost ();
				timeSinceLastTutorial = 0;
			}
			else if (targetID >= 7 && RaceManager.doneBoostExample && RaceManager.doneBoostExample2 && !RaceManager.doneDriftExample && !RaceManager.doingDriftExample)
			{
				RaceManager.doingDriftExample = true;
				Instructor.flash("");
				Instructor.flash("");
				Instructor.flash("");
				Instructor.forceCheck ();
				myController.endBoost ();
				timeSinceLastTutorial = 0;
			}
			else if (targetID >= 15 && RaceManager.doneBoostExample && RaceManager.doneBoostExample2 && RaceManager.doneDriftExample && !RaceManager.doingDriftExample && !RaceManager.doingDriftExample2 && !RaceManager.doneDriftExample2)
			{
				RaceManager.doingDriftExample2 = true;
				Instructor.flash("");
				Instructor.flash("");
				Instructor.flash("");
				Instructor.forceCheck ();
				myController.endBoost ();
				timeSinceLastTutorial = 0;
			}

			if (RaceManager.doneDriftExample2 && currentLap == 1 && !Moo_Eval.doingRaceEval)
			{
				finishRace ();
			}
		}
	}

	[HideInInspector]
	public List<Collider> disabledColliders = new List<Collider> ();
	[HideInInspector]
	public List<bool> colliderWasTrigger = new List<bool> ();
	
	/// <summary>
	/// Walks the hierarchy depth first and turns each collider into a trigger, first appending the
	/// collider and its old isTrigger flag to the two lists. Each call, recursive ones included,
	/// begins by replacing both lists.
	/// </summary>
	void disableCollisions(Transform inTransform)
	{
		disabledColliders = new List<Collider> ();
		colliderWasTrigger = new List<bool> ();
		foreach (Transform child in inTransform)
		{
			if (child.GetComponent<Collider>() != null)
			{
				colliderWasTrigger.Add (child.GetComponent<Collider>().isTrigger);
				disabledColliders.Add (child.GetComponent<Collider>());
				child.GetComponent<Collider>().isTrigger = true;
			}
			disableCollisions(child);
		}

	}

	public bool lastAllGrounded;
	
	/// <summary>
	/// Puffs the player's wheels only on the step where all wheels go from not grounded to
	/// grounded.
	/// </summary>
	void doWheelPuffs () {
		if (isPlayerVehicle && !GameManager.liteMode)
		{
			bool allGrounded = myController.isAllGrounded;
			
			if (allGrounded && !lastAllGrounded && isPlayerVehicle)
			{
				myController.puffWheels();
			}
			
			lastAllGrounded = allGrounded;
		}
	}

	/// <summary>
	/// Maps any angle in degrees into the range -180 to 180. For example, 370 gives 10 and 200
	/// gives -160.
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
		
		if (inAngle > 180) inAngle -= 360;
		
		return inAngle;
	}




	/// <summary>
	/// Signed bearing to a point as a fraction of a full turn, from -0.5 to 0.5, positive to the
	/// right. Atan2(x, z) measures from +z, matching Unity's yaw. A point straight to the right of
	/// an unrotated car gives 90 degrees, so 0.25. Thresholds elsewhere read the same way: 0.4 is
	/// 144 degrees and 0.14 is about 50.
	/// </summary>
	float relativeAngleToPoint(Vector3 inPoint)
	{
		Vector3 targ = inPoint - _transform.position;
		float angle = Mathf.Atan2( targ.x, targ.z) * Mathf.Rad2Deg;
		angle -= _transform.eulerAngles.y;
		return fixAngle(angle)/360;
	}

	/// <summary>
	/// Position at the end of the previous doControls, used for the speed-like figure that scales
	/// braking.
	/// </summary>
	Vector3 lastPosition = Vector3.zero;

	public float cachedPosition;

	public float m_maxVel;
	public float m_maxAng;

	/// <summary>
	/// Pickup this AI is steering to. Its reservedTime keeps other AIs from steering to the same
	/// one.
	/// </summary>
	CObject myReservedObject;

	bool obstacleLeft;
	bool obstacleRight;
	bool obstacleFrontLeft;
	bool obstacleFrontRight;
	bool obstacleFront;
	bool obstacleBehindLeft;
	bool obstacleBehindRight;
	bool obstacleBehind;
	bool itsPlayer;

	/// <summary>
	/// Control wishes rebuilt every fixed step. The angle is in fractions of a turn, and brake and
	/// handbrake are later clamped to 0 to 1.
	/// </summary>
	public float WantedAngle;
	public float WantedSpeed;
	public float WantedHandbrake;
	public float WantedBrake;

	public bool isReversing;

	/// <summary>
	/// _reverseTime counts down from 5.2 to -1, so reversing lasts 6.2 s. _timeSinceReverse stays
	/// -1 while reversing and counts up afterwards.
	/// </summary>
	public float _reverseTime = -1;
	public float _timeSinceReverse = -1;

	public Vector3 lastNoMovePosition = Vector3.zero;

	/// <summary>
	/// Base rotations saved by doUnstick; updateUnstick wobbles the vehicle around them while it
	/// hangs.
	/// </summary>
	Vector3 _angles_placed_for_chain = Vector3.zero;
	Vector3 _angle_of_chain = Vector3.zero;

	/// <summary>
	/// Runs the racer's driving for one fixed step: targets, obstacles, wrong-way and stuck
	/// handling, reversing, pickups, then the send to the controller. Most values are rebuilt each
	/// step; the angle, brake and handbrake decay from the last step unless set again.
	/// </summary>
	void doControls()
	{
		// Halving lets old steering and braking fade over a few steps instead of being held when
		// nothing sets them.
		WantedAngle *= 0.5f;

		WantedSpeed = 1;

		WantedHandbrake *= 0.5f;
		WantedBrake *= 0.5f;

		ffc ++;


		obstacleLeft = false;
		obstacleRight = false;
		obstacleFrontLeft = false;
		obstacleFrontRight = false;
		obstacleFront = false;
		obstacleBehindLeft = false;
		obstacleBehindRight = false;
		itsPlayer = false;
		obstacleBehind = false;

		_nav_leftTurnIsForPickup = false;
		_nav_rightTurnIsForPickup = false;
		_nav_sideVehicleIsAhead = false;
		_nav_isAvoiding = false;


		float		forwardCheckDist = m_AI_avoidance_check_forward_distance;
		// Fallback targets 1 and 21 units straight ahead, used when no next waypoint is known.
		Vector3		nw0 =  _transform.position + _transform.forward;
		Vector3		nw1 =  nw0 + _transform.forward*20;
		
		
		if (nextWaypoint != null)
		{
			nw0 = nextWaypoint.transform.position;
			if (futureWaypoint != null)
			{
				nw1 = futureWaypoint.transform.position;
			}
		}

		if (doDebug)
		{
			if (nextWaypoint != null)
			{
				beacon4.transform.position = nw0;
				beacon5.transform.position = nw1;
			}
			else
			{
				beacon4.transform.position = Vector3.zero;
				beacon5.transform.position = Vector3.zero;
			}
		}
			
		
		// Thresholds of 25 and 50 units, compared squared. Below 25 both flags are true, between
		// 25 and 50 only movingAwayNextWaypoint is true, and beyond 50 both are false.
		float			deviationMinDistanceSquare = 25 * 25;
		float			deviationMaxDistanceSquare = 50 * 50;
		float			distFromNextWaypointSquare = (nw0 - _transform.position).sqrMagnitude ;
		bool			goingForNextWaypoint = distFromNextWaypointSquare < deviationMinDistanceSquare;
		bool			movingAwayNextWaypoint = distFromNextWaypointSquare < deviationMaxDistanceSquare;
		
		
		
		float			angleFromNextWaypoint = relativeAngleToPoint (nw0);
		
		
		float angleFromFWaypoint = relativeAngleToPoint (nw1);


		// Shifts both targets sideways by the future waypoint's bearing times -28, clamped to 2
		// units. A bearing of 0.05 gives -1.4, moving both points 1.4 units to the car's left. The
		// shift is only applied while the car is grounded.
		if (angleFromFWaypoint != 0 && myController.isGrounded)
		{
			float subAmount = -3.5f * 8 * angleFromFWaypoint;
			if (Mathf.Abs(subAmount) > 2)
			{
				subAmount = 2 * Mathf.Sign (subAmount);
			}

			nw1 += base.transform.right*subAmount;
			nw0 += base.transform.right*subAmount;


		}


		Vector3 dir = (nw1 - nw0).normalized;
		dir.y = 0;
		Vector3 forward = base.transform.forward;
		forward.y = 0;



		Vector3 nwdir = (nw0 - _transform.position).normalized;
		nwdir.y = 0;

		// Misalignment between the car's heading and the route segment: 0 when parallel, 1 at
		// right angles, up to 2 when facing backwards.
		float angleFromWaypointLimitRoute = (1- Vector3.Dot (dir, forward));
		// Squared distance moved divided by the fixed step. It is not a true speed, and is used
		// only to scale braking.
		float velocity = (lastPosition - _transform.position).sqrMagnitude / Time.fixedDeltaTime;


		isReversing = _reverseTime > -1;

		bool isStarting = RaceManager.lastRace.myState == RaceHandler.RaceState.INTRO || RaceManager.lastRace.myState == RaceHandler.RaceState.INIT;

		// aiAdvanced also requires more than 1 s since reversing ended, or a value of -1 meaning
		// no reverse has happened. Repathing and braking depend on it.
		bool aiAdvanced = !isStarting && !isReversing && (_timeSinceReverse > 1 || _timeSinceReverse == -1) && !isFlashing && !myController.doingCinematic;

		if (!isStarting && !doneIntroBoost && isPlayerVehicle && RaceManager.doneBoostExample && RaceManager.doneDriftExample
		    && RaceManager.doneBoostExample2 && RaceManager.doneDriftExample2)
		{
			doneIntroBoost = true;
			myController.useNos(false, false, false, false, true);
			SoundHandler.playClip(SoundHandler.Sounds.weap_cannon);
		}

		// More than 0.4 of a turn (144 degrees) off the next waypoint while grounded counts as
		// wrong way. doUnstick(true, false) puts the car back on a waypoint without the hanging
		// phase.
		if (Mathf.Abs (angleFromNextWaypoint) > 0.4f && !myController.doingCinematic && myController.isGrounded)
		{
			doUnstick(true, false);

			if (isPlayerVehicle)
			{
				Instructor.flash("");
				Instructor.flash("");
				Instructor.flash(TT.red("WRONG WAY!"));
			}

		}


		// When play starts, control of the player vehicle passes from the AI to the player. In
		// tutorial races the AI cars are deactivated.
		if (RaceManager.lastRace != null && RaceManager.lastRace.myState == RaceHandler.RaceState.PLAYING)
		{
			if (isPlayerVehicle)
			{
				if (!switchedPlayerControls)
				{
					switchedPlayerControls = true;
					m_AIEnabled = false;
				}
			}
			else if (RaceManager.isTutorialRace)
			{
				gameObject.SetActive (false);
			}
			
		}

		// Only the player's instance fills the caches, for every spawned index from 1, so entry 0
		// keeps its -1.
		if (isPlayerVehicle)
		{
			for (int i = 1; i < RaceManager.lastRace.spawnedCars.Count; i ++)
			{
				Motorcycle_Controller nextCar = RaceManager.lastRace.spawnedCars[i];

				float ang = relativeAngleToPoint( nextCar.transform.position );
				float dist = (nextCar.transform.position - transform.position).sqrMagnitude;

				cachedVehicleAngles[i] = ang;
				cachedVehicleDistances[i] = dist;

				if (cachedVehicleTransforms[i] == null)
				{
					cachedVehicleTransforms[i] = nextCar.transform;
				}
			}
		}


		if (m_AIEnabled)
		{
			#region launchBoostWeapons

			// AI cars only try to fire while steering nearly straight, under 0.2 of a turn.
			if (Mathf.Abs (WantedAngle) < 0.2)
			{
				launchCurrentWeapon(true);
			}

			#endregion



			#region Vehicle avoidance checking
			
			// Classifies each other active car by its position in this car's local space, within 6
			// units of height, into side, front and rear boxes on the left and right. Once a car
			// in a box turns out to be the player, the rest of the cars are skipped.
			if( !_ignoreOtherCars)
			{
				foreach( Motorcycle_Controller __controller in RaceManager.lastRace.spawnedCars )
				{
					if( (__controller != myController) && (__controller != null) && !__controller.isWaitingForRestore)
					{
						if (!itsPlayer)
						{
							Vector3 _localPosition = base.transform.InverseTransformPoint( __controller.transform.position );
							
							bool amPlayer = !__controller.isAI;
							
							if( Mathf.Abs(_localPosition.y) < 6.0f )
							{
								if( Mathf.Abs(_localPosition.z) < forwardCheckDist*0.6f )
								{
									if( (_localPosition.x > -m_AI_avoidance_check_side_distance) && (_localPosition.x <= 0) )
									{
										if(amPlayer) itsPlayer = true;
										obstacleLeft = true;

										// Reflects the last side vehicle found, so with several
										// side vehicles the last one in the list decides.
										_nav_sideVehicleIsAhead = _localPosition.z > 0;

										if (doDebug) Debug.Log ("the vehicle on my left is " + __controller.gameObject);
									}
									
									if( (_localPosition.x < m_AI_avoidance_check_side_distance) && (_localPosition.x > 0) )
									{
										if(amPlayer) itsPlayer = true;
										obstacleRight = true;

										_nav_sideVehicleIsAhead = _localPosition.z > 0;

										if (doDebug) Debug.Log ("the vehicle on my right is " + __controller.gameObject);
									}
								}
								
								if(( _localPosition.z > forwardCheckDist*0.6f  ) && ( _localPosition.z < forwardCheckDist*1.5f  ))
								{
									if( (_localPosition.x > -m_AI_avoidance_check_side_distance) && (_localPosition.x <= 0) )
									{
										if(amPlayer) itsPlayer = true;
										obstacleFrontLeft = true;
									}
									
									if( (_localPosition.x > 0) && (_localPosition.x < m_AI_avoidance_check_side_distance) )
									{
										if(amPlayer) itsPlayer = true;
										obstacleFrontRight = true;
									}
									
									if( Mathf.Abs(_localPosition.x) < m_AI_avoidance_check_side_distance )
									{
										if(amPlayer) itsPlayer = true;
										obstacleFront = true;
									}
								}
								
								if(( _localPosition.z < -(forwardCheckDist*0.6f) ) && ( _localPosition.z > -(forwardCheckDist*1.5f) ))
								{
									if( (_localPosition.x > -m_AI_avoidance_check_side_distance) && (_localPosition.x <= 0) )
									{
										if(amPlayer) itsPlayer = true;
										obstacleBehindLeft = true;
									}
									
									if( (_localPosition.x > 0) && (_localPosition.x < m_AI_avoidance_check_side_distance) )
									{
										if(amPlayer) itsPlayer = true;
										obstacleBehindRight = true;
									}
									
									if( Mathf.Abs(_localPosition.x) < m_AI_avoidance_check_side_distance  )
									{
										if(amPlayer) itsPlayer = true;
										obstacleBehind = true;
									}
								}
							}
						}
					}
				}
			}
			
			#endregion

			_nav_isAvoiding = _nav_leftTurnIsForPickup || _nav_rightTurnIsForPickup || _nav_sideVehicleIsAhead || obstacleLeft || obstacleRight || obstacleBehind || obstacleBehindLeft || obstacleBehindRight || obstacleFront || obstacleFrontLeft || obstacleFrontRight;

			// No avoidance during the first two waypoints, where the cars leave the start in a
			// pack.
			if (currentID < 2)
			{
				_nav_isAvoiding = false;
			}

			bool avoidanceChanged = _nav_lastAvoiding != _nav_isAvoiding;

			// Re-resolves the same target waypoint every 7th step, or immediately when avoidance
			// switches on or off, so the side preference and error factor stay current.
			if (ffc % 7 == 0 || avoidanceChanged)
			{
				if (!isReversing && aiAdvanced)
				{
					findNextWaypoint(false, true);
					
					if (doDebug && avoidanceChanged) Debug.Log ("instant repath " + _nav_isAvoiding + " " + _nav_lastAvoiding);
				}
			}




			// The reverse countdown; when it finishes, bikes are put back in gear 0.
			if (_reverseTime > -1)
			{
				_reverseTime -= Time.fixedDeltaTime;

				if (_reverseTime <= -1)
				{
					_reverseTime = -1;

					if (myController.isBike)
					{
						myController.gear = 0;
					}
				}
			}

			if (_reverseTime == -1)
			{
				_timeSinceReverse += Time.fixedDeltaTime;
			}
			else
			{
				_timeSinceReverse = -1;
			}
			
			// Steering nudges of 0.022 of a turn, about 7.9 degrees per step.
			float hitPunishment = 0.022f;
			float corPunishment = 0.022f;
			
			if (!_isUnsticking)
			{

				float brakeAmount = 0;

				float handBrakeAmount = 0;

			
				// Brake = misalignment times the speed figure divided by the distance to the next
				// waypoint, with the distance floored at 1. Misalignment 0.5, speed figure 20 and
				// distance 10 give 1.0, which is clamped to 0.94 before it is added.
				float distToNext = Mathf.Sqrt (distFromNextWaypointSquare) ;

				if (distToNext < 1) distToNext = 1;

				float bind = distToNext;

				if (bind < 1) bind = 1;

				bind = 1/bind;

				brakeAmount +=  angleFromWaypointLimitRoute*bind*velocity;

				if (brakeAmount > 0)
				{
					WantedBrake += Mathf.Clamp(brakeAmount, 0, 0.94f);
				}


				// Bikes get a base handbrake of 0.26 times the misalignment. If the steering
				// exceeds 0.28 of a turn, the handbrake is instead pulsed fully every
				// int(misalignment * 10) steps. For example, misalignment 0.35 gives a period of
				// 3, so the handbrake is on every third step and off otherwise.
				if (myController.isBike)
				{
					int sWapPeriod = 0;
					handBrakeAmount = angleFromWaypointLimitRoute*0.26f;
					if (Mathf.Abs (WantedAngle) > (0.04f+0.24f))
					{
						sWapPeriod = (int)(angleFromWaypointLimitRoute*10);
						if (sWapPeriod > 0)
						{
							handBrakeAmount = (ffc % sWapPeriod == 0 ? 1 : 0);
						}
					}
				}
				else if (_nav_isAvoiding)
				{
					handBrakeAmount = (ffc % 4 == 0 ? 1 : 0);
				}


				// Only a positive amount replaces the handbrake; otherwise the decayed value from
				// earlier steps stays.
				if (handBrakeAmount > 0)
				{
					WantedHandbrake = handBrakeAmount;
				}

				
				float tempAngle = relativeAngleToPoint(nw0);
				float tempAngle2 = relativeAngleToPoint(nw1);

				
				float _final_angle = tempAngle;


				float __amnt = 1;
				float __amnt2 = 0;

				// Weights of the next and future bearings: 1/0 beyond 50 units, 0.8/0.2 between 25
				// and 50, and 0.4/0.6 within 25. Within 25, a next bearing of 0.1 and a future
				// bearing of -0.05 give 0.04 - 0.03 = 0.01.
				if ( movingAwayNextWaypoint &&  !goingForNextWaypoint)
				{
					__amnt = 0.8f;
					__amnt2 = 0.2f;
				}

				if (movingAwayNextWaypoint && goingForNextWaypoint)
				{
					__amnt = 0.4f;
					__amnt2 = 0.6f;
				}

				_final_angle = __amnt*tempAngle + __amnt2*tempAngle2;
				
				
				WantedAngle = _final_angle;
			}

			bool playerDirectlyAhead = false;

			// Together the checks accept the player only when |x| < 5 and 3 < z < 5 in this car's
			// local space.
			if (!isPlayerVehicle && Motorcycle_Controller.playerCar != null)
			{
				Vector3 playerPosition = Motorcycle_Controller.playerCar._thisTransform.position;
				Vector3 playerLocalPosition = myController._thisTransform.InverseTransformPoint(playerPosition);

				if (Mathf.Abs(playerLocalPosition.x) < 5 && Mathf.Abs(playerLocalPosition.z) < 5 && playerLocalPosition.z > 3 && playerLocalPosition.z < 20)
				{
					playerDirectlyAhead = true;
				}
			}

			if (!isReversing)
			{
				// With the player just ahead, the AI turns further the way it is already steering
				// and sheds 10% of its velocity each step.
				if (playerDirectlyAhead)
				{
					float steerSign = Mathf.Sign(WantedAngle);
					if (steerSign == 0) steerSign = 1;

					WantedAngle += corPunishment * steerSign;
					myController.body.velocity *= 0.9f;
				}
				else if (obstacleLeft || obstacleRight)
				{
					if (obstacleLeft)
					{
						WantedAngle += hitPunishment;
					}
					else if (obstacleRight)
					{
						WantedAngle += -hitPunishment;
					}
				}
				else if (obstacleFrontLeft || obstacleFrontRight)
				{
					if (obstacleFrontLeft)
					{
						WantedAngle += corPunishment;
					}
					else if (obstacleFrontRight)
					{
						WantedAngle += -corPunishment;
					}
				}
				else if (obstacleBehindLeft)
				{
					WantedAngle += corPunishment;
				}
				else if (obstacleBehindRight)
				{
					WantedAngle += -corPunishment;
				}
			}
			else
			{
				// Reversing drops the brakes and sets 84% throttle, which is negated further down.
				isReversing = true;
				WantedBrake = 0;
				WantedHandbrake = 0;
				WantedSpeed = 0.84f;
			}


			if (!aiAdvanced) 
			{
				if (WantedBrake > 0)
				{
					WantedBrake = 0;
				}
			}
			
			
			// Stuck check while mid-race. A step that moves less than about 0.15 units (0.022
			// squared) counts as still. After 1.44 s still, the car reverses, provided it has been
			// more than 4 s since its last reverse. After 4 s still, it is restored.
			if (RaceManager.midRace && !isStarting && !_isUnsticking && _timeSinceReverse > 2 && !isFlashing && !myController.doingCinematic)
			{
				
				float distMoved = (lastNoMovePosition - base.transform.position).sqrMagnitude;

				if (distMoved < 0.022f)
				{
					noMoveTime += Time.fixedDeltaTime;
					if (noMoveTime > 4)
					{
						// A second restore within 8 s of the last one clears the timestamp. A car
						// facing more than 0.14 of a turn off its target is restored as placed;
						// otherwise it is restored and also turned toward nw0.
						if (lastRestoredTime > -1 && Time.time < lastRestoredTime + 8)
						{
							lastRestoredTime = -1;
							doUnstick(true);
						}
						else if (Mathf.Abs (relativeAngleToPoint (nw0)) > 0.14f)
						{
							lastRestoredTime = Time.time;
							doUnstick(true);
						}
						else
						{
							lastRestoredTime = Time.time;
							doUnstick(true);
							transform.LookAt (nw0);
						}
					}

					if (noMoveTime > 1.44f && !isReversing && _timeSinceReverse > 4)
					{
						_reverseTime = 5.2f;
					}
				}
				else
				{
					noMoveTime = 0;
				}
				
				lastNoMovePosition = base.transform.position;
				
			}
			else
			{
				noMoveTime = 0;
			}


			if (isReversing)
			{
				WantedSpeed *= -1;
			}


			
			#region Bonus picking logic

			// Only AIs without a weapon hunt pickups. A pickup qualifies if its reservation has
			// expired or is this car's own, it is roughly level, and it lies between 6 units and
			// the check radius ahead. If it also sits 1.4 to 7 units to one side, the car steers
			// fully that way. Each step the reservation is renewed for 0.25 s.
			if (currentWeapon == WeaponType.weapon_none)
			{
				// do a sphere detect
				CObject nearestPickup = CObjectManager.findNearestPickup (base.gameObject, m_AI_bonus_check_radius);
				
				if (nearestPickup != null)
				{
					if (nearestPickup.reservedTime < Time.time || nearestPickup == myReservedObject)
					{
						Vector3 tPos = _transform.InverseTransformPoint(nearestPickup.transform.position);
						if (Mathf.Abs(tPos.y) < 6 && tPos.z > forwardCheckDist && tPos.z < m_AI_bonus_check_radius)
						{
							if (tPos.x < -1.4f && tPos.x > -m_AI_bonus_check_side_distance)
							{
								WantedAngle = -1;
								_nav_leftTurnIsForPickup = true;
							}

							if (tPos.x > 1.4f && tPos.x < m_AI_bonus_check_side_distance)
							{
								WantedAngle = 1;
								_nav_rightTurnIsForPickup = true;
							}

							myReservedObject = nearestPickup;
							myReservedObject.lastReservedBy = myID;
							myReservedObject.reservedTime = Time.time + 0.25f;
						}
					}
				}
				
				// When the pickup held differs from the nearest one, or either is missing, the
				// held reservation's time is set to 0 so other racers may take it.
				// myReservedObject itself is kept.
				if (myReservedObject != nearestPickup || myReservedObject == null || nearestPickup == null)
				{
					if (myReservedObject != null)
					{
						myReservedObject.reservedTime = 0;
					}
				}
			}
			#endregion
		}


		artificialTurnForce = 4;


		// During the start, a cinematic or an unstick, the controls are held neutral with the
		// handbrake on, and velocity decays by 2% per step.
		if (isStarting || (myController.doingCinematic) || _isUnsticking)
		{
			WantedBrake = 0;
			WantedAngle = 0;
			WantedSpeed = 0;
			WantedHandbrake = 1;
			myController.body.velocity *= 0.98f;
		}

		// The vehicle is driven from the Wanted values only when the AI is in control or a
		// cinematic is playing.
		if (m_AIEnabled || myController.doingCinematic) updateVehicleValues();

		if (_weaponSpinoutTime > Time.time)
		{
			if (_nextSpinoutLeft)
			{
				myController.body.AddTorque(Quaternion.identity * (myController.body.transform.up * m_Steering_Spinout_Torque * 1));
			}
			else
			{
				myController.body.AddTorque(Quaternion.identity * (myController.body.transform.up * m_Steering_Spinout_Torque * -1));
			}
		}

		if (_weaponSkidTime > Time.time)
		{
			WantedHandbrake = (_fixedFrameCount % 4) == 0 ? 1 : 0;
		}
		
		
		// Stored so that next step can tell whether avoidance switched on or off, and measure the
		// distance moved.
		_nav_lastAvoiding = _nav_isAvoiding;
		lastPosition = _transform.position;
	}

	/// <summary>
	/// Converts the Wanted values into controller input. The steering passes through a signed
	/// square curve: bikes use a gain of 28 and cars 10. For a car, 0.05 becomes 0.5 after the gain
	/// and 0.25 after squaring. Bikes also get 40% throttle and gear 0 while reversing.
	/// </summary>
	void updateVehicleValues()
	{
		float wantAngle = WantedAngle;
		float wantSpeed = WantedSpeed;

		float wantBrake = Mathf.Clamp01(WantedBrake);
		float wantHand = Mathf.Clamp01(WantedHandbrake);

		if (myController.isBike)
		{
			if (isReversing)
			{
				myController.gear = 0;
				
				WantedBrake = 0;
				WantedHandbrake = 0;
			}
			else
			{
				if (myController.gear == 0) myController.gear = 1;
			}


			wantAngle = Mathf.Pow(Mathf.Clamp (WantedAngle*28f, -1, 1),2)*Mathf.Sign(WantedAngle);
			
			wantSpeed = WantedSpeed * 0.4f;

		}
		else
		{
			myController.gear = 1;
			wantAngle = Mathf.Pow(Mathf.Clamp (WantedAngle*10f, -1, 1),2)*Mathf.Sign(WantedAngle);
			
		}



		myController.setValues (wantSpeed, wantAngle, wantBrake, wantHand, 0);
	}

	/// <summary>
	/// Player-only impact handling. A rigidbody whose name contains "_car" or "car_" counts as a
	/// car. Only the horizontal relative velocity along the first contact normal is measured: above
	/// 22 against something without a rigidbody counts as breakage, and above 12 against a car
	/// counts as a takedown.
	/// </summary>
	void OnCollisionEnter(Collision coll)
	{
		if (isPlayerVehicle && coll.contacts != null && coll.contacts.Length > 0)
		{
			if (!GameManager.liteMode && isPlayerVehicle) Puff.makePuff (coll.contacts[0].point, false);
			
			bool isCar = false;
			
			if (coll.rigidbody != null)
			{
				if (coll.rigidbody.name.IndexOf ("_car") > -1 || coll.rigidbody.name.IndexOf ("car_") > -1)
				{
					isCar = true;
				}
			}

			if (!myController.isAI)
			{
				if (coll.rigidbody == null || isCar)
				{
					Vector3 relativeVelocity = coll.relativeVelocity;
					relativeVelocity.Scale (new Vector3 (1,0,1));
					float rVelocity = Vector3.Dot (coll.contacts[0].normal, relativeVelocity);


					if (!isCar && rVelocity > 22)
					{
						myController.notifyBreakage ();
					}
					if (isCar && rVelocity > 12)
					{
						myController.doTakedown (coll);
					}
				}
			}
		}
	}


	/// <summary>
	/// Finds a free waypoint to restore onto, searching from a point m_UnstickHeight below the car.
	/// A missing waypoint steps back 2 indices and a claimed one steps back 1, for at most 6
	/// retries. After that it returns whatever was found, which may be claimed or null. If 10 and 9
	/// are claimed and 8 is free, it returns 8.
	/// </summary>
	RaceWaypoint findUnclaimedWaypoint(int startIndex, int inCount = 0)
	{
		RaceWaypoint inWaypoint = RaceManager.lastRace.getClosestWaypoint (_transform.position - Vector3.up*m_UnstickHeight, wrapWaypoint(startIndex), 0, RaceWaypoint.WaypointLocation.loc_either);
		
		if (inWaypoint == null)
		{
			Debug.Log ("error getting waypoint with id " + startIndex);
		}


		if (inCount < 6)
		{
			if (inWaypoint == null)
			{
				Debug.Log ("no such waypoint " + startIndex + " (" + this + ")");

				return findUnclaimedWaypoint(wrapWaypoint(startIndex-2), inCount + 1);
			}
			
			if (inWaypoint.m_isClaimed)
			{
				return findUnclaimedWaypoint(wrapWaypoint(startIndex-1), inCount + 1);
			}
			return inWaypoint;
		}
		
		return inWaypoint;
	}

	Vector3 _unstuckPos = Vector3.zero;

	/// <summary>
	/// Next time checkIfStuck samples the position, with _unstuckPos holding the last sample.
	/// </summary>
	float _nextUnstuckUpdateTime = -1;

	/// <summary>
	/// Held weapons are parented to this object while carried.
	/// </summary>
	public GameObject weapon_spawn_point;
	public GameObject weapon_spawn_point_rear;
	public GameObject weapon_detail_rocketlauncher;
	public GameObject weapon_detail_cannon;
	public GameObject weapon_detail_stopsign;
	public GameObject weapon_detail_oilslick;
	public GameObject weapon_detail_hookholder;
	public GameObject weapon_hook;
	public GameObject steering_wheel;
	public GameObject rear_camera;

	/// <summary>
	/// When set, doUnstick does nothing for every racer, so restores stop everywhere.
	/// </summary>
	public static bool disableUnstick = false;

	/// <summary>
	/// Two modes. With inGotoWaypoint, the car is moved 2 units above a free waypoint at or behind
	/// the current one, claims it, rewinds its progress to match and faces the next waypoint. With
	/// doTheJingleThing, it is also frozen and shown on the hook until updateUnstick finds the area
	/// clear. Without inGotoWaypoint, the car is just flipped around and its velocity reversed.
	/// Both modes cancel reversing and restart the blink.
	/// </summary>
	public void doUnstick (bool inGotoWaypoint = false, bool doTheJingleThing = true)
	{
		if (disableUnstick || Motorcycle_Controller.disableRestore) return;

		_reverseTime = -1;


		// Any running blink is stopped first so every renderer is visible again.
		// populateFlashCache only collects enabled renderers, so parts hidden mid-blink would
		// otherwise stay hidden.
		if (isFlashing) stopFlash ();
		if (myController.doingTimeeffects) myController.cancelSlowTime();
		
		
		doFlash ();
		
		timeSinceUntick = 0;


		if (currentWaypoint != null)
		{
			myController.body.velocity = Vector3.zero;
			myController.body.angularVelocity = Vector3.zero;

			if (inGotoWaypoint)
			{
				if (isPlayerVehicle) Puff.makePuffBus (this._transform.position, this._transform.rotation);

				// Settles any running weapon flicker at once, rather than leaving it to finish
				// during the restore.
				updateRandomWeapon(true);


				if (doTheJingleThing)
				{
					_isUnsticking = true;
					_unstickDropTime = Time.time + 0.1f;
					
					myController.body.constraints = RigidbodyConstraints.FreezeAll;
				}
				

				
				_unstickRestorationPoint = findUnclaimedWaypoint (currentID);
				
				_unstickRestorationPoint.m_isClaimed = true;
				
				// Progress rewinds by the same number of waypoints as the move back. With the
				// current waypoint at index 10 and restoration at 8, the shift is 2, so currentID
				// goes back by 2.
				int waypointShift = currentWaypoint.m_Index - _unstickRestorationPoint.m_Index;
				
				
				setWaypoint(currentID - waypointShift);



				// The placement happens after setWaypoint so that nextWaypoint is already resolved
				// for the LookAt that follows.
				_transform.position = _unstickRestorationPoint.transform.position + Vector3.up*m_UnstickHeight;
				
				_transform.LookAt (nextWaypoint.transform.position);

				if (doTheJingleThing)
				{
					_angles_placed_for_chain = _transform.eulerAngles;
					if (weapon_hook != null)
					{
						_angle_of_chain = weapon_hook.transform.eulerAngles;
					}
					else
					{
						_angle_of_chain = transform.localEulerAngles;
					}


					hideWeaponDetails ();

					if (weapon_detail_hookholder != null) weapon_detail_hookholder.gameObject.SetActive (true);
					if (weapon_hook != null) weapon_hook.gameObject.SetActive (true);
				}
			}
			else
			{
				_transform.forward = _transform.forward * -1;
				
				myController.body.velocity *= -1;
				if (isPlayerVehicle) Puff.makePuff (this._transform.position);
			}
		}
		else
		{
			Debug.LogError ("Vehicle " + this + " having trouble finding a single waypoint... ");
		}
	}

	/// <summary>
	/// While hanging after the 0.1 s drop delay, the car wobbles by up to 5 degrees on two axes
	/// over time. Any other active car within 34.4 units keeps it frozen. Once the area is clear it
	/// is released at full throttle with a boost, gives up the claimed waypoint, and has its
	/// current weapon rebuilt with force.
	/// </summary>
	void updateUnstick()
	{
		if (_isUnsticking && Time.time > _unstickDropTime)
		{
			int thingCount = 0;
			foreach (Motorcycle_Controller nextController in RaceManager.lastRace.spawnedCars)
			{
				if (nextController != myController && !nextController.isWaitingForRestore)
				{
					float dist = (nextController.transform.position - _transform.position).magnitude;


					if (dist < 34.4f)
					{
						thingCount++;
					}
				}
			}


			transform.eulerAngles = _angles_placed_for_chain + new Vector3(Mathf.Cos (Time.time)*5, 0,Mathf.Sin (Time.time)*5);


			if (weapon_hook != null)
			{
				weapon_hook.transform.eulerAngles = _angle_of_chain;
			}

			if (thingCount == 0)
			{
				myController.body.constraints = RigidbodyConstraints.None;
				_isUnsticking = false;

				myController.setValues(1,0,0,0,0);

				myController.useNos (false, false, false, false, true);

				if (_unstickRestorationPoint != null)_unstickRestorationPoint.m_isClaimed = false;

				if (isPlayerVehicle) Puff.makePuff (this._transform.position);

				hideWeaponDetails ();

				if (currentWeapon != WeaponType.weapon_none)
				{
					setWeapon (currentWeapon, true);
				}
			}
		}
	}

	/// <summary>
	/// Runs once per racer. It pushes currentID far ahead so finished racers outrank everyone still
	/// racing, with a smaller position value giving a larger bonus. With 20 waypoints,
	/// MAX_COMPETITORS 6 and position value 2, the bonus is 20 * 4 * 100 = 8000. It then announces
	/// the finish and hands the vehicle to the AI.
	/// </summary>
	public void finishRace()
	{
		if (!m_finishedRace)
		{
			m_finishedRace = true;

			currentID += RaceManager.lastRace.highestWaypointIndex * (RaceManager.MAX_COMPETITORS-RaceManager.getPositionForCompetitor (myID))*100;

			targetID = currentID + 1;
			setWaypoint (currentID);

			if (isPlayerVehicle)
			{
				Instructor.flash("");
				Instructor.flash("");
				Instructor.flash("You finished " + TT.green(RaceManager.stringFromPosition(RaceManager.getPositionForCompetitor(myID))));


				myController.cancelSlowTime ();
				myController.endCinematic ();

				RaceManager.raceEnded(RaceManager.currentRace, RaceManager.isTutorialRace);

			}
			else
			{
				// Spacing messages are sent only before the first of several consecutive finish
				// announcements.
				if (!Instructor.lastWasFinishedMessage)
				{
					Instructor.flash(" ");
					Instructor.flash(" ");
					Instructor.flash(" ");
				}

				Instructor.flash("Player " + TT.blue((myID+1).ToString()) +" finished!");

				Instructor.lastWasFinishedMessage = true;
			}



			AIOutro();
		}
	}

	bool _nav_leftTurnIsForPickup;
	bool _nav_rightTurnIsForPickup;
	bool _nav_sideVehicleIsAhead;
	bool _nav_isAvoiding;
	bool _nav_lastAvoiding;

	/// <summary>
	/// Gives the player's vehicle back to the AI: the CarMain component is disabled and the weapon
	/// icons hidden. It does nothing for AI cars.
	/// </summary>
	public void AIOutro()
	{
		if (isPlayerVehicle)
		{
			m_AIEnabled = true;
			
			CarMain cm = GetComponent<CarMain>();
			
			if (cm != null) cm.enabled = false;

			myHud.hideWeaponIcons ();
		}
	}

	public bool isFirstAIVehicle {
		get {
			return this == RaceManager.lastRace.getFirstAICar();
		}
	}

	/// <summary>
	/// Race distance for ranking: waypoints passed plus the fraction toward the next, so 12 passed
	/// and 0.75 of the way gives 12.75. It is 0 when there is no next waypoint.
	/// </summary>
	float weightedDistance()
	{
		if (nextWaypoint != null)
		{
			float base_distance = currentID;
			
			base_distance += percentToNextWaypoint();

			return base_distance;
		}
		
		return 0;
	}

	void OnTriggerEnter(Collider obj)
	{
		ProcessTriggers (obj);
	}

	/// <summary>
	/// A hit on an active trigger named "BorderTrigger" counts as going off the course. Waypoint
	/// triggers, whose names start with "x_race_", advance progress only when their index equals
	/// the wrapped target, so out-of-order triggers are ignored.
	/// </summary>
	void ProcessTriggers (Collider obj, bool stay = false)
	{		
		if (obj.gameObject.name == "BorderTrigger" && obj.gameObject.activeSelf && obj.gameObject.activeInHierarchy)
		{
			notifyBreakage(false);
		}
		
		if (obj.gameObject.name.IndexOf ("x_race_") == 0)
		{
			RaceWaypointTrigger rwt = obj.gameObject.GetComponent<RaceWaypointTrigger> ();

			if (rwt != null && rwt.myIndex == wrapWaypoint(targetID))
			{
				if (doDebug) Debug.Log ("vehicle " + myID + "reached waypoint via trigger " + obj.name);
				findNextWaypoint();
			}
			else if (doDebug)
			{
				Debug.Log ("TIS " + rwt + " " + rwt.myIndex + " vs " + targetID + " wrapped " + wrapWaypoint(targetID));
			}
		}
	}

	public bool doDebug = false;

	/// <summary>
	/// Counts steps with a roll between 70 and 290 degrees. Beyond 40 in a row during an active
	/// race, it resets the roll and lifts the car 1 unit each call until the roll is back in range,
	/// which also resets the count.
	/// </summary>
	void applyTractionControl()
	{
		if (Time.time > _startTime + 0.25f)
		{
			//let it stabilize out

			if (myController.getRollDegrees () > 70 && myController.getRollDegrees () < 290)
			{
				_upsideDownCount ++;

				if (_upsideDownCount > 40 && RaceManager.lastRace.active)
				{
					myController.setRollDegrees (0);

					_transform.localPosition += Vector3.up;
				}

			}
			else
			{
				_upsideDownCount = 0;
			}
		}
	}

	/// <summary>
	/// Sets m_AI_near_player (always true for the player), has the player's instance recompute race
	/// positions, and scales AI motor power. posDiff is the player's position value minus this
	/// AI's. Above myOffset the multiplier is 0.64 and below it 3.4. With player 4, AI 2 and offset
	/// -1, posDiff is 2, giving 0.64.
	/// </summary>
	void calculatePositionAndElasticity()
	{
		if (!isPlayerVehicle)
		{
			if (Motorcycle_Controller.playerCar != null)
			{
				float playerDistSquare = (Motorcycle_Controller.playerCar.transform.position - _transform.position).sqrMagnitude;

				m_AI_near_player = playerDistSquare < (m_AI_player_distance_threshold * m_AI_player_distance_threshold);
			}
		}
		else
		{
			m_AI_near_player = true;
		}

		_elastic_AI_multiplier = 1;

		if (isPlayerVehicle)
		{
			RaceManager.recalculatePositions();
		}
		else
		{
			if (m_AIEnabled)
			{
				float racePosition = RaceManager.getPositionForCompetitor(myID);

				float playerRacePosition = RaceManager.getPositionForCompetitor(0);

				cachedPosition = racePosition;
				
				
				float posDiff = playerRacePosition-racePosition;


				if (posDiff  > myOffset)
				{
					_elastic_AI_multiplier = 0.64f;
				}
					
				if (posDiff < myOffset)
				{
					_elastic_AI_multiplier = 3.4f;
				}
			}


			if (myController.isAI)
			{
				// Later rules override the position rule: 0.1 in an unfinished tutorial or during
				// evaluation, and fixed per-ID values of 0.4 to 0.8 before waypoint 7. IDs up to 2
				// in race number 0 get 2.6 before waypoint 10, which overrides both.
				if ((RaceManager.isTutorialRace && !RaceManager.doneBoostExample) || Moo_Eval.doingRaceEval )
				{
					_elastic_AI_multiplier = 0.1f;
				}
				else if (targetID < 7)
				{
					if (myID == 1) _elastic_AI_multiplier = 0.4f;
					if (myID == 2) _elastic_AI_multiplier = 0.5f;
					if (myID == 3) _elastic_AI_multiplier = 0.6f;
					if (myID == 4) _elastic_AI_multiplier = 0.7f;
					if (myID == 5) _elastic_AI_multiplier = 0.8f;
				}			
				
				if (targetID < 10 && myID <= 2 && RaceManager.lastRace.raceNumber == 0)
				{
					_elastic_AI_multiplier = 2.6f;
				}
			
				myController.setMotorPerformance (originalMotorPerformance * _elastic_AI_multiplier);
			}
		}
	}

	/// <summary>
	/// False while no race is playing, or during time effects, a cinematic or reversing. Past that,
	/// a true override returns true at once. Otherwise all four tutorial examples must be done and
	/// targetID must be at least 7, after which the override is latched true.
	/// </summary>
	public bool doShowMarkers
	{
		get {

			if (RaceManager.lastRace == null)
			{
				return false;
			}

			if (RaceManager.lastRace != null && RaceManager.lastRace.myState != RaceHandler.RaceState.PLAYING)
			{
				return false;
			}

			if (myController.doingTimeeffects)
			{
				return false;
			}

			if (myController.doingCinematic)
			{
				return false;
			}

			if (isReversing)
			{
				return false;
			}
			if (showMarkersOverride) return true;

			if (!RaceManager.doneBoostExample)
			{
				return false;
			}
			
			if (!RaceManager.doneBoostExample2)
			{
				return false;
			}
			
			if (!RaceManager.doneDriftExample)
			{
				return false;
			}
			
			if (!RaceManager.doneDriftExample2)
			{
				return false;
			}

			if (targetID < 7)
			{
				return false;
			}

			showMarkersOverride = true;
			return true;
		}
	}

	bool showMarkersOverride = true;

	/// <summary>
	/// -1 forces updateOffset to roll an offset on its first call.
	/// </summary>
	private float lastOffsetUpdateTime = -1;

	/// <summary>
	/// True while this AI is within 120 units of the player, going by the player's cached squared
	/// distance. A cached -1 (not measured yet) also counts as near.
	/// </summary>
	public bool nearPlayer = true;

	/// <summary>
	/// The order matters: doControls uses the progress from the last step, updateOffset runs before
	/// elasticity so a fresh offset is used in the same step, and the distance is registered last.
	/// AI cars need Motorcycle_Controller.playerCar to be set, because its cache is read here.
	/// </summary>
	void FixedUpdate () {

		if (RaceManager.lastRace == null) return;

		if (!isPlayerVehicle)
		{
			nearPlayer = Motorcycle_Controller.playerCar.competitor.cachedVehicleDistances[myID] < (120*120);
		}

		if (doDebug)
		{
			if (beacon4 == null)
			{
				beacon4 = GameObject.Instantiate (VehicleManager.self.marker4Prefab);
				beacon4.transform.parent = null;
			}

			if (beacon5 == null)
			{
				beacon5 = GameObject.Instantiate (VehicleManager.self.marker5Prefab);
				beacon4.transform.parent = null;
			}
		}

		doControls();
		updateFlasing ();
		updateOffset();

		calculatePositionAndElasticity();

		updateUnstick ();

		// Far AI cars lose their engine audio and the hideyBits renderers; each flag is changed
		// only when it differs.
		if (!isPlayerVehicle)
		{
			if (vehicleAudio.enabled != nearPlayer)
			{
				vehicleAudio.enabled = nearPlayer;
			}
			foreach (Renderer nextRend in hideyBits)
			{
				if (nextRend != null)
				{
					if (nextRend.enabled != nearPlayer) 
					{
						nextRend.enabled = nearPlayer;
					}
				}
			}
				
		}

		RaceManager.registerDistanceForCompetitor (myID, weightedDistance());

		_fixedFrameCount ++;
		timeSinceUntick += Time.fixedDeltaTime;
	}

	public List<Renderer> hideyBits = new List<Renderer>();

	/// <summary>
	/// Every m_UnstickTime seconds, an AI that held the throttle the whole interval and moved less
	/// than 2 units is restored with the hook. Any racer below -10 or above 50 in height is
	/// restored as well.
	/// </summary>
	void checkIfStuck()
	{
		if (m_AIEnabled && m_UnstickEnabled && !_isUnsticking)
		{
			if (Time.time > _nextUnstuckUpdateTime)
			{
				if (!_accelWasReleased)
				{
					float dist = (_unstuckPos - base.transform.position).magnitude;

					if (dist < 2)
					{
						doUnstick(true, true);
						Debug.Log ("Unsticking stuck vehicle: " + this);
					}
				}

				_unstuckPos = base.transform.position;
				_accelWasReleased = false;
				_nextUnstuckUpdateTime = Time.time + m_UnstickTime;
			}
			else if (!myController.accelerating)
			{
				_accelWasReleased = true;
			}
		}


		if (base.transform.position.y < -10 || base.transform.position.y > 50)
		{
			if (!disableUnstick) Debug.Log ("Restoring due to position: yVal is " + base.transform.position.y);
			doUnstick(true, true);
		}
	}

	public void reduceVelocity()
	{
		myController.body.velocity = Vector3.zero;
		myController.body.angularVelocity = Vector3.zero;
	}
	
	/// <summary>
	/// Ignored while blinking, in a cinematic, or within 4 s of a restore. Otherwise it starts the
	/// controller's cinematic, and for an unfinished player it also tells the race.
	/// </summary>
	public void notifyBreakage(bool OOB = false)
	{
		if (!isFlashing && !myController.doingCinematic && timeSinceUntick > 4)
		{
			myController.doCinematic ();

			if(isPlayerVehicle && !m_finishedRace)
			{
				RaceManager.lastRace.notifyBreakage ();
			}
		}
	}
	
	/// <summary>
	/// On for AI cars. The player's is switched off when play starts and back on by AIOutro.
	/// </summary>
	public bool m_AIEnabled = true;
	/// <summary>
	/// Within m_AI_player_distance_threshold of the player (always true for the player); puffs on
	/// boost are shown only when set.
	/// </summary>
	public bool m_AI_near_player;

	[HideInInspector]
	public bool m_finishedRace = false;

	/// <summary>
	/// Skipped in lite mode and for AI controllers. It collects the enabled renderers and starts a
	/// 3 second blink (timer from 2 down to -1).
	/// </summary>
	public void doFlash()
	{
		if (GameManager.liteMode)
		{
			return;
		}

		if (myController.isAI)
		{
			return;
		}

		flashCache = new List<Renderer> ();
		populateFlashCache (base.transform);

		flashTimer = 2;
	}

	public List<Renderer> flashCache = new List<Renderer>();

	public float flashTimer = -1;

	private float lastRestoredTime = -1;

	/// <summary>
	/// Collects only enabled renderers, so stopFlash never shows parts that were hidden before the
	/// blink began.
	/// </summary>
	void populateFlashCache(Transform inTransform)
	{
		Renderer rend = inTransform.GetComponent<Renderer> ();
		if (rend != null && rend.enabled) flashCache.Add (rend);

		foreach (Transform iTran in inTransform)
		{
			populateFlashCache(iTran);
		}
	}

	/// <summary>
	/// Re-enables every collected renderer, skipping destroyed ones, and ends the blink.
	/// </summary>
	public void stopFlash()
	{
		foreach (Renderer rend in flashCache)
		{
			if (rend != null)
			{
				rend.enabled = true;
			}
		}

		flashCache = new List<Renderer>();
		flashTimer = -1;
	}

	bool showRenderers = true;
	/// <summary>
	/// Toggles the collected renderers every third ffc count while blinking. The timer runs on
	/// fixed time, and stopFlash is called when it reaches -1.
	/// </summary>
	public void updateFlasing()
	{
		bool forceRend = false;
		if (isFlashing && ffc % 3 == 0 || forceRend)
		{
			showRenderers = !this.showRenderers;
			foreach (Renderer rend in flashCache)
			{
				if (rend != null)
				{
					if (rend.enabled != showRenderers)
					{
						rend.enabled = showRenderers;
					}
				}
			}
		}


		if (flashTimer > -1)
		{
			flashTimer -= Time.fixedDeltaTime;

			if (flashTimer <= -1)
			{
				flashTimer = - 1f;
				stopFlash ();
			}
		}
	}

	public Vector3 lastSafeVelocity = Vector3.zero;
	public Vector3 lastSafeAngular = Vector3.zero;
	public Vector3 lastSafePosition = Vector3.zero;
	public Quaternion lastSafeRotation = Quaternion.identity;

	/// <summary>
	/// Guards against physics spikes. A speed above 50 or an angular speed above 10 restores the
	/// last sampled safe state for that part, damped by 5%. Otherwise the current state is sampled
	/// as the new safe state.
	/// </summary>
	void dumpPeakVelocity()
	{
		if (myController.body.velocity.magnitude > 50)
		{
			myController.body.velocity = lastSafeVelocity;
			myController.body.position = lastSafePosition;

			myController.body.velocity *= 0.95f;
		}
		else
		{
			lastSafePosition = myController.body.position;
			lastSafeVelocity = myController.body.velocity;
		}


		if (myController.body.angularVelocity.magnitude > 10)
		{
			myController.body.angularVelocity = lastSafeAngular;
			myController.body.rotation = lastSafeRotation;

			myController.body.angularVelocity *= 0.95f;
		}
		else
		{
			lastSafeAngular = myController.body.angularVelocity;
			lastSafeRotation = myController.body.rotation;
		}
	}
}
