/*
 * Static registry and lifecycle driver for missions. Each mission is initialised once, when it
 * registers. startMission makes a mission current, resets traffic and minimap markers, positions
 * the player vehicle and the end object, then shows the start screen and begins the mission.
 * MissionEnded reparents the end object, ends the mission, shows the evaluation and re-adds a
 * minimap marker for every registered mission. It then clears the current mission and plays
 * outcome sounds chosen by the singleton's flags. The notify methods forward gameplay events only
 * while a mission is current.
 */
using UnityEngine;
using System.Collections.Generic;


public class MissionManager : MonoBehaviour {

    public static MissionManager self;

    private static bool doneTodoColl = false;
    private static bool doneTodoMax = false;

	private static List<MissionHandler> missionList = new List<MissionHandler>();

    /// <summary>
    /// True only when a mission is current and its state is none of not-begun, ended or intro. The
    /// intro therefore does not count as mid-mission.
    /// </summary>
    public static bool midMission { get { return currentMission == null ? false : currentMission.currentState == MissionHandler.MissionState.state_not_begun ? false : currentMission.currentState == MissionHandler.MissionState.state_ended ? false : currentMission.currentState == MissionHandler.MissionState.state_intro ? false : true; } }

    public static int numCompleteMissions {
		get {
			if (!doneTodoColl) {
				doneTodoColl = true;
				Debug.LogError("//TODO: numcompletemissions");
			}
			return 0;
		}
	}

	public static int numMissions { 
		get {
			if (!doneTodoMax) {
				doneTodoMax = true;
				Debug.LogError("//TODO: numMissions");
			}
			return 0;
		}
	}

	public static void RegisterMission(MissionHandler inMission) {
		// A duplicate is logged and not initialised again, so init runs once per handler until
		// ClearMissions replaces the list.
		if (!missionList.Contains(inMission)) {
			missionList.Add(inMission);
			inMission.init ();
		} else {
			Debug.LogError("MissionManager::RegisterMission- Duplicate Mission "+inMission.gameObject.name);
		}
	}

	/// <summary>
	/// A start only clears markers. An end clears them and then adds one marker per registered
	/// mission. With both flags false, nothing happens.
	/// </summary>
	public static void UpdateMissions(bool missionStarted, bool missionEnded = false) {

		if (missionStarted) {
			if (MinimapManager.Instance != null) {
				MinimapManager.Instance.ClearAllMarkers();
			}
		}

		if (missionEnded) {
			if (MinimapManager.Instance != null) {
				MinimapManager.Instance.ClearAllMarkers();
			}
			foreach (MissionHandler mis in missionList) {
				mis.addMarker ();
			}
		}
	}

	public static void ClearMissions() {

		if (MinimapManager.Instance != null) {
			MinimapManager.Instance.ClearAllMarkers();
		}

		// Destroys each registered mission's GameObject. The list is then replaced with a new
		// empty one, so registration starts afresh.
		for (int loop = missionList.Count - 1; loop >= 0; loop--) {
			Destroy(missionList[loop].gameObject);
		}

		missionList = new List<MissionHandler>();
		currentMission = null;
	}

    public static MissionHandler currentMission = null;
    public static MissionHandler lastMission = null;

    private void Awake() {
		// Only the first instance becomes self and clears state. Static fields outlive scene
		// loads, so this drops any missions and current mission kept from before.
		if (self == null) {
			self = this;
			ClearMissions();
		}
	}

	public static void startMission(MissionHandler inMission, bool isRetry = false) {

		// yup, we're doing the level now...
		GameManager.levelWasSelected = true;

        CObjectManager.ResetTraffic ();

		currentMission = inMission;
		lastMission = currentMission;
		RaceManager.lastRace = null;

		UpdateMissions (true);

        RaceManager.setPlayerCharacter (VehicleManager.selectedVehicle);

		if (MinimapManager.Instance != null) {
			MinimapManager.Instance.ClearAllMarkers();
		}

        if (Instructor.self != null) {
            Instructor.self.hidePauseMenuStuff ();
		}

		if (PlayerGPSHandler.self != null) {
            PlayerGPSHandler.self.beginMission(inMission);
		}

        if (Motorcycle_Controller.playerCar != null) {
            // Gives the player a forward speed of 5 along its facing and stops any spin before the
            // mission starts.
            Motorcycle_Controller.playerCar.body.velocity = Motorcycle_Controller.playerCar.transform.forward * 5f;
            Motorcycle_Controller.playerCar.body.angularVelocity = Vector3.zero;
            Motorcycle_Controller.playerCar.nativeRestore(false);
        } else {
            Debug.Log ("MissionManager: Waiting for player car to spawn...");
        }

        // The first start caches the end object's pose. Later starts detach the end object and
        // restore that pose, because MissionEnded reparents it under the mission.
        if(!currentMission.hasCachedEndPoints && currentMission.endObject != null) {
            currentMission.hasCachedEndPoints = true;
            currentMission.cachedEndPos = currentMission.endObject.transform.position;
            currentMission.cachedEndEulers = currentMission.endObject.transform.eulerAngles;
        } else if(currentMission.endObject != null) {
            currentMission.endObject.transform.parent = null;
            currentMission.endObject.transform.position = currentMission.cachedEndPos;
            currentMission.endObject.transform.eulerAngles = currentMission.cachedEndEulers;
        }

        currentMission.setupChase(isRetry);

        Moo_MissionStart.show();
        // Indexing requires starts_friendly to hold at least two elements.
        CamSmoothFollow.doIntroOverride (currentMission.starts_friendly[1],currentMission.starts_friendly[0], 6f);
		currentMission.begin ();
	}

	public static void cancelMission() {
        if (currentMission != null) {
            MissionEnded (currentMission, true);
        }
    }

    public bool doTaxiSounds;
    public bool doPoliceSounds = true;

    public static void MissionEnded(MissionHandler inMission, bool wasCancelled = false) {
        Instructor.lastTotalScore = 0f;

        // This reads currentMission, not inMission, so the ending mission is expected to be the
        // current one.
        if(currentMission.endObject != null) {
            currentMission.endObject.transform.parent = currentMission.transform;
        }

        currentMission.end(wasCancelled);
        if(MissionStarter.self != null) {
            MissionStarter.self.hideGO();
        }

        Moo_Eval.show();
        if(PlayerGPSHandler.self != null) {
            PlayerGPSHandler.self.endMission(inMission);
        }

		// Markers are rebuilt before currentMission is cleared; from the next line on, midMission
		// reads false.
		UpdateMissions (false, true);

        currentMission = null;

        if (self != null) {
            // Each enabled flag plays its own clip, so a success or a cancellation may play both a
            // taxi clip and a police clip.
            if (!wasCancelled) {
                if (self.doTaxiSounds) {
                    SoundHandler.playClip (SoundHandler.Sounds.thanks);
                }
                if (self.doPoliceSounds) {
                    SoundHandler.playClip (SoundHandler.Sounds.police_thanks);
                }
            } else {
                if (self.doTaxiSounds) {
                    SoundHandler.playClip (SoundHandler.Sounds.toobad);
                }
                if (self.doPoliceSounds) {
                    SoundHandler.playClip (SoundHandler.Sounds.police_doitnow);
                }
            }
        }
	}

	// Interaction
	public static void notifyHello() {
		if (MissionManager.currentMission != null) {
			MissionManager.currentMission.notifyHello();
		}
	}
	
	public static void notifyFlip() {
		if (MissionManager.currentMission != null) {
			MissionManager.currentMission.notifyFlip();
		}
	}

    public static bool notifyHit(Motorcycle_Controller ownController, Collision inCollision){
		if (MissionManager.currentMission != null) {
			// The mission's verdict is returned; with no current mission the result is true.
			return MissionManager.currentMission.notifyHit(ownController, inCollision);
		}
        return true;
	}

    public static void notifyDamage() {
		if (MissionManager.currentMission != null) {
			MissionManager.currentMission.notifyDamage();
		}
	}

	public static void notifyBigJump() {
		if (MissionManager.currentMission != null) {
			MissionManager.currentMission.notifyBigJump();
		}
	}
}
