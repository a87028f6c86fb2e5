/*
 * Removes its whole GameObject on Awake whenever the player is in the garage.
 */
using UnityEngine;

public class NotInGarage : MonoBehaviour 
{
	void Awake()
	{
		if (GameManager.playerInGarage)
		{
			DestroyImmediate(gameObject);
		}
	}
}
