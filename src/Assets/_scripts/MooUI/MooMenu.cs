/*
 * A base class for pop-up menus that scale in and out through four states, and that tell every
 * registered MooBase under them about each state change. Update moves the popping states on by
 * watching the transform scale, which a Tweenie animates. It then calls the subclass hooks
 * safePoppingUp and safeUpdate, and FixedUpdate calls safeFixedUpdate only while the menu is up.
 * popUp and popDown start the transitions, didPopUp and didPopDown finish them, and the ad banner
 * is shown or hidden to match the menu's flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MooMenu : MonoBehaviour {
	public static bool doAnimation = true;

	public enum stateType {state_down, popping_up, state_up, popping_down};
	public stateType _state = stateType.state_down;

	public stateType state {
		get {
			return _state;
		}
		// Every assignment notifies, even one that sets the same state again. popping_down always
		// passes false to the listeners.
		set {
			_state = value;
			foreach (MooBase a in notifyComponents) {
				if (a!= null) {
					switch(_state){
					case stateType.state_up:
						a.parentPoppedUp();
						break;
					case stateType.state_down:
						a.parentPoppedDown();
						break;
					case stateType.popping_up:
						a.parentPoppingUp();
						break;
					case stateType.popping_down:
						a.parentPoppingDown(false);
						break;
					}
				}
			}
		}
	}
	public void refreshSubComponents() {
		foreach (MooBase a in notifyComponents) {
			if (a != null)
				a.parentRequestedRefresh();
		}
	}
	public string lastOpenedBy = "";
	protected GameObject clickGuard;
	IAS_Handler adHolder;
	/// <summary>
	/// A menu whose flag was never set deactivates itself on its first Update, so only menus
	/// flagged through set_popped_by_manager stay shown.
	/// </summary>
	bool popped_up_by_menu_manager = false;
	public void set_popped_by_manager() {
		popped_up_by_menu_manager = true;
	}
	public void Start() {
		checkSubComponents();
		safeStart();
	}

	List<MooBase> notifyComponents = new List<MooBase>();
	public void registerSubComponent(MooBase inBase) {
		// A component already in the list is ignored, so it is notified once per state change.
		if (notifyComponents.Contains(inBase)) {
		} else {
			notifyComponents.Add(inBase);
		}
	}

	public void populateSubComponents(Transform inTransform) {
		// Depth first over the whole hierarchy below inTransform, including inTransform itself,
		// with duplicates skipped.
		foreach (MooBase aMB in inTransform.GetComponents<MooBase>()) {
			if (notifyComponents.Contains(aMB))
				continue;
			notifyComponents.Add(aMB);
		}
		foreach (Transform aTransform in inTransform) {
			populateSubComponents(aTransform);
		}
	}

	void checkSubComponents() {
		// Only direct children are scanned. Any child with an IAS_Handler becomes the ad holder,
		// whatever its name, and the last matching child wins.
		foreach (Transform aTranform in base.gameObject.transform) {
			if (aTranform.name.ToLower() == "clickguard") {
				clickGuard = aTranform.gameObject;
			// Without animation the click guard is shown at x scale 2 at once. With animation it
			// starts at 0 and popUp tweens it in.
			if (doAnimation)
				clickGuard.transform.localScale = new Vector3(0,1,1);
			else
				clickGuard.transform.localScale = new Vector3(2,1,1);
			}			
				
			if(aTranform.name.ToLower() == "adholder" || aTranform.GetComponent<IAS_Handler>()) {
				adHolder = aTranform.gameObject.GetComponent<IAS_Handler>();
			}
			
			if(aTranform.name.ToLower() == "ias_advert" || aTranform.GetComponent<IAS_Handler>()) {
				adHolder = aTranform.gameObject.GetComponent<IAS_Handler>();
			}
		}
		populateSubComponents(base.transform);
	}

	public virtual void safeStart() {
		Debug.Log("Unhandled safeStart() on " + this);	
	}

	public bool topBanner = true;
	public bool bottomBanner = false;
	public bool hideHUD = false;
	public bool canShowAndHideAdMob = true;
	public bool disableAnimation;
	public bool isOverlay;

	public virtual void buttonPressed(string inString) {
		Debug.Log("Unhandled buttonpress() on " + this + " (" + inString + ")");	
	}
	public bool hideOthers = true;

	Tweenie lastTweenie = null;

	void clearTweenie() {
		if (lastTweenie != null) {
			Destroy(lastTweenie.gameObject);
		}
	}

	float scaleSpeed = 8f;

	/// <summary>
	/// Any earlier tween is destroyed first, so only one scale tween runs at a time. When
	/// doAnimation is off, nothing is scaled here.
	/// </summary>
	public void tweenMe(float start, float end) {
		clearTweenie();
		if (doAnimation) {
			lastTweenie = Tweenie.makeTweenie();
			lastTweenie.tween(start,end,scaleCallback,false,scaleSpeed);
		} else {
		}
	}

	public void scaleCallback(float inScale){
		transform.localScale = new Vector3(inScale,inScale,1);
	}

	void callback_clickguard(float inVal){
		if (clickGuard) {
			clickGuard.transform.localScale = new Vector3(inVal,1,1);
		}
	}

	public void Update() {
		if (!popped_up_by_menu_manager) {
			gameObject.SetActive(false);
		}
		// Popping up ends once both scales pass 0.99. They are snapped to 1, the state becomes up,
		// and then didPopUp runs.
		if (state == stateType.popping_up) {
			float xScale = getScale().x;
			float yScale = getScale().y;
			if(xScale> 0.99f)
				xScale = 1f;
			if(yScale> 0.99f)
				yScale = 1f;
			setScale(xScale,yScale);
			if (xScale == 1 && yScale == 1) {
				state = stateType.state_up;
				didPopUp();
			}
		}
		if (state == stateType.popping_down) {
			// With animation disabled, closing finishes on the first Update after popDown, without
			// waiting on the scale.
			if (disableAnimation) {
				state = stateType.state_down;
				MooManager.menu_did_close(this);
				didPopDown();
			} else {
				float xScale = getScale().x;
				float yScale = getScale().y;
				if(xScale < 0.01f)
					xScale = 0f;
				if(yScale < 0.01f)
					yScale = 0f;
				setScale(xScale,yScale);
				if (Mathf.Approximately(xScale,0) && Mathf.Approximately( yScale,0)) {
					state = stateType.state_down;
					MooManager.menu_did_close(this);
					didPopDown();
				}
			}
		}

		// These checks follow the transitions above, so a menu that reached the up state this
		// frame already gets safeUpdate this frame.
		if (state == stateType.popping_up) {
			safePoppingUp();
		}
		if (state == stateType.state_up) {
			safeUpdate();
		}
	} 

	public virtual void safePoppingUp() {
	}

	public virtual void safeUpdate() {
		Debug.Log("unhandled safeupdate " + this.name);
	}

	void FixedUpdate() {
		if (state == stateType.state_up) {
			safeFixedUpdate();
		}
	}
	public virtual void safeFixedUpdate() {
	}

	public void setScale(float inX, float inY) {
		transform.localScale = new Vector3(inX,inY,1);
	}
	public Vector2 getScale() {
		return new Vector2(transform.localScale.x,transform.localScale.y);	
	}

	public virtual void didPopUp() {
		clearTweenie();
	}

	/// <summary>
	/// Deactivating the object stops Update and FixedUpdate until the next popUp.
	/// </summary>
	public virtual void didPopDown(bool forced=false) {
		gameObject.SetActive(false);
		clearTweenie();

	}

	public virtual void popUp(){
        // A call while the menu is up or popping up does nothing.
        if (state == stateType.popping_down || state == stateType.state_down)
        {
            checkSubComponents();
            if (clickGuard)
            {
                if (doAnimation)
                {
                    clickGuard.transform.localScale = new Vector3(0, 1, 1);
                    Tweenie.makeTweenie().tween(0, 1, callback_clickguard, true, 4, "clickguard:" + gameObject.name);
                }
                else
                {
                    clickGuard.transform.localScale = new Vector3(2, 1, 1);
                }
            }
			updateAdMob();

            // The state is set to down before popping up, so listeners get parentPoppedDown and
            // then parentPoppingUp.
            state = stateType.state_down;
            clearTweenie();
            if (disableAnimation)
            {
                setScale(1, 1);
            }
            else
            {
                setScale(0, 0);
            }
            state = stateType.popping_up;
            gameObject.SetActive(true);
            if (disableAnimation)
            {
            }
            else
            {
                tweenMe(0, 1);
            }
            FrameTicker.fullUpdateFrames = 100;
        }

	}
    public void updateAdMob(bool upState=true)
    {
        // The top banner takes precedence over the bottom one, and with neither set the advert is
        // hidden. Closing always hides it, whatever canShowAndHideAdMob says.
        if(upState)
        { 
            if (canShowAndHideAdMob)
            {
                if (topBanner)
                {
                    AdHandler.loadSmartBanner(true, true);
                }
                else if (bottomBanner)
                {
                    AdHandler.loadSmartBanner(false, true);
                }
                else
                {
					AdHandler.hideAdvert(false,false);
                }
            }
        }
        else
		{
			
			AdHandler.hideAdvert(false,false);
        }
    }
	public virtual void popDown(bool forced=false){
		updateAdMob(false);
		// The shrink tween starts only from the up or popping-up states.
		if (state == stateType.popping_up || state == stateType.state_up) {
			clearTweenie();
			state = stateType.popping_down;
			tweenMe(1,0);
		}
		// A forced close skips the animation and calls didPopDown directly, without telling
		// MooManager that the menu closed.
		if (forced) {
			state = stateType.state_down;
			didPopDown(forced);
		}
	}


}
