/*
 * Pickup trigger that reacts when a collider belonging to a Motorcycle_Controller enters while the
 * pickup is ready. In cone mode it adds boost fuel to that car; otherwise it fires a boost through
 * useNos. Either way it then enters a regenerating state, and Tick returns it to ready once the
 * stored time has passed.
 */
using System;
using UnityEngine;

public class CGroundBoost : CObject {
	/// <summary>
	/// Time.time after which Tick returns the pickup from regenerating to ready; ResetObject zeroes
	/// it.
	/// </summary>
	private float _regeneratingTime;
	public bool isCone;
	public AudioSource mySource;
	public float boostTime = 2;
	public float boostMultiplier = 1;

	private float randomAroundZero() {
		return 0.5f - UnityEngine.Random.value;
	}

	/// <summary>
	/// Random.value lies in [0, 1], so the result spans 0.5 to 1.
	/// </summary>
	private float randomHalfToOne() {
		return 0.5f + UnityEngine.Random.value * 0.5f;
	}

	void OnTriggerEnter(Collider inObj) {
		// Cones react only within the near-player range, so a cone hit far from the tracked camera
		// position stays ready.
		if(isCone) {
			if(m_state == PickupState.state_ready && s_isNearPlayer(_thisTransform) && CarFromCollider(inObj)) {
				// Cones stay down for 8 seconds: a cone hit at Time.time 30 is ready again on the
				// first Tick after 38.
				_regeneratingTime = Time.time + 8f;
				doSound(true);
				Vector3 localPos = _lastCar.transform.InverseTransformPoint(transform.position);
				bool onLeft = localPos.x < 0;
				Vector3 pushDir = _lastCar.transform.right * 0.5f;
				if(onLeft) {
					pushDir *= -1f;
				}
				pushDir.Scale(new Vector3(0.42f * randomHalfToOne(), 0, 0.42f * randomHalfToOne()));
				pushDir += Vector3.up * 0.1f;
				m_state = PickupState.state_regenerating;
				_lastCar.boostFuel += 0.24f;
				FrameTicker.fullUpdateFrames = 20;
			}
		} else if(m_state == PickupState.state_ready && CarFromCollider(inObj)) {
			// The short 0.05 s wait stops the pad firing again when several of the car's colliders
			// enter at nearly the same moment.
			_regeneratingTime = Time.time + 0.05f;
			_lastCar.useNos(false, false, false, false, true);
			// The boost applies to any car, but sound and puffs play only near the player.
			if(s_isNearPlayer(_thisTransform)) {
				doSound(false);
				Puff.makeManyPuffs(transform.position, false, 1f);
			}
			m_state = PickupState.state_regenerating;
		}
	}

	/// <summary>
	/// Adds an AudioSource on first use if none is assigned. The woo clip reads _lastCar, so it
	/// depends on CarFromCollider having just set it.
	/// </summary>
	public void doSound(bool isCone = false) {
		if(mySource == null) {
			mySource = gameObject.AddComponent<AudioSource>();
		}
		mySource.playOnAwake = false;
		mySource.loop = false;
		if(isCone) {
			mySource.clip = SoundHandler.randomClip(SoundHandler.Sounds.popcone);
			if(!_lastCar.isAI) {
				SoundHandler.playClip(SoundHandler.Sounds.woo);
			}
		} else {
			mySource.clip = SoundHandler.randomClip(SoundHandler.Sounds.weap_rocket);
		}
		mySource.Play();
	}

	public override void Tick() {
		base.Tick();
		// This only runs while the manager is ticking this object's cell.
		if(m_state == PickupState.state_regenerating && Time.time > _regeneratingTime) {
			m_state = PickupState.state_ready;
		}
	}

	public override void ResetObject() {
		base.ResetObject();
		m_state = PickupState.state_ready;
		showMesh(currentlyEnabled, false);
		_regeneratingTime = 0;
	}
}
