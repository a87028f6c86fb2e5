/*
 * Shows a rolling chat feed as a stack of labels cloned from a template, with new lines entering
 * at the top and older ones shifting down. Either the menu instance or the in-game instance drives
 * it, depending on whether Moo_NetEval is showing, and whichever one updates becomes the static
 * Instance that addLine writes to; a change of instance wipes the feed. Each added line restarts a
 * two-second timer, and during a race's playing mode the top four labels are replaced by the final
 * positions. The panel is hidden when animated GUI is disallowed, or when the timer runs out while
 * stunts are active, until the next line arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetplayChatBox : MonoBehaviour
{
    public bool useSingleLabel;

    public static NetplayChatBox Instance;
	public static NetplayChatBox lastInstance;

    private bool showFinalPosition
    {
        get
        {
            // Final positions show only in a race where first place has been recorded, the player
            // is not held for the garage and the mode is playing.
            if (!Game_Race.active) { return false; }
            if (NetplayManager.holdingForGarage) { return false; }
            if (Game_Race.gotFirstPlace < 0) { return false; }
            if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_PLAYING) { return false; }
            return true;
        }
    }

    [Header("Read Only")]
    public float showTimer;

    public float ySpacing = 0.2f;
    public int numLines = 6;
    public List<UILabel> labels = new List<UILabel>();

    public UIPanel myPanel;
    public UILabel templateLabel;

    private bool initialised;
    private bool clearedAnchors;

    public bool isMenuInstance;
	public bool waitForPendingMessage = false;

    void Update()
    {
        // Only one instance updates each frame: the menu copy while Moo_NetEval is showing and the
        // in-game copy otherwise.
        if (Moo_NetEval.showing && !isMenuInstance) { return; }
        if (!Moo_NetEval.showing && isMenuInstance) { return; }

        Instance = this;
		// When control passes to the other copy, the feed is blanked and the labels are put back
		// in position.
		if (Instance != lastInstance) {
			// clear
			clear ();
			updateLinePositions ();
		}
		lastInstance = Instance;

		// Read before the labels are built, so it stays true for the whole first frame and lets
		// the anchor reset below run on the same frame.
		bool needsInit = (labels.Count == 0);

		if (!initialised)
        {
			initialised = true;

            Instance = this;
            myPanel = GetComponent<UIPanel>();
            templateLabel.text = "null";

			if (needsInit) {
				for (int i = 0; i < numLines; i++) {
					UILabel newLabel = GameObject.Instantiate (templateLabel.gameObject).GetComponent<UILabel> ();
					newLabel.transform.parent = templateLabel.transform.parent;
					newLabel.transform.localScale = templateLabel.transform.localScale;

					Vector3 yOffset = Vector3.up * (i * ySpacing);

					newLabel.transform.position = templateLabel.transform.position + yOffset;

					newLabel.text = string.Empty;
					// Alpha rises with the index, so with 6 lines label 0 is 0.5 and label 5 is
					// about 0.92, making the newest line the most visible.
					newLabel.alpha = 0.5f + ((float)i / numLines) * 0.5f;

					labels.Add (newLabel);
				}
			}

			templateLabel.text = string.Empty;
		}

		if (needsInit && !clearedAnchors) {
			clearedAnchors = true;
			for (int i = 0; i < numLines; i++) {
				// Anchors are removed so that the positions set by updateLinePositions are not
				// overridden by the anchor system.
				labels [i].SetAnchor (null);
				labels [i].ResetAnchors ();
			}
		}

        bool canShowGUI = StateManager.shouldShowAnimatedGUIElements;

        // Once the timer runs out it is held at 0, so the stunt check below repeats every frame
        // until a new line sets it back to 2.
        if (showTimer > -1)
        {
            showTimer -= Time.deltaTime;
            if (showTimer <= 0)
            {
                showTimer = 0;

                // With stunts active and no final positions to show, the feed is hidden until
                // addLine clears waitForPendingMessage.
                if (SimpleBonusHandler.lastNumberOfActiveStunts > 0 && !showFinalPosition)
                {
                    canShowGUI = false;
                    waitForPendingMessage = true;
                }
            }
        }

        if (waitForPendingMessage)
        {
            canShowGUI = false;
        }

        if (canShowGUI)
        {
            if (myPanel.alpha != 1)
            {
                myPanel.alpha = 1;
            }

            if (showFinalPosition)
            {
                // Final positions take labels 0 to 3, so numLines must be at least 4; the third
                // place row shows the local player's own place if they are not in the top three.
                bool amIntop3 = Game_Race.isPlayerInTop3Score(PhotonNetwork.player.ID);

                labels[0].text = TT.white("Final Positions!");
                labels[1].text = Game_Race.getScoreString(0, false, "\n");
                labels[2].text = Game_Race.getScoreString(1, false, "\n");
                labels[3].text = Game_Race.getScoreString(2, !amIntop3, "\n");


                // blank out the rest
                for (int i = 4; i < numLines; i++)
                {
                    labels[i].text = string.Empty;
                }

                // full alpha
                labels[0].alpha = 1;
                labels[1].alpha = 1;
                labels[2].alpha = 1;
                labels[3].alpha = 1;
            }
            else
            {
                for (int i = 0; i < numLines; i++)
                {
                    labels[i].alpha = 0.5f + ((float)i / numLines) * 0.5f;
                }
            }
        }
        else
        {
            if (myPanel.alpha != 0)
            {
                myPanel.alpha = 0;
            }
        }
    }

    public static bool showing
    {
        get
        {
            if (Instance == null) { return false; }
            if (Instance.myPanel == null) { return false; }
            if (Instance.myPanel.alpha > 0f)
            {
                return true;
            }
            return false;
        }
    }

    public static void addLine(string inString)
    {
        // Empty strings, a missing instance and labels that are not built yet are all ignored, so
        // lines sent before the first Update are lost.
        if (inString == string.Empty) { return; }
        if (Instance == null) { return; }
        if (Instance.labels.Count == 0) { return; }

		Instance.waitForPendingMessage = false;
		Instance.addLineInternal (inString);
	}
    
	private void addLineInternal(string inString)
    {
        // Each line moves one label toward index 0, so the oldest line drops off, and the new text
        // goes to the last, topmost label.
        for (int i = 0; i < numLines-1; i++)
        {
            labels[i].text = labels[i+1].text;
        }
        labels[numLines-1].text = inString;
        showTimer = 2;

        updateLinePositions();
    }

    public void updateLinePositions()
    {
        for (int i = 0; i < numLines; i++)
        {
            if (labels != null && labels.Count > 0 && i < labels.Count)
            {
                Vector3 yOffset = Vector3.up * (i * ySpacing);
                labels[i].transform.position = templateLabel.transform.position + yOffset;
            }
        }
    }

    public static void clear()
    {
        if (Instance == null) { return; }

        for (int i = 0; i < Instance.numLines; i++)
        {
            // A single space is added because addLine ignores empty strings; one per line pushes
            // all old text out, and this also clears waitForPendingMessage.
            NetplayChatBox.addLine(" ");
        }
		Debug.Log ("Cleared chat");
    }
}
