using UnityEngine;

//The netplay sync of a car. The owner writes its car's state each serialize tick: the rigidbody (position,
//rotation, velocity, angular velocity) with its ping, and its paint colour. The other players' copies read it:
//the rigidbody goes to NetplaySync, which lerps the body there; the colour is handed to the car's controller.
public class CarSync : NetplaySync
{
    [Header("Readonly")]
    public bool gotNetworkColor = false;
    public Color networkColor = Color.white;

    //the starting grid of a netplay race, behind the level's start: two abreast, by owner.
    public float gridSpacingSide = 4f;
    public float gridSpacingBack = 7f;

    private Motorcycle_Controller _controller;

    Motorcycle_Controller myController
    {
        get
        {
            if (_controller == null)
            {
                _controller = GetComponent<Motorcycle_Controller>();
            }
            return _controller;
        }
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        Motorcycle_Controller mc = myController;

        if (stream.isWriting)
        {
            stream.SendNext(mySexyBody.position);
            stream.SendNext(mySexyBody.rotation);
            stream.SendNext(mySexyBody.velocity);
            stream.SendNext(mySexyBody.angularVelocity);
            stream.SendNext(PhotonNetwork.GetPing());

            Color col = (mc.colourRenderer != null) ? mc.getColor() : Color.white;
            stream.SendNext(col.r);
            stream.SendNext(col.g);
            stream.SendNext(col.b);
        }
        else
        {
            Vector3 position = (Vector3)stream.ReceiveNext();
            Quaternion rotation = (Quaternion)stream.ReceiveNext();
            Vector3 velocity = (Vector3)stream.ReceiveNext();
            Vector3 angularVelocity = (Vector3)stream.ReceiveNext();
            int ping = (int)stream.ReceiveNext();
            updateRigidBodyValues(position, rotation, velocity, angularVelocity, ping);

            float red = (float)stream.ReceiveNext();
            float green = (float)stream.ReceiveNext();
            float blue = (float)stream.ReceiveNext();
            networkColor = new Color(red, green, blue);
            gotNetworkColor = true;
            mc.updateColour();      //a remote car's controller is disabled, so its colour is applied from here (once).
        }
    }

    //Puts the car, stopped, on its own slot of the starting grid (the level's start, as LevelManager.FreePlay finds it).
    public void applyStartPosition()
    {
        GameObject start = GameObject.Find(Screen_Manager.currentlyStunt ? "start_stunt" : "start_drift");

        Vector3 origin = myController.startPosition;
        Quaternion facing = transform.rotation;
        if (start != null)
        {
            origin = start.transform.position;
            facing = start.transform.rotation;
        }

        int slot = (photonView != null) ? System.Math.Max(photonView.ownerId - 1, 0) : 0;
        Vector3 gridOffset = new Vector3(((slot % 2 == 0) ? -0.5f : 0.5f) * gridSpacingSide, 0, -(slot / 2) * gridSpacingBack);

        transform.rotation = facing;
        transform.position = origin + facing * gridOffset;

        if (mySexyBody != null)
        {
            mySexyBody.velocity = Vector3.zero;
            mySexyBody.angularVelocity = Vector3.zero;
        }
    }
}
