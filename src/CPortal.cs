/*
 * Paired portals. Entering a ready start portal moves the player car's body to the target portal,
 * sets its heading and forward velocity, and may trigger a boost. The cached heading and velocity
 * are passed to the target, which reimposes them in Tick for several frames while scaling up, then
 * hides again. The start portal becomes ready again a second after use.
 */
using UnityEngine;

public class CPortal : CObject
{
	public bool isStart;
	public CPortal target;

	public enum CollectableState
	{
		state_ready,
		state_regenerating,
		state_null
	};

	private float resetTime;

	/// <summary>
	/// This is separate from the base m_state and is read only by this class.
	/// </summary>
	private CollectableState state;

	public float forcedExitSpeed = 0;

	public float minimum_forcedExitSpeed = 0;

	private float outScale;

	public const float TARG_SCALE = 1.5f;

	public float boostTime = 1;
	public float boostMultiplier = 1;

	public const int rotation_enforce_frames = 10;
	public AudioSource mySource;

	private Vector3 cachedVelocity = Vector3.zero;
	private Vector3 cachedAngle = Vector3.zero;
	private bool reapply_heading_on_next_frame;
	public int reapply_frames = -1;

	public override void Start()
	{
		base.Start();
		// Exit portals start at zero scale and appear only when animate is called.
		if(!isStart) {
			hidePortal();
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Whatever collider enters, the teleport moves Motorcycle_Controller.playerCar, and it
		// needs target to be set.
		if(isStart && state == CollectableState.state_ready) {
			// go directly to target
			state = CollectableState.state_regenerating;
			resetTime = Time.time + 1f;

			Motorcycle_Controller.playerCar.body.transform.position = target.transform.position;
			
			cachedAngle = target.transform.eulerAngles;

			Motorcycle_Controller.playerCar.body.transform.eulerAngles = cachedAngle;

			float speed = Motorcycle_Controller.playerCar.body.velocity.magnitude;// this assumes it's our local player, and not network drive
			// A non-zero forcedExitSpeed wins. Otherwise the entry speed is used, raised to
			// minimum_forcedExitSpeed when that is non-zero and larger: entering at 12 with a
			// minimum of 20 exits at 20. The direction is always the target's forward.
			if(target.forcedExitSpeed != 0) {
				cachedVelocity = target.transform.forward * target.forcedExitSpeed;
			} else {

				if(target.minimum_forcedExitSpeed != 0 && speed < target.minimum_forcedExitSpeed) {
					cachedVelocity = target.transform.forward * target.minimum_forcedExitSpeed;
				} else {
					cachedVelocity = target.transform.forward * speed;
				}
			}
			Motorcycle_Controller.playerCar.body.velocity = cachedVelocity;
			Motorcycle_Controller.playerCar.body.angularVelocity = Vector3.zero;
			target.animate();
			// The boost fires only when the target has both boostTime and boostMultiplier
			// non-zero.
			if(target.boostTime != 0 && target.boostMultiplier != 0)
			{
				Motorcycle_Controller.playerCar.useNos(false, false, false, false, true);// a true boost
			}
			// With rotation_enforce_frames at 10, the target reapplies heading and velocity on 11
			// Ticks, while reapply_frames counts down from 10 to 0.
			target.reapply_heading_on_next_frame = true;
			target.reapply_frames = rotation_enforce_frames;
			target.cachedAngle = cachedAngle;
			target.cachedVelocity = cachedVelocity;
			
			if(mySource != null) {
				mySource.Play();
			}
		}
	}
	/// <summary>
	/// Starts the exit sequence at zero scale; Tick then grows the portal while it is regenerating.
	/// </summary>
	public void animate() {
		hidePortal();
		state = CollectableState.state_regenerating;
	}

	void hidePortal() {
		outScale = 0;
		transform.localScale = Vector3.zero;
	}

	public override void Tick()
	{
		base.Tick();
		// A start portal becomes ready again, and is shown, on the first Tick after resetTime.
		if(isStart) {
			if(state == CollectableState.state_regenerating) {
				// let it go
				if(Time.time > resetTime) {
					state = CollectableState.state_ready;
					showMesh(true);
				}
			}
		} else {
			if(state == CollectableState.state_regenerating) {
				if(reapply_heading_on_next_frame || reapply_frames > -1)
				{
					reapply_heading_on_next_frame = false;
					Motorcycle_Controller.playerCar.body.transform.eulerAngles = cachedAngle;
					Motorcycle_Controller.playerCar.body.velocity = cachedVelocity;
					Motorcycle_Controller.playerCar.body.angularVelocity = Vector3.zero;
					if(reapply_frames > -1) {reapply_frames --;}
				}
				// Each Tick closes 10% of the gap to 1.5. Starting from 0, the scale passes 1.485
				// after 44 Ticks, then hidePortal leaves it at zero scale and the portal is ready.
				outScale += (TARG_SCALE - outScale)/10f;
				if(outScale > (TARG_SCALE-0.015f)) {
					outScale = TARG_SCALE;
					hidePortal();
					state = CollectableState.state_ready;
				}
				transform.localScale = Vector3.one*outScale;
			}
		}
	}

	public override void ResetObject() {
		base.ResetObject();
		state = CollectableState.state_ready;
		// Exit portals are hidden again; a start portal keeps its current scale.
		if(!isStart) {
			hidePortal();
		}
	}
}
