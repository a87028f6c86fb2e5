using UnityEngine;
using Xunit;

public class SceneUtilityTests : WorldTest
{
	[Fact]
	public void CarScalerGrowsItsObjectsToFullSizeThenStops()
	{
		GameObject part = new GameObject("part");
		CarScaler scaler = new GameObject("car").AddComponent<CarScaler>();
		scaler.scaleObjects(new[] { part });
		Engine.Frame();
		Assert.True(part.transform.localScale.x > 0f && part.transform.localScale.x < 0.5f);
		Engine.Frames(200);
		Assert.Equal(Vector3.one, part.transform.localScale);
		Assert.False(scaler.enabled);
	}

	[Fact]
	public void EditorOnlyObjectsRemoveThemselvesOutsideTheEditor()
	{
		GameObject editorOnly = new GameObject("a", typeof(EditorOnly));
		GameObject editorPlayOnly = new GameObject("b", typeof(EditorPlayOnly));
		Engine.Frame();
		Assert.True(editorOnly == null);
		Assert.True(editorPlayOnly == null);
	}

	[Fact]
	public void HideMeshSwitchesOffLightAndRendererAndLeaves()
	{
		GameObject lamp = new GameObject("lamp", typeof(Light), typeof(MeshRenderer));
		Light light = lamp.GetComponent<Light>();
		lamp.AddComponent<HideMesh>();
		Engine.Frame();
		Assert.False(light.enabled);
		Assert.True(lamp.GetComponent<Renderer>() == null);
		Assert.True(lamp.GetComponent<HideMesh>() == null);
	}

	[Fact]
	public void FoggyCameraHasFogOnlyWhileItRenders()
	{
		GameObject cam = new GameObject("cam", typeof(Camera));
		cam.AddComponent<Foggy>();
		bool fogDuringRender = false;
		cam.AddComponent<FogProbe>().seen = f => fogDuringRender = f;
		RenderSettings.fog = false;
		Engine.Frame();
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
	public void KeepObjectAwakeSwitchesItsTargetBackOn()
	{
		GameObject target = new GameObject("target");
		new GameObject("keeper").AddComponent<KeepObjectAwake>().targetObject = target;
		target.SetActive(false);
		Engine.Frames(3);
		Assert.True(target.activeSelf);
	}

	[Fact]
	public void DestroyPanelRemovesThePanelAfterItsFixedSteps()
	{
		GameObject go = new GameObject("panel", typeof(UIPanel));
		go.AddComponent<DestroyPanel>();
		Engine.Run(0.4f);
		Assert.NotNull(go.GetComponent<UIPanel>());
		Engine.Run(0.2f);
		Assert.Null(go.GetComponent<UIPanel>());
		Assert.Null(go.GetComponent<DestroyPanel>());
	}
}

// Records the fog setting while a camera renders, between Foggy's OnPreRender and OnPostRender.
public class FogProbe : MonoBehaviour
{
	public System.Action<bool> seen;
	void OnPreRender() { seen(RenderSettings.fog); }
}
