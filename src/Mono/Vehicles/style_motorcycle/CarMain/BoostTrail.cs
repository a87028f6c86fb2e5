using UnityEngine;

//The flame of one exhaust (VehicleManager.BoostTrailPrefab), placed on the car's trail point; it shows while the car boosts.
public class BoostTrail : MonoBehaviour
{
    public Motorcycle_Controller myController;

    private TrailRenderer trail;

    public static BoostTrail addTo(Motorcycle_Controller inController, GameObject inPoint)
    {
        if (VehicleManager.self == null || VehicleManager.self.BoostTrailPrefab == null || inPoint == null)
        {
            return null;
        }

        GameObject go = Instantiate(VehicleManager.self.BoostTrailPrefab);
        go.transform.parent = inPoint.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;

        BoostTrail bt = go.GetComponent<BoostTrail>();
        if (bt == null)
        {
            bt = go.AddComponent<BoostTrail>();
        }
        bt.myController = inController;
        return bt;
    }

    void Start()
    {
        trail = GetComponentInChildren<TrailRenderer>();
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
            trail.enabled = myController.boosting;
        }
    }
}
