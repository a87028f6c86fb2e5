using UnityEngine;

public class RacePickupManager : MonoBehaviour {

}
