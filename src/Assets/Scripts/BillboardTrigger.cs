/*
 * When a collider enters, hides this renderer for 8 seconds, makes puffs at the player's vehicle
 * and plays the optional clip. FixedUpdate makes the renderer visible again.
 */
using UnityEngine;

public class BillboardTrigger : MonoBehaviour {

    public AudioSource myClip;
    /// <summary>
    /// -1 means no restore is pending.
    /// </summary>
    float returnTime = -1;

    void OnTriggerEnter(Collider coll)
    {
        returnTime = Time.time + 8f;
        if (Motorcycle_Controller.playerCar != null)
        {
            Puff.makeManyPuffs(Motorcycle_Controller.playerCar.transform.position);
        }

        if (myClip != null)
        {
            myClip.Play();
        }
        GetComponent<Renderer>().enabled = false;
    }

    void FixedUpdate()
    {
        if (returnTime > -1 && Time.time > returnTime)
        {
            returnTime = -1;
            GetComponent<Renderer>().enabled = true;
        }
    }


	
}
