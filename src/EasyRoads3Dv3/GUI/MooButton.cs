/*
 * On click, a button sends either its string or its int by SendMessage. It goes straight to
 * targetObject when that is set, to Screen_Manager for strings that begin with "global_", and
 * otherwise up the hierarchy to the first object carrying a MooMenu.
 */
using UnityEngine;

public class MooButton : MooBase {
    public GameObject targetObject;
    public string myString = "btn_test";
    public bool useString = true;
    public int myInt = 0;
    public bool isKeyboardKey = false;

    [HideInInspector]
    public string functionString = "buttonPressed";

    [HideInInspector]
    public string intFunctionString = "setCar";

    public virtual void OnClick() {
        if (isKeyboardKey) {
            // A keyboard key takes its value from its object name after the first six characters.
            // A name of exactly six characters gives an empty string.
            myString = base.name.Substring(6);
        }
        Debug.Log("sending substr |" + myString + "|");
        if (targetObject != null) {
            if (useString) {
                targetObject.SendMessage(functionString, myString);
            } else {
                targetObject.SendMessage(intFunctionString, myInt);
            }
        } else {
            // IndexOf returning 0 means the string begins with "global_". Such clicks return early
            // and never travel up the hierarchy.
            if (this.myString.IndexOf("global_") == 0) {
                Screen_Manager.ProcessClick(this.myString);
                return;
            } 
            sendUpwards(base.gameObject, this.myString, this.myInt, this.useString);
        }
    }

    /// <summary>
    /// This recurses, checking go itself before its parents, so a button that sits on a MooMenu
    /// object sends to itself. Because of DontRequireReceiver, a menu lacking the method ends the
    /// search quietly instead of passing the message further up.
    /// </summary>
    public void sendUpwards(GameObject go, string buttonString, int intVal, bool useString) {
        if (go != null) {
            if (go.GetComponent<MooMenu>()) {
                if (useString) {
                    go.SendMessage(functionString, buttonString, SendMessageOptions.DontRequireReceiver);
                } else {
                    go.SendMessage(intFunctionString, intVal, SendMessageOptions.DontRequireReceiver);
                }
            } else {
                if (go.transform.parent != null) {
                    sendUpwards(go.transform.parent.gameObject, buttonString, intVal, useString);
                } else {
                    Debug.Log("message went nowhere: " + buttonString);
                }
            }
        }
    }
}
