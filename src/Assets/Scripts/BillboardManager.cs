using UnityEngine;

public class BillboardManager : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // Billboarder's static update runs once per frame through this component.
        Billboarder.StaticUpdate();
	}
}
