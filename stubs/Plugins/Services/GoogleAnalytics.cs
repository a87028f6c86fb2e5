// Stand-in for the game's Google Analytics wrapper: it sends nothing and logs each screen and event that it is asked to record; only what the game calls.
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
	public static GoogleAnalytics Instance { get; private set; }

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if ((object)Instance == this) Instance = null;
	}

	public void LogScreen(string title) { Debug.Log("GoogleAnalytics.LogScreen: " + title); }
	public void LogEvent(string category, string action, long value = 0) { Debug.Log("GoogleAnalytics.LogEvent: " + category + ", " + action + ", " + value); }
	public void IASLogEvent(string category, string action, string label) { Debug.Log("GoogleAnalytics.IASLogEvent: " + category + ", " + action + ", " + label); }
}
