/*
 * Creates one trail object for one wheel, copies the wheel's position onto it every LateUpdate,
 * and destroys the trail once its car or its wheel is gone.
 */
using UnityEngine;

//A skidmark behind one wheel (VehicleManager.WheelTrailPrefab): it follows the wheel, and its trail's
//length and alpha follow the car's skidValue.
public class WheelTrail : CarTrail
{
    public Transform wheel;

    public static WheelTrail addTo(Motorcycle_Controller inController, Transform inWheel)
    {
        if (VehicleManager.self == null || VehicleManager.self.WheelTrailPrefab == null || inWheel == null)
        {
            return null;
        }

        // Parented to the car rather than to the wheel, and LateUpdate copies only the wheel's
        // position, never its rotation.
        WheelTrail wt = spawn<WheelTrail>(VehicleManager.self.WheelTrailPrefab, inController, inController.transform);
        wt.transform.position = inWheel.position;
        wt.wheel = inWheel;
        return wt;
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
            // fullTime is read from the prefab's trail in Start. A skid of 0.5 halves the trail,
            // and a skid of 0 gives it no length, with alpha 0 as well.
            trail.time = fullTime * skid;
            // Renderer.material gives this renderer its own copy of the material, so the alpha
            // change touches only this trail.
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
