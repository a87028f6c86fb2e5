using UnityEngine;

//Added to the player's EVP car by Motorcycle_Controller (getSubParts) beside the LeechManager tuning; nothing reads it.
public class SuspensionLeech : MonoBehaviour
{
}
