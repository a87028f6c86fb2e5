/*
 * Tests small scene helpers by stepping frames with the Engine and World test harness and checking
 * the scene between steps. It covers a scaler that grows parts to full size and then disables
 * itself, and a material switcher whose shader change is undone when it is destroyed. It also
 * covers editor-only objects removed once the city runs, fog turned on only while the main camera
 * renders, an object kept across a scene load, the garage camera switched back on, and a combo
 * panel removed after a fixed time.
 */
using UnityEngine;
using Xunit;

public class SceneUtilityTests : WorldTest
{
	[Fact]
	public void CarScalerGrowsItsObjectsToFullSizeThenStops()
	{
		GameObject part = new GameObject("part");
		CarScaler scaler = new GameObject("car").AddComponent<CarScaler>();
		// After one frame the part should be partway grown, above zero and below half size. 200
		// more frames are expected to bring it to exactly (1,1,1), and by then the scaler has
		// turned itself off.
		scaler.scaleObjects(new[] { part });
		Engine.Frame();
		Assert.True(part.transform.localScale.x > 0f && part.transform.localScale.x < 0.5f);
		Engine.Frames(200);
		Assert.Equal(Vector3.one, part.transform.localScale);
		Assert.False(scaler.enabled);
	}

	[Fact]
	public void TheMaterialSwitchersMaterialsGetTheirShadersBackWhenItGoes()
	{
		Material road = new Material(Shader.Find("Diffuse"));
		MaterialSwitcher switcher = new GameObject("switcher").AddComponent<MaterialSwitcher>();
		switcher.switchableMaterials = new[] { road };
		switcher.switchedShader = Shader.Find("Unlit/Color");
		switcher.switcherEnabled = true;
		Engine.Frame();
		Assert.Same(switcher.switchedShader, road.shader);
		// Destroying the switcher's object is what puts the Diffuse shader back on the material.
		// The extra frame is needed because Unity carries out Object.Destroy at the end of the
		// frame.
		Object.Destroy(switcher.gameObject);
		Engine.Frame();
		Assert.Same(Shader.Find("Diffuse"), road.shader);
	}

	[Fact]
	public void TheCitysEditorHelpersAreGoneAtPlay()
	{
		World.Boot();
		Assert.True(World.RunUntil(() => Moo_Detect.self != null));
		World.Run(1);
		Assert.Null(GameObject.Find("editor_grid"));
		Assert.Null(GameObject.Find("editor_play_marker"));
		GameObject lamp = GameObject.Find("lamp_gizmo");
		Assert.False(lamp.GetComponent<Light>().enabled);
		Assert.Null(lamp.GetComponent<Renderer>());
		Assert.Null(lamp.GetComponent<HideMesh>());
	}

	[Fact]
	public void TheMainCameraHasFogOnlyWhileItRenders()
	{
		NewWorldToFreePlay();
		bool fogDuringRender = false;
		// The probe samples RenderSettings.fog inside the camera's render. The final check then
		// shows that fog is off again once rendering is over.
		GameObject.Find("Main Camera").AddComponent<FogProbe>().seen = f => fogDuringRender = f;
		World.Run(1);
		Assert.True(fogDuringRender);
		Assert.False(RenderSettings.fog);
	}

	[Fact]
	public void DontDestroyOnLoadKeepsItsObjectAcrossASceneLoad()
	{
		World.Boot();
		World.Run(1);
		Assert.NotNull(GameObject.Find("scene_start"));
		Assert.True(World.RunUntil(() => Moo_Detect.self != null));
		Assert.NotNull(GameObject.Find("UI Root").GetComponent<DontDestroyOnLoad>());
		Assert.Null(GameObject.Find("scene_start"));
	}

	[Fact]
	public void TheGarageCameraIsKeptUpInPlay()
	{
		NewWorldToFreePlay();
		Assert.Null(GameObject.Find("garage_set"));
		GameObject cam = GameObject.Find("GarageCamera");
		cam.SetActive(false);
		World.Run(2);
		Assert.True(cam.activeSelf);
	}

	[Fact]
	public void TheComboTextsPanelGoesAfterItsFixedSteps()
	{
		NewWorldWithFirstCar();
		World.Click("btn_play");
		Assert.True(World.RunUntil(() => GameObject.Find("ComboText") != null));
		GameObject combo = GameObject.Find("ComboText");
		Assert.NotNull(combo.GetComponent<UIPanel>());
		Engine.Run(0.6f);
		Assert.Null(combo.GetComponent<UIPanel>());
		Assert.Null(combo.GetComponent<DestroyPanel>());
	}
}

// Records the fog setting while a camera renders, between Foggy's OnPreRender and OnPostRender.
public class FogProbe : MonoBehaviour
{
	/// <summary>
	/// This must be set before the camera next renders, because OnPreRender calls it with no null
	/// check.
	/// </summary>
	public System.Action<bool> seen;
	void OnPreRender() { seen(RenderSettings.fog); }
}
