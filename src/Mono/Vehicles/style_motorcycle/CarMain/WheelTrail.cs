using UnityEngine;

//A skidmark behind one wheel (VehicleManager.WheelTrailPrefab): it follows the wheel, and its trail's
//length and alpha follow the car's skidValue.
public class WheelTrail : MonoBehaviour
{
    public Motorcycle_Controller myController;
    public Transform wheel;

    private TrailRenderer trail;
    private float fullTime;

    public static WheelTrail addTo(Motorcycle_Controller inController, Transform inWheel)
    {
        if (VehicleManager.self == null || VehicleManager.self.WheelTrailPrefab == null || inWheel == null)
        {
            return null;
        }

        GameObject go = Instantiate(VehicleManager.self.WheelTrailPrefab);
        go.transform.parent = inController.transform;
        go.transform.position = inWheel.position;

        WheelTrail wt = go.GetComponent<WheelTrail>();
        if (wt == null)
        {
            wt = go.AddComponent<WheelTrail>();
        }
        wt.myController = inController;
        wt.wheel = inWheel;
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
        if (myController == null || wheel == null)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = wheel.position;

        if (trail != null)
        {
            float skid = Mathf.Clamp01(myController.skidValue);
            trail.time = fullTime * skid;
            Material mat = trail.material;
            if (mat != null)
            {
                Color col = mat.color;
                col.a = skid;
                mat.color = col;
            }
        }
    }
}
