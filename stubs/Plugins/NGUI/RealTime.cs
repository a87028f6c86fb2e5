// Stand-in for NGUI's RealTime: time that runs while the game is paused (Time.timeScale 0).
using UnityEngine;

public static class RealTime
{
	public static float time { get { return Time.unscaledTime; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
