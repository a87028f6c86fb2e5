/*
 * Holds an AI handler reference and receives collision-enter callbacks.
 */
using UnityEngine;

public class AICrashHandler : MonoBehaviour {

	public AIHandler SelfAIHandler;

	void OnCollisionEnter(Collision collision)
	{
	}
}
