/*
 * Shows stunt results (jump, air, flips, drift, boost, glide, vandalism) as labels that slide in,
 * may flash a record notice, then slide out. Best values are kept in PlayerPrefs. Other code calls
 * registerStunt while a stunt runs and finishedJump when it ends; justText pushes free text into
 * label 0. Each UILabel in outputLabels is paired by index with a StatLabel that holds its
 * animation state. Update drives those states every frame and stacks shown labels below
 * targPosition. Update also plays a one-time intro of best values and shows or hides the panel
 * with the game's GUI state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SimpleBonusHandler : MonoBehaviour {

	/// <summary>
	/// IDs index both labels and outputLabels and form the PlayerPrefs key suffix. For example,
	/// ID_DRIFT uses startBit + 3.
	/// </summary>
	public const int ID_LENGTH = 0;
	public const int ID_AIR = 1;
	public const int ID_ROLL = 2;
	public const int ID_DRIFT = 3;
	public const int ID_BOOST = 4;
	public const int ID_GLIDE = 5;
	public const int ID_VANDAL = 6;

	
	public static SimpleBonusHandler Instance = null;
	
	public List<UILabel> outputLabels;
	
	public UILabel exitPosition;
	public UILabel startPosition;
	public UILabel targPosition;
	public UIPanel myPanel;
	public float ySpacing = 0.2f;
	
	/// <summary>
	/// Rebuilt every Update as the number of labels currently visible.
	/// </summary>
	public static int lastNumberOfActiveStunts;
	
		
	List<StatLabel> labels = new List<StatLabel>();
	
	bool initialised;
	
	const string startBit = "best_stunt_val_";
	/// <summary>
	/// Time.time when the intro wait began. 0 means the wait has not started.
	/// </summary>
	float startTime;
	bool didShowIntro;
	/// <summary>
	/// Update checks slidingIn first, then flashing, then slidingOut. blocking marks labels that
	/// take a slot in the stack in positionForLabel.
	/// </summary>
	class StatLabel {
		public bool blocking;
		public bool slidingIn;
		public bool displaying;
		public bool flashing;
		public bool slidingOut;
		
		public string text = "unset value";
		
		public Transform transform;
		/// <summary>
		/// Seconds left in the current state.
		/// </summary>
		public float timer;
		
		public float currentValue;
		
		/// <summary>
		/// World position captured in Start. Every slide-in restarts from here.
		/// </summary>
		public Vector3 originalPosition;
	}
	
	float inSpeed = 10;
	float outSpeed = 10;
	
	/// <summary>
	/// Default seconds a label stays before sliding out.
	/// </summary>
	float timeoutVal = 2;
	
	void Awake(){
		Instance = this;
		myPanel = GetComponent<UIPanel>();
	}
	
	void Start () {
		Instance = this;
		
		initialised = true;
		// The start and exit labels serve only as position markers.
		startPosition.gameObject.SetActive(false);
		exitPosition.gameObject.SetActive(false);
		
		for(int i = 0; i < outputLabels.Count; i++){
			outputLabels[i].gameObject.SetActive(false);
			StatLabel sl = new StatLabel();
			sl.transform = outputLabels[i].transform;
			labels.Add(sl);
			sl.originalPosition = sl.transform.position;
		}
		
	}
	
	bool clearedAnchors;
	
	void LateUpdate(){
		// Runs once, on the first LateUpdate, to detach each label's anchors so the positions
		// Update sets are not overridden by anchoring.
		if(!clearedAnchors){
			clearedAnchors = true;
			for(int i = 0; i < outputLabels.Count; i++){
				outputLabels[i].UpdateAnchors();
				outputLabels[i].SetAnchor((Transform)null);
				outputLabels[i].ResetAnchors();
				
				
			}
		}
	}
	
	/// <summary>
	/// Restarts a label from its original position, visible and blocking, for timeoutVal seconds.
	/// </summary>
	void doSlideIn(StatLabel inLabel){
		inLabel.transform.position = inLabel.originalPosition;
		
		inLabel.slidingIn = true;
		inLabel.displaying = true;
		inLabel.timer = timeoutVal;
		inLabel.blocking = true;
		inLabel.flashing = true;
		inLabel.slidingOut = false;
		inLabel.transform.gameObject.SetActive(true);
		
	}
	/// <summary>
	/// Shows the record flash for 4 s while keeping the label's stack slot.
	/// </summary>
	void doFlash(StatLabel inLabel){
		inLabel.slidingIn = false;
		inLabel.displaying = true;
		inLabel.timer = 4;
		inLabel.blocking = true;
		inLabel.slidingOut = false;
		inLabel.flashing = true;	
	}
	/// <summary>
	/// Releases the stack slot so labels below move up, then runs for 4 s before the label is
	/// switched off.
	/// </summary>
	void doSlideOut(StatLabel inLabel){
		inLabel.slidingIn = false;
		inLabel.displaying = true;
		inLabel.timer = 4;
		inLabel.blocking = false;
		inLabel.slidingOut = true;
		inLabel.flashing = false;
	
	}
	/// <summary>
	/// Hides the label and clears all of its state.
	/// </summary>
	void labelOff(StatLabel inLabel){
		inLabel.transform.gameObject.SetActive(false);
		inLabel.slidingIn = false;
		inLabel.displaying = false;
		inLabel.timer = 0;
		inLabel.blocking = false;
		inLabel.slidingOut = false;
		inLabel.flashing = false;
	}
	
	public static void justText(string inText){
		if(Instance != null){
		 	// Free text always goes to label 0 (ID_LENGTH) with a value of 0.
		 	Instance.registerStunt(0,0,false,inText);
		}
	}
	
	public void registerStunt(int labelID, float inValue, bool doingIntro = false, string inText = ""){
		
		// IDs past the end of the list are ignored.
		if(labelID >= labels.Count) return;
		
		// Nothing is registered while a load-in timer runs or the net evaluation is showing.
		if(Screen_Manager.loadInTimer > -1) return;
		if(Moo_NetEval.showing) return;
		
		StatLabel sl = labels[labelID];
		
		// A label already blocking stays in place and is only updated; otherwise it restarts its
		// slide-in. The flip count is zeroed only on such a restart, so flips during one showing
		// add up: three calls show x3.
		if(!sl.blocking && !Moo_NetEval.showing){
			if(labelID == ID_ROLL){
				sl.currentValue = 0;
				
			}
			doSlideIn(sl);	
		}
		
		// Flips ignore inValue and count up instead. They hold for 1.4 × timeoutVal, which is 2.8
		// s by default.
		if(labelID == ID_ROLL){
			MissionManager.notifyFlip();
			sl.currentValue++;
			
			
			sl.timer = timeoutVal * 1.4f;
		}else{
			sl.currentValue = inValue;
			sl.timer = timeoutVal;
		}
		
		// Intro labels hold for twice timeoutVal (4 s by default) and carry no current value.
		if(doingIntro){
			sl.timer = timeoutVal * 2f;
			sl.currentValue = 0;
		}
		
		
		
		
		// An empty inText builds the text from the ID. The intro shows stored bests; otherwise the
		// current value is shown, worded for flight when playerCar.canFly. Roll and vandal values
		// are whole numbers, and the rest use two decimals and "m".
		if(inText == string.Empty){
			if(doingIntro){
				if(labelID == ID_LENGTH){
					sl.text = "Best Jump: " + TT.blue(PlayerPrefs.GetFloat(startBit + ID_LENGTH,0).ToString("F2")) + "m";
				}
				if(labelID == ID_AIR){
					sl.text = "Best Air: " + TT.blue(PlayerPrefs.GetFloat(startBit + ID_AIR,0).ToString("F2")) + "m";
				}
				
				if(labelID == ID_ROLL){
					sl.text = "Most Flips: " + TT.blue(((int)PlayerPrefs.GetFloat(startBit + ID_ROLL,0)).ToString());
				}
				if(labelID == ID_DRIFT){
					sl.text = "Best Drift: " + TT.blue(PlayerPrefs.GetFloat(startBit + ID_DRIFT,0).ToString("F2")) + "m";
				}
				if(labelID == ID_BOOST){
					sl.text = "Best Boost: " + TT.blue(PlayerPrefs.GetFloat(startBit + ID_BOOST,0).ToString("F2")) + "m";
				}
				if(labelID == ID_GLIDE){
					sl.text = "Best Glide: " + TT.blue(PlayerPrefs.GetFloat(startBit + ID_GLIDE,0).ToString("F2")) + "m";
				}
				if(labelID == ID_VANDAL){
					sl.text = "Vandalism: " + TT.blue(((int)PlayerPrefs.GetFloat(startBit + ID_VANDAL,0)).ToString());
				}
			}else{
				if(Motorcycle_Controller.playerCar != null && Motorcycle_Controller.playerCar.canFly){
					if(labelID == ID_LENGTH){
						sl.text = "Flight: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_AIR){
						sl.text = "Altitude: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_ROLL){
						sl.text = "Roll: x" + TT.blue(((int)sl.currentValue).ToString());
					}
					if(labelID == ID_DRIFT){
						sl.text = "Drift: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_BOOST){
						sl.text = "Boost: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_GLIDE){
						sl.text = "Glide: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_VANDAL){
						sl.text = "Vandalism: x" + TT.blue(((int)sl.currentValue).ToString());
					}
				
				}else{
					if(labelID == ID_LENGTH){
						sl.text = "Jump: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_AIR){
						sl.text = "Big Air: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_ROLL){
						sl.text = "Flip: x" + TT.blue(((int)sl.currentValue).ToString());
					}
					if(labelID == ID_DRIFT){
						sl.text = "Drift: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_BOOST){
						sl.text = "Boost: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_GLIDE){
						sl.text = "Glide: " + TT.blue(sl.currentValue.ToString("F2")) + "m";
					}
					if(labelID == ID_VANDAL){
						sl.text = "Vandalism: x" + TT.blue(((int)sl.currentValue).ToString());
					}
				}
			}
		}else{
			sl.text = inText;	
		}
		
	}
	
	public void finishedJump(int labelID){
		
		// Ignored until Start has built the labels.
		if(initialised == false) return;
		
		if(labels == null || labels.Count <= labelID)return;
		
		
		float currentValue = labels[labelID].currentValue;
		
		// A missing best reads as 0, so any positive first value counts as a record.
		float compareValue = (PlayerPrefs.GetFloat(startBit + labelID,0));
		
		bool isNew = currentValue > compareValue;
		
		// Disable new stunt records in planes - too confusing for the player
		if(Motorcycle_Controller.playerCar != null && Motorcycle_Controller.playerCar.canFly){
			isNew = false;
		}

		
		
		if(isNew ){
			// A record flashes for 4 s and is saved immediately. Otherwise the timer is cut to 2 s
			// before the label moves on.
			doFlash(labels[labelID]);
			PlayerPrefs.SetFloat(startBit + labelID, currentValue);
			PlayerPrefs.Save();
		}else{
			labels[labelID].timer = 2;
		}
	}
	
	/// <summary>
	/// Each lower-indexed label that is blocking pushes this one down by ySpacing. With labels 0
	/// and 2 blocking, label 3 sits 2 × ySpacing below targPosition.
	/// </summary>
	public Vector3 positionForLabel(int inLabel){
		Vector3 baseVec = targPosition.transform.position;
		
		for(int i = 0; i < inLabel; i++){
			if(labels[i].blocking){
				baseVec += Vector3.up * - ySpacing;
			}
		}
		
		return baseVec;
	}
	
	void Update () {
		
		bool showingAnimatedGUI = StateManager.shouldShowAnimatedGUIElements;
		if(NetplayChatBox.showing) showingAnimatedGUI = false;

		// Panel alpha follows the GUI state and drops to 0 while the chat box is open. It is
		// written only when it changes.
		if(showingAnimatedGUI){
			if(myPanel.alpha != 1) myPanel.alpha = 1;
		}else{
			if(myPanel.alpha != 0) myPanel.alpha = 0;
		}

		
		lastNumberOfActiveStunts = 0;
		
		// A running load-in timer rearms the intro, so it can play again after each load. Scavenge
		// and race modes mark it done so it never plays there.
		if(Screen_Manager.loadInTimer > -1) didShowIntro = false;
		
		if((Game_Scavenge.active || Game_Race.active) ) didShowIntro = true;
		if(!didShowIntro && GameManager.Instance != null && StateManager.shouldThingsTick){
			if(startTime == 0) startTime = Time.time;
			// The intro waits 2 s from its first eligible frame and needs no mission intro,
			// mission or race. Flips are left out of it.
			if(!StateManager.doingMissionIntro && Time.time > startTime + 2f && Screen_Manager.loadInTimer <= -1 && MissionManager.currentMission == null && RaceManager.currentRace == null ){
				registerStunt(ID_LENGTH,0,true, string.Empty);
				registerStunt(ID_AIR,0,true, string.Empty);
				registerStunt(ID_DRIFT,0,true, string.Empty);
				registerStunt(ID_BOOST,0,true, string.Empty);
				registerStunt(ID_GLIDE,0,true, string.Empty);
				registerStunt(ID_VANDAL,0,true, string.Empty);
				didShowIntro = true;
			}
			
		}
		
		for(int i = 0; i < labels.Count; i++){
			StatLabel sl = labels[i];
			
			
			if(sl.displaying){
				// While any label is displaying, FrameTicker.fullUpdateFrames is held at 25.
				FrameTicker.fullUpdateFrames = 25;
			}
			
			// A label is shown only if it is displaying, the game is not paused or in the
			// tutorial, and the player is in game. Hidden labels keep animating and counting down.
			bool isActive = true;
			if(FrameTicker.doingPause){
				isActive = false;
			}
			if(FrameTicker.doingTutorial) isActive = false;
			if(!GameManager.playerInGame) isActive = false;
			if(!labels[i].displaying) isActive = false;
			if(isActive) lastNumberOfActiveStunts++;
			if(outputLabels[i].gameObject.activeSelf != isActive) outputLabels[i].gameObject.SetActive(isActive);
			if(sl.slidingIn){
				
				// Each frame, the label moves Time.deltaTime × inSpeed of the remaining distance
				// to its slot. At 60 fps that is about 0.16.
				sl.transform.position = Vector3.Lerp(sl.transform.position,positionForLabel(i),Time.deltaTime * inSpeed);
				
				sl.timer -= Time.deltaTime;
				
				if(sl.timer <= 0){
					doSlideOut(sl);	
				}else{
					// The label text is refreshed only while sliding in or flashing.
					outputLabels[i].text = sl.text;
				}
			}else if(sl.flashing){
				sl.transform.position = Vector3.Lerp(sl.transform.position,positionForLabel(i),Time.deltaTime * inSpeed);
				
				sl.timer -= Time.deltaTime;
				
				// timer % 1 switches every half second. A timer of 3.7 shows "New Record!" and 3.3
				// shows the stunt text.
				if(sl.timer % 1 > 0.5f){
					outputLabels[i].text = TT.blue("New Record!");
				}else{
					outputLabels[i].text = sl.text;
				}
				
				if(sl.timer <= 0){
					doSlideOut(sl);	
				}				
			}else if(sl.slidingOut){
				// Moves toward exitPosition for 4 s, after which labelOff hides the label.
				sl.transform.position = Vector3.Lerp(sl.transform.position,exitPosition.transform.position,Time.deltaTime * outSpeed);
				
				sl.timer -= Time.deltaTime;
				
				if(sl.timer <= 0){
					labelOff(sl);	
				}
			}
		}
		
	}
}
