/*
 * Keeps minimap markers in a two-level map, first by marker type and then by id. MinimapIcon
 * registers a single marker of one fixed type and sprite at its object's position. Ids come from
 * one counter shared by all types. Every setter looks the marker up first and does nothing when
 * the type or id is unknown.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Registers a minimap marker for this object's position
/// </summary>
public class MinimapIcon : MonoBehaviour {

	/// <summary>
	/// Once set, this stays true, so each icon creates at most one marker.
	/// </summary>
	bool registered = false;
	int myID = -1;
  /// <summary>
  /// Until the manager exists, the check runs again every frame.
  /// </summary>
  void LateUpdate() {
    if (!registered && StateManager.shouldThingsTick) { 
      if (MinimapManager.Instance != null) {
        registered = true;
        // The position is captured once, so later movement of the object does not move the marker.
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

// Keeps the minimap's markers, by type and id
public class MinimapManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake, and it stays null until then.
	/// </summary>
	public static MinimapManager Instance;

	public enum MarkerType {
		Collectable,
		ng_tex_4star_fourstar,
	}
	public enum MarkerSprites {
		ng_tex_4star_fourstar,
		ng_tex_ally_arrowRED,
		ng_tex_enemyBLUE_arrowBLUE,
		ng_tex_car_contraband,
		icon_garage_flag_PSD,
	}
	public enum MarkerStates {
		Visible,
	}

	/// <summary>
	/// Holds plain data that the setters change in place.
	/// </summary>
	public class Marker {
		public Vector3 location;
		public Vector3 scale = Vector3.one;
		public float rotation;
		public MarkerSprites sprite;
		public MarkerSprites offScreenSprite;
		public MarkerStates state;
		public bool alwaysVisible;
		public bool rotateAway;
		public bool rotateAwayOffScreen;
	}

	// the GPS trails are drawn this wide
	public float ZoomLevel = 1f;

	/// <summary>
	/// Inner maps are created lazily by CreateMarker.
	/// </summary>
	public Dictionary<MarkerType, Dictionary<int, Marker>> markers = new Dictionary<MarkerType, Dictionary<int, Marker>>();
	int nextId = 0;// never reused, so an id kept from before a clear stays invalid

	void Awake() {
		Instance = this;
	}

	public int CreateMarker(MarkerType inType, Vector3 inLocation) {
		// The first marker of a type creates that type's inner map.
		if(!markers.ContainsKey(inType)) {markers[inType] = new Dictionary<int, Marker>();}
		int id = nextId ++;
		Marker m = new Marker();
		m.location = inLocation;
		markers[inType][id] = m;
		return id;
	}

	/// <summary>
	/// Removes every type and marker. The id counter is not reset.
	/// </summary>
	public void ClearAllMarkers() {
		markers.Clear();
	}

	public bool MarkerIsValid(MarkerType inType, int inId) {
		return getMarker(inType, inId) != null;
	}

	/// <summary>
	/// Returns null when either the type or the id is missing, without throwing.
	/// </summary>
	Marker getMarker(MarkerType inType, int inId) {
		Dictionary<int, Marker> ofType;
		Marker m;
		if(markers.TryGetValue(inType, out ofType) && ofType.TryGetValue(inId, out m)) {return m;}
		return null;
	}

	/// <summary>
	/// Each setter below silently ignores an invalid type or id.
	/// </summary>
	public void SetMarkerAlwaysVisible(MarkerType inType, int inId, bool inVal) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.alwaysVisible = inVal;}
	}
	public void SetMarkerRotateAway(MarkerType inType, int inId, bool inVal) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.rotateAway = inVal;}
	}
	public void SetMarkerRotateAwayOffScreen(MarkerType inType, int inId, bool inVal) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.rotateAwayOffScreen = inVal;}
	}
	public void SetMarkerSprite(MarkerType inType, int inId, MarkerSprites inSprite) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.sprite = inSprite;}
	}
	public void SetMarkerOffScreenSprite(MarkerType inType, int inId, MarkerSprites inSprite) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.offScreenSprite = inSprite;}
	}
	// state before id, as its callers pass it
	public void SetMarkerState(MarkerType inType, MarkerStates inState, int inId) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.state = inState;}
	}
	public void SetMarkerScale(MarkerType inType, int inId, Vector3 inScale) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.scale = inScale;}
	}
	public void SetMarkerLocation(MarkerType inType, int inId, Vector3 inLocation) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.location = inLocation;}
	}
	public void SetMarkerRotation(MarkerType inType, int inId, float inRotation) {
		Marker m = getMarker(inType, inId);
		if(m != null) {m.rotation = inRotation;}
	}
}
