/*
 * Drives a garage screen that spawns a preview vehicle on a turntable, orbits the garage camera
 * around it, eases three stat sliders toward that vehicle's values and decides whether it can be
 * selected or bought. Each frame safeUpdate runs updateCar, then polls static flags on IAB_Manager
 * to track the biller connection and purchase results, with an 8 second retry after an error, and
 * switches panels through setPanel. displayCar is the one place that replaces previewCar and
 * cachedController, so updateCar's camera and slider work only runs after a vehicle has been
 * displayed. popUp picks the vehicle to show through autoLoadCarID, and buttonPressed routes every
 * menu string, often calling itself again or show().
 */
using UnityEngine;
using System.Collections.Generic;

public class Moo_Purchase : MooMenu {

    /// <summary>
    /// When false, safeStart never waits for the biller, and locked vehicles get no buy button and
    /// no purchase hint.
    /// </summary>
    public static bool enableBilling = true;
	public UISprite[] vuList;

	public GameObject btn_selectCar;
	public GameObject btn_buy;
	public UISlider slider_red;
	public UISlider slider_green;
	public UISlider slider_blue;
	public UISprite slider_parent;
	public UISprite slider_nospray;
	public UILabel txt_bought;
	public UILabel txt_unlocked;
	public UILabel txt_locked;
	public UILabel txt_flight_info;
	//
	public UISlider sliderSpeed;
	public UISlider sliderAccel;
	public UISlider sliderClimb;
	//
	public MooButton buyButtonString;
	public UILabel infoLabel;
	//
	float sSpeedActual = 0.5f;float sSpeedTarg = 0.5f;
	float sAccelActual = 0.5f;float sAccelTarg = 0.5f;
	float sClimbActual = 0.5f;float sClimbTarg = 0.5f;
	//
	[HideInInspector]
	Transform spawnPoint;
	/// <summary>
	/// Destroyed and respawned by displayCar; updateColors and updateCar do nothing while it is
	/// null.
	/// </summary>
	GameObject previewCar;
	/// <summary>
	/// Taken from previewCar in displayCar and read by updateCar for camera distance, height,
	/// look-at height and the stat targets.
	/// </summary>
	Motorcycle_Controller cachedController;
	//

	public UICenterOnChild centerComponent;
	public List<GameObject> dragButtons;

	/// <summary>
	/// Picked by how far a button's list index is from currentCarID: 0 gets selected, 1 adjacent, 2
	/// middle and anything further outer.
	/// </summary>
	public float selectedButtonScale = 1.1f;
	public float adjacentButtonScale = 0.88f;
	public float middleButtonScale = 0.80f;
	public float outerButtonScale = 0.74f;
	public float buttonScaleSpeed = 2f;

	public Vector3 thingyVector = new Vector3(0,0,1);
	public float rightNess = 0f;
	public float camSnapSpeed = 0.98f;
	public float camSnapDistance = 4f;
	public bool disableScroller = true;
	//
	public static int currentCarID = 0;
	//
	public static bool autoLoadNetplay = false;

	//
	public UILabel txt_error;
	public UILabel txt_connecting;
	public GameObject sprite_connecting;
	//
	public GameObject sub_cars;
	public GameObject sub_buttons;
	public GameObject sub_connecting;
	public GameObject sub_avail;
	public GameObject sub_buying;
	public GameObject sub_error;
	public GameObject sub_netplay_error;
	public GameObject sub_bought;
	public GameObject sub_comingSoon;
	GameObject currentPanel;

	//
	public static bool isOpen = false;
	public static bool pendingSelection = false;
	public static float lastColourUpdateTime = 0f;
	/// <summary>
	/// Set after the first successful biller connection; every later reset of _wait_for_connection
	/// uses its negation, so the connecting state is not entered again.
	/// </summary>
	public bool alreadyHadAConnectionSoDontResetTheFuckingThing = false;
    bool appliedRapidTesting = false;

	//
	static public string item_name_cache = "";

	//
	public static Moo_Purchase self;
	public static bool hasOpenedOnce = false;

	//

	static bool _wait_for_connection = false;
	/// <summary>
	/// -1 means no retry countdown; safeUpdate sets it to 8 seconds after a biller error and counts
	/// it down.
	/// </summary>
	float retryTime = -1;
	static bool retryInitialise = false;
	bool isFirstLoad = true;
	//
	//

	public float defaultOrbit = 217;

    //
    public static int autoLoadCarID = -1;
    //
    public static void show() {
        MooManager.show("moo_purchase");
    }

    //
    public override void safeStart() {
		// Default behaviour.
		_wait_for_connection = enableBilling && !alreadyHadAConnectionSoDontResetTheFuckingThing;

		if(!enableBilling) {
			txt_connecting.text = TT.green(" ");
			if (sprite_connecting != null) {
                sprite_connecting.SetActive(false);
            }
		}

	}
	//
	//
    private void checkConnections(bool subState = true) {
		//
		if (spawnPoint == null) {
			// Looks the spawn point up by scene object name only while it is unset; the fallback
			// below keeps later position reads from hitting null.
			var turntable = GameObject.Find("named_turntable_spawnpoint");
			if (turntable != null) {
				spawnPoint = turntable.transform;
			}
		}
		if (spawnPoint == null) {
			Debug.LogError("Override: defaulting to origin spawn point");
			spawnPoint = this.transform;
		}
	}
    //
    public void disableColliders(Transform inTransform) {
		//
		if (inTransform == null) return;
		//
		Collider colObj = inTransform.GetComponent<Collider>();
		// Walks the whole hierarchy recursively, turning off plain colliders on the preview
		// vehicle but leaving wheel colliders, mesh colliders and any collider whose object also
		// has a MonitorJoint enabled.
		if ( // wheels and mesh are special cases
			colObj != null
			&& !(colObj is WheelCollider)
			&& !(colObj is MeshCollider)
		) {
			MonitorJoint joint = colObj.GetComponent<MonitorJoint>();
			if (joint == null) {
				colObj.transform.GetComponent<Collider>().enabled = false;
			}
		}
		//
		foreach (Transform child in inTransform) {
			disableColliders(child);
		}
	}
	//
	public void updateColors() {
		//
		if (previewCar != null) {
			lastColourUpdateTime = Time.time;
			Motorcycle_Controller controller = previewCar.GetComponent<Motorcycle_Controller>();
			controller.setColor(slider_red.value, slider_green.value, slider_blue.value);
		}
	}
	//
	public void updateCar() {
		//
		if (previewCar != null) {

			//
			if (!disableScroller) {
				// Example with currentCarID 3: button 3 eases to 1.1, buttons 2 and 4 to 0.88,
				// buttons 1 and 5 to 0.80, and button 0 to 0.74. Each frame the scale closes
				// (target - current) * deltaTime * buttonScaleSpeed of the gap, about 4% at 50 fps
				// with speed 2.
				for (int i = 0; i < dragButtons.Count; i++) {
					if (dragButtons[i] == null) continue;
					float currentScale = dragButtons[i].transform.localScale.x;
					float targScale = outerButtonScale;
					if (i == currentCarID 	) targScale = selectedButtonScale;
					if (i == currentCarID+1 || i == currentCarID-1) targScale = adjacentButtonScale;
					if (i == currentCarID+2 || i == currentCarID-2) targScale = middleButtonScale;
					currentScale += (targScale - currentScale) * Time.deltaTime * buttonScaleSpeed;
					if (!Mathf.Approximately(currentScale, targScale)){
						dragButtons[i].transform.localScale = Vector3.one * currentScale;
					}
				}
			}
			//
			checkConnections(true);
			//
			Vector3 finalSpawnPoint = new Vector3(
				Mathf.Cos(CamSmoothFollow.staticOrbitOffset * Mathf.Deg2Rad),
				CamSmoothFollow.self.orbitOffsetY,
				Mathf.Sin(CamSmoothFollow.staticOrbitOffset * Mathf.Deg2Rad)
			);
            // The direction is a point on the unit circle at staticOrbitOffset degrees, with
            // orbitOffsetY as height. It is scaled by distance, lifted by height and then
            // renormalised, so the camera always sits 1.2 × distance from the spawn point.
            // Example: orbit 0, offsetY 0, distance 5, height 2 gives (5,2,0), which becomes about
            // (5.57, 2.23, 0).
            finalSpawnPoint *= cachedController._garageCameraDistance;
            finalSpawnPoint += cachedController._garageCameraHeight * Vector3.up;
            finalSpawnPoint = finalSpawnPoint.normalized * cachedController._garageCameraDistance * 1.2f;
			GarageCamera.self.transform.position = spawnPoint.position + finalSpawnPoint;
			GarageCamera.self.transform.LookAt(
				spawnPoint.position
				+ Vector3.up * cachedController._garageCameraTargHeight // backs camera up
			);
			CamSmoothFollow.self.checkOrbit();
			//
			sSpeedTarg = cachedController._garageSliderSpeed;
			sAccelTarg = cachedController._garageSliderAccel;
			sClimbTarg = cachedController._garageSliderTraction;
			// Same easing as the buttons with a fixed factor of 2: from 0.5 toward 1.0 at
			// deltaTime 0.02 the slider moves to 0.52.
			sSpeedActual += (sSpeedTarg - sSpeedActual) * Time.deltaTime * 2f;
			sAccelActual += (sAccelTarg - sAccelActual) * Time.deltaTime * 2f;
			sClimbActual += (sClimbTarg - sClimbActual) * Time.deltaTime * 2f;
			sliderSpeed.value = sSpeedActual;
			sliderAccel.value = sAccelActual;
			sliderClimb.value = sClimbActual;
		}
	}

	public override void safeUpdate() {

        // Under rapid testing this jumps straight to race selection, once per instance.
        if (!appliedRapidTesting && GameManager.rapidTesting) {
            appliedRapidTesting = true;
            buttonPressed("btn_gotoRaces");
        }

        FrameTicker.fullUpdateFrames = 25;

		// displayCar sets this flag, so the scroller re-centres on the selected button one frame
		// later as well.
		if (pendingSelection) {
			pendingSelection = false;
			//
			if (!disableScroller) {
				centerComponent.CenterOn(dragButtons[currentCarID].transform);
			}
			//
		}
		//
		updateCar();
		//
		if (Input.GetKey(KeyCode.H)) {
			// Holding H gives the preview vehicle a new random colour on every frame.
			previewCar.GetComponent<Motorcycle_Controller>().setColor(Random.value, Random.value, Random.value);
		}

		if (retryInitialise) {
			retryInitialise = false;
		}

		// Update, wait, reset, apply.
		if (retryTime > -1) {
			// When the countdown runs out, the connection wait is re-armed unless a connection has
			// already succeeded.
			retryTime -= Time.deltaTime;
			if(retryTime <= 0) {
				retryTime = 0;
				retryInitialise = true;
				_wait_for_connection = !alreadyHadAConnectionSoDontResetTheFuckingThing;
				Debug.Log("Biller error - Retrying init.");
			}
		}

		// Billing initialization logic.
		if (_wait_for_connection) {
			// Polling stops once the biller reports it has initialised. On success the connection
			// is remembered; on error the retry countdown starts, and it later re-arms this block.
			if (IAB_Manager._billerInitialised) {
				_wait_for_connection = false;
				if (IAB_Manager._billerNoError)
				{
					// Show the connected-screen.
					if (sprite_connecting != null) {
                        sprite_connecting.SetActive(false);
                    }
                    txt_connecting.gameObject.SetActive(true);
					txt_connecting.text = "Connected to Google Play!";
					alreadyHadAConnectionSoDontResetTheFuckingThing = true;
				}
				else
				{
					// Show an error!
					if (sprite_connecting != null) {
                        sprite_connecting.SetActive(false);
                    }
                    txt_connecting.gameObject.SetActive(true);
                    txt_connecting.text = TT.red(":alert: Can't connect to Google Play!");
					retryTime = 8;
					Debug.Log("Biller error - waiting 8 seconds");
				}
			}
			else {
				// The label and spinner are only written when they differ, so a waiting frame that
				// changes nothing leaves them untouched.
				var newText = "Connecting to Google Play...";
				if (!txt_connecting.gameObject.activeSelf) txt_connecting.gameObject.SetActive(true);
				if (txt_connecting.text != newText) txt_connecting.text = newText;
				if (sprite_connecting != null && !sprite_connecting.activeSelf) sprite_connecting.gameObject.SetActive(true);
			}
		}

		// Get info from IAB.
		if (IAB_Manager._purchase_pending_flag)
		{
            // While a purchase is pending, the IAB_Manager component and its object are switched
            // back on if either was disabled.
            if (IAB_Manager.self != null)
            {
                if (!IAB_Manager.self.enabled) IAB_Manager.self.enabled = true;
                if (!IAB_Manager.self.gameObject.activeSelf) IAB_Manager.self.gameObject.SetActive(true);
            }

            if (IAB_Manager._purchase_failed_flag != string.Empty)
			{
				// The error text is copied and the flags are cleared before setError, so the
				// failure is reported once. Failed restores and failed purchases end up on the
				// same error panel.
				var error_str = IAB_Manager._purchase_failed_flag;
				IAB_Manager._purchase_failed_flag = string.Empty;
				IAB_Manager._purchase_pending_flag = false;
				if (IAB_Manager._restoringTransactions) {
					setError(error_str);
				}
				else {
					setError(error_str);
				}
				IAB_Manager._restoringTransactions = false;
			}

			if (IAB_Manager._purchase_complete_flag)
			{
				// A completed purchase also makes the displayed vehicle the selected one before
				// the bought panel is shown.
				IAB_Manager._purchase_complete_flag = false;
				IAB_Manager._purchase_pending_flag = false;
				IAB_Manager._restoringTransactions = false;
				VehicleManager.selectedVehicle = currentCarID;
				setPanel(sub_bought);
			}
		}
	}

	public void setCar(int inCar) {
		// Used by prev/next, so browsing always switches to the car panel.
		displayCar(inCar, true);
	}

	//
	//
	public void displayCar(int inCar, bool doPanel = false)
	{
		// Verify that we have a game manager.
		if (GameManager.Instance == null)
		{
			// Without a game manager the call returns quietly and leaves the current preview in
			// place.
			return;
		}

		// Set it up!
		if (GarageCamera.self != null) {
			rightNess = Mathf.Sign(inCar - currentCarID) * camSnapDistance;
		}

		rightNess = 0;

		//
		checkConnections(true);
		//
		if (doPanel) {
			//
			setPanel(sub_cars);
			//
		}
		//
		if (previewCar != null) Object.DestroyImmediate(previewCar);
		// The old preview is destroyed immediately, before the ID changes, so only one preview
		// exists at a time.
		currentCarID = inCar;
		//
		if (!disableScroller) {
			centerComponent.CenterOn(dragButtons[currentCarID].transform);
		}
		//
		pendingSelection = true;
		//
		previewCar = VehicleManager.spawnAndEnableCar(VehicleManager.self.availableVehicles[currentCarID],true,false,false,false,false,currentCarID);
		// Unparenting first makes the position, scale and rotation world values; the vehicle is
		// then put under the spawn point's parent.
		previewCar.transform.parent = null;
		previewCar.transform.position = spawnPoint.position;
		previewCar.transform.localScale = Vector3.one;
		previewCar.transform.rotation = spawnPoint.transform.rotation;
		previewCar.transform.parent = spawnPoint.transform.parent;
		//
		//
		Object.DestroyImmediate(previewCar.GetComponent<ObjectHide>());
		//
		previewCar.gameObject.SetActive(true);
		//
        Motorcycle_Controller controller = previewCar.GetComponent<Motorcycle_Controller>();

		// Colour sliders are shown only for vehicles that have a colour renderer; otherwise the
		// no-spray sprite is shown instead.
		if (controller.colourRenderer != null){
			Color colour = controller.getColor();
			slider_red.value = colour.r;
			slider_green.value = colour.g;
			slider_blue.value = colour.b;
			slider_parent.gameObject.SetActive(true);
			slider_nospray.gameObject.SetActive(false);
		}
		else {
			//
			slider_parent.gameObject.SetActive(false);
			slider_nospray.gameObject.SetActive(true);
			//
		}
		//
		cachedController = previewCar.GetComponent<Motorcycle_Controller>();
		disableColliders(previewCar.transform);
		//
		var unlocked = VehicleManager.isVehicleUnlocked(currentCarID);
		var product_id = IAB_Manager.Instance.ItemDetailsList[currentCarID].ProductID;
		var billing_status = IAB_Manager.CheckPurchase(product_id);
		// The buy button sends the product ID back into buttonPressed, where an ID starting with
		// "bought_car" goes to checkBought.
		buyButtonString.myString = product_id;
		infoLabel.text = VehicleManager.vehicleUnlockString(currentCarID);
		//
		if (currentCarID == 0)
		{
			btn_selectCar.gameObject.SetActive(true);
			btn_buy.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(false);
		}
		else if (billing_status)
		{
			btn_selectCar.gameObject.SetActive(true);
			btn_buy.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(true);
			infoLabel.text = "Unlocked!";
		}
		else if (unlocked)
		{
			btn_selectCar.gameObject.SetActive(true);
			btn_buy.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(false);
			infoLabel.text = "Unlocked!";
		}
		else
		{
			btn_buy.gameObject.SetActive(enableBilling);
			btn_selectCar.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(false);
			if (enableBilling) infoLabel.text += "\n(Or buy now!)";
		}

	}

    //
    public override void popUp() {

        PlayerPrefs.Save();
        // Each time the screen opens, the connection wait is re-armed unless a connection has
        // already succeeded.
        _wait_for_connection = !alreadyHadAConnectionSoDontResetTheFuckingThing;
        isOpen = true;

        hasOpenedOnce = true;

        GameManager.playerInGarage = true;

        self = this;
        MirrorReflection.temporaryDisable = false;
        setScale(1, 1);

        Debug.Log ("MPurchase: OnEnable?");

        StateManager.carSelectOpen();

        // The first open on this instance always shows vehicle 0, and a netplay garage hold keeps
        // the current vehicle.
        if (isFirstLoad) {
            autoLoadCarID = 0;
            isFirstLoad = false;
        }

        if (NetplayManager.holdingForGarage) {
            autoLoadCarID = currentCarID;
        }

        if (autoLoadCarID != -1) {
            // The ID is copied and autoLoadCarID is reset before displayCar runs, so a later open
            // does not load it again.
            int tempCarID = autoLoadCarID;
            autoLoadCarID = -1;
            currentCarID = tempCarID;
            pendingSelection = false;
            displayCar(tempCarID, true);
        }
        else {
            // With nothing queued, the screen opens on the main panel showing the selected
            // vehicle.
            currentCarID = VehicleManager.selectedVehicle;
            pendingSelection = false;
            buttonPressed("gotoMain");
        }

        //
        if(NetplayManager.networkDisconnectedFlag) {
			NetplayManager.networkDisconnectedFlag = false;
			setPanel(sub_netplay_error);
        }
        //

        base.popUp();

        // Ads load now or keep retrying through delayedAdLoad.
        delayedAdLoad();

    }

    public override void safePoppingUp() {
        base.safePoppingUp();
        FrameTicker.fullUpdateFrames = 25;
    }

    public override void didPopUp()
    {
        isOpen = true;

        if (Moo_Detect.self != null)
        {
            Moo_Detect.self.updateShadowDistance();
        }

        // A queued netplay open is used once, after the menu has finished appearing.
        if (autoLoadNetplay)
        {
            autoLoadNetplay = false;
            Moo_Netplay.show();
            Debug.Log("ALNP");
        }

        //
        base.didPopUp();
        //

    }

	public void delayedAdLoad() {
		// Retries every 0.1 seconds through Invoke until both AdSlider and AdHandler are ready,
		// then loads the interstitial and banners.
		if (AdSlider.hasFinishedCalculations && AdHandler.self != null) {
			//
			// no matter what, we load the interstitial
			AdHandler.loadInterstitial();
			AdHandler.loadSmartBanner(true, false);
			AdHandler.loadLargeBanner(false);
			//
		}
		else {
			Debug.Log("Intro: waiting for AdHandler & AdSlider ");
			this.Invoke("delayedAdLoad", 0.1f);
		}
	}

	public override void popDown(bool forced = false)
	{
        GameManager.playerInGarage = false;

		isOpen = false;
		base.popDown(forced);
	}

    public override void didPopDown(bool forced = false)
    {
        isOpen = false;
        base.didPopDown(forced);
    }

    public void loadCar(int inCarID, bool continueAnyway = false)
	{
		// continueAnyway skips the unlock check and is also passed on to Instructor.tryCar.
		if (continueAnyway || VehicleManager.isVehicleUnlocked(inCarID))
		{
			popDown();
			Instructor.tryCar(inCarID, continueAnyway);
		}
		else {
			Debug.Log("somehow hit play for the wrong car...("+inCarID+") hmmm!");
		}
	}

	//
	//
	//
	public void setPanel(GameObject inObj) {
		//
		if (GarageCamera.self != null) {
			// The garage camera renders only behind the car and main panels.
			GarageCamera.self.GetComponent<Camera>().enabled = (inObj == sub_cars || inObj == sub_buttons);
		}
		//
		if (sub_cars.activeSelf && inObj != sub_cars) {
			sub_cars.SetActive(false);
		}
		sub_connecting.SetActive(false);
		sub_buying.SetActive(false);
		sub_error.SetActive(false);
		sub_bought.SetActive(false);
		sub_buttons.SetActive(false);
		sub_comingSoon.SetActive(false);
		sub_netplay_error.SetActive(false);
		currentPanel = inObj;

		//
		if (currentPanel != null) {
			if (!currentPanel.activeSelf) currentPanel.SetActive(true);
		}
        else
        {
		}

		//
		CamSmoothFollow.self.autoRotateyThingie = 0f;
		// Every panel change stops auto-rotation and puts the camera orbit back to defaultOrbit.
		CamSmoothFollow.self.orbitOffset = defaultOrbit;
		CamSmoothFollow.self.orbitOffsetTarg = defaultOrbit;

		//
		if (currentPanel == sub_error) {
			GoogleAnalytics.Instance.LogScreen("MainMenu - Error Purchasing");
		}
		if (currentPanel == sub_connecting) {
			GoogleAnalytics.Instance.LogScreen("MainMenu - Connecting");
		}
		if (currentPanel == sub_bought) {
			GoogleAnalytics.Instance.LogScreen("MainMenu - Vehicle Purchased (IAB)");
		}
		if (currentPanel == sub_buttons) {
			GoogleAnalytics.Instance.LogScreen("MainMenu - Main Screen");
		}
		if (currentPanel == sub_comingSoon) {
			GoogleAnalytics.Instance.LogScreen("MainMenu - ComingSoon. (Memory or Binary Edit?)");
		}

		//
		if (currentPanel == sub_connecting)
		{
			// Opening the connecting panel re-arms the connection wait unless a connection has
			// already succeeded.
			_wait_for_connection = !alreadyHadAConnectionSoDontResetTheFuckingThing;
		}
	}

	//
	public void showSuccess(string inString) {
		//
		setError("Success!\n Thank you for your purchase, have fun with it!");
	    //
	}

	//
	public void attemptPurchase(string inString) {
		//
		IAB_Manager.Instance.PurchaseItem(inString);
	}

	//
	//
	public void setError(string inString) {
		//
		txt_error.text = inString;
		// The text is set before the panel switch, so the error panel opens with the new message.
		setPanel(sub_error);
		//
	}

	//
	public void checkBought(string inString) {

		//
		if (IAB_Manager.CheckPurchase(inString)) {
			// An item already owned gets the thank-you message; otherwise a purchase is started
			// for it.
			showSuccess(inString);
		}
		else {
			attemptPurchase(inString);
		}
	}

	//
	public override void buttonPressed(string inString) {

		// The checks do not form one else-if chain, so a single string can trigger more than one
		// branch, and CheckPurchase runs on every string.
		if (inString == "btn_slidertest")
		{
			Moo_Select.show();
		}

		if (IAB_Manager.CheckPurchase(inString))
		{
			setError("You already have this!");
		}
		else if (inString.IndexOf("bought_car") == 0)
		{
			checkBought(inString);
		}
		// Shows the main panel and respawns the current vehicle without switching to the car
		// panel.
		if (inString == "gotoMain")
		{
			setPanel(sub_buttons);
			displayCar(currentCarID, false);
		}
		if (inString == "back_error")
		{
			buttonPressed("gotoMain");
		}
		if (inString == "back_loading")
		{
			buttonPressed("gotoMain");
		}
		if (inString == "back_purchasing_or_restoring")
		{
			show();
		}
		if (inString == "btn_debug")
		{
			PlayerPrefs.SetInt("bought_" + currentCarID, 1);
			PlayerPrefs.Save();
			buttonPressed("btn_selectcar");
		}
		if (inString == "back_carbought") // After a successful purchase.
		{
			show();
		}
		if (inString == "back_netplayerror") // Network disconnected.
		{
			show();
		}
		if (inString == "prev" || inString == "next")
		{
			// Steps one vehicle and wraps around: with 5 vehicles, next from 4 gives 0 and prev
			// from 0 gives -1, which wraps to 4.
			int targetID = currentCarID + 1;
			if (inString == "prev") targetID -= 2;
			if (targetID >= VehicleManager.self.availableVehicles.Count) { targetID = 0; }
			if (targetID < 0) { targetID = VehicleManager.self.availableVehicles.Count - 1; }
			//
			setCar(targetID);
		}
		if (inString == "btn_settings")
		{
			Moo_Settings.show();
		}
		if (inString == "btn_selectcar")
		{
			// The choice is stored first. During a netplay garage hold, free play starts online at
			// once; otherwise the screen returns to its entry state.
			VehicleManager.selectedVehicle = currentCarID;
			//
			if(NetplayManager.holdingForGarage) {
				popDown(false);
				LevelManager.FreePlay(true);
			}
			else {
				show();
			}
		}
		if (inString == "btn_cancelCar")
		{
			//
			if(NetplayManager.holdingForGarage) {
				NetplayManager.holdingForGarage = false;
				NetplayManager.onlineMode = false;
			}
			//
			show();
		}
		if (inString == "btn_gotoCars")
		{
			displayCar(VehicleManager.selectedVehicle, true);
		}
		if (inString == "btn_gotoLevels")
		{
			Moo_Select.show();
			setPanel(sub_comingSoon);
		}
		if (inString == "btn_play") {
			popDown();
			LevelManager.FreePlay(false);
		}
		if (inString == "btn_gotoRaces") {
			popDown();
			Moo_Select.show();
		}
		if (inString == "btn_online") {
			popDown();
			Moo_Netplay.show();
		}
		if (inString == "btn_testMission") {
			popDown();
			//
			MissionHandler levelHandler = LevelManager.handlerForLevel(0);
			if(levelHandler != null) {
				MissionManager.startMission(levelHandler, false);
			}
			else {
				Debug.Log("that handler is null");
			}
			//
		}
		//
	}
	//
}
