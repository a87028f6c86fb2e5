/*
 * Builds the level-select grid by cloning initialButton once for each further level. Each clone
 * gets the same anchors shifted to its grid cell, its index, a name, one active icon, the level
 * texture and an initial doUpdate. reFixButtons re-applies the anchors of every button, including
 * the original.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonSpacer : MonoBehaviour {

    public ClickyUnlocky initialButton;

    public List<UIWidget> allButtons = new List<UIWidget>();
    public List<ClickyUnlocky> allclickies = new List<ClickyUnlocky>();

    public Texture[] levelTextures;

    public int vxSpacing = 200;
    public int vySpacing = 200;

	public void forceStart () {

        UIWidget initButt = initialButton.GetComponent<UIWidget>();

        allButtons.Add(initButt);
        allclickies.Add(initialButton);


        // Starts at 1 because index 0 is the original button, which was already added above.
        for (int i = 1; i < LevelManager.maxLevels; i++)
        {
            GameObject myObj = Instantiate(initialButton.gameObject);
            myObj.transform.parent = initialButton.transform.parent;
            myObj.transform.localPosition = initialButton.transform.localPosition;
            myObj.transform.localScale = initialButton.transform.localScale;

            UIWidget myWidg = myObj.GetComponent<UIWidget>();
            ClickyUnlocky myClicky = myObj.GetComponent<ClickyUnlocky>();
            MooButton myMoo = myObj.GetComponent<MooButton>();

            myMoo.myInt = i;

            allButtons.Add(myWidg);
            allclickies.Add(myClicky);

            // Lays the buttons out in two rows, filling columns left to right. For i=5, the column
            // is 5/2 = 2 and the row is 5%2 = 1, so with the default spacing the button moves 400
            // right and 200 down.
            int myVx = xCellForIndex(i) * vxSpacing;
            int myVy = yCellForIndex(i) * vySpacing * -1;

            // Both edges get the same offset, so each clone keeps the original's size and is only
            // moved.
            myWidg.rightAnchor.Set(initButt.rightAnchor.relative, initButt.rightAnchor.absolute + myVx);
            myWidg.leftAnchor.Set(initButt.leftAnchor.relative, initButt.leftAnchor.absolute + myVx);

            myWidg.topAnchor.Set(initButt.topAnchor.relative, initButt.topAnchor.absolute + myVy);
            myWidg.bottomAnchor.Set(initButt.bottomAnchor.relative, initButt.bottomAnchor.absolute + myVy);

            myWidg.UpdateAnchors();

            myClicky.name = "vs" + i;

            // The icons cycle through the list. With 3 icons, button 4 shows icon 1.
            int iconNum = i % myClicky.icons.Count;

            for (int j = 0; j < myClicky.icons.Count; j++)
            {
                myClicky.icons[j].SetActive(j == iconNum);
            }


            // doUpdate builds the level label from myCarID, so the ID is set before that call.
            myClicky.myCarID = i;
            myClicky.doUpdate(true, levelTextures[i]);

        }


        initialButton.doUpdate(true);
		
	}

    /// <summary>
    /// Does the same as reFixButtons.
    /// </summary>
    public void unFixButtons()
    {
        reFixButtons();
    }

    public void reFixButtons()
    {
        if (allButtons.Count == 0)
        {
            return;
        }

        for (int i = 0; i < allButtons.Count; i++)
        {
            allButtons[i].UpdateAnchors();
        }
    }

    int xCellForIndex(int inVal)
    {
        return Mathf.FloorToInt(inVal / 2);
    }

    int yCellForIndex(int inVal)
    {
        return inVal % 2;
    }
}
