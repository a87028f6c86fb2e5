/*
 * Defines a component whose Start and Update do nothing.
 */
using UnityEngine;

public class MessagePopupManager : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
	}
}
