using UnityEngine;

//The flame of one exhaust (VehicleManager.BoostTrailPrefab), placed on the car's trail point; it shows while the car boosts.
public class BoostTrail : CarTrail
{
    public static BoostTrail addTo(Motorcycle_Controller inController, GameObject inPoint)
    {
        if (VehicleManager.self == null || VehicleManager.self.BoostTrailPrefab == null || inPoint == null)
        {
            return null;
        }

        BoostTrail bt = spawn<BoostTrail>(VehicleManager.self.BoostTrailPrefab, inController, inPoint.transform);
        bt.transform.localPosition = Vector3.zero;
        bt.transform.localEulerAngles = Vector3.zero;
        return bt;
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
