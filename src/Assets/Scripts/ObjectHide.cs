using UnityEngine;

// Sits on the vehicle templates that the scene keeps for VehicleManager: a template hides itself
// (turns its GameObject off) when it starts. The spawners take it off their copies before it can
// (VehicleManager.spawnAndEnableCar, Moo_Purchase's preview car).
public class ObjectHide : MonoBehaviour {

	void Start() {
		gameObject.SetActive(false);
	}
}
