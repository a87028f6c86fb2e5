// Stand-in for the Imposter asset (draws a far object as a camera-facing billboard): it holds the settings the game gives it; nothing here draws.
using UnityEngine;

public class Imposter : MonoBehaviour
{
	public float maxDistance = 100f;
	public float angleTolerance = 10f;
	public float zOffset;
	public int maxTextureSize = 256;
	public bool dynamic;
}
