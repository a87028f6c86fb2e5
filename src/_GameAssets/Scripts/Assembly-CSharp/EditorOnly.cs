/*
 * Deletes its whole GameObject as soon as Start runs.
 */
using UnityEngine;

public class EditorOnly : MonoBehaviour {
	
	private void Start () {
		
		
		DestroyImmediate(gameObject);
		
	}
}
