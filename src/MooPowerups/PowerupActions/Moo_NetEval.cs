/*
 * Shows the end-of-match results screen for online play. popUp fills the result and score labels
 * for the active race or scavenger mode, updates the saved win count and logs the outcome, then
 * resets the star animations. safeUpdate drops the star objects in one after another on a timer.
 * safeFixedUpdate closes the screen once the predicted server mode leaves the menu, shows the
 * next-game countdown, and runs a four-second advert countdown. The static showing flag and the
 * interstitial timer are shared with other code through the static members.
 */
using UnityEngine;

public class Moo_NetEval : MooMenu{

	/// <summary>
	/// Set by popUp and cleared by unShow; while it is true the bounceStar methods return without
	/// doing anything.
	/// </summary>
	public static bool showing = false;

	public UILabel adLabel;

	public GameObject sparkle1;
	public GameObject sparkle2;
	public GameObject sparkle3;
	
	public GameObject movingStar1;
	public GameObject movingStar2;
	public GameObject movingStar3;
	
	public GameObject targetStar1;
	public GameObject targetStar2;
	public GameObject targetStar3;
	
	private bool didStar1 = false;
	private bool didStar2 = false;
	private bool didStar3 = false;
	
	private float poppedUpTime;

	private bool star1Enabled = false;
	private bool star2Enabled = false;
	private bool star3Enabled = false;
	
	/// <summary>
	/// When false, safeUpdate never activates the moving stars.
	/// </summary>
	bool alwaysDoStars = true;

	/// <summary>
	/// The star scale is captured only on the first popUp, so later popUps can restore it after a
	/// bounce has tweened a star down to zero.
	/// </summary>
	private bool gotOriginalScale = false;
	float originalScale = 1.0f;

	public UILabel nextLevelIn;
	public float countdownTime = 15.0f;
	public float countdownTimeMaster = 10.0f;

	public UILabel txt_position;
	public UILabel txt_name_1;
	public UILabel txt_name_2;
	public UILabel txt_name_3;

	/// <summary>
	/// Zero means no interstitial has been shown yet, which doInterstitialCounter treats as ready.
	/// </summary>
	public static float lastInterstitialTime = 0.0f;

	/// <summary>
	/// Start of the advert countdown in safeFixedUpdate, stamped by popUp.
	/// </summary>
	float reloadPopupTime;

	public static void show(){
		MooManager.show("moo_neteval");
		GoogleAnalytics.Instance.LogScreen("Online - Game Eval Screen");
	}
	
	public override void safePoppingUp() {
		base.safePoppingUp ();
	}

	/// <summary>
	/// Each star is activated at most once per popUp, at 0, 0.8 and 1.4 seconds after poppedUpTime,
	/// and only while race or scavenger mode is active. Its active state matches its enabled flag.
	/// </summary>
	public override void safeUpdate() {

		if (Game_Scavenge.active || Game_Race.active) {

			if (alwaysDoStars) {

				if (!didStar1 && Time.time > poppedUpTime) {
					didStar1 = true;
					movingStar1.SetActive(star1Enabled);
				}
				
				if (!didStar2 && Time.time > poppedUpTime + 0.8f) {
					didStar2 = true;
					movingStar2.SetActive(star2Enabled);
				}
				
				if (!didStar3 && Time.time > poppedUpTime + 1.4f) {
					didStar3 = true;
					movingStar3.SetActive(star3Enabled);
				}
			}

		} else {}
	}
	
	/// <summary>
	/// An enabled star spawns a sparkle at its target with a pop sound. A disabled star is tweened
	/// from its current x scale down to zero with a smash sound.
	/// </summary>
	public void bounceStar1(){
		if (showing) return;
		if(star1Enabled){
			sparkle1 = bounceToStar(targetStar1);
			SoundHandler.playClip(SoundHandler.Sounds.popcone);
		} else {
			Tweenie.makeTweenie().scaleTweenSprite(movingStar1.transform.localScale.x,0.0f,movingStar1);
			SoundHandler.playClip(SoundHandler.Sounds.clip_smash);
		}
	}
	public void bounceStar2(){
		if (showing) return;
		if(star2Enabled){
			sparkle2 = bounceToStar(targetStar2);
			SoundHandler.playClip(SoundHandler.Sounds.popcone);
		}  else {
			Tweenie.makeTweenie().scaleTweenSprite(movingStar2.transform.localScale.x,0.0f,movingStar2);
			SoundHandler.playClip(SoundHandler.Sounds.clip_smash);
		}
	}
	public void bounceStar3(){
		if (showing) return;
		if(star3Enabled){
			sparkle3 = bounceToStar(targetStar3);
			SoundHandler.playClip(SoundHandler.Sounds.popcone);
		}  else {
			Tweenie.makeTweenie().scaleTweenSprite(movingStar3.transform.localScale.x,0.0f,movingStar3);
			SoundHandler.playClip(SoundHandler.Sounds.clip_smash);
		}
	}
	
	/// <summary>
	/// Returns the pooled sparkle even when the target is null; it is only moved to the target's
	/// position when both objects exist.
	/// </summary>
	public GameObject bounceToStar(GameObject inObj){
		GameObject starObj = PoolManager.make("sparkle_star");

		if (starObj != null && inObj != null) {
			starObj.transform.position = inObj.transform.position;
		}

		return starObj;

	}
	
	/// <summary>
	/// The getter is true when more than 30 seconds have passed since the last interstitial.
	/// Setting it true backdates the stamp by 30 seconds, so it reads true as soon as time
	/// advances. Setting it false starts a new 30-second cooldown. Example: stamp 100, false at
	/// 125, true at 131.
	/// </summary>
	public static bool doInterstitialCounter{
		get { return Time.time > lastInterstitialTime + 30f || lastInterstitialTime == 0; }
		set { if(value) lastInterstitialTime = Time.time - 30f; else lastInterstitialTime = Time.time; }
	}

	public override void popUp() {
		StateManager.evalOpened ();
		SoundHandler.playClip (SoundHandler.Sounds.woo);

		reloadPopupTime = Time.time;

		showing = true;

		self = this;

		// Only the first star is enabled. The other two get a scale-to-zero bounce instead of a
		// sparkle.
		star1Enabled = true;
		star2Enabled = false;
		star3Enabled = false;
		
		// All three stars are parked far above the panel until safeUpdate activates them.
		movingStar1.transform.localPosition = new Vector3 (0.0f, 2000.0f, 0.0f);
		movingStar2.transform.localPosition = new Vector3 (0.0f, 2000.0f, 0.0f);
		movingStar3.transform.localPosition = new Vector3 (0.0f, 2000.0f, 0.0f);
		
		
		if (!gotOriginalScale) {
			gotOriginalScale = true;
			originalScale = movingStar1.transform.localScale.x;
		} else {
			// Stars two and three are restored at 0.8 of the first star's original scale, e.g. 1.5
			// becomes 1.2.
			movingStar1.transform.localScale = new Vector3 (originalScale, originalScale, originalScale);
			movingStar2.transform.localScale = new Vector3 (originalScale * 0.8f, originalScale * 0.8f, originalScale * 0.8f);
			movingStar3.transform.localScale = new Vector3 (originalScale * 0.8f, originalScale * 0.8f, originalScale * 0.8f);
		}

		txt_name_1.transform.localScale = Vector3.one;
		txt_name_2.transform.localScale = Vector3.one;
		txt_name_3.transform.localScale = Vector3.one;

		txt_name_1.text = "loading...";
		txt_name_2.text = "loading...";
		txt_name_3.text = "loading...";

		if (Game_Race.active){

			bool playerWon = Game_Race.didPlayerWin();
			bool playerTop3 = Game_Race.isPlayerInTop3Score(PhotonNetwork.player.ID);

			// When the player is alone in the room, the stored win count is shown unchanged and is
			// not incremented.
			bool showSolo = true && PhotonNetwork.room.PlayerCount == 1;

			int wins = PlayerPrefs.GetInt("raceWins");

			if (showSolo) {
				txt_position.text = "Play others to win! \n"+TT.blue(""+wins)+" wins!";
			} else if (playerWon){
				wins++;
				txt_position.text = "Winner! \n"+TT.blue(""+wins)+" wins!";
				PlayerPrefs.SetInt("raceWins",wins);

				GoogleAnalytics.Instance.LogEvent("Endgame", "Player Won Race Mode.",wins);

			} else {
				txt_position.text = "Maybe next time! \n"+TT.blue(""+wins)+" wins!";
				if (playerTop3) {
					GoogleAnalytics.Instance.LogEvent("Endgame", "Player Came Top3 in Race Mode.",0);
				} else {
					GoogleAnalytics.Instance.LogEvent("Endgame", "Player didn't finish top 3 (Race).",0);
				}
			}

			string name1 = Game_Race.getScoreString(0,false,"\n");

			string name2 = Game_Race.getScoreString(1,false,"\n");
			// The third row's flag is set when the local player is outside the top three.
			string name3 = Game_Race.getScoreString(2,!playerTop3,"\n");

			txt_name_1.text = name1;
			txt_name_2.text = name2;
			txt_name_3.text = name3;

		}

		if (Game_Scavenge.active){

			bool playerWon = Game_Scavenge.didPlayerWin();
			bool playerTop3 = Game_Scavenge.isPlayerTop3(PhotonNetwork.player.ID);

			bool showSolo = true && PhotonNetwork.room.PlayerCount == 1;

			int wins = PlayerPrefs.GetInt("numWins");

			if (showSolo) {
				txt_position.text = "Challenge others to win! \n"+TT.blue(""+wins)+" wins!";
				GoogleAnalytics.Instance.LogEvent("Endgame", "Player Won Scavenger Mode (SOLO)",wins);
			} else if (playerWon){
				wins++;
				txt_position.text = "Winner! \n"+TT.blue(""+wins)+" wins!";
				PlayerPrefs.SetInt("numWins",wins);
				GoogleAnalytics.Instance.LogEvent("Endgame", "Player Won Scavenger Mode.",wins);
				
			} else {
				txt_position.text = "Maybe next time! \n"+TT.blue(""+wins)+" wins!";
				if (playerTop3) {
					GoogleAnalytics.Instance.LogEvent("Endgame", "Player Came Top3 in Scavenger Mode.",0);
				} else {
					GoogleAnalytics.Instance.LogEvent("Endgame", "Player didn't finish top 3 (Scavenger).",0);
				}
			}

			string name1 = Game_Scavenge.getScoreString(0,false,"\n");
			
			string name2 = Game_Scavenge.getScoreString(1,false,"\n");
			string name3 = Game_Scavenge.getScoreString(2,!playerTop3,"\n");
			
			txt_name_1.text = name1;
			txt_name_2.text = name2;
			txt_name_3.text = name3;

		}

		// If Gather mode is active, none of the three blocks runs, so the name labels keep their
		// "loading..." text.
		if (!Game_Scavenge.active && !Game_Race.active && !Game_Gather.active) {
			txt_position.text = "Freeplay\nFriendly Match!";
			txt_name_1.text = "No scores!";
			txt_name_2.text = "No scores!";
			txt_name_3.text = "No scores!";
		}
		
		poppedUpTime = Time.time;
		
		// Setting didStar3 to true means safeUpdate skips the third star, so its active state
		// stays as it was.
		didStar1 = false;
		didStar2 = false;
		didStar3 = true;
		
		base.popUp ();
	}

	public float getCountdownTime{
		get {
			
			// Time is read only in the menu mode and is scaled by 0.001, e.g. 12500 becomes 12.5.
			// Any other mode gives 0, which hides the countdown update.
			if (NetplayDispatcher.predictedServerMode == NetplayDispatcher.MODE_MENU) {
				return NetplayDispatcher.modeTimeLeft * .001f;
			}
			
			return 0.0f;
		}
	}

	public override void safeFixedUpdate() {
		base.safeFixedUpdate ();

		// Closes the screen only while it is fully up, once the predicted mode is neither menu nor
		// init.
		if (NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_MENU && NetplayDispatcher.predictedServerMode != NetplayDispatcher.MODE_INIT) {
			//close this because the network mode has changed.
			if (this.state == MooMenu.stateType.state_up) {
				popDown(false);
			}
		}

		if (getCountdownTime > 0.0f) {
			nextLevelIn.text = "Next game in: " + TT.formatTime(getCountdownTime);
		}

		if (doInterstitialCounter) {
			if (!doInterstitialCounter) {
				adLabel.text = "";
			} else if (Time.time > reloadPopupTime + 4f) {
				adLabel.text = "";
			} else if (Time.time > reloadPopupTime + 3f) {
				adLabel.text = "Advert in: 1";
			} else if (Time.time > reloadPopupTime + 2f) {
				adLabel.text = "Advert in: 2";
			} else if (Time.time > reloadPopupTime + 1f) {
				adLabel.text = "Advert in: 3";
			} else if (Time.time > reloadPopupTime) {
				adLabel.text = "Advert in: 4";
			}
			
			if (Time.time > reloadPopupTime + 4f) {
				showAdvertX();
			} else {
				
			}
		} else {
			adLabel.text = "";
		}
	}
	
	/// <summary>
	/// Consuming the counter first starts the 30-second cooldown, so repeated calls from the fixed
	/// update or button presses show at most one interstitial. If none is ready, one is loaded
	/// instead.
	/// </summary>
	public static void showAdvertX(){
		if (!doInterstitialCounter) return;
		
		doInterstitialCounter = false;

		AdHandler.hideAdvert (false, false);

		if (AdHandler.isInterstitialReady) {
			AdHandler.showInterstitialIfReady ();
		} else {
			AdHandler.loadInterstitial ();
		}
	}

	public override void buttonPressed(string inString) {
		base.buttonPressed (inString);

		// Any button press on this screen triggers the advert early if the cooldown has passed.
		if (doInterstitialCounter) {
			showAdvertX ();
		}
	}

	public void messageBoxCallback(){
		MooManager.self.showMenu ("moo_shop",false,"moo_vselect");
	}
	
	private string blue(string inString){
		return TT.blue (inString);
	}
	
	private string grey(string inString){
		return TT.grey (inString);
	}

	private string bluePrice(int inVal){
		return blue("$" + TT.price(inVal));
	}

	public override void didPopUp() {
		// Forces extra full-update frames and re-anchors the panel after it opens.
		FrameTicker.fullUpdateFrames = 25;
		this.GetComponent<UIPanel> ().UpdateAnchors ();
		base.didPopUp ();
	}
	
	public void unShow(){
		StateManager.evalClosed ();
		showing = false;
		AdHandler.loadInterstitial ();
	}

	public static Moo_NetEval self = null;

	/// <summary>
	/// Both popDown and didPopDown call unShow, so showing is cleared whichever path closes the
	/// screen.
	/// </summary>
	public override void popDown(bool forced = false) {
		unShow ();
		base.popDown (forced);
	}

	public override void didPopDown(bool forced = false) {
		unShow ();
		base.didPopDown (forced);
	}
}
