using UnityEngine;

//A wind streak at a point of the car (VehicleManager.WindTrailPrefab); its trail grows with the car's speed.
public class WindTrail : MonoBehaviour
{
    public Motorcycle_Controller myController;

    private TrailRenderer trail;
    private float fullTime;

    public static WindTrail addTo(Motorcycle_Controller inController, Transform inParent, Vector3 inOffset)
    {
        if (VehicleManager.self == null || VehicleManager.self.WindTrailPrefab == null || inParent == null)
        {
            return null;
        }

        GameObject go = Instantiate(VehicleManager.self.WindTrailPrefab);
        go.transform.parent = inParent;
        go.transform.localPosition = inOffset;
        go.transform.localEulerAngles = Vector3.zero;

        WindTrail wt = go.GetComponent<WindTrail>();
        if (wt == null)
        {
            wt = go.AddComponent<WindTrail>();
        }
        wt.myController = inController;
        return wt;
    }

    void Start()
    {
        trail = GetComponentInChildren<TrailRenderer>();
        if (trail != null)
        {
            fullTime = trail.time;
        }
    }

    void LateUpdate()
    {
        if (myController == null)
        {
            Destroy(gameObject);
            return;
        }

        if (trail != null)
        {
            trail.time = fullTime * myController.speedPercentClampedAbs;
        }
    }
}
