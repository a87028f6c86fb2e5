/*
 * If no GameManager exists at Awake, destroys every GameObject in the scene, itself included, and
 * loads scene 0. Otherwise it removes only its own GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Squizzer : MonoBehaviour 
{
	
	public GameObject[] destroyList;
	
	
	void Awake()
	{
		if(GameManager.Instance == null)
		{
			GameObject[] list = FindObjectsOfType<GameObject>();
			for (int i=list.Length-1; i>=0; i--)
			{
				DestroyImmediate(list[i]);
			}

			SceneManager.LoadScene(0);
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}
}
