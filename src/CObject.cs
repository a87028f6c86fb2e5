using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base for grid-culled objects. Start registers each one with CObjectManager, which then switches
/// it through showMesh and calls Tick while it is shown.
/// </summary>
public class CObject : MonoBehaviour {
	public enum PickupState {
		state_ready,
		state_regenerating,
		state_fan_spinning
	}
	public static List<CObject> activeMoverList = new List<CObject>();
	public static float lastPlayerX = 0;
	public static float lastPlayerZ = 0;
	public static Vector3 lastPlayerVec = Vector3.zero;
	public static float myLastX = 0;
	public static float myLastZ = 0;
	public static float _dvNearDistance = 68;
	/// <summary>
	/// Compared against sqrMagnitude, so the cutoff is 40 units.
	/// </summary>
	static float _nearPlayerCutoff = 1600;//40^2
	public float reservedTime;// the time until which it is considered "reserved", cleared on reset
	[HideInInspector] public Transform _thisTransform;//cache this as it's used in every frame
	[HideInInspector] public Rigidbody _body;
	public bool m_destroyInMissionMode = false;//some objects should be destroyed in mission mode
	public bool m_isCollectable = false; // If this object is a collectable
	public bool m_alwaysEnabled = false;// some objects (moving platforms) need to always be enabled
	public bool m_spins= false;// is this a spinning collectible
	public bool m_mustDestroyOnClear = false;// destroyed when the manager cleans up
	float spinVal = 0;// for spinning ones, we need to adjust it
	private Renderer _renderer;//cached renderer
	[HideInInspector] public bool isMovingObject;//should this object check for moving-object disabled/enabled? Vehicles for example
	private PickupState _state;
	public PickupState m_state {
		get { return _state; }
		set { _state = value; }
	}
	public int lastReservedBy = -1;
	protected Motorcycle_Controller _lastCar;// last car to make contact with this
	public SkinnedMeshRenderer SMRenderer;
	[HideInInspector] public float m_hideTime = -1;
	[HideInInspector] protected bool _currentlyEnabled = false;//generic reference just so quality changing does not take repeated inspections
	[HideInInspector] protected bool _previouslyEnabled = false;
	[HideInInspector] public bool m_active = true;
	bool _nearPlayerCached;
	protected Vector3 _startPos = Vector3.zero;
	protected Vector3 _startRotation = Vector3.zero;
	bool firstMeshCall = true;//make sure we call show mesh once at least
	public int myGridValue = -1;
	public int originalGridValue = -1;
	public float lowBoundX = -1;
	public float highBoundX = -1;
	public float lowBoundY = 1;
	public float highBoundY = 1;
	public virtual void RestoreMe(){} //some overrides for special cases, taxis for example

	// Called from manager if quality setting has changed
	public virtual void UpdateQuality() {}

	public Vector3 getStartPosition() {
		return _startPos;
	}
	
	public virtual void ResetObject() {
		reservedTime = 0;
	}//override this to animate a reset

	/// <summary>
	/// No Awake, this is called from start
	/// </summary>
	public virtual void Start () {
		// see if we should disable this object now
		if(m_destroyInMissionMode && MissionManager.currentMission != null) {
			// Destroyed before registering, so the manager never holds this object.
			Destroy(this.gameObject);
			return;
		}
		// isMovingObject must be set before registerObject, which uses it to choose between
		// movingObjects and gridObjects.
		if(this is CZombie){isMovingObject = true;}
		if(this is CVehicle){isMovingObject = true;}
		if(this is CStartPlayer){isMovingObject = true;}
		if(this is CNetworkCoin){isMovingObject = true;}
		if(this is CGroundBoost){isMovingObject = true;}
		//register with controller
		CObjectManager.registerObject(this);
		setInitialValues();
		if(_body != null) {_body.Sleep();}//steady now
	}

	public void setInitialValues() {
		//cache some buggers
		_thisTransform = transform;
		_startPos = _thisTransform.position;
		_startRotation = _thisTransform.localEulerAngles;
		_state = m_state;
		_body = GetComponent<Rigidbody>();
		myLastX = _thisTransform.position.x;
		myLastZ = _thisTransform.position.z;
		_renderer = GetComponent<Renderer>();
	}
	public virtual void PositionChanged(){}//override if we need to re-register (we don't at the moment)

	/// <summary>
	/// Climbs the parents recursively until a Motorcycle_Controller is found. Returns null at the
	/// root.
	/// </summary>
	public Motorcycle_Controller getCarParent(Transform inTransform) {
		Motorcycle_Controller car = inTransform.GetComponent<Motorcycle_Controller>();
		if(car != null) {
			return car;
		}
		if(inTransform.parent == null) {return null;}
		return getCarParent(inTransform.parent);
	}

	/// <summary>
	/// Only child colliders named "Collider" or "CollidersBox" count, and the search starts at
	/// their parent. _lastCar is cleared first so a failed test never leaves a stale car.
	/// </summary>
	protected virtual bool CarFromCollider(Collider inObj) {
		_lastCar = null;
		// it may not be the KI or player
		if(inObj.gameObject.name == "Collider" || inObj.gameObject.name == "CollidersBox") {
			if(inObj.transform.parent != null) {
				Motorcycle_Controller findKart = getCarParent(inObj.transform.parent);
				if(findKart != null) {
					_lastCar = findKart;
					return true;
				}
			}
		}
		return false;
	}

	public virtual void Tick () {
		if(m_spins) {
			spinVal += Time.deltaTime;
			// The bob stays between 0 and 0.25 units above the start. The yaw swings ±50 degrees
			// around the start rotation.
			_thisTransform.localPosition = _startPos + new Vector3(0,Mathf.Abs(Mathf.Sin(spinVal * 2.1f)) * 0.25f,0);
			_thisTransform.localEulerAngles = _startRotation + new Vector3(0,Mathf.Sin(spinVal * 2.4486f) * 50,0);
		}
	}


// SUBCLASS PROCESSING
	public bool currentlyEnabled {
		// m_alwaysEnabled overrides whatever showMesh last decided.
		get {return _currentlyEnabled || m_alwaysEnabled;}
	}
	public static void resetMoverList() {
		// The list is replaced only when it is null or non-empty, so an empty list is not
		// reallocated every step.
		if(activeMoverList == null || activeMoverList.Count > 0){
			activeMoverList = new List<CObject>();
		}
	}
	// called mainly from Editor, removes nulls
	public static int actveMoverCount {
		get {
			// Walks backwards so RemoveAt does not skip the next entry.
			for(int c = activeMoverList.Count -1; c > -1; c--) {
				if(activeMoverList[c] == null) {
					activeMoverList.RemoveAt(c);
				}
			}
			return activeMoverList.Count;
		}
	}

	protected virtual bool secondaryCheck() {
		return true;
	}

	//turn on model when close and location ok
	public virtual bool showMesh(bool inVal,bool doDebug = false) {
		// Moving objects also need secondaryCheck to pass. The renderer is written only when it
		// differs. List membership and stateChanged change only on a transition, or on the very
		// first call.
		_previouslyEnabled = _currentlyEnabled;
		bool previous = _currentlyEnabled;
		if(isMovingObject) {
			_currentlyEnabled = m_alwaysEnabled || (inVal && secondaryCheck());//+secondary check
		} else {
			_currentlyEnabled = m_alwaysEnabled || inVal;
		}
		if(_renderer != null && _renderer.enabled != currentlyEnabled) {
			_renderer.enabled = _currentlyEnabled;
		}
		if(previous != _currentlyEnabled || firstMeshCall) {
			firstMeshCall = false;
			//update saved values
			if(isMovingObject) {
				if(_currentlyEnabled) {
					if(activeMoverList.Contains(this) == false) {
						activeMoverList.Add(this);
					}
				} else {
					if(activeMoverList.Contains(this)) {
						activeMoverList.Remove(this);
					}
				}
			}
			stateChanged(_currentlyEnabled);
		}
		return _currentlyEnabled;
	}
	// this is used to allow coins to always be collectable and not render.
	public virtual void stateChanged(bool currVal) {
		// Turns the whole GameObject on or off. Overrides can keep an object collectable while
		// hidden.
		gameObject.SetActive(currVal);
	}

//STATS
	public static bool goodToGo {
		get {
			return GameManager.Instance != null && GameManager.playerInGame && Motorcycle_Controller.playerCar != null;
		}
	}


//SUPERCLASS FUNCTIONALITY
	public bool nearPlayerCached {
		get {
			return _nearPlayerCached;
		}
	}
	//determine if the transform is near the player
	public static bool s_isNearPlayer(Transform inTransform) {
		//may not always be player - for example , the spinner spinning. may not need this
		if(inTransform != null && goodToGo) {
			// calculate without sqrt
		   float range = (inTransform.position - lastPlayerVec).sqrMagnitude;
		   if(range < _nearPlayerCutoff) {
			   return true;
		   }
		} else {}
		return false;
	}
}
