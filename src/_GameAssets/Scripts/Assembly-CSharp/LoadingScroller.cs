/*
 * Each frame, copies the progress of GameManager's current load operation onto the UISlider on
 * this GameObject, while both exist.
 */
using UnityEngine;

public class LoadingScroller : MonoBehaviour {
	UISlider slidey;
	void Start(){
		slidey = GetComponent<UISlider>();
	}
	
	void Update () {
		
		if(GameManager.Instance.loadOperation != null && slidey != null){
			slidey.value = GameManager.Instance.loadOperation.progress;
		}
		
		
	
	}
}
