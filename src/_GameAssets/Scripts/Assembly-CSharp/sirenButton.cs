/*
 * Shows the UISprite button only while a policeSirens instance exists, and toggles the sirens when
 * the button is pressed down.
 */
using UnityEngine;

public class sirenButton : MonoBehaviour {
	
	UISprite spritey;
	void Awake(){
		spritey = GetComponent<UISprite>();
	}
	
	void LateUpdate(){
		float targetAlpha = (policeSirens.Instance != null)? 1 : 0;
		// Alpha is written only when it changes, not every frame.
		if(spritey.alpha != targetAlpha) spritey.alpha = targetAlpha;
	}
	
	void OnPress (bool state){
		
		// Only the press-down event (state true) toggles the sirens; the release does nothing.
		if(state && policeSirens.Instance != null){
			policeSirens.Instance.ToggleSirens();
		}
		
	}
}
