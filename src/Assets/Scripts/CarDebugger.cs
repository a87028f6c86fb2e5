using UnityEngine;

public class CarDebugger : MonoBehaviour {

    public GameObject objEnabled;
    public GameObject objSub;

    /// <summary>
    /// Needs a CVehicle on the same object.
    /// </summary>
    CVehicle myCar;
    
    // Use this for initialization
    void Start () {
        myCar = GetComponent<CVehicle>();

    }
    
    // Update is called once per frame
    void Update () {
        // Mirrors the two vehicle flags onto the indicator objects every frame.
        objEnabled.SetActive(myCar.currentlyEnabled);
        objSub.SetActive(myCar.highQualitySubState);
    }
}
