/*
 * Keeps the most recently awakened instance in the static self.
 */
using UnityEngine;

public class GarageCamera : MonoBehaviour 
{
	public static GarageCamera self;
	
	void Awake()
	{
		self = this;
	}
}
