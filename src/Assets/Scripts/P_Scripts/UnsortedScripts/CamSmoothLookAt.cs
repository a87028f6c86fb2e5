/*
 * A free camera that the player moves with the Sideways, Upwards and Forwards axes while it turns
 * smoothly toward a target and zooms with the scroll wheel. m_Pos holds the requested position,
 * and the transform eases toward it each LateUpdate. OnEnable re-reads that position and the zoom
 * from the current view, and OnDisable restores the field of view read in Start.
 */
using UnityEngine;


public class CamSmoothLookAt : MonoBehaviour
{

	public Transform 	target;
    private Vector3 m_Pos;
    private float m_fov;
    private float m_savedFov;

    private Camera m_Camera;
	public float damping = 6;

    public float minFov = 10f;
    public float maxFov = 60f;
    public float fovSensitivity = 20f;
    public float fovDamping = 4f;

    public float moveSpeed = 2f;
    public float moveDamping = 5f;

	void Start()
	{
        m_Pos = this.transform.position;
        m_Camera = GetComponent<Camera>();
        if (m_Camera)
        {
            m_fov = m_Camera.fieldOfView;
            m_savedFov = m_Camera.fieldOfView;
        }
        
        if(GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}
    void OnEnable()
    {
        m_Pos = this.transform.position;
        if (m_Camera)
        {
            m_fov = m_Camera.fieldOfView;
        }
    }

    void OnDisable()
    {
        if(m_Camera)
            m_Camera.fieldOfView = m_savedFov;
    }


    void LateUpdate()
    {

        // Early out if we don't have a target
        if (!target)
        {
            return;
        }

        // Compute position of target
        Vector3 targetPos;
        if(target.GetComponent<Rigidbody>())
        {
            targetPos = target.GetComponent<Rigidbody>().worldCenterOfMass;
        }
        else
        {
            targetPos = target.position;
        }

        // Requested moves are in units per second: with moveSpeed 2, holding an axis for half a
        // second shifts m_Pos by 1. Forward moves are flattened to the horizontal plane, so
        // looking down does not sink the camera.
        float distance = moveSpeed * Time.deltaTime;

        //A
        m_Pos += Input.GetAxis("Sideways") * transform.right * distance;

        //W
        m_Pos += Input.GetAxis("Upwards") * transform.up * distance;

        //F,B
        m_Pos += Input.GetAxis("Forwards") * new Vector3(transform.forward.x, 0.0f, transform.forward.z).normalized * distance;

        this.transform.position = Vector3.Lerp(this.transform.position, m_Pos, moveDamping * Time.deltaTime);

        Quaternion lookat = Quaternion.LookRotation(targetPos - this.transform.position);
        // Smooth rotation

        this.transform.rotation = Quaternion.Slerp(this.transform.rotation, lookat, Time.deltaTime * damping);

        if (m_Camera)
        {
            // A scroll value of 0.1 at sensitivity 20 lowers the target field of view by 2
            // degrees, kept within minFov..maxFov.
            m_fov -= Input.GetAxis("Mouse ScrollWheel") * fovSensitivity;

            m_fov = Mathf.Clamp (m_fov, minFov, maxFov);

            m_Camera.fieldOfView = Mathf.Lerp(m_Camera.fieldOfView, m_fov, fovDamping * Time.deltaTime);
        }



    }
}
