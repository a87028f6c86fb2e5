/*
 * Manages an AI vehicle whose components switch between off, a low-quality set and a high-quality
 * set depending on where the player's bike is. Each Tick runs secondaryCheck, which returns
 * whether the vehicle should run and also sets highQualitySubState. Tick then toggles the script
 * and object arrays only when either value changed, activates or deactivates the GameObject, and
 * keeps the object in the right culling grid cell through CObjectManager. Turning off after being
 * on calls ResetObject, which sends the vehicle back to its start pose and holds it hidden until
 * it has left the player's range once. Start picks one mesh variant, shared by the hi and lo mesh
 * filters and the mesh collider.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class CVehicle : CObject
{

	public bool isChaseBike;
	public bool parked;

	public Behaviour[] allQualityScripts;

	public Behaviour[] lowQualityScripts;
	public Behaviour[] highQualityScripts;
	public GameObject[] lowQualityObjects;
	public GameObject[] highQualityObjects;
	public MeshFilter[] hiMeshFilters;
	public MeshFilter[] loMeshFilters;
	public Mesh[] hiSharedMeshes;
	public Mesh[] loSharedMeshes;

	public MeshCollider meshCollider;

	private NavMeshAgent navAgent;
	private AIHandler myHandler;

	private int meshID;

	private Motorcycle_Controller _myController;
	/// <summary>
	/// Looked up on first use and then cached.
	/// </summary>
	public Motorcycle_Controller myController
	{
		get
		{
			if( _myController == null )
			{
				_myController = GetComponent< Motorcycle_Controller >();
			}

			return _myController;
		}
	}

	public override void ResetObject()
	{
		base.ResetObject();
		// Keeps the vehicle hidden after the reset until secondaryCheck reports it out of range
		// once (see Tick).
		waitTillAwayFromPlayer = true;

		if (_body && _body.isKinematic == false)
		{
			_body.angularVelocity = Vector3.zero;
			_body.velocity = Vector3.zero;
		}

		// Recovery runs before the start pose is restored. Velocities are zeroed again afterward
		// so the teleported body carries no motion.
		myHandler.RecoverVehicle(true);
		_thisTransform.position = _startPos;
		_thisTransform.localEulerAngles = _startRotation;

		if( _body != null )
		{
			_body.velocity = Vector3.zero;
			_body.angularVelocity = Vector3.zero;
		}
		checkGrid();
	}

	public float _maxDistance = 1600;
	public float _minDistance = 1.96f;
	public float _maxStep = 0.2f;


	public int forceMeshID = -1;

	public override void Start()
	{
		base.Start();

		navAgent = GetComponent<NavMeshAgent>();
		myHandler = GetComponent<AIHandler>();

		if (m_alwaysEnabled == false)
		{
			gameObject.SetActive(false);
		}


		// The int overload of Range excludes the upper bound. With more than one variant and no
		// forced ID, the last index becomes the one before it. So with 4 meshes only indices 0–2
		// are used, and 2 is twice as likely.
		meshID = UnityEngine.Random.Range(0, hiSharedMeshes.Length);

		if (forceMeshID >= 0)
		{
			meshID = forceMeshID;
		}

		else if (hiSharedMeshes.Length > 1)
		{
			if (meshID == hiSharedMeshes.Length - 1)
			{
				meshID--;
			}
		}

		foreach (MeshFilter loFilt in loMeshFilters)
		{
			// loSharedMeshes needs at least meshID + 1 entries, just like hiSharedMeshes.
			loFilt.sharedMesh = loSharedMeshes[meshID];
		}

		foreach (MeshFilter hiFilt in hiMeshFilters)
		{
			hiFilt.sharedMesh = hiSharedMeshes[meshID];
		}

		if (forceMeshID > -1)
		{
			var ourCont = GetComponent<EVP.VehicleController>();

			for( int i = 0; i < ourCont.wheels.Length; i++ )
			{
				var wheel = ourCont.wheels[i];


				// Forced variants spread the wheels: the wheel's grandparent moves 0.28 along
				// local -X for even indices and +0.28 for odd ones.
				wheel.wheelTransform.parent.parent.localPosition += Vector3.right * (i % 2 == 0 ? -1 : 1) * 0.28f;
			}
		}

		if (meshCollider != null)
		{
			meshCollider.sharedMesh = hiSharedMeshes[meshID];
		}
	}

	/// <summary>
	/// These are squared distances for 140 and 50 units.
	/// </summary>
	float thresh_far = 140 * 140;
	float thresh_mid = 50 * 50;
	public bool highQualitySubState;
	public bool lastStubStateVisible;
	/// <summary>
	/// Returns whether the vehicle should run and sets highQualitySubState as a side effect. Team
	/// vehicles are always on and high quality. Others are off beyond 50 units when more than about
	/// 98 degrees behind the player's heading (dot below -0.14). They are off beyond 140 units
	/// unless debugging everything, low quality from 50 to 140, and high quality inside 50.
	/// </summary>
	protected override bool secondaryCheck()
	{
		if (GameManager.playerInGame == false)
		{
			return false;
		}

		// Never runs in online mode or after a network disconnect.
		if (NetplayManager.onlineMode || NetplayManager.networkDisconnectedFlag)
		{
			return false;
		}

		if (Motorcycle_Controller.playerCar == null)
		{
			return false;
		}

		if (myController.isInTeam)
		{
			highQualitySubState = true;
			return true;
		}

		highQualitySubState = false;

		if (_thisTransform == null)
		{
			return true;
		}


		float dot = Vector3.Dot(Motorcycle_Controller.playerCar._thisTransform.forward, (_thisTransform.position - Motorcycle_Controller.playerCar._thisTransform.position).normalized);

		Vector2 toTarget = new Vector2(CObject.lastPlayerX - _thisTransform.position.x, CObject.lastPlayerZ - _thisTransform.position.z);


		if (dot < -0.14)
		{
			if (CObjectManager.shouldDebugEverything == false)
			{
				if (toTarget.sqrMagnitude > thresh_mid)
				{
					highQualitySubState = false;
					return false;
				}
			}
		}
		

		if (toTarget.sqrMagnitude > thresh_far)
		{
			highQualitySubState = false;

			return CObjectManager.shouldDebugEverything;
		}
		if (toTarget.sqrMagnitude > thresh_mid)
		{
			highQualitySubState = false;
			return true;
		}
		
		highQualitySubState = true;
		return true;
	}

	public override void stateChanged( bool currVal )
	{
		Debug.Log("STATE CHANGE!");
	}


	public override void PositionChanged()
	{
		base.PositionChanged();

		if (myGridValue != originalGridValue)
		{
			checkGrid();
		}
	}


	/// <summary>
	/// Moves the object into the grid cell under its current X/Z through CObjectManager. Vehicles
	/// marked always enabled are left in their current cell.
	/// </summary>
	private void checkGrid()
	{
		if (m_alwaysEnabled)
		{
			return;
		}
		int currGridPos = myGridValue;
		int newGridPos = GridCulling.getGridForPosition(_thisTransform.position.x, _thisTransform.position.z);

		if (currGridPos != newGridPos)
		{
			CObjectManager.moveObject(this, newGridPos);
		}
	}


	private bool calledAIInit;
	public bool updateFromSwitch;

	public bool waitTillAwayFromPlayer = false;
	public void hideBecauseOfRespawnRequired()
	{
		waitTillAwayFromPlayer = true;
	}



	bool wasInternallyEnabled;
	public override void Tick()
	{
		base.Tick();

		bool enableThis = false;

		bool visByMCGrid = secondaryCheck();

		// The hold is released once secondaryCheck returns false, so a reset vehicle reappears
		// only after first leaving the player's range or view.
		if( waitTillAwayFromPlayer )
		{
			if( visByMCGrid == false )
			{
				waitTillAwayFromPlayer = false;
			}
		}

		if( visByMCGrid && !waitTillAwayFromPlayer )
		{
			enableThis = true;
		}

		// Going from on to off resets the vehicle, which also sets the hold again.
		if (enableThis == false && wasInternallyEnabled == true)
		{
			ResetObject();
		}

		if( !m_alwaysEnabled )
		{
			Debug.LogError("mark cars alwaysenabled and perform secondarycheck manually");
		}

		checkGrid();

		if( myHandler != null )
		{
			myHandler.parked = parked;
		}

		// Component sets are touched only when quality or enabled state changed.
		// lastStubStateVisible is stored only while enabled, so a re-enable still refreshes
		// because the enabled flag differs.
		bool updateScripts = lastStubStateVisible != highQualitySubState || enableThis != wasInternallyEnabled;

		if( updateScripts)
		{
			foreach( var script in allQualityScripts )
			{
				if( script != null )
				{
					script.enabled = enableThis;
				}
			}
			
			// Quality-specific sets are on only while the vehicle is on, so turning off disables
			// every set.
			foreach( var hiScript in highQualityScripts )
			{
				if( hiScript != null )
				{
					hiScript.enabled = highQualitySubState && enableThis;
				}
			}
			
			foreach( var loScript in lowQualityScripts )
			{
				if( loScript != null )
				{
					loScript.enabled = !highQualitySubState && enableThis;
				}
			}
			
			foreach( var hiObj in highQualityObjects )
			{
				if( hiObj != null )
				{
					hiObj.SetActive( highQualitySubState && enableThis );
				}
			}
			
			foreach( var loObj in lowQualityObjects )
			{
				if( loObj != null )
				{
					loObj.SetActive( !highQualitySubState && enableThis );
				}
			}

			if (enableThis)
			{
				lastStubStateVisible = highQualitySubState;

				// Stops the agent from moving or rotating the transform itself.
				if (navAgent != null)
				{
					//its null when meant to be a stub
					navAgent.updatePosition = false;
					navAgent.updateRotation = false;
				}

				// The AI handler gets an init request only the first time the vehicle turns on.
				if (!calledAIInit)
				{
					calledAIInit = true;
					myHandler.updateReason = AIHandler.reasonType.init;
				}
			}
		}

		// Activation comes last, after the component sets have been configured.
		if( gameObject.activeSelf != enableThis )
		{
			gameObject.SetActive( enableThis );
		}

		wasInternallyEnabled = enableThis;
	}

	private float fixAngle(float inAngle)
	{
		while (inAngle > 360)
		{
			inAngle -= 360;
		}

		while (inAngle < 0)
		{
			inAngle += 360;
		}

		if (inAngle > 180)
		{
			inAngle -= 360;
		}

		return inAngle;
	}
}
