using UnityEngine;

public class DestroyPanel : MonoBehaviour {

	int fc;
	void FixedUpdate () {
		fc ++;
		if(fc == 25){
			UIPanel panella = GetComponent<UIPanel>();
			
			DestroyImmediate(panella);
			
			DestroyImmediate(this);
		}
	}
}
