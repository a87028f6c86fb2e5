/*
 * Pairs a collider with a flag marking the player's vehicle; cleanup drops the collider but keeps
 * the flag.
 */
using UnityEngine;

public class CollisionPacket
{
    public Collider worldCollider;
    public bool isPlayerVehicle;

    public CollisionPacket(Collider inCollider, bool inPlayerVehicle = false)
    {
        worldCollider = inCollider;
        isPlayerVehicle = inPlayerVehicle;
    }
    public void cleanup()
    {
        worldCollider = null;
    }
}
