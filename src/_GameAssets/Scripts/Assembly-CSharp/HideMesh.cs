/*
 * At Start, disables any Light, removes the Renderer, and then removes this component; the Light
 * itself is kept.
 */
using UnityEngine;

public class HideMesh : MonoBehaviour {

	void Start () {
		if(GetComponent<Light>()){
			GetComponent<Light>().enabled = false;
		}
		if(GetComponent<Renderer>()){
			GetComponent<Renderer>().enabled = false;
		}
		DestroyImmediate(GetComponent<Renderer>());
		DestroyImmediate(this);
	}
}
