/*
 * Spatial culling for CObjects. registerObject puts each object into the GridCulling cell for its
 * position, in either a static list or a moving list, or else into an always-enabled list. Every
 * FixedUpdate records the camera position for CObject's near-player test. It then decides which
 * cells are visible around the car's cell and ahead of the camera, keeps a timeout for each cell,
 * and calls enableGrid to show, hide, reset and tick the objects in them. All of this state is
 * static and shared, and the grids are built lazily on the first registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CObjectManager : MonoBehaviour 
{
	public static CObjectManager self;
	/// <summary>
	/// Counts the cells with a positive timeout, which covers cells in view and cells still
	/// counting down after leaving view.
	/// </summary>
	public static int numActiveGrids {
		get {
			int returnVal = 0;
			for(int p = 0; p < gridTimes.Count; p++) {
				if(gridTimes[p] > 0) {
					returnVal ++;
				}
			}
			return returnVal;
		}
	}

	public bool debugEverything;

	/// <summary>
	/// The first instance becomes self; later ones only log an error.
	/// </summary>
	void Start() {
		if(self != null) {
			Debug.LogError("Duplicate CObjectManager instance...");
		} else {
			self = this;
		}
	}

	/// <summary>
	/// Builds one text row per xGridSegs cells and prepends each finished row, so the last row of
	/// cells is printed first. A cell that is on shows the first character of its timeout, so 2.28
	/// shows '2'.
	/// </summary>
	public static string getDebugString {
		get {
			string returnVal = string.Empty;
			string thisString = string.Empty;
			for(int p = 0; p < gridTimes.Count; p++) {
				bool on = gridTimes[p] > 0;
				if(on) {
					thisString += (gridTimes[p]+"")[0];
				} else {
					thisString += ". ";
				}
				thisString += " ";
				if(p%GridCulling.xGridSegs == GridCulling.xGridSegs -1) {
					thisString += "\n";
					returnVal = thisString + returnVal;
					thisString = string.Empty;
				}
			}
			return returnVal;
		}
	}

	public static bool disableEverything = false;
	public static List<CObject> alwaysEnabledObjects = new List<CObject>();// eg, moving platforms
	public static List<List<CObject>> gridObjects = new List<List<CObject>>();
	public static List<List<CObject>> movingObjects = new List<List<CObject>>();
	public static int carGrid = 0;
	/// <summary>
	/// Timeout in seconds for each cell: -1 before the cell is first seen, refilled to 2.28 while
	/// in view, then reduced by fixedDeltaTime and clamped to 0.
	/// </summary>
	public static List<float> gridTimes = new List<float>();//with timeout values
	static List<bool> gridInitialised = new List<bool>();
	public static List<int> activeGridSections = new List<int>();
	static bool canTick = false;
	/// <summary>
	/// Makes the next FixedUpdate treat every cell as changed, so static objects rerun showMesh. It
	/// is cleared at the end of that FixedUpdate.
	/// </summary>
	static bool refreshVisibleGrids = false;
	public static void doRefresh() {
		refreshVisibleGrids = true;
	}
	static bool createdGrids = false;

	/// <summary>
	/// Gathers the CVehicle entries from every moving-object cell first, then calls ResetObject on
	/// each one.
	/// </summary>
	public static void ResetTraffic() {
		// this only cleans the traffic not the curveblocks etc
		List<CObject> vehicles = new List<CObject>();
		for(int cnt = 0; cnt < movingObjects.Count; cnt ++) {
			for(int car = 0; car < movingObjects[cnt].Count; car ++) {
				if(movingObjects[cnt][car] != null && movingObjects[cnt][car] is CVehicle) {
					vehicles.Add(movingObjects[cnt][car]);
				}
			}
		}
		foreach(CObject vehicle in vehicles) {
			vehicle.ResetObject();
		}
	}

	/// <summary>
	/// Moving objects get showMesh on every call. They also get Tick when ticking is allowed and
	/// they end up showing, and they are reset when a change of cell state leaves them hidden.
	/// Static objects get showMesh only when the cell's state has changed. Null entries are removed
	/// with i stepped back, so the next entry is not skipped.
	/// </summary>
	private static void enableGrid(int inGrid, bool inVal, bool doTick = false, bool gridStateChanged = false) {
		if(inGrid == -1) {return;}
		if(inGrid > gridObjects.Count) {return;}
		List<CObject> moverArray = movingObjects[inGrid];
		// clean "bad" entries
		for(int i = 0; i < moverArray.Count; i ++) {
			if(moverArray[i] == null) {
				moverArray.RemoveAt(i);
				i --;
			} else {
				// The return value is the final enabled state, which can differ from inVal because
				// of m_alwaysEnabled or secondaryCheck.
				bool isShowing = moverArray[i].showMesh(inVal);
				if(inVal == false && isShowing == false && gridStateChanged) {
					moverArray[i].ResetObject();
				}
				if(canTick && doTick && isShowing) {
					moverArray[i].Tick();
				}
			}
		}
		// static grid stuff should only update if we have stepped to new grid section
		if(gridStateChanged) {
			List<CObject> gridArray = gridObjects[inGrid];
			for(int i = 0; i < gridArray.Count; i ++) {
				if(gridArray[i] == null) {
					gridArray.RemoveAt(i);
					i --;
				} else {
					gridArray[i].showMesh(inVal,true);
				}
			}
		}
		gridInitialised[inGrid] = true;
	}

	/// <summary>
	/// When this is true, FixedUpdate forces every cell on with an 8-second timeout.
	/// </summary>
	public static bool shouldDebugEverything {
		get {
			if(self == null) {return false;}
			if(self.debugEverything) {return true;}
			if(SimpleTrafficSpawner.self != null && SimpleTrafficSpawner.self.debugModeAll) {return true;}
			return false;
		}
	}
	public void FixedUpdate () {
		if(CObject.goodToGo) {
			// Uses the current camera when goodToGo; otherwise uses CamEffects.self while
			// Moo_Detect is active. When neither applies, it clears the active mover list and
			// leaves the positions as they were.
			CObject.lastPlayerX = CamEffects.currentCamera.transform.position.x;
			CObject.lastPlayerZ = CamEffects.currentCamera.transform.position.z;
			CObject.lastPlayerVec = CamEffects.currentCamera.transform.position;
		} else if(Moo_Detect.isActive && CamEffects.self != null) {
			CObject.lastPlayerX = CamEffects.self.transform.position.x;
			CObject.lastPlayerZ = CamEffects.self.transform.position.z;
			CObject.lastPlayerVec = CamEffects.self.transform.position;
		} else {
			CObject.resetMoverList();// otherwise the list remains as it was
		}
		canTick = false;
		// Ticking is allowed only under carSelectAvailable, Moo_Detect or the mission intro.
		// Otherwise cells are still shown and hidden, but nothing is ticked.
		if(StateManager.carSelectAvailable || Moo_Detect.isActive) {canTick = true;}
		if(MissionStarter.self != null && Moo_MissionStart.doingIntro) { canTick = true;}
		if(canTick) {
			for(int rr = alwaysEnabledObjects.Count-1; rr >= 0;rr--) {
				if(alwaysEnabledObjects[rr] != null) {
					alwaysEnabledObjects[rr].Tick();
				}
			}
		}
		Camera cc = CamEffects.currentCamera;
		if(cc && !disableEverything) {
			Vector3 ccPosition = cc.transform.position;
			Vector3 ccForward = cc.transform.forward;
			float viewRange = 40;
			bool showAGrid;
			// calc car grid for forwardgrid and for resetting traffic
			carGrid = GridCulling.getGridForPosition(CamEffects.self.transform.position.x,CamEffects.self.transform.position.z);
			int destinationPanel = GridCulling.getGridForPosition(ccPosition + ccForward * viewRange * 1.48f);
			int destinationPanelExtra = GridCulling.getGridForPosition(ccPosition + ccForward * viewRange * 1.8f);
			for(int gridNumber = 0; gridNumber < gridTimes.Count; gridNumber ++) {
				// A cell shows if its index is within 1 of carGrid, equals a look-ahead cell, or
				// is within 1 of the cell one row before or after. With xGridSegs 10 and carGrid
				// 55, cells 44–46, 54–56 and 64–66 show.
				showAGrid = Mathf.Abs(gridNumber-carGrid) < 2;// sometimes we are outside the two frame range, so check that first
				if(!showAGrid) {showAGrid = gridNumber == destinationPanelExtra;}// will "force" show, based on a fat wedge of where we are heading
				if(!showAGrid) {showAGrid = gridNumber == destinationPanel;}
				if(!showAGrid) {showAGrid = Mathf.Abs(gridNumber-GridCulling.xGridSegs-carGrid) < 2;}
				if(!showAGrid) {showAGrid = Mathf.Abs(gridNumber+GridCulling.xGridSegs-carGrid) < 2;}
				if(gridNumber == carGrid) {showAGrid = true;}
				float lastGridTime = gridTimes[gridNumber];
				bool wasOn = lastGridTime > 0;
				bool isOn = showAGrid;
				bool gridStateChanged = false;
				// While out of view the cell is not touched; it reports a change only on the step
				// its timeout reaches zero. Its objects therefore keep their last state for about
				// 2.28 s after leaving view.
				if(!showAGrid) {
					if(gridTimes[gridNumber] > 0) {
						gridTimes[gridNumber]-=Time.fixedDeltaTime;
						// was on and now off, need to tell "moving objects" to turn themselves off, or be transfered to "disabled" for mesh turning off at least
						if(gridTimes[gridNumber] <= 0) {
							gridTimes[gridNumber] = 0;
							gridStateChanged = true;// was on and now off
						}
					}
					isOn = false;
				} else {
					// The initial -1 counts as off, so a cell's first appearance always reports a
					// change.
					if(!wasOn) {gridStateChanged = true;}// was off and now on
					gridTimes[gridNumber] = 2.28f;
				}
				if(shouldDebugEverything) {
					gridTimes[gridNumber] = 8;
					isOn = true;
				}
				if(refreshVisibleGrids) {gridStateChanged = true;}
				// Visible cells are refreshed and ticked on every step; hidden cells are touched
				// only on the step their state changes.
				if(gridStateChanged || isOn) {
					enableGrid(gridNumber,isOn,isOn,gridStateChanged);
				}
			}
		}
		refreshVisibleGrids = false;
	}
	/// <summary>
	/// Objects with no valid cell that are not always enabled are left alone. Otherwise the object
	/// is removed from its cell's lists. With newGrid -1 it is then registered as always enabled;
	/// otherwise it joins newGrid's static or moving list.
	/// </summary>
	public static void moveObject(CObject inObject, int newGrid = -1) {
		if(inObject == null) {return;}
		if(inObject.myGridValue == -1 || inObject.myGridValue >= gridObjects.Count) {
			if(!inObject.m_alwaysEnabled) {
				return;
			}
		}
		if(!inObject.m_alwaysEnabled) {
			if(gridObjects[inObject.myGridValue] != null) {
				gridObjects[inObject.myGridValue].Remove(inObject);
			}
			if(movingObjects[inObject.myGridValue].Contains(inObject)) {
				movingObjects[inObject.myGridValue].Remove(inObject);
			}
		}
		if(newGrid == -1) {// move it from "always enabled to always disabled"
			inObject.m_alwaysEnabled = true;
			registerObject(inObject);
		} else {
			inObject.myGridValue = newGrid;
			refreshVisibleGrids = true;// so it gets re-registered in the enClosure, lack of this caused adding of nulls to the lists and exceptions
			if(!inObject.isMovingObject) {gridObjects[newGrid].Add(inObject);} else {movingObjects[newGrid].Add(inObject);}
		}
	}
	/// <summary>
	/// Does nothing outside play mode, and only objects in the static cell lists receive
	/// UpdateQuality.
	/// </summary>
	public static void UpdateObjectQuality() {
		if(!Application.isPlaying) {
			return;
		}
		for(int i = 0; i < gridObjects.Count; i ++) {
			for(int o = 0; o < gridObjects[i].Count; o ++) {	
				gridObjects[i][o].UpdateQuality();
			}
		}
	}
	public static void RestoreStuff() {
		for(int bunch = 0; bunch < gridObjects.Count; bunch ++) {
			for(int i = 0; i < gridObjects[bunch].Count; i ++) {	
				gridObjects[bunch][i].RestoreMe();
			}
		}
	}

	// makes sure nothing is referencing anything
	public static void Cleanup() {
		// Only entries flagged m_mustDestroyOnClear are removed and destroyed; every other entry
		// stays in place.
		cleanArray(alwaysEnabledObjects);
		for(int i = 0; i < gridObjects.Count; i ++) {
			cleanArray(gridObjects[i]);
		}
		for(int i = 0; i < movingObjects.Count; i ++) {
			cleanArray(movingObjects[i]);
		}
	}
	private static void cleanArray(List<CObject> inArray) {
		// Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
		for(int i = inArray.Count-1; i >=0; i --) {
			CObject thisO = inArray[i];
			if(thisO != null && thisO.m_mustDestroyOnClear) {
				inArray.RemoveAt(i);
				DestroyImmediate(thisO.gameObject);
			}
		}
	}
	// makes the shared mover lists, called fromregisterObject
	private static void createGrids() {
		// Adds one static list, one moving list, a -1 timeout and an uninitialised flag for each
		// GridCulling cell.
		if(createdGrids) {return;} // just once please
		createdGrids = true;
		if(!GridCulling.initialised) {GridCulling.initialise();}
		for(int c = 0; c < GridCulling.size; c ++) {
			gridObjects.Add(new List<CObject>());
			movingObjects.Add(new List<CObject>());
			gridTimes.Add(-1);
			gridInitialised.Add(false);
		}
	}
	/// <summary>
	/// An object already in the always-enabled list is only logged. Other objects are placed in the
	/// cell for their x/z position, keep their first cell as originalGridValue, copy the bounds
	/// GridCulling reports after that lookup, and trigger a full refresh.
	/// </summary>
	public static void registerObject(CObject inObject) {
		if(!createdGrids) {createGrids();}//called from start in various objects otherwise
		if(alwaysEnabledObjects.Contains(inObject)) {
			Debug.Log("Duplicate object registration : "+inObject);
		} else if(inObject.m_alwaysEnabled) {
			alwaysEnabledObjects.Add(inObject);	
		} else {
			int grd = GridCulling.getGridForPosition(inObject.transform.position.x,inObject.transform.position.z);
			inObject.myGridValue = grd;
			if(inObject.originalGridValue == -1) {inObject.originalGridValue = grd;}
			inObject.lowBoundX = GridCulling.lowBoundX;// live
			inObject.lowBoundY = GridCulling.lowBoundY;
			inObject.highBoundX = GridCulling.highBoundX;// live
			inObject.highBoundY = GridCulling.highBoundY;
			if(inObject.isMovingObject) {movingObjects[grd].Add(inObject);} else {gridObjects[grd].Add(inObject);}
			refreshVisibleGrids = true;// so it gets collected on the enClosure
		}
	}
	/// <summary>
	/// Searches only always-enabled objects that are collectable and ready, comparing squared
	/// distances, with -1 meaning no match yet. The range is strict: with inMinDistance 5, a pickup
	/// at 4.9 units qualifies but one at 5 does not, and the result is null if nothing qualifies.
	/// </summary>
	public static CObject findNearestPickup(GameObject inSourceObject,float inMinDistance) {
		float closest = -1;
		CObject nearest = null;
		float minimumSquared = inMinDistance * inMinDistance;
		foreach(CObject o in alwaysEnabledObjects) {
			if(o != null) {
				if(o.m_isCollectable && o.m_state == CObject.PickupState.state_ready) {
					Vector3 pos = o.transform.position;
					float distanceSquared = (pos - inSourceObject.transform.position).sqrMagnitude;
					if (distanceSquared < minimumSquared)
					{
						if(distanceSquared < closest || closest == -1) {
							nearest = o;
							closest = distanceSquared;
						}
					}
				}
			}
		}

		return nearest;
	}
}
