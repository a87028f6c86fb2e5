using UnityEngine;

// Which screens are open, told by the menus as they open and close. "xAvailable" means x may be opened:
// it is false while x is open (or, for loading, while a scene is loading).
public static class StateManager
{
	public static bool loadingAvailable = true;
	public static bool carSelectAvailable = true;
	public static bool controlSelectAvailable = true;
	public static bool returnButtonAvailable = true;

	// set by GameManager when a level (not the main menu) has finished loading
	public static bool levelLoaded = false;

	// the mission intro (Moo_MissionStart) is up
	public static bool doingMissionIntro = false;

	// a race or mission evaluation (Moo_Eval, Moo_NetEval) is up
	public static bool evalShowing = false;

	#region notifications
	public static void loadingStarted()
	{
		loadingAvailable = false;
		// Dropping levelLoaded here keeps every derived state false until GameManager reports the
		// new level loaded.
		levelLoaded = false;
	}
	public static void loadingFinished()
	{
		loadingAvailable = true;
	}

	public static void carSelectOpen()
	{
		carSelectAvailable = false;
	}
	public static void carSelectClosed()
	{
		carSelectAvailable = true;
	}

	public static void controlSelectOpened()
	{
		controlSelectAvailable = false;
	}
	public static void controlSelectClosed()
	{
		controlSelectAvailable = true;
	}

	public static void returnButtonOpen()
	{
		returnButtonAvailable = false;
	}
	public static void returnButtonClosed()
	{
		returnButtonAvailable = true;
	}

	public static void evalOpened()
	{
		evalShowing = true;
	}
	public static void evalClosed()
	{
		evalShowing = false;
	}

	public static void evalIntroOpened()
	{
		doingMissionIntro = true;
	}
	public static void evalIntroClosed()
	{
		doingMissionIntro = false;
	}
	#endregion

	#region derived states
	// the level is loaded and no garage, selection screen or evaluation stands over it
	public static bool shouldThingsTick
	{
		get
		{
			// returnButtonAvailable and doingMissionIntro are not checked, so a confirm box or the
			// mission intro does not stop ticking.
			return levelLoaded && loadingAvailable && carSelectAvailable && controlSelectAvailable && !evalShowing;
		}
	}

	// as shouldThingsTick, and no mission intro either
	public static bool allClear
	{
		get
		{
			return shouldThingsTick && !doingMissionIntro;
		}
	}

	// network game modes may run: a level is loaded and no scene is loading
	public static bool networkClear
	{
		get
		{
			return levelLoaded && loadingAvailable;
		}
	}

	// the in-game animated labels (stunts, chat) may show: playing or at its results (the chat box runs there), with no confirm box open
	public static bool shouldShowAnimatedGUIElements
	{
		get
		{
			// evalShowing is not checked, so labels stay up over the results. An open confirm box
			// or the mission intro hides them.
			return levelLoaded && loadingAvailable && carSelectAvailable && controlSelectAvailable && !doingMissionIntro && returnButtonAvailable && GameManager.playerInGame;
		}
	}
	#endregion
}
