using UnityEngine;

public class RacePickupManager : MonoBehaviour {

}

// A race pick-up: the racer who drives through it gets a random weapon; it is ready again a few seconds later.
public class RacePickup : CObject {
	private float _regeneratingTime;

	void OnTriggerEnter(Collider other) {
		Motorcycle_Controller car = other.GetComponentInParent<Motorcycle_Controller>();
		// Only a ready pickup gives a weapon, and only to a racer with a competitor.
		// GetComponentInParent lets child colliders count.
		if(m_state == PickupState.state_ready && car != null && car.competitor != null) {
			_regeneratingTime = Time.time + 4f;
			car.competitor.setWeapon(Competitor.WeaponType.weapon_random);
			m_state = PickupState.state_regenerating;
		}
	}

	public override void Tick() {
		base.Tick();
		// The pickup is ready again on the first Tick after its 4 s are up.
		if(m_state == PickupState.state_regenerating && Time.time > _regeneratingTime) {
			m_state = PickupState.state_ready;
		}
	}
}
