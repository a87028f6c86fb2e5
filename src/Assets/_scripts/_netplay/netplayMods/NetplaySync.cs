using UnityEngine;

/// <summary>
/// Smooths the rigidbody of an object owned by another client toward the state from its last
/// received packet. Objects this client owns are never moved here.
/// </summary>
public abstract class NetplaySync : Photon.MonoBehaviour
{
    // ------------------------------------
    // inspector properties

    public bool smoothingOnUpdate;
    public bool smoothingOnFixedUpdate;
    public float positionSmoothingFactor = 0.1f;
    public float rotationSmoothingFactor = 1.0f;
    public float pingMultiplier = 0.04f;

    // ------------------------------------
    // member variables

    Vector3 lastKnownPosition = Vector3.zero;
    Quaternion lastKnownRotation = Quaternion.identity;
    Vector3 lastKnownVelocity = Vector3.zero;
    Vector3 lastKnownAngularVelocity = Vector3.zero;
    int lastKnownPing;

    protected NetplaySync()
    {
    }

    private float lastPacketTime = -1;
    private float lastKnownPositionFactor = 0.1f;
    private float calculatedPositionFactor = (1 - 0.1f);

    public bool useRigidBodyPosition = true;
    public bool useMixedPositionSource = true;

    bool syncActualPositionFlag;
    bool consumedLastPacket;

    bool enableSyncActualPosition;

    public bool useTestTransform;

    public virtual void Awake()
    {
        if (PhotonNetwork.connected)
        {
            if (NetplayManager.Instance)
            {
                if (NetplayManager.Instance.obnoxiousDebug)
                {
                    Debug.Log("Object (Awake): " + gameObject.name + " isMine is not ready yet...");
                }
            }
        }
    }

    public virtual void Start()
    {
        if (PhotonNetwork.connected)
        {
            // This suffix is the local player's ID on every client, not the ID of the object's
            // owner.
            gameObject.name += "_" + PhotonNetwork.player.ID.ToString();

            if (NetplayManager.Instance)
            {
                if (NetplayManager.Instance.obnoxiousDebug)
                {
                    if (photonView.isMine)
                    {
                        Debug.Log("Remote Object (OnStart): " + gameObject.name);
                    }
                    else
                    {
                        Debug.Log("Local Object (OnStart): " + gameObject.name);
                    }
                }
            }

            // If both smoothing flags are set, lerpRigidBody runs in both Update and FixedUpdate.
            if (smoothingOnUpdate)
            {
                if (mySexyBody != null)
                {
                    // store just for consistency
                    lastKnownPosition = mySexyBody.position;
                    lastKnownRotation = mySexyBody.rotation;
                    lastKnownVelocity = mySexyBody.velocity;
                    lastKnownAngularVelocity = mySexyBody.angularVelocity;
                }
                else
                {
                    Debug.LogError("The following object has no rigidbody to smoothly lerp:");
                    Debug.LogError(gameObject);
                }
            }
        }
    }

    public virtual void Update()
    {
        if (!NetplayManager.onlineMode) { return; }

        if (!photonView.isMine)
        {
            if (smoothingOnUpdate)
            {
                lerpRigidBody();
            }
        }
    }

    public virtual void FixedUpdate()
    {
        if (!NetplayManager.onlineMode) { return; }

        if (!photonView.isMine)
        {
            if (smoothingOnFixedUpdate)
            {
                lerpRigidBody();
            }
        }
    }

    public Rigidbody _mySexyBody;

    public Rigidbody mySexyBody
    {
        get
        {
            if (_mySexyBody == null)
            {
                _mySexyBody = GetComponent<Rigidbody>();
            }
            return _mySexyBody;
        }
    }

    void lerpRigidBody()
    {
        // this function only evaluates when we DO NOT have control of the car!
        if (lastPacketTime == -1)
        {
            return;
        }

        // calculate ping in seconds
        float pingSeconds = (lastKnownPing + PhotonNetwork.GetPing());
        pingSeconds *= 0.001f;
        pingSeconds *= pingMultiplier;

        // is this a race or scavenger match?
        bool flag_raceOrScavMatch = (Game_Race.active || Game_Scavenge.active);

        // if so, check the server mode
        if (flag_raceOrScavMatch)
        {
            // An exact snap to the packet state happens only during a race or scavenger countdown.
            // It happens at most once per packet.
            if (NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_COUNTDOWN)
            {
                enableSyncActualPosition = true;
            }
            else
            {
                enableSyncActualPosition = false;
            }
        }
        else
        {
            enableSyncActualPosition = false;
        }

        // sync the rigidbody as soon as we can
        if (syncActualPositionFlag)
        {
            if (enableSyncActualPosition)
            {
                mySexyBody.MovePosition(lastKnownPosition);
                mySexyBody.MoveRotation(lastKnownRotation);
                mySexyBody.velocity = lastKnownVelocity;
                mySexyBody.angularVelocity = lastKnownAngularVelocity;
                syncActualPositionFlag = false;
            }
        }

        // time since the last packet arrived
        float calculatedTime = Time.time - lastPacketTime;
        // The age of the packet is clamped to between 0.001 and 5 seconds.
        if (calculatedTime < 0.001) { calculatedTime = 0.001f; } // preventing some really odd error values that probably shouldn't ever happen
        if (calculatedTime > 5) { calculatedTime = 5; } // preventing some really odd error values that probably shouldn't ever happen
        Vector3 calculatedPosition = lastKnownPosition;
        Vector3 calculatedVelocity = lastKnownVelocity;

        // if we're using the actual rigidbody position, we're going to use that as our calculated position
        // and only if we haven't consumed the last packet
        if (useRigidBodyPosition && !consumedLastPacket)
        {
            // The extrapolation starts from where the body already is, instead of from the packet
            // position.
            calculatedPosition = mySexyBody.position;
            calculatedVelocity = mySexyBody.velocity;
        }

        // distance travelled since the last packet
        Vector3 pingDistance = (calculatedVelocity) * calculatedTime;

        // error checking code
        if (pingDistance.sqrMagnitude > 1000000)
        {
            pingDistance = Vector3.zero;
        }

        // add to it!
        Vector3 targetPosition = calculatedPosition + pingDistance;

        if (!consumedLastPacket)
        {
            // lerp between targetposition which is calculated with lastknownpos
            targetPosition += lastKnownPosition;
            calculatedVelocity += lastKnownVelocity;
            targetPosition *= 0.5f;
        }

        // we move a proportion of our distance between the calculated position
        //  and the target position, per second, as governed by our position smoothing factor
        Vector3 testPosition = calculatedPosition;
        // Each frame covers deltaTime * factor of the gap. At 60 fps with a factor of 0.1, that is
        // about 0.17% per frame.
        testPosition += (targetPosition - testPosition) * Time.deltaTime * positionSmoothingFactor;

        // blow away weirdness where it'll try to travel whatever speed it calculates to get from our calculated position to the true position
        if ((targetPosition - testPosition).sqrMagnitude > 100)
        {
            testPosition = lastKnownPosition;
        }

        // just a constant lerping between the model's rotation and the rigidbody rotation
        Quaternion testRotation = Quaternion.Lerp(mySexyBody.rotation, lastKnownRotation, Time.deltaTime * rotationSmoothingFactor);

        // error checking
        if (
        !float.IsNaN(testPosition.x) &&
        !float.IsNaN(testPosition.y) &&
        !float.IsNaN(testPosition.z) &&
        !float.IsNaN(lastKnownVelocity.x) &&
        !float.IsNaN(lastKnownVelocity.y) &&
        !float.IsNaN(lastKnownVelocity.z) &&
        !float.IsNaN(lastKnownAngularVelocity.x) &&
        !float.IsNaN(lastKnownAngularVelocity.y) &&
        !float.IsNaN(lastKnownAngularVelocity.z) &&
        !float.IsNaN(testRotation.x) &&
        !float.IsNaN(testRotation.y) &&
        !float.IsNaN(testRotation.z) &&
        !float.IsNaN(testRotation.w))
        {
            // and actually moving the rigidbody to, say, the equivalent of where it was umpteen milliseconds ago
            mySexyBody.MovePosition(testPosition);

            // and rotating the rigidbody to update its rotation
            mySexyBody.MoveRotation(testRotation);

            // this'll be them, y'know, actually sliding around
            mySexyBody.velocity = lastKnownVelocity;
            mySexyBody.angularVelocity = lastKnownAngularVelocity;
        }
        else
        {
            Debug.Log("ERRORING!");
        }
    }
    
    /// <summary>
    /// This overload leaves the packet time and snap flag alone, so it does not by itself start or
    /// refresh smoothing.
    /// </summary>
    public void updateRigidBodyValues(Vector3 newPosition, Quaternion newRotation, Vector3 newVelocity, Vector3 newAngularVelocity)
    {
        // set our "last known" pos, vel, etc
        lastKnownPosition = newPosition;
        lastKnownRotation = newRotation;
        lastKnownVelocity = newVelocity;
        lastKnownAngularVelocity = newAngularVelocity;
    }

    public void updateRigidBodyValues(Vector3 newPosition, Quaternion newRotation, Vector3 newVelocity, Vector3 newAngularVelocity, int newPing)
    {
        // sends over pings as well, which resets the timer
        updateRigidBodyValues(newPosition, newRotation, newVelocity, newAngularVelocity);
        lastKnownPing = newPing;
        // Each packet allows one countdown snap and resets the age used for extrapolation.
        syncActualPositionFlag = true;
        lastPacketTime = Time.time;
        consumedLastPacket = false;
    }
}
