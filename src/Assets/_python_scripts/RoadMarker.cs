using UnityEngine;

// marks a road marking whose Renderer RaceHandler.setTriggers turns off when far from the race's course
public class RoadMarker : MonoBehaviour {
}
