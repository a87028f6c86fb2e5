using UnityEngine;

/// <summary>
/// Only logs an error on start; it has no other behaviour.
/// </summary>
public class AdvertPlease : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Debug.LogError("TODO: deprecate AdvertPlease");
	}
	

}
