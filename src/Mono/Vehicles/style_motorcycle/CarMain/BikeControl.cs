using UnityEngine;

//The drive of a motorbike that has no EVP VehicleController. Motorcycle_Controller.setValues feeds it the
//AI_* inputs (for the player as for the AI); bikePower is its drive force, as EVP's maxDriveForce is a car's.
//An automatic gearbox: gear 0 is reverse, 1..5 forward by speed.
public class BikeControl : MonoBehaviour
{
    [System.Serializable]
    public class ConnectWheel
    {
        public Transform wheelFront;
        public Transform wheelBack;
    }

    [System.Serializable]
    public class BikeWheels
    {
        public ConnectWheel wheels = new ConnectWheel();
    }

    [System.Serializable]
    public class BikeSetting
    {
        public float bikePower = 1200f;
    }

    public BikeWheels bikeWheels = new BikeWheels();
    public BikeSetting bikeSetting = new BikeSetting();

    [Header("Input (set by Motorcycle_Controller)")]
    public float AI_ACCEL = 0;
    public float AI_STEER = 0;
    public float AI_BRAKE = 0;
    public float AI_HANDBRAKE = 0;

    [Header("Readonly")]
    public int currentGear = 1;
    public float skidValue = 0;     //0..1, how hard the tyres slide.

    private const int gears = 5;
    private const float topSpeed = 30f;
    private const float reverseSpeed = 8f;
    private const float maxSteerAngle = 30f;
    private const float brakeDeceleration = 9f;

    private Rigidbody body;

    public bool isForwardDown
    {
        get
        {
            return AI_ACCEL > 0;
        }
    }

    void FixedUpdate()
    {
        if (body == null)
        {
            body = GetComponent<Rigidbody>();
        }
        if (body == null || body.isKinematic)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;
        Vector3 fwd = transform.forward;
        Vector3 right = transform.right;
        Vector3 up = transform.up;
        float speed = Vector3.Dot(body.velocity, fwd);
        float accel = Mathf.Clamp(AI_ACCEL, -1, 1);
        float brake = Mathf.Clamp01(AI_BRAKE);
        float handbrake = Mathf.Clamp01(AI_HANDBRAKE);

        //gearbox: back when reversing from (nearly) still, forward again on the throttle.
        if (currentGear == 0)
        {
            if (accel > 0 && speed > -0.5f)
            {
                currentGear = 1;
            }
        }
        else if (accel < 0 && speed < 0.5f)
        {
            currentGear = 0;
        }
        else
        {
            currentGear = Mathf.Clamp(1 + (int)(speed / topSpeed * gears), 1, gears);
        }

        if (!isGrounded())
        {
            skidValue = 0;
            return;
        }

        //drive: reverse gear drives backwards, a forward gear forwards; the throttle the other way brakes.
        float drive = 0;
        if (currentGear == 0 && accel < 0)
        {
            drive = accel * Mathf.Clamp01(1 + speed / reverseSpeed);
        }
        else if (currentGear > 0 && accel > 0)
        {
            drive = accel * Mathf.Clamp01(1 - speed / topSpeed);
        }
        else
        {
            brake = System.Math.Max(brake, Mathf.Abs(accel));
        }
        body.AddForce(fwd * drive * bikeSetting.bikePower);

        float stop = Mathf.Min(System.Math.Max(brake, handbrake * 0.5f) * brakeDeceleration * dt, Mathf.Abs(speed));
        if (stop > 0)
        {
            body.AddForce(fwd * -Mathf.Sign(speed) * stop, ForceMode.VelocityChange);
        }

        //tyres hold the bike against sliding sideways; the handbrake locks the back one and lets it slide.
        float grip = Physics.gravity.magnitude * (1 - 0.5f * handbrake);
        float lateral = Vector3.Dot(body.velocity, right);
        float hold = grip * dt;
        body.AddForce(right * -Mathf.Clamp(lateral, -hold, hold), ForceMode.VelocityChange);
        skidValue = Mathf.Clamp01((Mathf.Abs(lateral) - 1f) / 5f);

        //steer: turn towards speed * tan(angle) / wheelbase.
        float steerAngle = Mathf.Clamp(AI_STEER, -1, 1) * maxSteerAngle;
        float yawRate = speed * (float)System.Math.Tan(steerAngle * Mathf.Deg2Rad) / wheelbase();
        float yaw = Vector3.Dot(body.angularVelocity, up);
        float pull = 2f * grip / wheelbase() * dt;
        body.angularVelocity += up * Mathf.Clamp(yawRate - yaw, -pull, pull);
    }

    //grounded when a wheel collider touches ground (or when the bike has none).
    bool isGrounded()
    {
        WheelCollider[] colliders = GetComponentsInChildren<WheelCollider>();
        if (colliders.Length == 0)
        {
            return true;
        }
        foreach (WheelCollider wc in colliders)
        {
            if (wc.isGrounded)
            {
                return true;
            }
        }
        return false;
    }

    float wheelbase()
    {
        if (bikeWheels.wheels.wheelFront != null && bikeWheels.wheels.wheelBack != null)
        {
            float length = (bikeWheels.wheels.wheelFront.position - bikeWheels.wheels.wheelBack.position).magnitude;
            if (length > 0.1f)
            {
                return length;
            }
        }
        return 1.5f;
    }
}
