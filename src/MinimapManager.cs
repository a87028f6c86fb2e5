using UnityEngine;

/// <summary>
/// Registers a minimap marker for this object's position
/// </summary>
public class MinimapIcon : MonoBehaviour {

	bool registered = false;
	int myID = -1;
  void LateUpdate() {
    if (!registered && StateManager.shouldThingsTick) { 
      if (MinimapManager.Instance != null) {
        registered = true;
        myID = MinimapManager.Instance.CreateMarker(MinimapManager.MarkerType.ng_tex_4star_fourstar, this.transform.position);
        Debug.Log("Created marker with id " + myID + " for gameObject " + this.gameObject);
        MinimapManager.Instance.SetMarkerAlwaysVisible(MinimapManager.MarkerType.ng_tex_4star_fourstar, myID, true);
        MinimapManager.Instance.SetMarkerRotateAway(MinimapManager.MarkerType.ng_tex_4star_fourstar, myID, true);
        MinimapManager.Instance.SetMarkerSprite(MinimapManager.MarkerType.ng_tex_4star_fourstar, myID, MinimapManager.MarkerSprites.ng_tex_4star_fourstar);
        MinimapManager.Instance.SetMarkerState(MinimapManager.MarkerType.ng_tex_4star_fourstar, MinimapManager.MarkerStates.Visible, myID);
      }
    }
  }
}
