using UnityEngine;
using System.Collections.Generic;

// Holds the traffic routes and puts the traffic cars on them.
// Each group is a loop: the children of waypointGroups[g], in order.
public class SimpleTrafficSpawner : MonoBehaviour
{
	public static SimpleTrafficSpawner self;

	public bool debugModeAll = false;// shows every grid section (CObjectManager.shouldDebugEverything) and every car's path (AIHandler.doDebug)

	public Transform[] waypointGroups = new Transform[0];
	public GameObject[] trafficPrefabs = new GameObject[0];
	public int carsPerGroup = 2;

	void Awake() {
		self = this;
	}

	void Start() {
		if(trafficPrefabs.Length == 0) {return;}
		for(int g = 0; g < waypointGroups.Length; g ++) {
			int count = waypointGroups[g].childCount;
			if(count == 0) {continue;}
			// spread the cars evenly round the loop, each heading for the waypoint after its own
			for(int c = 0; c < carsPerGroup; c ++) {
				// Integer spread: 2 cars on 5 waypoints start at 0 and 2.
				int start = c * count / carsPerGroup;
				Vector3 pos = posForWaypoint(g, start);
				Vector3 next = posForWaypoint(g, start + 1);
				GameObject car = (GameObject)Instantiate(trafficPrefabs[Random.Range(0, trafficPrefabs.Length)], pos, Quaternion.identity);
				// With one waypoint the next point is the car's own, so the turn is skipped.
				if(count > 1) {car.transform.LookAt(new Vector3(next.x, pos.y, next.z));}
				AIHandler handler = car.GetComponent<AIHandler>();
				if(handler != null) {
					handler.currentGroup = g;
					handler.initialWaypoint = start + 1;
					handler.currentWaypoint = start + 1;
					if(debugModeAll) {handler.doDebug();}
				}
			}
		}
	}

	// the routes loop, so the index runs on without end
	public static Vector3 posForWaypoint(int inGroup, int inIndex) {
		// No spawner or a bad group gives Vector3.zero; an empty group gives its own position.
		if(self == null || inGroup < 0 || inGroup >= self.waypointGroups.Length) {return Vector3.zero;}
		Transform group = self.waypointGroups[inGroup];
		if(group.childCount == 0) {return group.position;}
		// C# % keeps the sign, so -1 over 5 gives -1, corrected below to 4.
		int index = inIndex % group.childCount;
		if(index < 0) {index += group.childCount;}
		return group.GetChild(index).position;
	}

	// one of the inCount waypoints nearest to inPosition, of any group
	public static Vector3 GetRandomWaypoint(Vector3 inPosition, int inCount) {
		List<Vector3> points = new List<Vector3>();
		if(self != null) {
			foreach(Transform group in self.waypointGroups) {
				foreach(Transform point in group) {
					points.Add(point.position);
				}
			}
		}
		if(points.Count == 0) {return inPosition;}
		// Sorted nearest first by squared distance; an inCount of 0 or 1 gives the nearest, and
		// one above the total picks from all.
		points.Sort((a, b) => (a - inPosition).sqrMagnitude.CompareTo((b - inPosition).sqrMagnitude));
		return points[Random.Range(0, Mathf.Min(inCount, points.Count))];
	}
}
