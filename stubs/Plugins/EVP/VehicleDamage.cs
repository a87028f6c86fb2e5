// Stand-in for Edy's Vehicle Physics VehicleDamage: hard impacts add damage (no mesh is bent), and Repair undoes it over time; only what the game calls.
using UnityEngine;

namespace EVP
{
	public class VehicleDamage : MonoBehaviour
	{
		const float minImpactSpeed = 3f, repairPerSecond = 0.5f;

		float damage;

		public bool isRepairing { get; private set; }

		void OnCollisionEnter(Collision collision)
		{
			if (!enabled) return;
			float impact = collision.relativeVelocity.magnitude;
			if (impact > minImpactSpeed) damage += (impact - minImpactSpeed) * 0.1f;
		}

		public void Repair()
		{
			if (damage > 0f) isRepairing = true;
		}

		void Update()
		{
			if (!isRepairing) return;
			damage = System.Math.Max(0f, damage - repairPerSecond * Time.deltaTime);
			if (damage <= 0f) isRepairing = false;
		}
	}
}
