using UnityEngine;
using UnityEngine.AI;

// The player's GPS trail during a mission: a line along the NavMesh path from the player car to the mission's end object.
// AIGPSHandler does the same for the AI cars.
public class PlayerGPSHandler : MonoBehaviour
{
	public static PlayerGPSHandler self;

	public LineRenderer GPSTrail;

	MissionHandler _mission;
	NavMeshPath _path;
	/// <summary>
	/// Trail points sit 10 units above the path corners.
	/// </summary>
	Vector3 GPSHeightAdjustment = new Vector3(0, 10, 0);

	void Awake() {
		self = this;
		_path = new NavMeshPath();
		if(GPSTrail == null) {GPSTrail = GetComponent<LineRenderer>();}
		if(GPSTrail == null) {GPSTrail = gameObject.AddComponent<LineRenderer>();}
		GPSTrail.enabled = false;
	}

	public void beginMission(MissionHandler inMission) {
		_mission = inMission;
		GPSTrail.positionCount = 0;
		GPSTrail.enabled = true;
	}

	public void endMission(MissionHandler inMission) {
		_mission = null;
		GPSTrail.positionCount = 0;
		GPSTrail.enabled = false;
	}

	void Update() {
		if(!StateManager.shouldThingsTick) {return;}
		// With no mission, end object or player car, the trail keeps whatever points it had.
		if(_mission == null || _mission.endObject == null || Motorcycle_Controller.playerCar == null) {return;}

		if(MinimapManager.Instance != null) {
			// Line width follows the minimap zoom level.
			GPSTrail.startWidth = MinimapManager.Instance.ZoomLevel;
			GPSTrail.endWidth = MinimapManager.Instance.ZoomLevel;
		}

		// If no path is found, the previous trail stays as it was.
		if(!NavMesh.CalculatePath(Motorcycle_Controller.playerCar.transform.position, _mission.endObject.transform.position, NavMesh.AllAreas, _path)) {return;}
		Vector3[] corners = _path.corners;
		GPSTrail.positionCount = corners.Length;
		for(int i = 0; i < corners.Length; i ++) {
			GPSTrail.SetPosition(i, corners[i] + GPSHeightAdjustment);
		}
	}
}
