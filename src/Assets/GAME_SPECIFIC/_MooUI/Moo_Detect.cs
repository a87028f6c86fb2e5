/*
 * A pop-up menu that measures the frame rate for about one second, then picks one of three quality
 * tiers and applies it. setQuality is static but reads the material groups and debug shader from
 * the last shown instance in self, so popUp must have run before it is called. A tier changes the
 * camera far clip, the Unity quality level, which camera-effect behaviours are enabled, the light
 * shadows and the material shaders, and then records the shadow distance. updateShadowDistance
 * later uses that recorded distance to switch between garage and normal shadow range. The
 * inherited MooMenu state machine drives safeUpdate, and only while the menu is fully up.
 */
using UnityEngine;
using System;

public class Moo_Detect : MooMenu {

	public static void show() {
		MooManager.show("moo_detect");
		GoogleAnalytics.Instance.LogScreen("Framerate Detector");
	}
	[NonSerialized]
	public int totalFramesToCount = 48;

	/// <summary>
	/// Each entry is one group of materials that share a pair of shaders and one render queue, and
	/// setQuality swaps them together.
	/// </summary>
	[System.Serializable]
	public class MattSwitch {
		public Material[] switchableMaterials;
		public Shader goodShader;
		public Shader shitShader;
		public int renderQ = 2000;
	}

	public MattSwitch[] materialSwitches;
	public Shader debugShader;
	public GameObject detectingObject;
	public GameObject detectedObject;
	public GameObject detectedHi;
	public GameObject detectedMed;
	public GameObject detectedLow;
	public bool doneMeasure = false;
	public int framesCounted = 0;
	public float totalTimeTaken;

	public static int qualityLevel = 0; //0 - hi, 1 - med, 2 - lo
	public static int detailLevel = 0;

	public float bgAlpha = 2f;
	public float bgAlphaSpeed = 0.2f;
	public UIWidget backgroundScrollyBit;

	public UILabel bottomLeftLabel;

	/// <summary>
	/// Zero means setQuality has not recorded a distance yet, and updateShadowDistance then leaves
	/// shadows alone.
	/// </summary>
	public static float lastGoodShadowValue = 0f;

	public override void safeStart ()
	{								
	}
	
	private float timeIPoppedUpAt;



	public override void safeUpdate ()
	{
		// Frames are counted only from one second after popUp stored timeIPoppedUpAt.
		if (Time.time < timeIPoppedUpAt + 1)
			return;
		// Rapid testing skips measuring: it applies the high tier and goes straight on as if yes
		// were pressed, which also pops this menu down.
		if (GameManager.rapidTesting) {
			setQuality(0, false, false);
			this.buttonPressed("btn_yes");
			doneMeasure = true;
			
		}
		
		if (!doneMeasure) {
			framesCounted++;
			totalTimeTaken += Time.unscaledDeltaTime;
			if (CamEffects.currentCamera != null) {
				// The far clip is pushed out to 600 during the measurement, and setQuality then
				// replaces it with the value for the chosen tier.
				CamEffects.currentCamera.farClipPlane = 600;
			}
			
			// Unscaled time is used, so time scale does not change the result. Example: 60 frames
			// over 1.02 s gives about 58.8 FPS, above 48, so high (0); 40 frames over 1.01 s gives
			// about 39.6, so medium (1); 30 frames over 1.0 s gives 30, so low (2).
			if (totalTimeTaken > 1) {
				float myFPS = framesCounted / totalTimeTaken;
				
				if (myFPS > 48) {
					if (Application.platform == RuntimePlatform.WindowsPlayer)
						Debug.Log("EDITOR: SLOW FPS " + totalTimeTaken + "|" + (framesCounted / totalTimeTaken));
					GoogleAnalytics.Instance.LogEvent("FPS", "HIGH", (int)myFPS);
					detectedHi.SetActive(false);
					detectedMed.SetActive(false);
					detectedLow.SetActive(false);
					
					detectingObject.SetActive(false);
					detectedObject.SetActive(true);
					doneMeasure = true;
					setQuality(0, false, false);
				} else if (myFPS > 34) {
					if (Application.platform == RuntimePlatform.WindowsPlayer)
						Debug.Log("EDITOR: MED FPS " + totalTimeTaken + "|" + (framesCounted / totalTimeTaken));
					GoogleAnalytics.Instance.LogEvent("FPS", "MED", (int)myFPS);
					detectedHi.SetActive(false);
					detectedMed.SetActive(false);
					detectedLow.SetActive(false);
					
					detectingObject.SetActive(false);
					detectedObject.SetActive(true);
					doneMeasure = true;
					setQuality(1, false, false);
				} else {
					if (Application.platform == RuntimePlatform.WindowsPlayer)
						Debug.Log("EDITOR: SLOW FPS " + totalTimeTaken + "|" + (framesCounted / totalTimeTaken));
					GoogleAnalytics.Instance.LogEvent("FPS", "SLOW", (int)myFPS);
					detectedHi.SetActive(false);
					detectedMed.SetActive(false);
					detectedLow.SetActive(false);
					
					detectingObject.SetActive(false);
					detectedObject.SetActive(true);
					doneMeasure = true;
					setQuality(2, false, false);
				}
			}
		} else {
			// After the measurement the background alpha eases toward 0.1. Each frame closes
			// deltaTime × bgAlphaSpeed of the remaining gap, so at 60 FPS with speed 0.2, about
			// 0.33% of the gap per frame.
			bgAlpha += (0.1f - bgAlpha) * Time.deltaTime * bgAlphaSpeed;
			
			if (backgroundScrollyBit != null) {
				backgroundScrollyBit.alpha = bgAlpha;
			}
		}
		float timeToDisplay = totalTimeTaken;
		// Before any time has been added, the tiny divisor avoids a division by zero. With no
		// frames counted it still shows 0 FPS.
		if (timeToDisplay == 0) {
			timeToDisplay = 0.0001f;
		}
		float fpsToDisplay = framesCounted / timeToDisplay;
		bottomLeftLabel.text =  string.Format("{0:F2}({1:F2} FPS)",timeToDisplay,fpsToDisplay);
	}

	public static bool isActive = false;

	public override void buttonPressed (string inString)
	{
		StateManager.controlSelectClosed();
		// No opens the settings menu and yes goes on to the garage. Each is applied right after
		// this detector has been popped down.
		if (inString == "btn_no") { //no
			Debug.Log("btn_no");
			popDown();
			Moo_Settings.show();
		} else if (inString == "btn_yes") { //yes
			Debug.Log("btn_yes");
			popDown();
			Screen_Manager.Instance.GotoGarage(false);
		} 
	}

	/// <summary>
	/// Values 0 and 1 pick the high and medium tiers, and any other value falls through to low.
	/// Shadows are hard on lights in the script lists for tiers 0 and 1, and off for the low tier.
	/// Tier 0 enables all three script lists, tier 1 disables only the high list, and the low tier
	/// enables only the low list.
	/// </summary>
	public static void setQuality(int inVal, bool overrideShitShader = false, bool overrideDebugShader = false) {
		if (inVal == 0) {
			if (CamEffects.currentCamera != null) {
				CamEffects.currentCamera.farClipPlane = 400;
			}
			QualitySettings.SetQualityLevel(0);
			detailLevel = 0;
			qualityLevel = 0;
			
			FrameTicker.HQMode = true;
			CamSmoothFollow.shakeEnabled = true;
			
			// Only the high tier looks up a missing CamEffects.self. The other tiers skip the
			// script lists if it is still unset.
			if (CamEffects.self == null) {
				CamEffects.self = GameObject.FindObjectOfType<CamEffects>();
			}
			
			if (CamEffects.self != null) {
				foreach (Behaviour a in CamEffects.self.hiQualityScripts) {
					if (a != null) {
						a.enabled = true;
						Moo_Detect.checkAndSetShadows(a, true);
					}
				}
				foreach (Behaviour a in CamEffects.self.medQualityScripts) {
					if (a != null) {
						a.enabled = true;
						Moo_Detect.checkAndSetShadows(a, true);
					}
				}
				foreach (Behaviour a in CamEffects.self.lowQualityScripts) {
					if (a != null) {
						a.enabled = true;
						Moo_Detect.checkAndSetShadows(a, true);
					}
				}
			}
			if (self.materialSwitches != null) {
				foreach (MattSwitch aSwitch in self.materialSwitches) {
					if (aSwitch != null) {
						foreach (Material aMat in aSwitch.switchableMaterials) {
							aMat.shader = aSwitch.goodShader;
							aMat.renderQueue = aSwitch.renderQ;
						}
					}
				}
			}
		} else if (inVal == 1) {
			if (CamEffects.currentCamera != null) {
				CamEffects.currentCamera.farClipPlane = 300;
			}
			QualitySettings.SetQualityLevel(1);
			detailLevel = 0;
			qualityLevel = 1;
			
			FrameTicker.HQMode = false;
			CamSmoothFollow.shakeEnabled = true;
			
			if (CamEffects.self != null) {
				foreach (Behaviour a in CamEffects.self.hiQualityScripts) {
					if (a != null) {
						a.enabled = false;
						Moo_Detect.checkAndSetShadows(a, true);
					}
				}
				foreach (Behaviour a in CamEffects.self.medQualityScripts) {
					if (a != null) {
						a.enabled = true;
						Moo_Detect.checkAndSetShadows(a, true);
					}
				}
				foreach (Behaviour a in CamEffects.self.lowQualityScripts) {
					if (a != null) {
						a.enabled = true;
						Moo_Detect.checkAndSetShadows(a, true);
					}
				}
			}
			if (self.materialSwitches != null) {
				foreach (MattSwitch aSwitch in self.materialSwitches) {
					if (aSwitch != null) {
						foreach (Material aMat in aSwitch.switchableMaterials) {
							aMat.shader = aSwitch.goodShader;
							aMat.renderQueue = aSwitch.renderQ;
						}
					}
				}
			}
		} else {
			if (CamEffects.currentCamera != null) {
				CamEffects.currentCamera.farClipPlane = 182.44f;
			}
			QualitySettings.SetQualityLevel(2);
			detailLevel = 1;
			qualityLevel = 2;
			FrameTicker.HQMode = true;
			CamSmoothFollow.shakeEnabled = false;
			
			// These global settings change only outside play mode, and only when
			// overrideShitShader is asked for.
			if (!Application.isPlaying) {
				if (overrideShitShader) {
					QualitySettings.vSyncCount = 0;
					QualitySettings.shadowDistance = 48;
					QualitySettings.shadows = ShadowQuality.HardOnly;
				}
			}
			if (CamEffects.self != null) {
				foreach (Behaviour a in CamEffects.self.hiQualityScripts) {
					if (a != null) {
						a.enabled = false;
						Moo_Detect.checkAndSetShadows(a, false);
					}
				}
				foreach (Behaviour a in CamEffects.self.medQualityScripts) {
					if (a != null) {
						a.enabled = false;
						Moo_Detect.checkAndSetShadows(a, false);
					}
				}
				foreach (Behaviour a in CamEffects.self.lowQualityScripts) {
					if (a != null) {
						a.enabled = true;
						Moo_Detect.checkAndSetShadows(a, false);
					}
				}
			}
			if (self.materialSwitches != null) {
				foreach (MattSwitch aSwitch in self.materialSwitches) {
					if (aSwitch != null) {
						foreach (Material aMat in aSwitch.switchableMaterials) {
							// The low tier uses the cheaper shader unless overrideShitShader keeps
							// the good one.
							aMat.shader = overrideShitShader ? aSwitch.goodShader : aSwitch.shitShader;
							aMat.renderQueue = aSwitch.renderQ;
						}
					}
				}
			}
		}
		Resources.UnloadUnusedAssets();
		// The debug shader replaces whatever shader the tier just set, and null materials are
		// skipped.
		if (overrideDebugShader) {
			foreach (MattSwitch aSwitch in self.materialSwitches) {
				if (aSwitch.switchableMaterials != null) {
					foreach (Material aMat in aSwitch.switchableMaterials) {
						if (aMat != null) {
							aMat.shader = self.debugShader;
							aMat.renderQueue = aSwitch.renderQ;
						}	
					}
				}
			}
		}
		CObjectManager.UpdateObjectQuality();
		// This runs after every tier, so updateShadowDistance can restore the distance this tier
		// left.
		lastGoodShadowValue = QualitySettings.shadowDistance;
	}
	/// <summary>
	/// Only Light components are changed. Any other behaviour passed in is ignored.
	/// </summary>
	public static void checkAndSetShadows(Behaviour b, bool shadowState) {
		if (b != null) {
			if (b is Light) {
				(b as Light).shadows = shadowState ? LightShadows.Hard : LightShadows.None;
			}
		}
	}

	/// <summary>
	/// In the garage the shadow distance is forced to 4, and elsewhere the recorded value is put
	/// back. Both happen only once setQuality has recorded a nonzero distance.
	/// </summary>
	public void updateShadowDistance() {
		if (GameManager.playerInGarage) {
			if (lastGoodShadowValue != 0f) {
				QualitySettings.shadowDistance = 4;
			}
		} else {
			if (lastGoodShadowValue != 0f) {
				QualitySettings.shadowDistance = lastGoodShadowValue;
			}
		}
	}

	public static Moo_Detect self;

	public void destroySubs() {
		// Child 0 is destroyed on each pass. DestroyImmediate removes it at once, so the next
		// child moves to index 0, and the loop runs once per child present at the start.
		for (int i = transform.childCount - 1; i >= 0; i--) {
			DestroyImmediate(transform.GetChild(0).gameObject);
		}
	}

	public override void popUp ()
	{
		// A missing preference defaults to 1, so accelerometer controls are on unless they were
		// saved as off.
		if (PlayerPrefs.GetInt("usingAccelerometer", 1) > 0) {
			CarMain.accelerometerControls = true;
		} else {
			CarMain.accelerometerControls = false;
		}
		detailLevel = PlayerPrefs.GetInt("detailLevel", 0);
		// self must be set here, because the static setQuality reads material settings through it.
		self = this;
		timeIPoppedUpAt = Time.time;
		detectedHi.SetActive(false);
		detectedLow.SetActive(false);
		detectingObject.SetActive(true);
		detectedObject.SetActive(false);
		isActive = true;
		base.popUp();
		transform.localScale = Vector3.one;
	}

	public override void didPopUp ()
	{
        
		isActive = true;
		// The loading screen is removed only once this menu is fully up. Unloading unused assets
		// afterwards lets its resources be freed.
		if (Moo_Loading.self != null) {
			Moo_Loading.self.popDown(true);
			DestroyImmediate(Moo_Loading.self.gameObject);
			Resources.UnloadUnusedAssets();
		}
		base.didPopUp();
	}

	public override void popDown(bool forced=false) {
		StateManager.controlSelectClosed();
		isActive = false;
		// All children are destroyed before the base class starts the closing animation or a
		// forced close.
		destroySubs();
		base.popDown(forced);
	}

	public override void didPopDown(bool forced=false) {
		isActive = false;
		
		base.didPopDown(forced);
	}
}
