// Stand-in for Edy's Vehicle Physics VehicleVisuals: it holds the steering wheel that the game reads; the wheels and the steering wheel are left in place.
using UnityEngine;

namespace EVP
{
	public class VehicleVisuals : MonoBehaviour
	{
		public Transform steeringWheel;
	}
}
