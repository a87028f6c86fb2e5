/*
 * Drives one touch HUD element whose role is picked by curButton. Start adds each instance to a
 * static list, and refresh walks that list, releasing every button through changeState(false) and
 * running its Update directly. Update keeps each element current every frame: gamepad input for
 * large backward and NOS buttons, visibility by control mode, and speed, health and debug
 * readouts. OnPress turns a press or release into a CarMain key or screen action through
 * changeState, then mirrors it to the linked double_notify button.
 */
using System.Collections.Generic;
using UnityEngine;

public class mobileHUD_handler : MonoBehaviour
{
    /// <summary>
    /// A value with no case in Update or changeState does nothing there, so the display-only values
    /// (speedometer, healthbar, debugBar, debugLarge) ignore presses.
    /// </summary>
    public enum hudButtons
    {
        forward = 0,
        backward,
        left,
        right,
        handbrake,

        handbrake_tilt,
        flipCar,
        camera,
        speedometer,
        exit,        
        healthbar,
        debugBar,
        debugLarge,
        changecontrols,
        nos,
        restoreCarPosition,
    };
    public hudButtons curButton;

    /// <summary>
    /// Read only by the backward and nos cases of Update, which then also take gamepad buttons from
    /// joysticks 1 to 4.
    /// </summary>
    public bool largeButton = false;
    /// <summary>
    /// Read only by the exit button, which then sets Moo_Purchase.autoLoadNetplay before calling
    /// Screen_Manager's exit.
    /// </summary>
    public bool setLobbyFlag = false;

    private UISprite mySprite;


    private static mobileHUD_handler currentInstance = null;
    public static List<mobileHUD_handler> currentList;
    public static bool pendingRestore = false;

    private UILabel myUILabel;

    /// <summary>
    /// Set by the flip button on presses and releases; a press less than five seconds after it
    /// counts as a second press.
    /// </summary>
    public float lastClickTime;

    public mobileHUD_handler double_notify;
    /// <summary>
    /// Checked on the receiving side: mirrored input is accepted only while the player car's
    /// speedPercentClamped is above 0.1.
    /// </summary>
    public bool doubleNotifyRequiresSpeed;

    public static void refresh()
    {
        if (currentList != null)
        {
            if (currentList.Count > 0)
            {
                // Walks from the end so that RemoveAt does not shift entries not yet visited.
                for (int c = currentList.Count-1; c >= 0;c--)
                {
                    // Unity's equality check reports a destroyed component as null, which is how
                    // stale entries are found.
                    if (currentList[c] == null)
                    {
                        currentList.RemoveAt(c);
                    }
                    else
                    {
                        // Releases through changeState rather than OnPress, so linked buttons are
                        // not notified. Update is called directly because Unity skips it on an
                        // inactive object, which lets a hidden steering or handbrake button
                        // reappear here.
                        currentList[c].changeState(false);
                        currentList[c].Update();
                    }
                }
            }
        }
    }
    void Start()
    {
        
        if (currentList == null)
        {
            currentList = new List<mobileHUD_handler>();
        }
        currentList.Add(this);
        
        pendingRestore = false;

    }

    // Update is called once per frame
    void Update()
    {
        bool showButton = false;

        // While this flag is set, every driving button (forward, backward, left, right, handbrake,
        // nos) is released each frame through OnPress, so linked buttons are released too.
        if (GameManager.resetAllButtons)
        {
            if ((curButton == hudButtons.forward) || (curButton == hudButtons.backward) || (curButton == hudButtons.right) || (curButton == hudButtons.left) || (curButton == hudButtons.handbrake) || (curButton == hudButtons.nos))
            {
                OnPress(false);
            }
        }
        switch (curButton)
        {
			case mobileHUD_handler.hudButtons.backward:
				// Button 0 on any of the first four joysticks holds the backward key until key up.
				if(largeButton)
				{
					if ((Input.GetKeyDown("joystick 1 button 0"))||((Input.GetKeyDown("joystick 2 button 0"))||((Input.GetKeyDown("joystick 3 button 0"))||((Input.GetKeyDown("joystick 4 button 0")))))){
						if (CarMain.Instance) {
							CarMain.Instance.setKey("backward",true,true);
						}
					}
					if ((Input.GetKeyUp("joystick 1 button 0"))||((Input.GetKeyUp("joystick 2 button 0"))||((Input.GetKeyUp("joystick 3 button 0"))||((Input.GetKeyUp("joystick 4 button 0")))))){
						if (CarMain.Instance) {
							CarMain.Instance.setKey("backward",false,false);
						}
					}
				}
				break;
				
			case mobileHUD_handler.hudButtons.nos:
				if(largeButton)
				{
                    if ((Input.GetKeyDown("joystick 1 button 1")) || ((Input.GetKeyDown("joystick 2 button 1")) || ((Input.GetKeyDown("joystick 3 button 1")) || ((Input.GetKeyDown("joystick 4 button 1"))))))
                    {
						if (CarMain.Instance) {
							CarMain.Instance.setKey("NOS",true,true);
						}
					}
                    if ((Input.GetKeyDown("joystick 1 button 2")) || ((Input.GetKeyDown("joystick 2 button 2")) || ((Input.GetKeyDown("joystick 3 button 2")) || ((Input.GetKeyDown("joystick 4 button 2"))))))
                    {
						if (CarMain.Instance) {
							CarMain.Instance.setKey("NOS",true,true);
						}
					}
                    // Releasing either button 1 or 2 on any joystick clears NOS, even while the
                    // other is still held.
                    if ((Input.GetKeyUp("joystick 1 button 1")) || (Input.GetKeyUp("joystick 2 button 1")) || (Input.GetKeyUp("joystick 3 button 1")) || (Input.GetKeyUp("joystick 4 button 1")) || (Input.GetKeyUp("joystick 1 button 2")) || (Input.GetKeyUp("joystick 2 button 2")) || (Input.GetKeyUp("joystick 3 button 2")) || (Input.GetKeyUp("joystick 4 button 2")))
                    {
						if (CarMain.Instance) {
							CarMain.Instance.setKey("NOS",false,false);
						}
					}
				}
				break;
			case mobileHUD_handler.hudButtons.left:
                // Steering and handbrake buttons show only without accelerometer controls. Once
                // hidden, Unity stops calling this Update, so showing the button again relies on
                // the direct call in refresh.
                showButton = !CarMain.accelerometerControls;
                if (gameObject.activeSelf != showButton)
                {
                    gameObject.SetActive(showButton);
                }
				break;
			
			case mobileHUD_handler.hudButtons.right:
                showButton = !CarMain.accelerometerControls;
                if (gameObject.activeSelf != showButton)
                {
                    gameObject.SetActive(showButton);
                }
				break;
			
			case mobileHUD_handler.hudButtons.handbrake:
                showButton = !CarMain.accelerometerControls;
                if (gameObject.activeSelf != showButton)
                {
                    gameObject.SetActive(showButton);
                }
				break;
			
			case mobileHUD_handler.hudButtons.handbrake_tilt:
                // The reverse rule: shown only with accelerometer controls, and changeState sends
                // the same handbrake key for it.
                showButton = CarMain.accelerometerControls;
                if (gameObject.activeSelf != showButton)
                {
                    gameObject.SetActive(showButton);
                }
				break;
			
			case mobileHUD_handler.hudButtons.speedometer:
				if (myUILabel == null) {
					myUILabel = GetComponent<UILabel>();
				}
                if (Motorcycle_Controller.playerCar)
                {
                    // Example: a fraction of 0.25 gives 0.25 × 100 × 3.6 = 90, shown as 90km/h; at
                    // 0 the '#.##' format yields an empty number, leaving only km/h.
                    myUILabel.text = (Motorcycle_Controller.playerCar.speedPercentClampedAbs*100f*3.6f).ToString("#.##") + "km/h";
                }
				break;
			
			case mobileHUD_handler.hudButtons.debugBar:
				if (myUILabel == null) {
					myUILabel = GetComponent<UILabel>();
				}
				if (myUILabel) {
					myUILabel.text = "\n CAR" + CObjectManager.carGrid + " / " + CObjectManager.gridTimes.Count +
						"\n ZC " + CObject.actveMoverCount +
						"\n NUM" + CObjectManager.numActiveGrids;
				}
				break;
			
			case mobileHUD_handler.hudButtons.debugLarge:
				if (myUILabel == null) {
					myUILabel = GetComponent<UILabel>();
				}
				if (myUILabel) {
					myUILabel.text = CObjectManager.getDebugString;
				}
				break;
			
			case mobileHUD_handler.hudButtons.healthbar:
                if (Motorcycle_Controller.playerCar)
                {
                    GetComponent<UIProgressBar>().value = Motorcycle_Controller.playerCar.carHealth / 1f;
                }
				break;
			

			case mobileHUD_handler.hudButtons.restoreCarPosition:
				break;
			
			case mobileHUD_handler.hudButtons.flipCar:
				if (mySprite == null) {
					mySprite = GetComponent<UISprite>();
				}
				if (mySprite != null) {
					// Half alpha unless the player is in game and either offline or in
					// NetplayManager's in-game mode; changeState gates flip presses with its own
					// checks.
					bool shouldBeEnabled = ((GameManager.playerInGame) && ((!NetplayManager.onlineMode)||(NetplayManager.inGameMode)));
					GetComponent<UIWidget>().alpha = (shouldBeEnabled)? 1f: 0.5f;
				}
				break;
			
			case mobileHUD_handler.hudButtons.camera:
				break;
				
        }
    }

    /// <summary>
    /// Calls this button's own OnPress, so the input is mirrored on again to this button's
    /// double_notify.
    /// </summary>
    public void externalNotify(bool state, mobileHUD_handler originalSender = null)
    {
        // Drops input sent by this same button, so a button linked to itself does not act twice.
        if (originalSender != this) {

            bool speedAllows = true;
            // The speed gate applies to releases as well as presses, and rejects everything when
            // there is no player car.
            if (doubleNotifyRequiresSpeed) {
                speedAllows = (Motorcycle_Controller.playerCar) && (Motorcycle_Controller.playerCar.speedPercentClamped > 0.1f);
            }
            if (speedAllows)
            {
                OnPress(state);
            }
            else
            {

            }
        }
    }

    public void OnPress(bool state)
    {
        changeState(state);
        if (double_notify != null)
        {
            double_notify.externalNotify(state, this);
        }
    }

    private void changeState(bool state)
    {
        // Set to 25 on every call, press or release.
        FrameTicker.fullUpdateFrames = 25;

        switch (curButton)
        {
            case hudButtons.forward:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("forward", state);
                }
                break;
            case hudButtons.nos:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("NOS", state);
                }
                break;
            case hudButtons.backward:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("backward", state);
                }
                break;
            case hudButtons.left:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("left", state);
                }
                break;
            case hudButtons.right:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("right", state);
                }
                break;
            case hudButtons.handbrake:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("handbrake", state);
                }
                break;
            case hudButtons.exit:
                if (state)
                {
					if (Moo_NetEval.showing)
					{
						Moo_NetEval.showAdvertX();
					}
                    // With settings closed, an online game is held for the garage; with settings
                    // open, online mode is switched off instead.
                    if (!Moo_Settings.showing)
                    {
                        if (NetplayManager.onlineMode)
                        {
                            NetplayManager.holdingForGarage = true;
                        }
                    }
                    else if (NetplayManager.onlineMode)
                    {
                        NetplayManager.onlineMode = false;
                    }
                    if (setLobbyFlag)
                    {
                        Moo_Purchase.autoLoadNetplay = true;
                    }
                    // Runs last, after all netplay and lobby flags are set; releases never reach
                    // it.
                    Screen_Manager.Instance.exit();
                }
                break;
            case hudButtons.flipCar:
                // These early breaks skip the lastClickTime update at the end of the case.
                if (!GameManager.playerInGame) { break; }
                if ((NetplayManager.onlineMode) && (!NetplayDispatcher.inPlayableMode)) { break; }

                if (state)
                {
                    // Example: a press at 10 s with lastClickTime 0 takes the else branch and
                    // unflips; its release at 10.2 s sets lastClickTime; a press at 13 s is under
                    // 15.2, so it cancels a mission or race, or else fully restores the car.
                    if (Time.time < (lastClickTime + 5))
                    {
                        if (MissionManager.currentMission)
                        {
                            MissionManager.cancelMission();
                            // Breaking here skips the lastClickTime update, so the next press is
                            // still judged against the earlier time.
                            break;
                        }
                        if (RaceManager.currentRace)
                        {
                            RaceManager.cancelRace(true);
                            break;
                        }

                        if (Moo_Settings.self) { Moo_Settings.self.popDown(true); }

                        if (Motorcycle_Controller.playerCar)
                        {
                            Motorcycle_Controller.playerCar.nativeRestore(true);

                            if (NetplayManager.onlineMode)
                            {
                                NetplayDispatcher.pushOutgoingString("Respawned!");
                            }
                        }
                    }
                    else
                    {
                        if (Motorcycle_Controller.playerCar)
                        {
                            Motorcycle_Controller.playerCar.nativeRestore(false);

                            if (NetplayManager.onlineMode)
                            {
                                NetplayDispatcher.pushOutgoingString("Unflipped!");
                            }
                        }
                        if (Moo_Settings.self) { Moo_Settings.self.popDown(true); }
                    }
                }
                // Also reached on releases, including the one refresh sends, so the window runs
                // from the most recent handled press or release.
                lastClickTime = Time.time;
                break;
            case hudButtons.restoreCarPosition:
                if (state)
                {
                    // Only logs; the full restore happens in the flip button's second-press
                    // branch.
                    Debug.Log("RestoreCarPosition moved to flip ");
                }
                break;
            case hudButtons.handbrake_tilt:
                if (CarMain.Instance)
                {
                    CarMain.Instance.setKey("handbrake", state);
                }
                break;
            case hudButtons.changecontrols:
                if (state)
                {
                    Moo_Settings.show();
                }
                break;
			case hudButtons.camera:
				if (state)
                {
					CameraSwitch.Instance.doCameraSwitch(true);
				}
				break;
        }
    }
}
