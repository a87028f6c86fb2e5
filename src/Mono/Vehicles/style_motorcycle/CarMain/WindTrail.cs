using UnityEngine;

//A wind streak at a point of the car (VehicleManager.WindTrailPrefab); its trail grows with the car's speed.
public class WindTrail : CarTrail
{
    public static WindTrail addTo(Motorcycle_Controller inController, Transform inParent, Vector3 inOffset)
    {
        if (VehicleManager.self == null || VehicleManager.self.WindTrailPrefab == null || inParent == null)
        {
            return null;
        }

        WindTrail wt = spawn<WindTrail>(VehicleManager.self.WindTrailPrefab, inController, inParent);
        wt.transform.localPosition = inOffset;
        wt.transform.localEulerAngles = Vector3.zero;
        return wt;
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
