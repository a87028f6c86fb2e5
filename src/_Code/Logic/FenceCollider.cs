/*
 * Drives a breakable scenery piece, such as a fence or tree, that sits frozen until a player
 * vehicle hits it hard enough, then falls under physics. Start puts it into a dormant state as a
 * trigger with a kinematic, sleeping body. stateChanged switches between dormant, solid and
 * falling physics setups, and RestoreMe puts a fallen piece back. OnCollisionEnter decides when a
 * hit knocks the piece over and raises the static pendingHit flag for the local vehicle, while
 * UpdateQuality swaps between two meshes by detail level.
 */
using UnityEngine;

public class FenceCollider : CObject
{
	/// <summary>
	/// Raised by a knockdown from the local player's vehicle and cleared in every Start.
	/// </summary>
	public static bool pendingHit = false;
	
	public static int staticActivationCounter;
	public static int staticDeactivationCounter;
	public int publicActivationCounter;
	public int publicDeactivationCounter;
	
	public Mesh highDetailMesh;
	public Mesh lowDetailMesh;
	
	/// <summary>
	/// Local-space pivot points; the world properties convert through this transform, so setting a
	/// world pivot stores its local equivalent.
	/// </summary>
	public Vector3 zpivotLeft = new Vector3(-2.6f,0.88f,0f);
	public Vector3 zpivotRight = new Vector3(2.6f,0.88f,0f);
	public Vector3 worldPivotLeft {
		get { return transform.TransformPoint(zpivotLeft); }
		set { zpivotLeft = transform.InverseTransformPoint(value); }
	}
	public Vector3 worldPivotRight {
		get { return transform.TransformPoint(zpivotRight); }
		set { zpivotRight = transform.InverseTransformPoint(value); }
	}
	public Vector3 localPivotLeft {
		get { return zpivotLeft; }
		set { zpivotLeft = value; }
	}
	public Vector3 localPivotRight {
		get { return zpivotRight; }
		set { zpivotRight = value; }
	}
	public Vector3 worldHandleLeft = Vector3.left;
	public Vector3 worldHandleRight = Vector3.right;
	
	Rigidbody _myBody;
	BoxCollider _myColl;
	
	public bool isHeavy = false;
	public bool isTree = false;
	
	/// <summary>
	/// Threshold on squared relative speed; 30 means a hit faster than about 5.48 m/s knocks the
	/// piece over.
	/// </summary>
	public float sqrVel = 30f;
	
	[Header("Readonly..")]
	public bool isFalling = false;
	
	MeshFilter myFilter;


	/// <summary>
	/// Walks up the hierarchy from t and returns the first Rigidbody that is not this object's own,
	/// or null past the root.
	/// </summary>
	public Rigidbody findRigidParent(Transform t)
	{
		if ( t.GetComponent<Rigidbody>() != null && t.GetComponent<Rigidbody>() != _myBody ) { return t.GetComponent<Rigidbody>(); }
		if ( t.parent != null ) { return findRigidParent(t.parent); }
		return null;
	}

	public override void Start()
	{
		base.Start();
		
		pendingHit = false;
		
		// Pieces flagged m_alwaysEnabled skip the mesh hiding and the trigger and kinematic setup.
		if ( !m_alwaysEnabled )
		{
			showMesh(false, false);
	
			_myBody = GetComponent<Rigidbody>();
			_myColl = GetComponent<BoxCollider>();
			
			
			if ( _myBody != null ) { _myBody.isKinematic = true; }
			if ( _myBody != null ) { _myBody.Sleep(); }
			if ( _myColl != null ) { _myColl.isTrigger = true; }
			
		}
	
		if ( isTree )
		{
			Imposter imp = gameObject.AddComponent<Imposter>();
			imp.maxDistance = 250f;
			imp.angleTolerance = 18f;
			imp.zOffset = 0.99f;
			imp.maxTextureSize = 128;
			imp.dynamic = true;
		}
	}
	
	public override void UpdateQuality()
	{
		base.UpdateQuality();
		
		if ( highDetailMesh != null && lowDetailMesh != null ) {
		
			if ( myFilter == null ) { myFilter = GetComponent<MeshFilter>(); }
			
			// Detail level 0 selects the high detail mesh and any other level the low one; the
			// mesh is assigned only when it changes, and nothing happens unless both meshes are
			// set.
			Mesh requestedMesh = (Moo_Detect.detailLevel == 0) ? highDetailMesh : lowDetailMesh;
			
			if ( myFilter.sharedMesh != requestedMesh ) {
				myFilter.sharedMesh = requestedMesh;
			}
			
		}
	}
	
	public override void RestoreMe()
	{
		// Returns the piece to its recorded start position and rotation as a frozen trigger;
		// isFalling is cleared only here.
		if ( _thisTransform != null )
		{
			_thisTransform.position = _startPos;
			_thisTransform.localEulerAngles = _startRotation;
		
			if ( _myColl != null ) { _myColl.isTrigger = true; }
			if ( _myBody != null ) { _myBody.useGravity = false; }
			if ( _myBody != null ) { _myBody.constraints = RigidbodyConstraints.FreezeAll; }
			
			isFalling = false;
		}
	}

	public override void stateChanged(bool currVal)
	{
		bool nowEnabled = currVal;
		
		
		// A falling piece keeps full dynamic physics whatever currVal is. Otherwise, enabled means
		// a solid but frozen collider, and disabled means a frozen trigger with its motion
		// cleared.
		if ( isFalling )
		{
			if ( _myColl != null ) { _myColl.isTrigger = false; }

			if ( _myBody != null ) { _myBody.isKinematic = false; }			
			if ( _myBody != null ) { _myBody.useGravity = true; }			
			if ( _myBody != null ) { _myBody.constraints = RigidbodyConstraints.None; }			
		}
		else if ( nowEnabled )
		{
			// Light pieces gain a Rigidbody on demand; trees and heavy pieces keep whatever body
			// they had.
			if ( !isTree && !isHeavy && _myBody == null )
				_myBody = gameObject.AddComponent<Rigidbody>();
					
			if ( _myColl != null ) { _myColl.isTrigger = false; }
			if ( _myBody != null ) { _myBody.useGravity = false; }
			if ( _myBody != null ) { _myBody.constraints = RigidbodyConstraints.FreezeAll; }
		}
		else
		{
			if ( _myBody != null ) { _myBody.velocity = Vector3.zero; }
			if ( _myBody != null ) { _myBody.angularVelocity = Vector3.zero; }
			
			if ( _myColl != null ) { _myColl.isTrigger = true; }
			
			if ( _myBody != null ) { _myBody.useGravity = false; }
			if ( _myBody != null ) { _myBody.constraints = RigidbodyConstraints.FreezeAll; }
		}
		
		
		
		
		
		
		
		// Interpolation is on only while enabled.
		if ( _myBody != null ) { _myBody.interpolation = (nowEnabled) ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None; }
		
	}

	public void OnCollisionEnter(Collision c)
	{
		if ( !enabled ) { return; }
		
		if ( isFalling ) { return; }
		
		// A null collision skips the vehicle and speed checks and always knocks the piece over.
		// Real collisions count only from a non-AI vehicle whose colliding object has its own
		// Rigidbody.
		Motorcycle_Controller mc = ( c == null ) ? null : Motorcycle_Controller.getMCFromParent(c.gameObject);
		if ( c != null && ( mc == null || (mc != null && mc.isAI) ) ) { return; }
		
		Rigidbody crigid = ( c == null ) ? null : c.gameObject.GetComponent<Rigidbody>();

		
		if ( !isFalling && ( c == null || crigid != null ) )
		{
			bool do_hit = false;
			
			if ( c == null || ( c != null && c.relativeVelocity.sqrMagnitude > sqrVel ) )
			{
				do_hit = true;
			}
			
			
			if ( do_hit )
			{
				// Only a local vehicle raises pendingHit; remote network vehicles still knock the
				// piece over.
				if ( mc != null && !mc.remoteNetworkVehicle ) {
					pendingHit = true;
				}
				
				isFalling = true;
				
				
				// A Rigidbody is added if missing so the piece can fall, with gravity on and
				// constraints released.
				if ( _myBody == null )
					_myBody = gameObject.AddComponent<Rigidbody>();
					
				if ( _myColl != null ) { _myColl.isTrigger = false; }
				if ( _myBody != null ) { _myBody.useGravity = true; }
				if ( _myBody != null ) { _myBody.constraints = RigidbodyConstraints.None; }
				_myBody.interpolation = RigidbodyInterpolation.Interpolate;
				
				
				if ( isHeavy || isTree )
				{
					// Heavy pieces and trees halve the hitting body's velocity unless that body is
					// kinematic.
					if ( crigid != null ) { if ( !crigid.isKinematic ) { crigid.velocity *= 0.5f; } }
				}
				
			}
		}
	}
}
