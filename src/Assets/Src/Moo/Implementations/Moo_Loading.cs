/*
 * Shows a loading screen and, a little over 0.1 s after it finishes popping up, asks
 * Screen_Manager once to go to the loading game scene. didPopUp records the time and safeUpdate
 * waits for it; calledInit is never reset, so each instance makes the request at most once.
 */
using UnityEngine;

public class Moo_Loading : MooMenu {
	private bool calledInit = false;
	/// <summary>
	/// -1 means didPopUp has not run yet, so safeUpdate waits.
	/// </summary>
	float popupTime = -1f;
	public static Moo_Loading self;

	public static void show(){
		MooManager.show ("moo_loading");
		GoogleAnalytics.Instance.LogScreen ("Loading...");
	}

	public override void safeStart(){

	}

	public override void safeUpdate (){
		if (popupTime != -1f) {
			if (Time.time > popupTime + 0.1f && !calledInit) {
				if (Screen_Manager.Instance != null) {
					calledInit = true;
					Screen_Manager.Instance.GotoLoadingGameScene (true);
				}
			}
		}
	
	}

	public override void popUp (){
		base.popUp ();
		transform.localScale = Vector3.one;
		self = this;

	}
	public override void didPopUp (){
		popupTime = Time.time;
		base.didPopUp ();
	}

	public override void popDown (bool forced)
	{
		base.popDown (forced);
	}
	public override void didPopDown (bool forced)
	{
		base.didPopDown (forced);
	}
	public override void buttonPressed (string inString)
	{
		

	}
}
