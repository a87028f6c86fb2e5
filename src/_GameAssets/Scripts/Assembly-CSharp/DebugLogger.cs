/*
 * Collects Unity log messages into an on-screen list drawn over the game. Tapping an entry shows
 * its stack trace, and buttons clear the list, hide all cameras, save a screenshot or move the
 * buttons. HandleLogMessage is subscribed while the component is enabled and fills LogData; OnGUI
 * draws the list only while IsVisible is set. While the panel is hidden, Update turns taps into
 * screen-zone codes and opens the panel when the last sixteen match a fixed sequence. forceOpen
 * and forceHideCameras do the same through the Instance singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public class DebugLogger : MonoBehaviour {
	public static DebugLogger Instance;
	public bool IsVisible;
	public LoggerSettings Settings = new LoggerSettings();
	/// <summary>
	/// Newest entry is last. Once the list exceeds Settings.MaxLinesVisible, one entry is dropped
	/// from the front per message.
	/// </summary>
	private List<LogStorage> LogData = new List<LogStorage>();
	/// <summary>
	/// Each incoming message is compared against this to count consecutive repeats.
	/// </summary>
	private string lastMessage = string.Empty;

	/// <summary>
	/// Holds the most recent tap codes, one character per tap, capped at 16.
	/// </summary>
	private string buttonString = string.Empty;
	List<Camera> hiddenCameras = new List<Camera>();
	
	/// <summary>
	/// Vertical offset of the button row, switched between 0 and 288 pixels by Move.
	/// </summary>
	int buttonToggle;
	/// <summary>
	/// Counts copies after the first of the same message. Reset to 0 by any different message.
	/// </summary>
	int repeatedMessageCounter;
	
	bool targetingMessage;
	/// <summary>
	/// Index into LogData of the entry whose stack trace is expanded, or -1 when none is.
	/// </summary>
	int targetingMessageID;
	Texture2D lastScreenieTexture;
	bool camerasHiden;

	void Awake(){
		// The GameObject is kept across scene loads before the singleton check.
		DontDestroyOnLoad(gameObject);
		IsVisible = !Settings.StartHidden;
		if(!Instance){
			Instance = this;
		}else{
			// A second copy removes only this component; its GameObject stays.
			Destroy(this);
		}
	}
	void OnEnable() {
		RegisterLogCallback();
	}
	void xOnLevelWasLoaded() {
		RegisterLogCallback();
	}
	void OnDisable() {
		UnlinkLogCallback();
	}
	// Register OnLogCallbackHandler to Application.RegisterLogCallback.
	void RegisterLogCallback() {
		Application.logMessageReceived += HandleLogMessage;
	}
	// Unlink callback, could be useful during performance tests.
	void UnlinkLogCallback() {
		Application.logMessageReceived -= HandleLogMessage;
	}
	// Callback handler.
	void HandleLogMessage(string inCondition, string inStackTrace, LogType inType) {
		// Add Log.
		if (lastMessage == inCondition){
			repeatedMessageCounter++;	
		}else{
			repeatedMessageCounter = 0;
		}
		
		if (repeatedMessageCounter < Settings.RepeatedMessageCutOff) {
			// Accepting a message clears the stack-trace selection, so no index is kept across
			// additions that may shift entries.
			targetingMessage = false;
			targetingMessageID = -1;
			// Messages beginning with "Editor:" are not stored, but they still count for the
			// repeat check and still become lastMessage.
			if(inCondition.IndexOf("Editor:") != 0){
				
				LogData.Add(new LogStorage(inCondition, inType, inStackTrace));
						
			}
			
			// Clear old logs
			if (LogData.Count > Settings.MaxLinesVisible) {
				LogData.RemoveAt(0);
			}
			lastMessage = inCondition;
		}
	}
	
	void targetMessage(int inIndex){
		targetingMessage = true;
		targetingMessageID = inIndex;
	}
	
	void Update(){
		// Taps are decoded only while the panel is hidden. Once it is shown, its buttons in OnGUI
		// take over.
		if(IsVisible) return;
		
		if(Input.GetMouseButtonUp(0)) {
			//touch  detect!
			float screenWidth = Screen.width;
			float screenHeight = Screen.height;
			
			float tapX = Input.mousePosition.x;
			float tapY = Input.mousePosition.y;
			
			bool twoIsOn = false;
			bool foursIsOn = false;
			
			//left right top bottom
			if(tapX > screenWidth * 0.5f && tapX < screenWidth * 0.75f) twoIsOn = true;
			if(tapX > screenWidth * 0.75f && tapX < screenWidth * 1f) twoIsOn = false;
			
			if(tapY > screenHeight * 0.75f && tapY < screenHeight * 1f) foursIsOn = false;
			if(tapY > screenHeight * 0.5f && tapY < screenHeight * 0.75f) foursIsOn = true;
			
				
			
			
			if(!foursIsOn && twoIsOn){
				buttonString += "1";
			}
			if(!foursIsOn && !twoIsOn){
				buttonString += "2";
			}
			if(foursIsOn && twoIsOn){
				buttonString += "3";
			}
			if(foursIsOn && !twoIsOn){
				buttonString += "4";
			}
			
			
			// Trims from the front so the comparison below sees only the 16 most recent taps.
			while(buttonString.Length > 16){
				buttonString = buttonString.Remove(0,1);
			}
			
			
			
			//sequence detecting
			if(buttonString == "1234223432344234"){
				// A completed sequence opens the panel and starts the tap record over.
				IsVisible = true;
				buttonString = string.Empty;
			}
			
		}
		
	}
	
	void OnGUI(){
		if(!IsVisible) return;
		
		
		GUIStyle debugTextStyle = new GUIStyle();
		debugTextStyle.fontSize = Settings.FontSize;
		
		GUIStyle debugTextStyleHigh = new GUIStyle();
		debugTextStyleHigh.fontSize = Settings.FontSize;
		debugTextStyleHigh.normal.textColor = Color.white;


		GUIStyle debugButtonStyle = new GUIStyle("button");
		debugButtonStyle.fontSize = 30;
		
		
		if(camerasHiden){
			//blank out the screen backing - although a screenie would show this
			GUI.Box(new Rect(0,0,Screen.width,Screen.height), new GUIContent());
			GUI.Box(new Rect(0,0,Screen.width,Screen.height), new GUIContent());
			GUI.Box(new Rect(0,0,Screen.width,Screen.height), new GUIContent());
			GUI.Box(new Rect(0,0,Screen.width,Screen.height), new GUIContent());
		}
		
		
		//Size of the label
		float yOffset = Settings.LabelSpacing + 60;

		//Colour of the labels - only one label of each colour
		debugTextStyleHigh.normal.textColor = Color.blue;
										
		// Every text is drawn twice, one pixel apart: once in the plain style and once in the
		// coloured style.
		Rect infoLabel1Rect = new Rect(10, yOffset,Screen.width - 20, 20);
		Rect infoLabel2Rect = new Rect(11, yOffset + 1,Screen.width - 29, 20);
		
		string infoMessage = "Logger active. Click for detailed information.";
		GUI.Label(infoLabel1Rect,infoMessage, debugTextStyle);
		GUI.Label(infoLabel2Rect,infoMessage, debugTextStyleHigh);
		yOffset += 20;
		
		
		if(LogData.Count > 0){
			for (var i = 0; i < LogData.Count; i++) {
				
				
				string theCurrentString = LogData[i].StringType.ToString() +" "+LogData[i].VisibleString;
				// Alternating prefixes mark even and odd rows so neighbouring entries can be told
				// apart.
				if(i % 2 == 0){
					theCurrentString = "** " + theCurrentString;
				}else{
					theCurrentString = "xx " + theCurrentString;
				}
				//Size of the label
				Vector2 textSize = GUI.skin.GetStyle(string.Empty).CalcSize(new GUIContent(theCurrentString));

				Rect infoLabel1RectB = new Rect(10, yOffset,textSize.x, textSize.y);
				Rect infoLabel2RectB = new Rect(11, yOffset + 1,textSize.x, textSize.y);

				
				
				yOffset += textSize.y + Settings.LabelSpacing;
				
				
				//Colour of the labels
				switch (LogData[i].StringType) {
				case LogType.Error:
					debugTextStyleHigh.normal.textColor = Color.red;
					break;
					
				case LogType.Exception:
					debugTextStyleHigh.normal.textColor = Color.cyan;
					break;
					
				case LogType.Assert:
					debugTextStyleHigh.normal.textColor = Color.green;
					break;
					
				case LogType.Warning:
					debugTextStyleHigh.normal.textColor = Color.yellow;
					break;
					
				default:
					// Plain log lines alternate between two pale blues by row.
					debugTextStyleHigh.normal.textColor = i % 2 == 0 ? new Color(0.8f,0.8f,1):new Color(0.9f,0.9f,1);
					break;
				}
				
				// Either of the two overlapping buttons selects this entry. Its stack trace
				// appears underneath from the next frame on.
				if (GUI.Button(infoLabel1RectB, theCurrentString, debugTextStyle)) {			
					targetMessage(i);
				}
				
				if (GUI.Button(infoLabel2RectB, theCurrentString, debugTextStyleHigh)) {			
					targetMessage(i);
				}
						
				if(targetingMessage && targetingMessageID == i){
					theCurrentString = LogData[i].StackTrace;
					
					textSize = GUI.skin.GetStyle(string.Empty).CalcSize(new GUIContent(theCurrentString));

					infoLabel1RectB = new Rect(10, yOffset,textSize.x, textSize.y);
					infoLabel2RectB = new Rect(11, yOffset + 1,textSize.x, textSize.y);
					
					
					yOffset += textSize.y + Settings.LabelSpacing;
								
					debugTextStyleHigh.normal.textColor = new Color(0.8f,0.8f,1);
					GUI.Label(infoLabel1RectB,theCurrentString, debugTextStyle);
					GUI.Label(infoLabel2RectB,theCurrentString, debugTextStyleHigh);			
				}

			}
		}
		
		
		// Shown once the latest message has hit the cut-off and further copies are being
		// discarded.
		if(repeatedMessageCounter >= Settings.RepeatedMessageCutOff){
			string theCurrentString = "Repeated message clamped! x " + Settings.RepeatedMessageCutOff;
			Vector2 textSize = GUI.skin.GetStyle(string.Empty).CalcSize(new GUIContent(theCurrentString));
			Rect infoLabel1RectB = new Rect(10, yOffset,Screen.width - 20, textSize.y);
			Rect infoLabel2RectB = new Rect(11, yOffset + 1,Screen.width - 29, textSize.y);
			
			
			yOffset += textSize.y + Settings.LabelSpacing;
						
			debugTextStyleHigh.normal.textColor = new Color(0.6f,1,1);
			GUI.Label(infoLabel1RectB,theCurrentString, debugTextStyle);
			GUI.Label(infoLabel2RectB,theCurrentString, debugTextStyleHigh);	
		}

		if(GUI.Button(new Rect(Screen.width - 110, 60 + buttonToggle, 100, 40), "Close", debugButtonStyle)) {
			if(camerasHiden) showCameras();
			
			// If reopening is not allowed, the component is disabled instead. That stops the tap
			// check in Update and, through OnDisable, stops log collection.
			if(Settings.AllowReopen){
				IsVisible = false;
			}else{
				enabled = false;
			}
		}
		
		if(GUI.Button(new Rect(Screen.width - 220, 60 + buttonToggle, 100, 40), "Clear", debugButtonStyle)) {
			// lastMessage is kept, so the next copy of the same message still counts as a repeat.
			LogData.Clear();
			repeatedMessageCounter = 0;
			targetingMessage = false;
		}
	
	
		if(camerasHiden){
			if(GUI.Button(new Rect(Screen.width - 330, 120 + buttonToggle, 150, 40), "Unhide", debugButtonStyle)) {
				showCameras();
			}
		}else{
			if(GUI.Button(new Rect(Screen.width - 330, 120 + buttonToggle, 150, 40), "Hide Cam", debugButtonStyle)) {
				hideCameras();
			}
		}
		
		if(GUI.Button(new Rect(Screen.width - 160, 120 + buttonToggle, 150, 40), "Screenie", debugButtonStyle)) {
			StartCoroutine(doScreenie());	
		}
		
		 
		
		if(GUI.Button(new Rect(Screen.width - 330, 60 + buttonToggle, 100, 40), "Move", debugButtonStyle)) {
			// Flips the whole button row between its top position and 288 pixels lower.
			buttonToggle = buttonToggle == 288? 0 : 288;
		}
		
	}
	
	IEnumerator doScreenie(){
		// Waiting for the end of the frame lets ReadPixels capture the fully rendered screen. Only
		// one capture texture is kept; the previous one is destroyed first.
		yield return new WaitForEndOfFrame();
		
		if(lastScreenieTexture != null) Destroy(lastScreenieTexture);
		lastScreenieTexture = new Texture2D(Screen.width,Screen.height,TextureFormat.RGB24, false);
		lastScreenieTexture.ReadPixels (new Rect(0,0,Screen.width, Screen.height), 0, 0 );
		lastScreenieTexture.Apply();
		
			
		byte[] bytesies = lastScreenieTexture.EncodeToPNG();
		File.WriteAllBytes("/mnt/sdcard/DCIM/Images/DebugLogger_" + UnityEngine.Random.value.ToString("F4") + ".png", bytesies);
		
		Debug.Log("Screenie Attempted...");
		
			
	}
	
	
	void hideCameras(){
		// FindObjectsOfType returns only active cameras, so cameras that were already inactive are
		// not recorded and stay off when the others are restored.
		Camera[] cams = GameObject.FindObjectsOfType<Camera>();
		hiddenCameras = new List<Camera>();
		foreach(Camera cam in cams){
			hiddenCameras.Add(cam);
			cam.gameObject.SetActive(false);
		}
		camerasHiden = true;
	}
	
	public static void forceOpen(){
		// Both static helpers do nothing when no instance exists.
		if(Instance){
			Instance.IsVisible = true;
		}
	}
	public static void forceHideCameras(){
		if(Instance){
			Instance.hideCameras();
		}
	}
	
	void showCameras(){
		if(camerasHiden){
			foreach(Camera cam in hiddenCameras){
				// Skips cameras destroyed while they were hidden.
				if(cam != null){
					cam.gameObject.SetActive(true);
				}
			}
		}
		camerasHiden = false;
	}
	
}
