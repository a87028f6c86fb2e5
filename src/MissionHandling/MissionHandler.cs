/*
 * Runs one mission at a time, in either of two modes: in chase mode the player's team rams and
 * catches the AI car that carries the contraband, and otherwise both teams race to carry
 * contraband from a series of pickup points to the end object. The mission registers with
 * MissionManager on Start. init reads the saved stars and adds the map marker, setupChase spawns
 * and parks the cars, and begin starts the clock and records the stars held at the start. Triggers
 * and collisions then pass the contraband between cars, delivered scores and moves on, finish
 * reports the result, and end awards stars into PlayerPrefs. deSpawn clears the spawned cars.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionHandler : MonoBehaviour {

	public enum MissionState{
		state_not_begun,
		state_intro,
		state_get_contraband,
		state_got_contraband,
		state_ended,
	};
	/// <summary>
	/// Update and the hit, flip and damage counters act only while this is
	/// MissionManager.currentMission and the state is one of the two contraband states.
	/// </summary>
	public MissionState currentState = MissionState.state_not_begun;

	/// <summary>
	/// Shown in the flash message when a car that is not on the player's team takes the contraband.
	/// </summary>
	static public string otherTeamName = "THEM";

	public int missionNumber = 0;
	public string missionTitle = "Mission Name 00";
	public string missionText = "Mission Desc 00";

	// chase: run down the cars at starts_enemy; else both teams fetch contraband to the end object
	public bool chaseMode = false;
	/// <summary>
	/// Seconds; the second star needs at least half of it left, e.g. 60 of 120.
	/// </summary>
	public float timeLimit = 120;

	// [0] is the player's, the rest the player's team
	public GameObject[] starts_friendly = new GameObject[0];
	/// <summary>
	/// One AI car is spawned per entry, before any friendly AI, so in chase mode the first entry's
	/// car becomes the bearer.
	/// </summary>
	public GameObject[] starts_enemy = new GameObject[0];
	/// <summary>
	/// Contraband goes to index playerScore + enemyScore; with 3 locations, the third delivery ends
	/// the mission.
	/// </summary>
	public GameObject[] pickup_locations = new GameObject[0];
	public Transform[] chase_waypoints = new Transform[0];
	public GameObject endObject;
	public MissionTarget contrabandTarget;

	[HideInInspector]
	public bool hasCachedEndPoints = false;
	[HideInInspector]
	public Vector3 cachedEndPos;
	[HideInInspector]
	public Vector3 cachedEndEulers;

	[HideInInspector]
	public Motorcycle_Controller bearer;
	[HideInInspector]
	public int playerScore;
	[HideInInspector]
	public int enemyScore;

	public List<Motorcycle_Controller> spawnedCars = new List<Motorcycle_Controller>();

	public float startTime = 0;
	/// <summary>
	/// Frozen by end and returned by getTimeLeft once the state is ended; begin resets it to
	/// timeLimit.
	/// </summary>
	private float finishTimeLeft;
	private bool wasWon = false;
	private bool carsParked = false;
	/// <summary>
	/// Time of the last aimTeams call; Update re-aims once more than a second has passed.
	/// </summary>
	private float lastAimTime = 0;
	/// <summary>
	/// Any flip or damage during play costs the third star.
	/// </summary>
	private int numFlips;
	private int numDamage;

	void Start()
	{
		// Lets MissionManager know this mission exists.
		MissionManager.RegisterMission(this);
	}

	public void init()
	{
		// getStar(0) refreshes all four star fields from PlayerPrefs; showPickup(-1) hides every
		// pickup.
		currentState = MissionState.state_not_begun;
		getStar(0);
		showPickup(-1);
		addMarker();
	}

	public void addMarker()
	{
		if(MinimapManager.Instance == null)
			return;
		MinimapManager.MarkerType mType = MinimapManager.MarkerType.ng_tex_4star_fourstar;
		int markerId = MinimapManager.Instance.CreateMarker(mType, transform.position);
		MinimapManager.Instance.SetMarkerAlwaysVisible(mType, markerId, true);
		MinimapManager.Instance.SetMarkerRotateAway(mType, markerId, true);
		MinimapManager.Instance.SetMarkerSprite(mType, markerId, MinimapManager.MarkerSprites.ng_tex_4star_fourstar);
		MinimapManager.Instance.SetMarkerState(mType, MinimapManager.MarkerStates.Visible, markerId);
	}

	bool playing{
		get{
			return MissionManager.currentMission == this && (currentState == MissionState.state_get_contraband || currentState == MissionState.state_got_contraband);
		}
	}

	public Motorcycle_Controller getFirstAICar()
	{
		if(spawnedCars.Count >= 1)
			return spawnedCars[0];
		return null;
	}
	public Motorcycle_Controller getSecondAICar()
	{
		if(spawnedCars.Count >= 2)
			return spawnedCars[1];
		return null;
	}

	public Transform getChaseWaypoint(int inIndex)
	{
		// With no waypoints the mission's own transform is the target; otherwise the index wraps,
		// e.g. 9 on 4 waypoints gives 1, and -3 gives 3.
		if(chase_waypoints == null || chase_waypoints.Length == 0)
			return transform;
		// the chased cars count their waypoints up without end: the route loops
		return chase_waypoints[Mathf.Abs(inIndex) % chase_waypoints.Length];
	}

	public void setupChase(bool isRetry)
	{
		// Clears any earlier run's cars and contraband holder before spawning again.
		deSpawn();
		playerScore = 0;
		enemyScore = 0;

		Motorcycle_Controller player = Motorcycle_Controller.playerCar;
		// An existing player car keeps its place unless this is a retry; a newly spawned one is
		// always put at the first friendly start.
		bool placePlayer = isRetry;
		if(player == null)
		{
			int vehicleIndex = VehicleManager.selectedVehicle;
			player = VehicleManager.spawnAndEnableCar(VehicleManager.self.availableVehicles[vehicleIndex], true, false, false, false, false, vehicleIndex).GetComponent<Motorcycle_Controller>();
			placePlayer = true;
		}
		if(placePlayer && starts_friendly.Length > 0)
		{
			player.transform.position = starts_friendly[0].transform.position + Vector3.up * 0.2f;
			player.transform.rotation = starts_friendly[0].transform.rotation;
			player.body.velocity = Vector3.zero;
			player.body.angularVelocity = Vector3.zero;
		}

		for(int i=0;i<starts_enemy.Length;i++)
			spawnCar(starts_enemy[i], false);
		if(!chaseMode)
		{
			// Index 0 is the player's own start, so friendly AI starts from 1.
			for(int i=1;i<starts_friendly.Length;i++)
				spawnCar(starts_friendly[i], true);
		}
		foreach(Motorcycle_Controller mc in spawnedCars)
		{
			mc.setInitialArrowConditions();
			mc.addMarker(mc.isPlayerTeam);
		}
		// Cars stay parked until Update's first frame in play.
		setParked(true);

		if(chaseMode)
		{
			// the first car carries the contraband, and the end object rides on it
			bearer = getFirstAICar();
			// With no enemy starts there is no bearer in chase mode.
			if(bearer != null)
			{
				bearer.isBearer = true;
				if(endObject != null)
				{
					endObject.transform.parent = bearer.transform;
					endObject.transform.localPosition = Vector3.zero;
				}
				if(contrabandTarget != null)
					contrabandTarget.setTarget(bearer.transform, true, true);
			}
		}
		else
		{
			// First pickup point, also added to the map.
			placeContraband(0, true);
		}
		addEndMarker();
		aimTeams();
	}

	void spawnCar(GameObject inStart, bool isPlayerTeam)
	{
		int characterNumber = RaceManager.getCharacterForCompetitor(spawnedCars.Count + 1);
		// The character number picks an opponent vehicle by remainder, e.g. character 7 with 5
		// vehicles gives index 2.
		int vehicleIndex = characterNumber % VehicleManager.self.opponentVehicles.Count;
		Motorcycle_Controller newMC = VehicleManager.spawnAndEnableCar(VehicleManager.self.opponentVehicles[vehicleIndex], true, true, true, isPlayerTeam, false, vehicleIndex).GetComponent<Motorcycle_Controller>();
		spawnedCars.Add(newMC);

		// Raised 0.2 units above the start marker.
		newMC.transform.position = inStart.transform.position + Vector3.up * 0.2f;
		newMC.transform.rotation = inStart.transform.rotation;
	}

	void addEndMarker()
	{
		TriggerUp endTrigger = endObject != null ? endObject.GetComponentInChildren<TriggerUp>() : null;
		if(endTrigger == null || MinimapManager.Instance == null)
			return;
		MinimapManager.MarkerType mType = endTrigger.myMarkerType;
		endTrigger.myMarkerId = MinimapManager.Instance.CreateMarker(mType, endTrigger.transform.position);
		MinimapManager.Instance.SetMarkerAlwaysVisible(mType, endTrigger.myMarkerId, true);
		MinimapManager.Instance.SetMarkerRotateAwayOffScreen(mType, endTrigger.myMarkerId, true);
		MinimapManager.Instance.SetMarkerSprite(mType, endTrigger.myMarkerId, MinimapManager.MarkerSprites.icon_garage_flag_PSD);
		MinimapManager.Instance.SetMarkerOffScreenSprite(mType, endTrigger.myMarkerId, MinimapManager.MarkerSprites.icon_garage_flag_PSD);
	}

	void showPickup(int inIndex)
	{
		// An index of -1 (or any index not in range) hides every pickup.
		for(int i=0;i<pickup_locations.Length;i++)
		{
			if(pickup_locations[i] != null)
				pickup_locations[i].SetActive(i == inIndex);
		}
	}

	void placeContraband(int inIndex, bool addToMap = false)
	{
		showPickup(inIndex);
		// Skipped when the index is past the last pickup location.
		if(contrabandTarget != null && inIndex < pickup_locations.Length)
			contrabandTarget.setTarget(pickup_locations[inIndex].transform, false, addToMap);
	}

	void setParked(bool inVal)
	{
		carsParked = inVal;
		foreach(Motorcycle_Controller mc in spawnedCars)
		{
			if(mc == null)
				continue;
			AIHandler ai = mc.GetComponent<AIHandler>();
			if(ai != null)
				ai.parked = inVal;
		}
	}

	// the bearer heads for the end object, everyone else for the contraband (so for the bearer)
	void aimTeams()
	{
		lastAimTime = Time.time;
		if(chaseMode)
			return;
		MissionTarget dropTarget = endObject != null ? endObject.GetComponentInChildren<MissionTarget>() : null;
		foreach(Motorcycle_Controller mc in spawnedCars)
		{
			if(mc == null)
				continue;
			AIHandler ai = mc.GetComponent<AIHandler>();
			if(ai == null)
				continue;
			// Without a drop target the bearer also aims at the contraband target, which follows
			// the bearer itself.
			ai.overrideTarget = (mc == bearer && dropTarget != null) ? dropTarget : contrabandTarget;
			ai.updateReason = AIHandler.reasonType.targetMoved;
		}
	}

	bool onPlayerTeam(Motorcycle_Controller inMC)
	{
		return inMC.isPlayerCar || inMC.isPlayerTeam;
	}

	// TriggerUp only passes the car's collider: whether it is in the end object's trigger is told by overlap
	bool touches(GameObject inObject, Collider inColl)
	{
		if(inObject == null)
			return false;
		foreach(Collider c in inObject.GetComponentsInChildren<Collider>())
		{
			if(c.enabled && c.bounds.Intersects(inColl.bounds))
				return true;
		}
		return false;
	}

	/// <summary>
	/// A car entering while not overlapping the end object counts as touching the contraband.
	/// </summary>
	public void OnTriggerEnter(Collider coll)
	{
		if(!playing || coll == null)
			return;
		Motorcycle_Controller mc = Motorcycle_Controller.getMCFromParent(coll.transform);
		if(mc == null)
			return;

		if(touches(endObject, coll))
		{
			if(chaseMode)
			{
				// caught the car that carries the contraband
				if(onPlayerTeam(mc))
				{
					giveContraband(mc);
					finish(true);
				}
			}
			else if(mc == bearer)
			{
				delivered(mc);
			}
		}
		else
		{
			touchContraband(mc);
		}
	}

	public void teamHitTarget(MissionTarget inTarget, Motorcycle_Controller inMC)
	{
		// Only outside chase mode; chase catches go through OnTriggerEnter.
		if(!playing || chaseMode || inTarget == null || inMC == null)
			return;
		if(inTarget == contrabandTarget)
		{
			touchContraband(inMC);
		}
		else if(inMC == bearer && endObject != null && inTarget.transform.IsChildOf(endObject.transform))
		{
			delivered(inMC);
		}
	}

	/// <summary>
	/// Free contraband goes to whoever touches it first; held contraband goes only to a car on the
	/// other team, and only after 2 seconds since the last switch (e.g. switched at 10.0, stealable
	/// after 12.0), using the time shared through MissionTarget.
	/// </summary>
	void touchContraband(Motorcycle_Controller inMC)
	{
		if(chaseMode || inMC == bearer)
			return;
		if(currentState == MissionState.state_get_contraband)
		{
			giveContraband(inMC);
		}
		else if(bearer != null && onPlayerTeam(inMC) != onPlayerTeam(bearer) && Time.time > MissionTarget.lastSwitchTime + 2f)
		{
			// stolen; not again for 2 seconds
			giveContraband(inMC);
		}
	}

	/// <summary>
	/// Moves the contraband to the car, marks the state as held, hides the pickup, and turns every
	/// AI toward the new holder.
	/// </summary>
	void giveContraband(Motorcycle_Controller inMC)
	{
		if(bearer != null)
			bearer.isBearer = false;
		bearer = inMC;
		bearer.isBearer = true;
		currentState = MissionState.state_got_contraband;
		MissionTarget.lastSwitchTime = Time.time;

		showPickup(-1);
		if(contrabandTarget != null)
			contrabandTarget.setTarget(bearer.transform, true, false);
		Instructor.flash(onPlayerTeam(bearer) ? TT.green("Got the contraband!") : TT.red(otherTeamName + " got the contraband!"));
		aimTeams();
	}

	void delivered(Motorcycle_Controller inMC)
	{
		// Callers pass the bearer, so the team that scores is the bearer's.
		if(onPlayerTeam(inMC))
			playerScore ++;
		else
			enemyScore ++;
		bearer.isBearer = false;
		bearer = null;

		// With 3 pickups and a score of 1-1, the next index is 2; at 2-1 it reaches 3 and the
		// mission finishes.
		int nextIndex = playerScore + enemyScore;
		if(nextIndex >= pickup_locations.Length)
		{
			// A tie counts as a loss, as the player's score must be strictly higher.
			finish(playerScore > enemyScore);
			return;
		}
		currentState = MissionState.state_get_contraband;
		placeContraband(nextIndex);
		aimTeams();
	}

	/// <summary>
	/// Records the result for end and passes the failure flag to MissionManager.
	/// </summary>
	void finish(bool inWon)
	{
		wasWon = inWon;
		Instructor.flash("Mission " + (inWon ? TT.green("complete!") : TT.red("failed!")));
		MissionManager.MissionEnded(this, !inWon);
	}

	bool allChaseCarsWrecked()
	{
		// An empty list counts as not wrecked; destroyed (null) cars count as wrecked.
		if(spawnedCars.Count == 0)
			return false;
		foreach(Motorcycle_Controller mc in spawnedCars)
		{
			if(mc != null && mc.carHealth > 0)
				return false;
		}
		return true;
	}

	void Update()
	{
		if(!playing)
			return;
		// The first frame in play releases the parked cars.
		if(carsParked)
			setParked(false);
		// the contraband moves with its bearer: keep the teams after it
		if(Time.time > lastAimTime + 1f)
			aimTeams();
		// Running out of time is a loss.
		if(getTimeLeft() <= 0)
			finish(false);
	}

	public void refreshStart()
	{
		startTime = Time.time;
	}

	public float getTimeLeft()
	{
		// After end the frozen value is returned; otherwise it counts down and stops at 0, e.g.
		// limit 120, started at 10 s, now at 100 s gives 30.
		if(currentState == MissionState.state_ended)
			return finishTimeLeft;
		float timeLeft = timeLimit - (Time.time - startTime);
		return timeLeft > 0 ? timeLeft : 0;
	}

	public float preFinishTime()
	{
		return finishTimeLeft;
	}

	public void begin()
	{
		startTime = Time.time;
		finishTimeLeft = timeLimit;
		wasWon = false;
		numFlips = 0;
		numDamage = 0;

		// Saved stars at the start, compared later by getStarStates.
		star1StartState = getStar(0);
		star2StartState = getStar(1);
		star3StartState = getStar(2);
		star4StartState = getStar(3);

		star1EndState = false;
		star2EndState = false;
		star3EndState = false;
		star4EndState = false;

		// the HUD and the eval's retry follow the mission that runs, from its giver or from the level grid
		CStartPlayer giver = null;
		// The last CStartPlayer whose mission is this one is used; none leaves the giver null.
		foreach(CStartPlayer sp in FindObjectsOfType<CStartPlayer>())
		{
			if(sp.myMission == this)
				giver = sp;
		}
		MissionStarter.SetCurrent(giver, this);
	}

	public void end(bool wasCancelled = false)
	{
		// Must be read before the state becomes ended, since getTimeLeft then returns
		// finishTimeLeft.
		finishTimeLeft = getTimeLeft();
		currentState = MissionState.state_ended;
		if(wasCancelled)
			wasWon = false;

		star1EndState = false;
		star2EndState = false;
		star3EndState = false;
		star4EndState = false;

		// Stars are only ever set here, never taken away; the EndState flags mark those earned in
		// this run.
		if(wasWon)
		{
			setStar(0, true);
			star1EndState = true;

			if(finishTimeLeft >= timeLimit * 0.5f)
			{
				setStar(1, true);
				star2EndState = true;
			}
			if(numFlips == 0 && numDamage == 0)
			{
				setStar(2, true);
				star3EndState = true;
			}
			// Fourth star: in chase all chased cars wrecked, otherwise the enemy team never
			// delivered.
			if(chaseMode ? allChaseCarsWrecked() : enemyScore == 0)
			{
				setStar(3, true);
				star4EndState = true;
			}
		}

		if(bearer != null)
			bearer.isBearer = false;
		bearer = null;
		setParked(true);
		showPickup(-1);

		// the markers are cleared once the mission is over
		TriggerUp endTrigger = endObject != null ? endObject.GetComponentInChildren<TriggerUp>() : null;
		if(endTrigger != null)
			endTrigger.myMarkerId = -1;
		if(contrabandTarget != null)
			contrabandTarget.myMarkerId = -1;
	}

	public void deSpawn()
	{
		if(bearer != null)
			bearer.isBearer = false;
		bearer = null;
		showPickup(-1);

		// the end object may ride on a car: keep it out of the cars' destruction
		if(endObject != null)
			endObject.transform.parent = transform;

		// destroy from the back of the list
		for(int i=spawnedCars.Count - 1;i>=0;i--)
		{
			if(spawnedCars[i] != null)
			{
				DestroyImmediate(spawnedCars[i].gameObject);
			}
		}

		spawnedCars.Clear();
		currentState = MissionState.state_not_begun;
	}

	public bool[][] getStarStates()
	{
		// [0] saved stars now, [1] stars held when the mission began, [2] stars earned in this
		// run.
		bool[] ends = { star1, star2, star3, star4};
		bool[] starts = { star1StartState, star2StartState, star3StartState, star4StartState};
		bool[] changed = { star1EndState, star2EndState, star3EndState, star4EndState};
		bool[][] returnVal = {ends, starts, changed};
		return returnVal;
	}

	public bool star1;
	public bool star2;
	public bool star3;
	public bool star4;

	public int numStars{
		get{ return (star1 ? 1 : 0) + (star2 ? 1 : 0) + (star3 ? 1 : 0) + (star4 ? 1 : 0);}
	}

	public bool getStar(int inStar)
	{
		// Every call reloads all four star fields; an index outside 1 to 3 returns the first star.
		star1 = PlayerPrefs.GetInt("mission_" + missionNumber + "_starx_" + "0",0) > 0;
		star2 = PlayerPrefs.GetInt("mission_" + missionNumber + "_starx_" + "1",0) > 0;
		star3 = PlayerPrefs.GetInt("mission_" + missionNumber + "_starx_" + "2",0) > 0;
		star4 = PlayerPrefs.GetInt("mission_" + missionNumber + "_starx_" + "3",0) > 0;
		bool val = false;
		switch(inStar)
		{
		default:
			val = star1;
			break;
		case 1:
			val = star2;
			break;
		case 2:
			val = star3;
			break;
		case 3:
			val = star4;
			break;
		}
		return val;
	}
	public void setStar(int inStar, bool inVal)
	{
		switch(inStar)
		{
		default:
			star1 = inVal;
			break;
		case 1:
			star2 = inVal;
			break;
		case 2:
			star3 = inVal;
			break;
		case 3:
			star4 = inVal;
			break;
		}
		// All four stars are written and saved together, whichever one changed.
		PlayerPrefs.SetInt("mission_" + missionNumber + "_starx_" + "0", star1 ? 1 : 0);
		PlayerPrefs.SetInt("mission_" + missionNumber + "_starx_" + "1", star2 ? 1 : 0);
		PlayerPrefs.SetInt("mission_" + missionNumber + "_starx_" + "2", star3 ? 1 : 0);
		PlayerPrefs.SetInt("mission_" + missionNumber + "_starx_" + "3", star4 ? 1 : 0);
		PlayerPrefs.Save();
	}

	private bool star1StartState = false;
	private bool star2StartState = false;
	private bool star3StartState = false;
	private bool star4StartState = false;

	private bool star1EndState = false;
	private bool star2EndState = false;
	private bool star3EndState = false;
	private bool star4EndState = false;

	public void notifyHello()
	{
		SoundHandler.playClip(SoundHandler.Sounds.letsgo);
	}
	public void notifyFlip()
	{
		if(playing)
			numFlips ++;
	}
	public bool notifyHit(Motorcycle_Controller ownController, Collision inCollision)
	{
		// Always returns true; only the counts and contraband state change.
		if(!playing || ownController == null || inCollision == null || inCollision.gameObject == null)
			return true;
		Motorcycle_Controller other = Motorcycle_Controller.getMCFromParent(inCollision.gameObject);
		if(other == null)
			return true;

		if(chaseMode)
		{
			// the player's team rams the chased cars down
			Motorcycle_Controller chased = spawnedCars.Contains(other) ? other : (spawnedCars.Contains(ownController) ? ownController : null);
			Motorcycle_Controller rammer = (chased == other) ? ownController : other;
			if(chased != null && onPlayerTeam(rammer) && chased.carHealth > 0)
				chased.carHealth -= inCollision.relativeVelocity.magnitude * 0.02f;
		}
		else if(ownController == bearer)
		{
			touchContraband(other);
		}
		else if(other == bearer)
		{
			touchContraband(ownController);
		}
		return true;
	}
	public void notifyDamage()
	{
		if(playing)
			numDamage ++;
	}
	public void notifyBigJump()
	{
		if(playing)
			SoundHandler.playClip(SoundHandler.Sounds.woo);
	}
}
