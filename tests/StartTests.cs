/*
 * Runs full game flows from boot: through the garage to driving the chosen car, then saving and
 * rebooting to check that the driven distance persists, and loading the drift city scene.
 */
using UnityEngine;
using Xunit;

public class StartTests : WorldTest
{
	[Fact]
	public void FromLoadingThroughTheGarageToDrivingTheChosenCarAndASecondRunKeepsTheDistance()
	{
		// A temporary prefs file is booted twice, so the stat_distance saved by the first run is
		// read back by the second. The file is deleted at the end.
		string prefs = System.IO.Path.GetTempFileName();
		World.Boot(prefs);
		Assert.True(World.ToGarage());
		Assert.Equal("moo_purchase", World.CurrentMenu.name);
		World.Click("btn_next");
		World.Run(30);
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_play");
		World.Run(60);
		Motorcycle_Controller car = World.PlayerCar;
		Vector3 start = car.transform.position;
		World.Key("up", true);
		World.Run(120);
		// Holding "up" for 120 frames should carry the car more than 10 m forward in z and keep it
		// above 5 m/s. The speed label must then hold a number before "km/h", not the unit alone.
		Assert.True(car.transform.position.z > start.z + 10f);
		Assert.True(car.GetComponent<Rigidbody>().velocity.magnitude > 5f);
		Assert.EndsWith("km/h", World.LabelText("lbl_speed"));
		Assert.NotEqual("km/h", World.LabelText("lbl_speed"));
		Engine.Run(10f);
		float driven = PlayerPrefs.GetFloat("stat_distance");
		Assert.True(driven > 10f);
		PlayerPrefs.Save();
		World.Boot(prefs);
		Assert.Equal(driven, PlayerPrefs.GetFloat("stat_distance"));
		System.IO.File.Delete(prefs);
	}

	[Fact]
	public void TheDriftGameLoadsTheDriftCity()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		// The call's false argument requests the drift game. Waiting on loadOperation.isDone makes
		// sure the active scene has switched before its name is read.
		Screen_Manager.Instance.GotoLoadingGameScene(false);
		Assert.True(World.RunUntil(() => GameManager.Instance.loadOperation.isDone));
		Assert.Equal(Screen_Manager.SCENE_NAME_DRIFTCITY, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}
}
