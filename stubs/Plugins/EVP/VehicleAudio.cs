// Stand-in for Edy's Vehicle Physics VehicleAudio: no sound; it keeps the skid ratio and the simulated gear that the engine and tyre sounds would follow; only what the game reads.
using System;
using UnityEngine;

namespace EVP
{
	public class VehicleAudio : MonoBehaviour
	{
		const int gears = 5;

		// How hard the tyres skid, 0..1: sideways slip, or wheels locked by the brakes.
		public float m_skidRatio;
		// 0 while reversing, else 1..5 by the share of top speed.
		public int simulatedGear { get; private set; } = 1;

		VehicleController controller;
		Rigidbody body;

		void Update()
		{
			if (controller == null) controller = GetComponent<VehicleController>();
			if (body == null) body = GetComponent<Rigidbody>();
			if (controller == null || body == null) return;
			float speed = controller.speed;
			simulatedGear = speed < -0.5f ? 0 : Mathf.Clamp(1 + (int)(speed / Math.Max(controller.maxSpeedForward, 0.1f) * gears), 1, gears);
			if (!controller.grounded) { m_skidRatio = 0f; return; }
			float slide = Mathf.Clamp01((Mathf.Abs(Vector3.Dot(body.velocity, transform.right)) - 1f) / 5f);
			float locked = Math.Max(Mathf.Clamp01(controller.handbrakeInput), Mathf.Clamp01(controller.brakeInput) * 0.5f) * Mathf.Clamp01(Mathf.Abs(speed) / 5f);
			m_skidRatio = Math.Max(slide, locked);
		}
	}
}
