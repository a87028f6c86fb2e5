/*
 * Finds respawn points, race and mission handlers in the loaded scene and starts free play. Race
 * and mission handlers are sorted into lists indexed by their own numbers on first use, and the
 * result is cached in static fields. Race unlock flags are kept in PlayerPrefs under one key per
 * race number. FreePlay spawns the player's vehicle if needed, places it at a start point, sets up
 * pickups for the current mode and activates the vehicle.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour 
{
	
	/// <summary>
	/// Set in Awake by the last LevelManager to wake.
	/// </summary>
	public static LevelManager self;

  public static bool raceMode = true;

  /// <summary>
  /// Written only by getNearestRestorePoint when it finds a point. When no point is found it keeps
  /// its old value.
  /// </summary>
  public static Vector3 lastRestorePoint = Vector3.zero;

  /// <summary>
  /// Scans every object tagged "Respawn" and keeps the closest one. It compares squared distances,
  /// which gives the same ranking as true distances without square roots, and uses -1 to mean
  /// nothing has been seen yet.
  /// </summary>
  public static bool getNearestRestorePoint(Vector3 pos) {
    int NearestIndex = -1;
    float NearestMag = -1f;
    GameObject[] Points = GameObject.FindGameObjectsWithTag("Respawn");
    for (int i=0; i < Points.Length; ++i) {
      float dis = (pos - Points[i].transform.position).sqrMagnitude;
      if (NearestMag == -1 || dis < NearestMag) {
        NearestMag = dis;
        NearestIndex = i;
      }
    }
    // Returns false on a scene with no tagged points. The chosen point is raised 0.1 units so the
    // restore position sits just above it.
    if (NearestIndex > -1) {
      lastRestorePoint = Points[NearestIndex].transform.position + Vector3.up * 0.1f;
      return true;
    }
    return false;
  }

  public static int maxLevels = 16;
  private static bool hasSortedMissions = false;
  public static List<MissionHandler> sortedMissions = new List<MissionHandler>();
  /// <summary>
  /// The scene is scanned once, and a list as long as the number of handlers found is filled by
  /// each handler's own number. A number outside that range is dropped, and on duplicates the first
  /// one found keeps the slot. For example, handlers numbered 0, 2 and 5 give a list of 3 in which
  /// slot 1 is null and 5 is dropped.
  /// </summary>
  public static MissionHandler handlerForLevel(int inLevel) {
    if (!hasSortedMissions) {
      MissionHandler[] Missions = GameObject.FindObjectsOfType<MissionHandler>();
      // If no handlers exist, the cache flag stays false, so the next call scans the scene again.
      if (Missions.Length > 0) {
        sortedMissions = new List<MissionHandler>();
        for (int i=0; i < Missions.Length; ++i) {
          sortedMissions.Add(null);
        }
        for (int i=0; i < Missions.Length; ++i) {
          int missionNumber = Missions[i].missionNumber;
          if (missionNumber < 0 || missionNumber >= sortedMissions.Count) {
            continue;
          }
          if (sortedMissions[missionNumber] != null) {
            continue;
          }
          sortedMissions[missionNumber] = Missions[i];
        }
        hasSortedMissions = true;
      }
    }
    if (inLevel >= 0 && inLevel < sortedMissions.Count) {
      return sortedMissions[inLevel];
    }
    return null;
  }

  private static bool hasSortedRaces = false;
  public static List<RaceHandler> sortedRaces = new List<RaceHandler>();
  /// <summary>
  /// Asking for a level triggers the one-time scan, so the count reflects the sorted list.
  /// </summary>
  public static int numRaces {
    get {
      if (!hasSortedRaces) { // Need at least 1 race defined to id all...
        raceForLevel(0);
      }
      return sortedRaces.Count;
    }
  }

  public static RaceHandler raceForLevel(int inLevel, bool dbg=false) {
    bool building = false;
    if (dbg) {
      Debug.Log("A");
    }
    // Races are sorted the same way as missions. A number at or past the count is skipped, and the
    // first race wins a slot.
    if (!hasSortedRaces) {
      building = true;
      if (dbg) {
        Debug.Log("B");
      }
      RaceHandler[] Races = GameObject.FindObjectsOfType<RaceHandler>();
      if (Races.Length > 0) {
        if (dbg) {
          Debug.Log("C");
        }
        sortedRaces = new List<RaceHandler>();
        for (int i=0; i < Races.Length; ++i) {
          sortedRaces.Add(null);
        }
        if (dbg) {
          Debug.Log("D");
        }
        for (int i=0; i < Races.Length; ++i) {
          int raceNumber = Races[i].raceNumber;
          if (dbg) {
            Debug.Log("E");
          }
          if (raceNumber < sortedRaces.Count) {
            if (sortedRaces[raceNumber] != null) {
              continue;
            }
            sortedRaces[raceNumber] = Races[i];
          }
        }
        hasSortedRaces = true;
      }
    }
    // The stars are recounted whenever this call attempted a scan, even when no races were found.
    if (building) {
      refreshRaceStars();
    }
    if (inLevel >= 0 && inLevel < sortedRaces.Count) {
      return sortedRaces[inLevel];
    }
    return null;
  }

  /// <summary>
  /// Totals four star slots per listed race and skips empty slots, so the result ranges from 0 to 4
  /// times the list length.
  /// </summary>
  public static int refreshRaceStars() {
    int stars = 0;
    for (int i=0; i < sortedRaces.Count; ++i) {
      if (sortedRaces[i] == null) {
        continue;
      }
      if (sortedRaces[i].getStar(0)) ++stars;
      if (sortedRaces[i].getStar(1)) ++stars;
      if (sortedRaces[i].getStar(2)) ++stars;
      if (sortedRaces[i].getStar(3)) ++stars;
    }
    return stars;
  }

  public void Awake()
  {
    LevelManager.self = this;
   }
	
	
	/// <summary>
	/// Saves immediately so the flag survives a quit. A false value stores 0, which reads back as
	/// locked.
	/// </summary>
	public static void setLevelUnlocked (int inRace, bool inVal=true)
	{
		PlayerPrefs.SetInt ("raceunlockedx_" + inRace, (inVal ? 1 : 0));
		PlayerPrefs.Save ();

		Debug.Log ("SLU");
	}

  public static void setLevelUnlocked(RaceHandler inRace, bool inVal = true) {
    LevelManager.setLevelUnlocked(inRace.raceNumber, inVal);
  }

  public static bool isLevelUnlocked (int inRace)
	{
    //Hack!
    if (inRace == 0) {
      return true;
    }
		return PlayerPrefs.GetInt ("raceunlockedx_" + inRace, 0) > 0;
	}
  /// <summary>
  /// A tutorial race counts as unlocked before the null check, so null passes while a tutorial is
  /// running.
  /// </summary>
  public static bool isLevelUnlocked(RaceHandler inRace) {
    if (RaceManager.isTutorialRace) {
      return true;
    }
    if (inRace == null) {
      return false;
    }
    if (inRace.raceNumber == 0) {
      return true;
    }
    return LevelManager.isLevelUnlocked(inRace.raceNumber);
  }


	public static void FreePlay (bool onlineMode = false)
	{
		// The old flag is read before it is cleared, because the netplay reset below depends on
		// whether a garage hold was active.
		bool didPutHoldForGarage = NetplayManager.holdingForGarage;
		NetplayManager.holdingForGarage = false;
    
    if (onlineMode) {
		  // Nothing
		}
    else {
		  NetplayManager.disconnect ();
		}
	
		GameManager.levelWasSelected = true;
		GameManager.playerInGame = true;
		GameManager.playerInGarage = false;
		
		Motorcycle_Controller player;
		// A vehicle is spawned only when none exists yet. Otherwise the existing player car is
		// reused.
		if (Motorcycle_Controller.playerCar == null) {
			
			int vehicleIndex = VehicleManager.selectedVehicle;
			GameObject toSpawn = VehicleManager.spawnAndEnableCar (VehicleManager.self.availableVehicles[vehicleIndex], false, false, false, false, false, vehicleIndex);
			player = toSpawn.GetComponent<Motorcycle_Controller> ();
		} 
		else {
			player = Motorcycle_Controller.playerCar;
		}

    Screen_Manager.Instance.ShowHud(true);

    // Chooses the start object by the current stunt mode.
    GameObject spawnPos = GameObject.Find (Screen_Manager.currentlyStunt ? "start_stunt" : "start_drift");
    player.transform.rotation = spawnPos.transform.rotation;
    player.transform.position = spawnPos.transform.position;
    player.sendToCamera (true);

    // Only online free roam, outside scavenge or race modes, gets a restore.
    if (NetplayManager.onlineMode && !Game_Scavenge.active && !Game_Race.active) {
      player.nativeRestore(true);
    }

		if ((NetplayManager.onlineMode) && !didPutHoldForGarage) {
			NetplayDispatcher.resetStatics ();
		}
		
    Game_Race.updateSets(false);
    // Scavenge and race modes hide pickups, while free roam spawns the regular set.
    if (Game_Scavenge.active || Game_Race.active) {
      CollectableManager.hideAllPickups();
    }
    else {
      CollectableManager.spawnRegularPickups();
    }
    
    // Adds a random offset of 0 to 10 units on x and z after placing the car at the start point.
    Vector3 offPos = new Vector3(UnityEngine.Random.value * 10, 0, UnityEngine.Random.value * 10);
    player.transform.position += offPos;
		player.gameObject.SetActive (true);
    Instructor.forceCheck();
	}
	
}
