/*
 * Each frame, optionally moves this object onto positionTarget, then turns it toward
 * rotationTarget: fully when isAxle is set, or only about its local x axis when isBeam is set.
 */
using UnityEngine;

public class TruckAxle : MonoBehaviour
{
    public bool isAxle = true;
    public bool isBeam;
    public bool usePositionTarget = true;

    public Transform positionTarget;
    public Transform rotationTarget;

    private Vector3 upRotation = Vector3.up;
    private void Update()
    {
        if (usePositionTarget)
        {
            transform.position = positionTarget.transform.position;
        }

        if (isAxle)
        {
            transform.LookAt(rotationTarget.transform, upRotation);
        }
        if (isBeam)
        {
            Vector3 lastAngles = transform.localEulerAngles;

            transform.LookAt(rotationTarget.transform, upRotation);
            // Restores the local y and z angles captured before LookAt, so only the x angle
            // follows the target.
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, lastAngles.y, lastAngles.z);
        }
    }
}
