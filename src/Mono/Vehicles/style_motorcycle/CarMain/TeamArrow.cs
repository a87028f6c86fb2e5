using UnityEngine;

//The arrow over a car of a team; Motorcycle_Controller shows and hides it (setInitialArrowConditions).
public class TeamArrow : MonoBehaviour
{
}
