/*
 * On the 25th FixedUpdate, removes the UIPanel on this GameObject and then removes itself.
 */
using UnityEngine;

public class DestroyPanel : MonoBehaviour {

	int fixedFrames;
	void FixedUpdate () {
		fixedFrames ++;
		if(fixedFrames == 25){
			DestroyImmediate(GetComponent<UIPanel>());
			
			DestroyImmediate(this);
		}
	}
}
