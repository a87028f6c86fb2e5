/*
 * A camera that eases its rotation toward a target's centre of mass, or its position when it has
 * no rigidbody. When pos is set, the camera places itself positionY up from pos and positionZ
 * along its own new forward, so the defaults put it 2 units up and 10 units back.
 */
using UnityEngine;

public class CamSmoothLookAtFromPos : MonoBehaviour {

	public Transform 	pos;



	public Transform 	target;
	public float 		damping 		= 6;
	public float 		positionZ 		= -10f;
	public float 		positionY 		= 2f;


	void LateUpdate() {
		
		// Early out if we don't have a target
		if (!target)
		{
			return;
		}
		
		// Compute position of target
		Vector3 targetPos;
		if(target.GetComponent<Rigidbody>()) {
			targetPos = target.GetComponent<Rigidbody>().worldCenterOfMass;
		} else {
			targetPos = target.position;
		}
		// Compute rotation
		Quaternion lookat = Quaternion.LookRotation(targetPos - transform.position);
		// Smooth rotation
		transform.rotation = Quaternion.Slerp(transform.rotation, lookat, Time.deltaTime * damping);
		// Uses the forward just set by the slerp, so the position follows the rotation within the
		// same frame.
		if(pos) {
			transform.position = pos.transform.position + Vector3.up * positionY + transform.forward * positionZ;
		}
		
		
	}
	
	void Start () {
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}
}
