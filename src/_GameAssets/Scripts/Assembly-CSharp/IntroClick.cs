/*
 * Only writes an error entry to the log when Start runs.
 */
using UnityEngine;

public class IntroClick : MonoBehaviour
{
	void Start(){
			Debug.LogError("TODO: get rid of introclick");
	}
}
