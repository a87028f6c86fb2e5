/*
 * Finds which racers in the current race lie inside a cone in front of an object and within a
 * distance band, and records the one closest to the cone's centre line in most_central_target.
 * Results go into one shared static list, which the next call or cleanup clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetLocator : MonoBehaviour
{
	static List<Motorcycle_Controller> _currentTargets = new List<Motorcycle_Controller>();

	public static Motorcycle_Controller most_central_target;

	public static void cleanup()
	{
		_currentTargets.Clear();
		most_central_target = null;
	}

	public static List<Motorcycle_Controller> checkConeOfInfluence( GameObject inObject, Vector3 inForward, float inDegrees, float inMinDistance = 0.0f, float inMaxDistance = 500.0f )
	{
		most_central_target = null;
		_currentTargets.Clear();
		// the race just ended: no racers left to aim at (an AI racer may still hold a weapon)
		if( RaceManager.currentRace == null ) return _currentTargets;

		Vector3 posA = inObject.transform.position;
		float maxDot = 0.0f;
		// A car passes when its dot with inForward exceeds cos(inDegrees), which is about 0.866
		// for 30°; this holds only if inForward has length 1.
		float linearSlope = Mathf.Cos( ( inDegrees ) * Mathf.Deg2Rad );

		foreach( Motorcycle_Controller car in RaceManager.currentRace.spawnedCars )
		{
			Vector3 posB = car.transform.position;
			Vector3 dirAB = posB - posA;
			Vector3 dirTargetA = dirAB.normalized;
			float posSqrDist = dirAB.sqrMagnitude;

			float dot = Vector3.Dot( inForward, dirTargetA );

			if( dot > linearSlope && posSqrDist > ( inMinDistance*inMinDistance ) && posSqrDist < ( inMaxDistance*inMaxDistance ))
			{
				if( dot > maxDot )
				{
					most_central_target = car;
					maxDot = dot;
				}
				_currentTargets.Add( car );
			}
		}
		return _currentTargets;
	}
}
