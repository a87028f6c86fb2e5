/*
 * Holds the vehicle lists and unlock rules, and spawns and configures cars. isVehicleUnlocked and
 * vehicleUnlockString branch on the same unlock types: one checks whether the rule is met, the
 * other builds the progress text. spawnAndEnableCar creates a car, over the network when online in
 * a room and locally otherwise, then sets role flags on its controller. It then calls
 * configureVehicleStartup to switch on the components for player, AI or remote control. self is
 * set on Awake; until then the static queries return false or a message.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleManager : MonoBehaviour 
{
	public GameObject CarHudPrefab;
	public GameObject WheelTrailPrefab;
	public GameObject BoostTrailPrefab;
	public GameObject WindTrailPrefab;
	public GameObject cameraPointsPrefab;
	public GameObject marker4Prefab;
	public GameObject marker5Prefab;

	public bool isNetworkVehicle = false;
	public bool isConvertible = false;
	public bool isAI = false;
	public bool isBike = false;
	public bool isInTeam = false;
	public bool isPlayerTeam = false;



	public List<Motorcycle_Controller> availableVehicles = new List<Motorcycle_Controller>();
	public List<Motorcycle_Controller> opponentVehicles = new List<Motorcycle_Controller>();
	
	public static VehicleManager self = null;	

	void Awake()
	{
		self = this;
	}

	/// <summary>
	/// Static and never reset, so the out-of-range error is logged once per run.
	/// </summary>
	static bool queryWarning = false;

	public static bool isVehicleUnlocked(int inCar)
	{
		// Screenshot mode treats every vehicle as unlocked.
		if(ClearSettings.inScreenieMode) return true;
		if(self == null) return false;

		// An index at or past the end of the list counts as unlocked, not locked.
		if(inCar >= self.availableVehicles.Count)
		{ 
			if(!queryWarning) 
			{
				queryWarning = true;
				Debug.LogError("Querying Vehicle with out of bounds ID");
			}
			return true;
		}

		return isVehicleUnlocked(self.availableVehicles[inCar]);		
	}

	/// <summary>
	/// inVal only matters for unlock types outside the four handled by the overload below.
	/// </summary>
	public static bool isVehicleUnlocked(int inCar, int inVal)
	{
		if(self == null) return false;
		return isVehicleUnlocked(self.availableVehicles[inCar],inVal);		
	}

	public static bool isVehicleUnlocked(Motorcycle_Controller inController, int inVal=-1)
	{
		// Any unlock type other than ALWAYS, DISTANCE, COLLECTABLES or CHEEVIES falls through to
		// comparing inVal with distanceUnlockValue. With the default inVal of -1 and a
		// distanceUnlockValue of 0, that gives false.
		int compareVal = inVal;
		if(inController == null) return false;
		if(inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.ALWAYS) return true;

		if (inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.DISTANCE)
		{
            float cheevieDistance = CheevieManager.stat_distance;
            // Both values are in the same units, and vehicleUnlockString divides both by 1000 for
            // km. A stat_distance of 4200 against 5000 is locked and shows as 4.2/5.
            return (cheevieDistance >= inController.distanceUnlockValue);
		}
		else if (inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.COLLECTABLES)
		{
            return (CollectableManager.getCollCache((int)inController.collectableUnlockType) >= inController.nosUnlockValue);
		}
		else if(inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.CHEEVIES)
		{
			return CheevieManager.isCheevieUnlocked(inController.cheevieUnlockType);
		}

		return (compareVal >= inController.distanceUnlockValue);
	}

	public static string vehicleUnlockString(int inCar)
	{
		if(self == null) return "Vehicle Manager Not Loaded";

		return vehicleUnlockString(self.availableVehicles[inCar]);

	}

	public static string vehicleUnlockString(Motorcycle_Controller inController)
	{
		if(inController == null) return "Vehicle identification error.";
		if(inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.ALWAYS) return "This one's a freebie!";
		
		if (inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.DISTANCE)
		{
			float curVal =(CheevieManager.stat_distance/1000.0f);
			int unVal = inController.distanceUnlockValue;
			string colorFlag = TT.blue(curVal.ToString("#.##"));
			// The "#.##" format writes zero as an empty string, so zero is spelled out. Other
			// values show up to two decimals with no trailing zeros, such as 4.2.
			if(curVal == 0) colorFlag = TT.blue("0.00");
			// Integer division truncates, so 5500 shows as 5.
			string unlockFlag = TT.blue(""+unVal/1000);
            return "Drive " + unlockFlag + "km to unlock! (" + colorFlag + "/" + unlockFlag + ")";
		}
		else if (inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.COLLECTABLES)
		{
			int unVal = inController.nosUnlockValue;
			string unlockFlag = TT.blue("" + unVal);
			string curVal = TT.blue(""+CollectableManager.getCollCache((int)inController.collectableUnlockType));
			if(CollectableManager.getCollCache((int)inController.collectableUnlockType) == 0) curVal = TT.blue("0");
			return "Collect " + unlockFlag + TT.yellow(" ") + CollectableManager.nameForCollectableType(inController.collectableUnlockType) + " to unlock. (" + curVal + "/" + unlockFlag + ")";            
		}
		else if(inController.myUnlockType == Motorcycle_Controller.UNLOCKTYPE.CHEEVIES)
		{
			return "Achievement: " + TT.yellow(CheevieManager.nameForCheevie(inController.cheevieUnlockType));
		}

		
		
		// Reached for unlock types outside the four handled above.
		return "No such vehicle";
	}
	
	/// <summary>
	/// Stored in PlayerPrefs under cached_vehicle_id, defaulting to 0. Setting it also informs
	/// RaceManager when that is initialised, and saves at once.
	/// </summary>
	public static int selectedVehicle
	{
		get 
		{
			return PlayerPrefs.GetInt("cached_vehicle_id",0);
		}
		set 
		{
			if(RaceManager.initialised) 
			{
				RaceManager.setPlayerCharacter(value);
			}
			PlayerPrefs.SetInt("cached_vehicle_id",value);
			Debug.Log("selvehicle");
			PlayerPrefs.Save();
		}
	}



	public static GameObject lastCar = null;


    public static GameObject spawnAndEnableCar(Motorcycle_Controller inController, bool doEnableGameObject,bool isAI,bool isInTeam,bool isPlayerTeam, bool isRemoteNetworkVehicle, int vehicleID)
    {
        return spawnAndEnableCar(inController.gameObject, doEnableGameObject, isAI, isInTeam, isPlayerTeam, isRemoteNetworkVehicle, vehicleID);
    }

    public static GameObject spawnAndEnableCar(GameObject go,bool doEnableGameObject,bool isAI,bool isInTeam,bool isPlayerTeam, bool isRemoteNetworkVehicle, int vehicleID)
    {
        GameObject car;

        // Photon instantiates by prefab name, so only go.name is passed there, placed at the
        // origin. Offline, go is cloned directly.
        if (NetplayManager.onlineAndInRoom && !NetplayManager.holdingForGarage)
        {
            car = PhotonNetwork.Instantiate(go.name, Vector3.zero, Quaternion.identity, 0);
        }
        else
        {
            car = GameObject.Instantiate(go);
        }

        lastCar = car;
        // ObjectHide is disabled and then removed from the new car.
        ObjectHide tObjHide = car.GetComponent<ObjectHide>();
        if (tObjHide != null) tObjHide.enabled = false;
        if (tObjHide != null) DestroyImmediate(tObjHide);


        // These flags must be set before configureVehicleStartup, which reads them.
        Motorcycle_Controller mc = car.GetComponent<Motorcycle_Controller>();
        mc.isAI = isAI;
        mc.isInTeam = isInTeam;
        mc.isPlayerTeam = isPlayerTeam;
        mc.remoteNetworkVehicle = isRemoteNetworkVehicle;
        mc.spawnedByVehicleManager = true;
        mc.vehicleID = vehicleID;
        configureVehicleStartup(mc);

        // Activation comes after configuration, so passing false for doEnableGameObject leaves a
        // fully configured but inactive car.
        car.gameObject.SetActive(doEnableGameObject);
        return car;
    }
	
	public static void configureVehicleStartup(Motorcycle_Controller inController)
	{
		if(inController == null)
		{
			return;
		}

		// Example: an AI car outside a team gets playerInput false, isAI true and allowLOD true,
		// so nothing is logged. An offline player car gets playerInput true and is logged.
		bool playerInput = ((!inController.isAI) && (!inController.remoteNetworkVehicle));
		bool isAI = inController.isAI;
		bool allowDamage = ((!inController.isAI) || inController.isInTeam || inController.isBike);
		bool allowLOD = (inController.isAI && (!inController.isInTeam));
		bool localNetworkFeatures = (NetplayManager.onlineMode);
		bool remoteNetworkFeatures = (NetplayManager.onlineMode &&inController.remoteNetworkVehicle);


		if(!allowLOD) Debug.Log(	"Created Car: " + 
			"PlayerInput=" 			+ playerInput + " " +
			"isAI=" 				+ isAI + " " +
			"allowDamage=" 			+ allowDamage + " " +
			"allowLOD=" 			+ allowLOD + " " +
			"localNetworkFeatures=" + localNetworkFeatures + " " +
			"remoteNetworkFeatures=" 		+ remoteNetworkFeatures);
		
		//for remote networking, most stuff is disabled.
		inController.GetComponent<Motorcycle_Controller>().enabled = !remoteNetworkFeatures;
		
		
		//enable basic player car control
		inController.GetComponent<CarMain>().enabled = playerInput;
		// The AI handler and nav agent are on exactly when the controller is AI.
		inController.GetComponent<AIHandler>().enabled = isAI;
		inController.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = isAI;
		
		//NOT USED
		inController.GetComponent<AIGPSHandler>().enabled = false;
		// CVehicle is disabled, and updateFromSwitch is set on it.
		inController.GetComponent<CVehicle>().enabled = false;
		inController.GetComponent<CVehicle>().updateFromSwitch = true;
		
		
		
		//Networking synchronisation for both local and remote networking
		if(localNetworkFeatures || remoteNetworkFeatures)
		{
			// This block and the next both run whenever onlineMode is on, because
			// remoteNetworkFeatures implies localNetworkFeatures.
			inController.makeNetworkVehicle();
		}
		
		if(localNetworkFeatures || remoteNetworkFeatures)
		{
			inController.GetComponent<CarSync>().enabled = localNetworkFeatures || remoteNetworkFeatures;
		}
		
		if(!NetplayManager.onlineMode)
		{
			// Offline, and only if screenshot mode has never been used, a non-AI car's
			// VehicleDamage is enabled unless the car is a bike.
			if(!ClearSettings.hasBeenInScreenieMode)
			{
				//EVP is a garbage library so needs wrestling into submission
				if(!isAI) inController.GetComponent<EVP.VehicleDamage>().enabled = !(inController.isBike);
			}
		}
		
		// Later checks win, so a team car is tagged OT even if it is AI or remote, and the name
		// becomes car_OT_ followed by the old name.
		string roleTag = "PL";
		if(inController.isAI) roleTag = "AI";
		if(inController.remoteNetworkVehicle) roleTag = "OL";
		if(inController.isInTeam) roleTag = "OT";
		
		inController.name = "car_"+roleTag+"_" + inController.name;
	}





}
