// Stand-in for EasyRoads3D v3's road components: road segments and crossings that the races find and cull by their Renderer; only what the game calls.
using UnityEngine;

namespace EasyRoads3Dv3
{
	public class ERModularRoad : MonoBehaviour { }
	public class ERCrossings : MonoBehaviour { }
}
