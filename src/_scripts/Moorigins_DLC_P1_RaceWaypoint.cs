/*
 * In Start it hides its renderer, registers with myParent, which must already be set, and appends
 * a random number to its name so that waypoints sharing a name end up distinct.
 */
using UnityEngine;

public class RaceWaypoint : MonoBehaviour
{
	public int m_Index;

	public WaypointLocation m_Location = WaypointLocation.loc_center;
	public enum WaypointLocation
	{
		loc_left,
		loc_center,
		loc_right,
		loc_either,
	}
	public bool m_isClaimed;
	public RaceHandler myParent;
	void Start()
	{
		if( GetComponent<Renderer>() )
		{
			GetComponent<Renderer>().enabled = false;
		}
		myParent.RegisterWaypoint( this );

		name += Random.value.ToString();
	}
}
