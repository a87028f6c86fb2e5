using UnityEngine;

public class EditorPlayOnly : MonoBehaviour {

	
	private void Start () {
		
		
		if(Application.platform != RuntimePlatform.WindowsEditor){
			DestroyImmediate(gameObject);
		}
		
	}
}
