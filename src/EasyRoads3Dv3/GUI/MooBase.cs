/*
 * Base for menu items. On Awake it walks up the transform hierarchy to the nearest ancestor that
 * has a MooMenu and registers itself with that menu. It then caches a UIWidget and a UILabel,
 * taken from itself or, failing that, from its children. Subclasses override the empty virtual
 * hooks.
 */
using UnityEngine;

public class MooBase : MonoBehaviour {
    public bool gotParent = false;
    public MooMenu parentMenu;
    public UIWidget myWidget;
    public UILabel myLabel;

    public virtual void parentPoppingUp() {
    }
    public virtual void parentPoppingDown(bool forced = false) {
    }
    public virtual void parentPoppedUp() {
    }
    public virtual void parentPoppedDown() {
    }

    public virtual void parentRequestedRefresh() {
    }

    public virtual void Awake() {
        // The loop stops at the first match because gotParent becomes true, so the closest
        // ancestor menu wins. If no ancestor has one, nothing is registered.
        for (Transform ancestor = this.transform.parent; ancestor != null && !gotParent; ancestor = ancestor.parent) {
            MooMenu menu = ancestor.GetComponent<MooMenu>();
            if (menu != null) {
                gotParent = true;
                parentMenu = menu;
            }
        }
        if (gotParent) {
            parentMenu.registerSubComponent(this);
        }

        myWidget = GetComponent<UIWidget>();
        myLabel = GetComponent<UILabel>();
        
        if (myWidget == null) {
            myWidget = GetComponentInChildren<UIWidget>();
        }

        if (myLabel == null) {
            myLabel = GetComponentInChildren<UILabel>();
        }
    }

    public void setEnabledText() {
        if (myLabel != null) {
            myLabel.alpha = 1f;
        }
    }

    public void setDisabledText() {
        // Disabled text is shown by halving label alpha; setEnabledText restores it to 1.
        if (myLabel != null) {
            myLabel.alpha = 0.5f;
        }
    }
}
