/*
 * Manages one race: its waypoints, spawning its cars, culling scenery near the course, and the
 * stars saved for it. setup spawns a car for each start position, with index 0 as the player.
 * begin snapshots the saved stars. During play the notify methods count bonus events. end awards
 * stars from the player's position and the bonus rule, and saves them to PlayerPrefs under keys
 * built from myName. setTriggers and deSpawn turn the race's trigger objects and level geometry on
 * and off.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RaceHandler : MonoBehaviour {
	
	static public bool debugPoints = false;

	public enum RaceState{
		INIT,
		INTRO,
		PLAYING,
		OUTRO,
		EXITING,
	};

	public GameObject introPostarget;
	public GameObject previewPosTarget;

	public enum BONUSTYPE{
		NOCRASH,
		AIRTIMEx5,
		DRIFTx5,
		NOSBOOSTx5,
		TAKEDOWNSx2
	}
	public RaceState myState;

	[HideInInspector]
	public List<RaceWaypoint> _waypointList = new List<RaceWaypoint>();
	public GameObject levelBits;
	public bool doCull = true;


	int _highestWaypointIndex = 0;
	public int highestWaypointIndex{
		get{
			return _highestWaypointIndex;
		}
	}
	
	/// <summary>
	/// Adds a waypoint once and keeps the highest m_Index seen. Null and duplicate entries are
	/// logged and not added.
	/// </summary>
	public void RegisterWaypoint(RaceWaypoint inPoint)
	{
		if(inPoint != null)
		{
			if(_waypointList.IndexOf(inPoint) == -1)
			{
				_waypointList.Add(inPoint);
				if(inPoint.m_Index > _highestWaypointIndex)
				{
					_highestWaypointIndex = inPoint.m_Index;
				}
			}
			else
			{
				Debug.LogError ("WaypointManager.RegisterWaypoint(): Attempt to register duplicate waypoint");
			}
		}
		else
		{
			Debug.LogError ("WaypointManager.RegisterWaypoint(): Recieved null Waypoint");
		}
	}
	public void unClaimWaypoints()
	{
		foreach(RaceWaypoint way in _waypointList){
			if(way != null)
				way.m_isClaimed = false;
		}
	}

	/// <summary>
	/// Resets the highest index to -1, so the next registered waypoint with index 0 or above
	/// replaces it.
	/// </summary>
	public void clearWaypoints()
	{
		for(int i=0;i<_waypointList.Count;i++)
			_waypointList[i] = null;
		_waypointList.Clear();
		_highestWaypointIndex = -1;
	}
	
	/// <summary>
	/// Index 0 of spawnedCars is the player car in setup, so index 1 is the first opponent. Returns
	/// null when fewer than two cars exist.
	/// </summary>
	public Motorcycle_Controller getFirstAICar()
	{
		if(spawnedCars.Count >= 2)
			return spawnedCars[1];
		return null;
	}
	public MinimapManager.MarkerSprites getMarkerSprite()
	{
		return MinimapManager.MarkerSprites.ng_tex_4star_fourstar;
	}
	/// <summary>
	/// Finds the nearest waypoint, optionally limited to one index and to one location. Vertical
	/// offset is scaled by 4 before squaring. Example: an offset of (3, 1, 0) becomes (3, 4, 0),
	/// which gives 25 instead of 10. Each time a waypoint would become the new closest, it may be
	/// skipped with probability inChanceOfError. Only one skip can happen per call, and none happen
	/// when a specific location is asked for, because hasSkippedAlready starts true in that case.
	/// </summary>
	public RaceWaypoint getClosestWaypoint(Vector3 inPosition, int inIndex = -1, float inChanceOfError = 0.0f, RaceWaypoint.WaypointLocation inPreferedLocation = RaceWaypoint.WaypointLocation.loc_either)
	{
		float		closestDistance = -1;
		RaceWaypoint closestWaypoint = null;
		
		bool hasSkippedAlready = false | (inPreferedLocation != RaceWaypoint.WaypointLocation.loc_either);


		
		foreach(RaceWaypoint w in _waypointList)
		{
			if(w == null)
				continue;
			if(inPreferedLocation == RaceWaypoint.WaypointLocation.loc_either || w.m_Location == inPreferedLocation)
			{
				if(inIndex == -1 || w.m_Index == inIndex)
				{
					Vector3 scaled = inPosition - w.transform.position;
					scaled.Scale(new Vector3(1.0f,4.0f,1.0f));
					float sqrDistance = scaled.sqrMagnitude;
					// The -1 check accepts the first matching waypoint as closest no matter how
					// far it is.
					if((sqrDistance < closestDistance) || (closestDistance == -1))
					{
						bool wasSkipped = false;
						if(hasSkippedAlready == false && UnityEngine.Random.value < inChanceOfError)
						{
							wasSkipped = true;
							hasSkippedAlready = true;
						}
						
						if(wasSkipped == false)
						{
							closestDistance = sqrDistance;
							closestWaypoint = w;
						}
						wasSkipped = false;
					}
				}
			}
		}
		return closestWaypoint;
	}

	public bool active{
		get{
			// The race counts as active during play and during the outro.
			return (myState == RaceState.PLAYING || myState == RaceState.OUTRO);				
		}
	}

	public Motorcycle_Controller getCar(int inVal)
	{
		if(inVal >= 0 && inVal < spawnedCars.Count)
			return spawnedCars[inVal];
		Debug.LogError("Returning null car...");
		return null;
	}

	/// <summary>
	/// The bracketed hex codes and [-] set and reset text colour inside the returned labels.
	/// </summary>
	static public string stringForBonusType(BONUSTYPE inType)
	{
		string toReturn = "unknown bonus type!";
		switch (inType)
		{
			case BONUSTYPE.NOCRASH:
				toReturn = "Bonus: [ffff60]No Crashes[-].";
				break;
			case BONUSTYPE.NOSBOOSTx5:
				toReturn = "Bonus: Collect + Use [ffff60]5x NOS[-]";
				break;
			case BONUSTYPE.AIRTIMEx5:
				toReturn = "Bonus: [ffff60]5x[-] airtime boost.";
				break;
			case BONUSTYPE.DRIFTx5:
				toReturn = "Bonus: Drift [ffff60]5[-] times.";
				break;
			case BONUSTYPE.TAKEDOWNSx2:
				toReturn = "Bonus: [ffff60]2x[-] takedowns.";
				break;		
		}
		return toReturn;
	}
	static public string miniStringForBonusType(BONUSTYPE inType)
	{
		string toReturn = "unknown bonus type!";
		switch (inType)
		{
			case BONUSTYPE.NOCRASH:
				toReturn = "No major crashes.";
				break;
			case BONUSTYPE.NOSBOOSTx5:
				toReturn = "NOS boost [ffff60]5x[-]";
				break;
			case BONUSTYPE.AIRTIMEx5:
				toReturn = "Airtime Boost [ffff60]5x[-]";
				break;
			case BONUSTYPE.DRIFTx5:
				toReturn = "Drift Boost [ffff60]5x[-]";
				break;
			case BONUSTYPE.TAKEDOWNSx2:
				toReturn = "Takedowns [ffff60]2x[-]";
				break;		
		}
		return toReturn;
	}

	public int raceNumber = 0;
	public int myGroup = 0;
	public string myName = "unset";
	public int starCost;

	public BONUSTYPE myBonusType = BONUSTYPE.NOCRASH;

	public string raceTitle = "Race Name 00";
	public string raceDescription = "Race Desc 00";

	public float startTime = 0;

	public GameObject[] startPositions;
	
	public List<Motorcycle_Controller> spawnedCars = new List<Motorcycle_Controller>();

	private int numAirtimeBoosts;
	private int numDriftBoosts;
	private int numNosBoosts;
	private int numTakedowns;

	public void addMarker()
	{
	}

	public void init()
	{
	}
	
	public void begin()
	{
		if(!introPostarget)
		{
			Debug.LogError("Set campostarget");
			Debug.Break();
		}
		
		RaceManager.hideOtherTriggers();
		setTriggers(true);
		
		myState = RaceState.INIT;
		startTime = Time.time;

		didBreakage = false;

		Debug.Log("-----S1startend " + star1 + " " + star1StartState + " " + star1EndState);


		star1StartState = getStar(0);
		star2StartState = getStar(1);
		star3StartState = getStar(2);
		star4StartState = getStar(3);

		star1EndState = false;
		star2EndState = false;
		star3EndState = false;
		star4EndState = false;

		Debug.Log("-----S1startend " + star1 + " " + star1StartState + " " + star1EndState);

	}

	public bool[][] getStarStates()
	{
		bool[] ends = { star1, star2, star3, star4};
		bool[] starts = { star1StartState, star2StartState, star3StartState, star4StartState};
		bool[] changed = { star1EndState, star2EndState, star3EndState, star4EndState};
		bool[][] returnVal = {ends, starts, changed};

		Debug.Log("S1startend " + star1 + " " + star1StartState + " " + star1EndState);
		return returnVal;
	}


	private bool _starcacheDirty = true;
	public bool __star1;
	public bool star2;
	public bool star3;
	public bool star4;


	/// <summary>
	/// One competitor for each start position, because setup spawns one car per start position.
	/// </summary>
	public float numCompetitors{
		get{ return startPositions.Length;}
	}

	public bool star1{
		get{ return __star1;}
		set{ __star1 = value;}
	}

	/// <summary>
	/// Reloads all four star flags from PlayerPrefs and returns one. Index 0 and any index outside
	/// 0–3 return star1.
	/// </summary>
	public bool getStar(int inStar)
	{
		_starcacheDirty = false;
		star1 = PlayerPrefs.GetInt("race_" + myName + "_starx_" + "0",0) > 0;
		star2 = PlayerPrefs.GetInt("race_" + myName + "_starx_" + "1",0) > 0;
		star3 = PlayerPrefs.GetInt("race_" + myName + "_starx_" + "2",0) > 0;
		star4 = PlayerPrefs.GetInt("race_" + myName + "_starx_" + "3",0) > 0;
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
	/// <summary>
	/// Sets one flag, with out-of-range indices going to star1 as in getStar. It then writes all
	/// four flags back as 1 or 0 and saves at once, so stars persist right away.
	/// </summary>
	public void setStar(int inStar, bool inVal)
	{
		_starcacheDirty = true;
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
		PlayerPrefs.SetInt("race_" + myName + "_starx_" + "0", star1 ? 1 : 0);
		PlayerPrefs.SetInt("race_" + myName + "_starx_" + "1", star2 ? 1 : 0);
		PlayerPrefs.SetInt("race_" + myName + "_starx_" + "2", star3 ? 1 : 0);
		PlayerPrefs.SetInt("race_" + myName + "_starx_" + "3", star4 ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Snapshot of saved stars when begin ran. The EndState fields below mark stars earned in the
	/// current race, and getStarStates returns both sets with the current flags.
	/// </summary>
	private bool star1StartState = false;
	private bool star2StartState = false;
	private bool star3StartState = false;
	private bool star4StartState = false;

	private bool star1EndState = false;
	private bool star2EndState = false;
	private bool star3EndState = false;
	private bool star4EndState = false;

	/// <summary>
	/// Turns the race's sub_triggers children and levelBits on or off. When turning them on with
	/// doCull set, it shows only renderers of ground, road, crossing and marker objects whose
	/// bounds centre lies within occludeDistance of any RaceWaypointTrigger. Example: at 300, an
	/// object 250 away from the nearest trigger is shown and one 320 away is hidden. forceAll, or
	/// quality level 0 while playing, shows all of them.
	/// </summary>
	public void setTriggers(bool inVal, bool forceAll = false)
	{
		foreach(Transform child in transform){
			if(child.name == "sub_triggers")
				child.gameObject.SetActive(inVal);
		}
		if(levelBits)
		{
			levelBits.SetActive(inVal);
			if(RaceSelectorManager.self != null)
				RaceSelectorManager.self.enableFor(raceNumber, forceAll);
		}
		if(inVal && doCull)
		{
			RaceWaypointTrigger[] locations = GameObject.FindObjectsOfType<RaceWaypointTrigger>();
			// Comparing squared distances avoids a square root for each pair. 300 becomes 90000.
			float sqrOccludeDistance = occludeDistance * occludeDistance;

			bool showAll = false;
			if(Application.isPlaying && Moo_Detect.qualityLevel == 0)
			{
				showAll = true;
			}

			culls = GameObject.FindObjectsOfType<GroundCulling>();
			foreach(var cull in culls){
				Renderer renn = cull.GetComponent<Renderer>();
				if(renn == null)continue;
				if(forceAll || showAll == true) {
					renn.enabled = true;
					continue;
				}
				bool nearCourse = false;
				for(int i=0;i<locations.Length;i++){
					if((locations[i].transform.position - renn.bounds.center).sqrMagnitude < sqrOccludeDistance)
					{
						renn.enabled = true;
						nearCourse = true;
						break;
					}
				}
				if(nearCourse == false)
				{
					renn.enabled = false;
				}
			}		
		
			EasyRoads3Dv3.ERModularRoad[] roadseg = GameObject.FindObjectsOfType< EasyRoads3Dv3.ERModularRoad >();
			foreach(var cull in roadseg){
				Renderer renn = cull.GetComponent<Renderer>();
				if(renn == null) continue;
				if(forceAll || showAll == true) 	{
					renn.enabled = true;
					continue;
				}
				bool nearCourse = false;
				for(int i=0;i<locations.Length;i++){
					if((locations[i].transform.position - renn.bounds.center).sqrMagnitude < sqrOccludeDistance)
					{						
						renn.enabled = true;
						nearCourse = true;
						break;
					}
				}
				if(nearCourse == false)
				{
					renn.enabled = false;
				}
			}		

			EasyRoads3Dv3.ERCrossings[] roadcross = GameObject.FindObjectsOfType< EasyRoads3Dv3.ERCrossings >();
			foreach(var cull in roadcross){
				Renderer renn = cull.GetComponent<Renderer>();
				if(renn == null)continue;
				if(forceAll || showAll == true) 	{
					renn.enabled = true;
					continue;
				}
				bool nearCourse = false;
				for(int i=0;i<locations.Length;i++){
					if((locations[i].transform.position - renn.bounds.center).sqrMagnitude < sqrOccludeDistance)
					{						
						renn.enabled = true;
						nearCourse = true;
						break;
					}
				}
				if(nearCourse == false)
				{
					renn.enabled = false;
				}
			}
			RoadMarker[] roadMarkers = GameObject.FindObjectsOfType<RoadMarker>();
			foreach(var cull in roadMarkers){
				Renderer renn = cull.GetComponent<Renderer>();
				if(renn == null)continue;
				if(forceAll || showAll == true) {
					renn.enabled = true;
					continue;
				}
				bool nearCourse = false;
				for(int i=0;i<locations.Length;i++){
					if((locations[i].transform.position - renn.bounds.center).sqrMagnitude < sqrOccludeDistance)
					{
						renn.enabled = true;
						nearCourse = true;
						break;
					}
				}
				if(nearCourse == false)
				{
					renn.enabled = false;
				}
			}
		}
	}
	public float occludeDistance = 300;
	GroundCulling[] culls;

	/// <summary>
	/// Clears any earlier cars, resets the bonus counters and spawns one car per start position.
	/// Slot 0 reuses the existing player car, or spawns the selected vehicle, or the last available
	/// vehicle in the tutorial. Other slots take an opponent vehicle chosen by character number
	/// modulo the opponent count. Example: character 7 with 3 opponent vehicles uses vehicle 1.
	/// </summary>
	public void setup(bool isRetrying = false)
	{
		setTriggers(true);
		unClaimWaypoints();
		deSpawn();

		myState = RaceState.INIT;
		numAirtimeBoosts = 0;
		numDriftBoosts = 0;
		numNosBoosts = 0;
		numTakedowns = 0;
		
		for(int i=0;i<startPositions.Length;i++)
		{
			int characterNumber = 0;
			// Player cars, and opponents outside the tutorial race, are spawned with isLod true.
			bool isLod = (i == 0 || i > 0 && !RaceManager.isTutorialRace);
			
			Motorcycle_Controller newMC;
			if(i == 0)
			{
				if(Motorcycle_Controller.playerCar == null)
				{
					int vehicleIndex = RaceManager.isTutorialRace ? 
						VehicleManager.self.availableVehicles.Count - 1 : 
						VehicleManager.selectedVehicle;
					newMC = VehicleManager.spawnAndEnableCar(VehicleManager.self.availableVehicles[vehicleIndex], isLod, false, false, false, false, vehicleIndex).GetComponent<Motorcycle_Controller>();
				}
				else
				{
					newMC = Motorcycle_Controller.playerCar;
				}
			}
			else
			{
				characterNumber = RaceManager.getCharacterForCompetitor(i);
				int vehicleIndex = characterNumber % VehicleManager.self.opponentVehicles.Count;
				newMC = VehicleManager.spawnAndEnableCar(VehicleManager.self.opponentVehicles[vehicleIndex], isLod, true, true, false, false, vehicleIndex).GetComponent<Motorcycle_Controller>();
			}
			if(newMC == null)
			{
				Debug.LogError("NULL MC GENERATION ON ITER " + i + " CHAR " + characterNumber);
			}
			spawnedCars.Add(newMC);

			// Each car is placed 0.2 units above its start marker and made competitor i.
			newMC.transform.position = startPositions[i].transform.position + Vector3.up * 0.2f;
			newMC.transform.rotation = startPositions[i].transform.rotation;
			newMC.makeCompetitor(i, RaceManager.getCharacterForCompetitor(i));
		}
	}
	/// <summary>
	/// Destroys every spawned car immediately, not at the end of the frame, so new cars from setup
	/// never overlap old ones.
	/// </summary>
	public void deSpawn()
	{
		setTriggers(false);
		
		// destroy from the back of the list
		for(int i=spawnedCars.Count - 1;i>=0;i--)
		{
			if(spawnedCars[i] != null)
			{
				DestroyImmediate(spawnedCars[i].gameObject);
			}
		}
		
		spawnedCars.Clear();
		myState = RaceState.INIT;
	}
	public void refreshStart()
	{
		startTime = Time.time;
	}

	public bool isCompetitorFinished(int inCompetitor)
	{
		return false;
	}

	/// <summary>
	/// Gives stars from the player's 0-based finishing position, and the stars add up. Example:
	/// position 0 earns stars 0, 1 and 2, position 1 earns 1 and 2, and position 2 earns only 2.
	/// Each placement star also unlocks the next race. A cancelled race is treated as position 5,
	/// so it earns no placement star and skips the bonus check. Earned stars are only ever set to
	/// true and never cleared.
	/// </summary>
	public void end(bool wasCancelled = false)
	{
		int playerPosition = RaceManager.getPositionForCompetitor(0);
		if(wasCancelled)
			playerPosition = 5;
		if(wasCancelled)
		{
			star1EndState = false;
			star2EndState = false;
			star3EndState = false;
			star4EndState = false;
		}
		int nextIndex = raceNumber + 1;
		if(playerPosition == 0){
			setStar(0, true);

			star1EndState = true;
			LevelManager.setLevelUnlocked(nextIndex, true);
		}

		if(playerPosition <= 1)
		{
			setStar(1, true);
			star2EndState = true;
			LevelManager.setLevelUnlocked(nextIndex, true);
		}
		if(playerPosition <= 2)
		{
			setStar(2,true);
			star3EndState = true;
			LevelManager.setLevelUnlocked(nextIndex, true);
		}
		
		// Star 3 comes only from the race's own bonus type, checked against the counters that the
		// notify methods increased during play.
		if(!wasCancelled)
		{
			if(myBonusType == BONUSTYPE.NOCRASH && !didBreakage)
			{
				setStar(3, true);
				star4EndState = true;
			}
			else if(myBonusType == BONUSTYPE.NOSBOOSTx5 && numNosBoosts >= 5)
			{
				setStar(3, true);
				star4EndState = true;
			}
			else if(myBonusType == BONUSTYPE.AIRTIMEx5 && numAirtimeBoosts >= 5)
			{
				setStar(3, true);
				star4EndState = true;
			}
			else if(myBonusType == BONUSTYPE.DRIFTx5 && numDriftBoosts >= 5)
			{
				setStar(3, true);
				star4EndState = true;
			}
			else if(myBonusType == BONUSTYPE.TAKEDOWNSx2 && numTakedowns >= 2)
			{
				setStar(3, true);
				star4EndState = true;
			}	
		}

		// Destroys every MonitorJoint left in the scene once the race ends.
		MonitorJoint[] joints = GameObject.FindObjectsOfType<MonitorJoint>();
		for(int i=joints.Length - 1;i>=0;i--)
		{
			if(joints[i] != null)
			{
				DestroyImmediate(joints[i].gameObject);
			}
		}


	}
	public bool didBreakage = false;
	public void notifyBreakage()
	{
		didBreakage = true;
	}
	public void notifyFlip()
	{
	}
	public bool notifyHit(Motorcycle_Controller ownController, Collision inCollision)
	{
		return true;
	}
	
	public void notifyDamage()
	{
		Debug.Log("notifyDamage");
	}
	public void notifyTakedown()
	{
		numTakedowns ++;
	}
	public void notifyDriftBoost()
	{
		numDriftBoosts ++;

	}
	public void notifyAirtimeBoost()
	{
		numAirtimeBoosts ++;
	}
	public void notifyNOSBoost()
	{
		numNosBoosts ++;
	}
	public void notifyBigJump()
	{
		Debug.Log("notifyBigJump");
	}

}
