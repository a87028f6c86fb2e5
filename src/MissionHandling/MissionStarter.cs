/*
 * Drives the in-world mission HUD for one pending mission and its start character, both set
 * through SetCurrent. Each frame Update toggles contraband status sprites and, in chase mode, two
 * enemy health bars, and pulses the blinky sprites whenever any of these changes. It also animates
 * the GO label started by showGO. When no race evaluation is running and things tick, it shows a
 * start prompt while the player is in the start box, or a preview, a dot and an arrow toward the
 * character while it is visible. Prompt contents are rebuilt only on transitions, tracked through
 * lastInBox, lastFareVisible and miniRefresh.
 */
using UnityEngine;

public class MissionStarter : MonoBehaviour {
    /// <summary>
    /// Set only in Start when a level is loaded. MissionManager.MissionEnded uses it to hide the GO
    /// label.
    /// </summary>
    public static MissionStarter self;

    /// <summary>
    /// This is the pending mission shown by the prompt, kept apart from
    /// MissionManager.currentMission, which is the running one.
    /// </summary>
    private static MissionHandler _currentMission;
    public static MissionHandler currentMisison { get { return _currentMission; } }
    private static CStartPlayer targetPerson;

    public GameObject gotContraSprite;
    public GameObject teamieGotContraSprite;
    public GameObject otherTeamGotContraSprite;
    public GameObject getContraSprite;

    public GameObject enemyHealthSprites;
    public GameObject enemyHealthSprites2;
    public UISlider enemyHealthBar;
    public UISlider enemyHealthBar2;
    public GameObject[] blinkySprites;


    private UISprite previewSprite;
    public GameObject floatyObject;
    public GameObject otherFloatyObject;

    public GameObject startObject;
    public GameObject previewObject;

    public GameObject cancelObject;

    public UISprite dotObject;
    public GameObject arrowObject;

    public GameObject[] sub_star_off;
    public GameObject[] sub_star_on;

    public UILabel infoLabel;

    /// <summary>
    /// Reshapes the 0 to 1 distance factor that sizes the preview and the arrow.
    /// </summary>
    public AnimationCurve superPosition;
    public UILabel goSprite;
    /// <summary>
    /// -1 means the GO animation is idle; any other value is seconds since showGO.
    /// </summary>
    public float goTimer = -1f;
    public AnimationCurve goXCurve;
    public AnimationCurve goYCurve;
    public AnimationCurve goZCurve;

    /// <summary>
    /// Scale the blinky sprites jump to on a HUD change, before easing back toward 1.
    /// </summary>
    public float xblinkySpriteBlinkSize = 1.2f;
    public float xblinkyLerpSize = 1f;

	// Use this for initialization
	void Start () {
        // Outside a loaded level nothing is cached, self stays unset and previewSprite stays null.
        if (StateManager.levelLoaded) {
            self = this;
            startObject.SetActive(false);
            cancelObject.SetActive(false);
            previewObject.SetActive(false);
            previewSprite = previewObject.GetComponent<UISprite>();
        }
    }

	
    /// <summary>
    /// Update does nothing unless both of these are non-null.
    /// </summary>
    public static void SetCurrent(CStartPlayer inPlayer, MissionHandler inMission) {
        targetPerson = inPlayer;
        _currentMission = inMission;
    }

    public void hideGO() {
        goTimer = -1f;
        goSprite.gameObject.SetActive(false);
    }

    public void showGO() {
        Instructor.flash("Mission Started!",false,false);
        goSprite.transform.localScale = Vector3.one;
        goSprite.alpha = 1f;
        goTimer = 0f;
        goSprite.gameObject.SetActive(true);
    }

    public void buttonPressed(string inString) {
        Debug.LogError("wrong button set...");
    }

    /// <summary>
    /// Makes the prompt rebuild on the next Update even without a transition.
    /// </summary>
    public void refreshUIElements() {
        miniRefresh = true;
    }

    private bool miniRefresh;

    private bool lastInBox;
    private bool lastFareVisible;

    /// <summary>
    /// While true, the box and visibility inputs are forced false and miniRefresh is discarded. The
    /// prompt, preview, dot and arrow are therefore hidden.
    /// </summary>
    public static bool disableIngameInteraction = true;
	
	// Update is called once per frame
	void Update () {

        if ((currentMisison == null) || (targetPerson == null)) {
            return;
        }

        bool enableGotContra = false;
        bool enableTeamieGotContra = false;
        bool enableOtherTeamGotContra = false;
        bool enableGetContra = false;

        bool dirtyGotHealthSprites = false;

        bool enableEnemyHealth = false;
        bool enableEnemyHealth2 = false;

        if (currentMisison != null) {
            // In chase mode the contraband states show health bars instead, so all four status
            // flags stay false. During race evaluation they stay false as well.
            if (currentMisison.chaseMode && (currentMisison.currentState == MissionHandler.MissionState.state_got_contraband || currentMisison.currentState == MissionHandler.MissionState.state_get_contraband)) {
                
            } else if (!Moo_Eval.doingRaceEval) {
                if (currentMisison.currentState == MissionHandler.MissionState.state_got_contraband) {
                    // Priority goes to the player carrying it, then a teammate bearer, then an
                    // opposing bearer. With no bearer, no sprite is shown.
                    if (Motorcycle_Controller.playerCar != null && Motorcycle_Controller.playerCar.isBearer) {
                        enableGotContra = true;
                    } else if (currentMisison.bearer != null && currentMisison.bearer.isPlayerTeam) {
                        enableTeamieGotContra = true;
                    } else if (currentMisison.bearer != null && !currentMisison.bearer.isPlayerTeam) { 
                        enableOtherTeamGotContra = true;
                    }
                } else if (currentMisison.currentState == MissionHandler.MissionState.state_get_contraband) {
                    enableGetContra = true;
                }
            }
        }

        // Each sprite is toggled only on a change, and any change marks the blinky sprites to
        // pulse.
        if (gotContraSprite.activeSelf != enableGotContra) {
            gotContraSprite.SetActive(enableGotContra);
            dirtyGotHealthSprites = true;
        }

        if (teamieGotContraSprite.activeSelf != enableTeamieGotContra) {
            teamieGotContraSprite.SetActive(enableTeamieGotContra);
            dirtyGotHealthSprites = true;
        }

        if (otherTeamGotContraSprite.activeSelf != enableOtherTeamGotContra) {
            otherTeamGotContraSprite.SetActive(enableOtherTeamGotContra);
            dirtyGotHealthSprites = true;
        }

        if (getContraSprite.activeSelf != enableGetContra) {
            getContraSprite.SetActive(enableGetContra);
            dirtyGotHealthSprites = true;
        }

        if (currentMisison.chaseMode) {
            if (currentMisison.currentState == MissionHandler.MissionState.state_got_contraband || currentMisison.currentState == MissionHandler.MissionState.state_get_contraband) {

                if (!Moo_Eval.doingRaceEval) {
                    Motorcycle_Controller otherCar = currentMisison.getFirstAICar();
                    // The bar turns red at 0.2 health or less, so 0.15 shows red and 0.5 white. A
                    // missing car, or one at 0, hides the bar by setting its alpha and value to
                    // zero.
                    if((otherCar != null) && (otherCar.carHealth > 0)) { //CarHealth == 0 ===>> Car broken
                        if (otherCar.carHealth > 0.2f) {
                            enemyHealthBar.foregroundWidget.color = Color.white;
                        } else {
                            enemyHealthBar.foregroundWidget.color = Color.red;
                        }
                        enemyHealthBar.foregroundWidget.alpha = 1f;
                        enemyHealthBar.value = otherCar.carHealth;
                        enableEnemyHealth = true;
                    } else {
                        enemyHealthBar.foregroundWidget.alpha = 0f;
                        enemyHealthBar.value = 0f;
                        enableEnemyHealth = false;
                    }

                    // The second enemy car follows the same rules on the second bar.
                    Motorcycle_Controller otherCar2 = currentMisison.getSecondAICar();
                    if ((otherCar2 != null) && (otherCar2.carHealth > 0)) { //CarHealth == 0 ===>> Car broken
                        if (otherCar2.carHealth > 0.2f) {
                            enemyHealthBar2.foregroundWidget.color = Color.white;
                        } else {
                            enemyHealthBar2.foregroundWidget.color = Color.red;
                        }
                        enemyHealthBar2.foregroundWidget.alpha = 1f;
                        enemyHealthBar2.value = otherCar2.carHealth;
                        enableEnemyHealth2 = true;
                    } else {
                        enemyHealthBar2.foregroundWidget.alpha = 0f;
                        enemyHealthBar2.value = 0f;
                        enableEnemyHealth2 = false;
                    }
                } else {
                    enableEnemyHealth = false;
                    enableEnemyHealth2 = false;
                }
                
            }
        }

        if (enemyHealthSprites.activeSelf != enableEnemyHealth) {
            enemyHealthSprites.SetActive(enableEnemyHealth);
            dirtyGotHealthSprites = true;
        }

        if (enemyHealthSprites2.activeSelf != enableEnemyHealth2) {
            enemyHealthSprites2.SetActive(enableEnemyHealth2);
            dirtyGotHealthSprites = true;
        }


        if (dirtyGotHealthSprites) {
            // On any change, the blinky sprites jump to xblinkySpriteBlinkSize, and the loop below
            // eases them back.
            for (int i = 0; i < blinkySprites.Length; i++) {
                blinkySprites[i].transform.localScale = Vector3.one * xblinkySpriteBlinkSize;
            }
        }
        for (int i = 0; i < blinkySprites.Length; i++) {
            float finalSize = 1f;
            float currentSize = blinkySprites[i].transform.localScale.x;
            // Each frame the scale closes a deltaTime fraction of its gap to 1. At 60 fps a scale
            // of 1.2 becomes 1.2 - 0.2/60, about 1.1967, so the decay depends on frame time.
            float finalLerpSize = currentSize + (finalSize-currentSize) * Time.deltaTime;
            blinkySprites[i].transform.localScale = Vector3.one * finalLerpSize;
        }



        // Race evaluation hides every prompt element each frame, and the early return below keeps
        // them hidden.
        if (Moo_Eval.doingRaceEval) {
            startObject.SetActive(false);
            previewObject.SetActive(false);
            cancelObject.SetActive(false);
            dotObject.gameObject.SetActive(false);
            arrowObject.SetActive(false);
        }

        // The GO label holds for the first second (justify), then is scaled by the three curves
        // over four seconds, with the Z curve also driving alpha. At 5 s it hides and goTimer
        // returns to -1. For example, goTimer 3 gives a curve time of (3 - 1) / 4 = 0.5.
        if (goTimer != -1f) {
            goTimer += Time.deltaTime;
            float justify = 1f;
            if (goTimer >= 4f+justify) {
                goTimer = -1f;
                goSprite.gameObject.SetActive(false);
            } else {
                if (goTimer > justify) {
                    float newTimer = (goTimer - justify) / 4f;
                    float curveX = goXCurve.Evaluate(newTimer);
                    float curveY = goYCurve.Evaluate(newTimer);
                    float curveZ = goZCurve.Evaluate(newTimer);
                    goSprite.transform.localScale = new Vector3(curveX, curveY, curveZ);
                    goSprite.alpha = curveZ;
                    FrameTicker.fullUpdateFrames = 25;
                }
                
            }
        }

        if (Moo_Eval.doingRaceEval) { return; }
        if (!StateManager.shouldThingsTick) { return; }
        

        bool inBox = targetPerson.carInside;
        bool fareVisible = targetPerson.publiclyVisible;

        // While any mission runs, the player counts as out of the box and the character as not
        // visible.
        if (MissionManager.currentMission != null) {
            inBox = false;
            fareVisible = false;
        }

        if (disableIngameInteraction) {
            fareVisible = false;
            inBox = false;
            miniRefresh = false;
        }

        // Rebuilds only when either input changes or a refresh was requested.
        if ((lastFareVisible != fareVisible) || (inBox != lastInBox) || miniRefresh) {
            if (inBox) {
                startObject.SetActive(true);
                // Shows numStars out of four.
                infoLabel.text = "Completed: "+TT.blue(currentMisison.numStars)+"/"+TT.blue(4);
                arrowObject.SetActive(false);
                dotObject.gameObject.SetActive(false);
            } else {
                startObject.SetActive(false);

                previewObject.SetActive(fareVisible);
                dotObject.gameObject.SetActive(fareVisible);
                arrowObject.SetActive(fareVisible);

                if (fareVisible) {
                    infoLabel.text = "Pull over to begin!";

                    // sub_star_on and sub_star_off need at least four entries each. Each star
                    // shows exactly one of its on/off pair.
                    sub_star_on[0].SetActive(currentMisison.star1);
                    sub_star_on[1].SetActive(currentMisison.star2);
                    sub_star_on[2].SetActive(currentMisison.star3);
                    sub_star_on[3].SetActive(currentMisison.star4);



                    sub_star_off[0].SetActive(!currentMisison.star1);
                    sub_star_off[1].SetActive(!currentMisison.star2);
                    sub_star_off[2].SetActive(!currentMisison.star3);
                    sub_star_off[3].SetActive(!currentMisison.star4);

                }
            }
        }

        if (fareVisible) {
            
            Vector3 cameraPos = CamEffects.currentCamera.transform.position;
            // Distance is measured from a point 0.1 ahead of the camera along its forward axis.
            cameraPos = cameraPos + (CamEffects.currentCamera.transform.forward * 0.1f);

            Vector3 diff = targetPerson.transform.position - cameraPos;

            float distance = diff.magnitude;

            // Distance is scaled so 100 units maps to 1, reshaped by superPosition and then cubed,
            // with clamping to 0..1 at each step. For example, 50 units gives 0.5 going into the
            // curve, and a curve output of 0.5 becomes 0.125, so the preview scale is 0.875.
            float distanceNormalized = Mathf.Clamp01(distance * 0.01f);
            distanceNormalized = Mathf.Clamp01(this.superPosition.Evaluate(distanceNormalized));
            distanceNormalized = Mathf.Clamp01(distanceNormalized * distanceNormalized * distanceNormalized);

            this.previewSprite.transform.localScale = (1f - distanceNormalized) * new Vector3(1f, 1f, 1f);

            int anchorMargin = Mathf.FloorToInt(distanceNormalized * 1000f);
            anchorMargin = Mathf.Clamp(anchorMargin, 5, 24);
            anchorMargin = 0;
            // The dot is anchored onto the character's object and hides itself when off screen.
            this.dotObject.SetAnchor(targetPerson.gameObject, -anchorMargin, -anchorMargin, anchorMargin, anchorMargin);
            this.dotObject.hideIfOffScreen = true;

            // The arrow shows only while the dot is visible.
            arrowObject.SetActive(this.dotObject.isVisible);

            // The arrow turns about Z to the angle, in degrees, of the vector from the dot's
            // position toward the origin.
            arrowObject.transform.localEulerAngles = Vector3.forward * Mathf.Atan2(-this.dotObject.transform.position.y, -this.dotObject.transform.position.x) * Mathf.Rad2Deg;


            // The factor times 4000 is clamped to 0.28..1. A factor of 0.00025 or more gives full
            // size, and 0.0001 gives 0.4.
            float adjust = distanceNormalized * 4000f;
            adjust = Mathf.Clamp(adjust, 0.28f, 1.0f);
            arrowObject.transform.localScale = Vector3.one * adjust;

            FrameTicker.fullUpdateFrames = 25;
        }

        // Stores this frame's inputs so the next frame can detect transitions.
        miniRefresh = false;
        lastInBox = inBox;
        lastFareVisible = fareVisible;
	}

    private void checkActive(GameObject inObject, bool inVal) {
        if (inObject != null) {
            if (inObject.activeSelf != inVal) {
                inObject.SetActive(inVal);
            }
        }
    }
}
