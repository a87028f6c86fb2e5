/*
 * A menu button that serves either a level or a vehicle. A level button shows its number as two
 * digits, red while the level is locked, and can take a texture and hide its stars. A vehicle
 * button turns subObject on while the vehicle is locked. After the first doUpdate, FixedUpdate
 * refreshes the button every 50 ticks, and popping up the parent refreshes its anchors and runs
 * doUpdate if it has not run yet.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClickyUnlocky : MooBase {

    public bool isLevelButton;
    /// <summary>
    /// Tick counter. doUpdate runs when it is 0, so the refresh happens once every 50 FixedUpdate
    /// calls.
    /// </summary>
    int overCount;

    public int myCarID;
	 
    public GameObject subObject;

    bool doneInitialUpdate;

    public List<GameObject> onStars;
    public List<GameObject> offStars;
    public List<GameObject> icons;

    public UILabel levelText;

    public RaceHandler myRace;

    public UITexture switchableTexture;

	// Use this for initialization
	void Start () {
        getWidget();
        // Level buttons are not updated here. They wait for an explicit doUpdate call or for
        // parentPoppedUp.
        if (!isLevelButton){
            doUpdate(false);
        }
		
	}

    void getWidget()
    {
        if (myWidget == null)
        {
            myWidget = GetComponent<UIWidget>();
        }

        // The race is looked up lazily, and only for level buttons that have none assigned.
        if (isLevelButton && myRace == null)
        {
            myRace = LevelManager.raceForLevel(myCarID);
        }
    }

    public override void parentPoppedUp()
    {
        base.parentPoppedUp();
        getWidget();
        myWidget.UpdateAnchors();

        if (!doneInitialUpdate)
        {
            doUpdate(false);
        }


        // When the menu opens, the button for the current car flags Moo_Purchase.pendingSelection.
        if (!isLevelButton && myCarID == Moo_Purchase.currentCarID)
        {
            Moo_Purchase.pendingSelection = true;
        }
    }

    public override void parentPoppingDown(bool forced)
    {
        base.parentPoppingDown(forced);
        getWidget();
        myWidget.UpdateAnchors();

    }
	
	void FixedUpdate () {
        if (doneInitialUpdate)
        {
            // Runs the update when the count is 0, skips counts 1 to 49, and wraps to 0 at 50, so
            // the next tick updates again.
            if (overCount == 0)
            {
                doUpdate(false);
            }
            overCount += 1;
            if (overCount == 50)
            {
                overCount = 0;
            }
        }
	}

    public void hideStars()
    {
        for (int i = 0; i < onStars.Count; i++)
        {
            onStars[i].SetActive(false);
            offStars[i].SetActive(false);
            subObject.SetActive(false);
        }
    }

    public void doUpdate(bool inHideStars = false, Texture inTexture = null)
    {
        doneInitialUpdate = true;

        if (isLevelButton)
        {
            // A button with no race counts as locked.
            bool levelUnlockedYet = myRace != null && LevelManager.isLevelUnlocked(myRace);

            // Numbers are shown from 1 and padded to two digits: myCarID 4 gives "05", and 11
            // gives "12".
            string levelString = (myCarID + 1).ToString();
            if (levelString.Length < 2)
            {
                levelString = "0" + levelString;
            }

            if (!levelUnlockedYet)
            {
                levelString = TT.red(levelString);
            }

            levelText.text = levelString;

            if (inTexture != null)
            {
                switchableTexture.mainTexture = inTexture;
            }

            RaceHandler levelRace = LevelManager.raceForLevel(myCarID);

            if (levelRace != null)
            {
                levelRace.getMarkerSprite();
            }

            if (inHideStars)
            {
                hideStars();
            }
        }
        else
        {
            bool vehicleUnlockedYet = VehicleManager.isVehicleUnlocked(myCarID);
            bool vehicleLockedYet = !vehicleUnlockedYet;

            // enable the sub object
            if (subObject.activeSelf != vehicleLockedYet)
            {
                // SetActive is called only on a change, so the periodic refresh does not toggle
                // the object again.
                subObject.gameObject.SetActive(vehicleLockedYet);
            }
        }
    }
}
