// Stand-in for Edy's Vehicle Physics VehicleController: throttle, brake, handbrake and steer inputs turned into force and turning on the car's Rigidbody; only what the game calls.
using System;
using UnityEngine;

namespace EVP
{
	[Serializable]
	public class Wheel
	{
		public WheelCollider wheelCollider;
		public Transform wheelTransform;
		public bool steer;
	}

	public class VehicleController : MonoBehaviour
	{
		public Wheel[] wheels = new Wheel[0];

		public float maxSpeedForward = 27.78f;
		public float maxSpeedReverse = 12f;
		public float maxDriveForce = 2000f;
		public float maxBrakeForce = 3000f;
		public float maxSteerAngle = 35f;
		public bool steeringLimit = true;
		public float steeringLimitRatio = 0.5f;
		public float tireFriction = 1f;
		public float tireFrictionBalance = 0.5f;
		public float lateralSlipMultiplier = 1f;
		public float guaranteedMinDownForce;

		public float throttleInput;
		public float brakeInput;
		public float handbrakeInput;
		public float steerInput;

		/// <summary>Speed along the car's forward, in m/s; negative when reversing.</summary>
		public float speed { get; private set; }
		// The steering angle of the front wheels, in degrees; positive to the right.
		public float steerAngle { get; private set; }

		internal bool grounded;
		Rigidbody body;

		void FixedUpdate()
		{
			if (body == null) body = GetComponent<Rigidbody>();
			if (body == null || body.isKinematic) return;
			Vector3 fwd = transform.forward, right = transform.right, up = transform.up, v = body.velocity;
			float dt = Time.fixedDeltaTime, wheelbase = Wheelbase();
			float throttle = Mathf.Clamp(throttleInput, -1f, 1f), brake = Mathf.Clamp01(brakeInput), handbrake = Mathf.Clamp01(handbrakeInput);
			speed = Vector3.Dot(v, fwd);
			grounded = IsGrounded();

			// The sideways acceleration that the tyres hold; a pulled handbrake locks the rear ones and lets the car slide.
			float grip = tireFriction * (Physics.gravity.magnitude + guaranteedMinDownForce / Math.Max(body.mass, 0.01f)) * (1f - 0.5f * handbrake);

			float limit = maxSteerAngle;
			if (steeringLimit && speed * speed > 0.01f)
			{
				float gripAngle = (float)Math.Atan(wheelbase * grip / (speed * speed)) * Mathf.Rad2Deg;
				if (gripAngle < limit) limit = gripAngle + (limit - gripAngle) * Mathf.Clamp01(steeringLimitRatio);
			}
			steerAngle = Mathf.Clamp(steerInput, -1f, 1f) * limit;
			foreach (Wheel w in wheels)
				if (w != null && w.steer && w.wheelCollider != null) w.wheelCollider.steerAngle = steerAngle;
			if (!grounded) return;

			body.AddForce(-up * guaranteedMinDownForce);

			float top = throttle >= 0f ? maxSpeedForward : maxSpeedReverse;
			float fade = throttle * speed > 0f ? Mathf.Clamp01(1f - Mathf.Abs(speed) / Math.Max(top, 0.1f)) : 1f;
			body.AddForce(fwd * (throttle * maxDriveForce * fade));

			float stop = Mathf.Min(Math.Max(brake, 0.5f * handbrake) * maxBrakeForce, body.mass * Mathf.Abs(speed) / dt);
			if (stop > 0f) body.AddForce(fwd * (-Mathf.Sign(speed) * stop));

			float lateral = Vector3.Dot(v, right), hold = grip / Math.Max(lateralSlipMultiplier, 0.01f) * dt;
			body.AddForce(right * -Mathf.Clamp(lateral, -hold, hold), ForceMode.VelocityChange);

			// Bicycle model: the tyres pull the yaw rate towards speed * tan(steer) / wheelbase, as far as the front ones hold.
			float most = 2f * Mathf.Clamp01(tireFrictionBalance) * grip / Math.Max(Mathf.Abs(speed), 0.1f);
			float yawRate = Mathf.Clamp(speed * (float)Math.Tan(steerAngle * Mathf.Deg2Rad) / wheelbase, -most, most);
			Vector3 spin = body.angularVelocity;
			float yaw = Vector3.Dot(spin, up), pull = 2f * grip / wheelbase * dt;
			body.angularVelocity = spin + up * Mathf.Clamp(yawRate - yaw, -pull, pull);
		}

		bool IsGrounded()
		{
			bool any = false;
			foreach (Wheel w in wheels)
			{
				if (w == null || w.wheelCollider == null) continue;
				if (w.wheelCollider.isGrounded) return true;
				any = true;
			}
			return !any;
		}

		float Wheelbase()
		{
			float front = float.MinValue, rear = float.MaxValue;
			foreach (Wheel w in wheels)
			{
				if (w == null || w.wheelCollider == null) continue;
				float z = transform.InverseTransformPoint(w.wheelCollider.transform.position).z;
				front = Math.Max(front, z);
				rear = Mathf.Min(rear, z);
			}
			return front - rear > 0.1f ? front - rear : 2.5f;
		}
	}
}
