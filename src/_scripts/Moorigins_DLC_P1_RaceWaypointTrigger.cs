/*
 * Data holder for a trigger's index, name and cached transform; no behaviour.
 */
using UnityEngine;

public class RaceWaypointTrigger : MonoBehaviour
{
	public int myIndex;
	public string myName = "unset";

	[HideInInspector]
	public Transform _transform;
}
