/*
 * Deletes its GameObject at Start unless the game is running inside the editor.
 */
using UnityEngine;

public class EditorPlayOnly : MonoBehaviour {

	
	private void Start () {
		
		
		if(!Application.isEditor){
			DestroyImmediate(gameObject);
		}
		
	}
}
