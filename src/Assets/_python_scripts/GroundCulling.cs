using UnityEngine;

// marks a ground piece whose Renderer RaceHandler.setTriggers turns off when far from the race's course
public class GroundCulling : MonoBehaviour {
}
