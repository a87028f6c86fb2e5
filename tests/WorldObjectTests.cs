/*
 * Tests the city's objects in free play: packages, boost pads and cones, fences, portals, zombies,
 * traffic AI, road meshes and grid culling. Play boots the world, optionally edits PlayerPrefs,
 * selects the first car and waits for the level load to end, and most tests start from it. Cars
 * are placed by setting both their transform and their Rigidbody, or by zeroing the velocity,
 * before frames are run. Traffic tests pick the vehicle whose AIHandler starts at waypoint 1, so
 * routes and positions are known. Grid tests read GridCulling and CObjectManager statics, whose
 * cells are numbered row by row, 16 to a row.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldObjectTests : WorldTest
{
	// From a new world into free play with the first car, the HUD up and the level's loading time over.
	static Motorcycle_Controller Play(System.Action withPrefs = null)
	{
		World.Boot();
		// withPrefs runs after boot and before the car is chosen, so prefs it writes are in place
		// when the city counts its packages.
		if (withPrefs != null) withPrefs();
		SelectFirstCar();
		World.Click("btn_play");
		// Screen_Manager.loadInTimer reading -1 marks the level's loading time as over, and a
		// player car must also exist. The result is asserted so a stalled load fails here and not
		// in the caller.
		Assert.True(World.RunUntil(() => Screen_Manager.loadInTimer == -1f && World.PlayerCar != null, 600));
		return World.PlayerCar;
	}

	[Fact]
	public void DrivingThroughAPackageCollectsItAndTheInstructorCountsIt()
	{
		Motorcycle_Controller car = Play();
		Assert.Equal(0, PlayerPrefs.GetInt("num_collected_cache_0"));
		Assert.Equal(7, PlayerPrefs.GetInt("max_cache_0"));
		Transform parent = GameObject.Find("!_NOSParent").transform;
		Assert.Equal(7, Enumerable.Range(0, parent.childCount).Count(i => parent.GetChild(i).name == "package_0_new"));
		// a traffic car through a package leaves it
		Transform traffic = FirstTrafficCar().transform;
		Vector3 was = traffic.position;
		// The traffic car is moved onto a group 0 package for three frames and then put back. The
		// count stays 0 because only the player collects.
		traffic.position = Object.FindObjectsOfType<Collectable>().First(c => c.myGroup == 0).transform.position;
		World.Run(3);
		traffic.position = was;
		Assert.Equal(0, PlayerPrefs.GetInt("num_collected_cache_0"));
		// Boost fuel is set to 0.1 before driving. After collecting a package the fuel must be
		// above 0.45, which shows the package added fuel.
		car.boostFuel = 0.1f;
		World.Key("up", true);
		Assert.True(World.RunUntil(() => PlayerPrefs.GetInt("num_collected_cache_0") == 1, 600));
		// The package's key number comes from the car's x position divided by 3 and rounded. For
		// example, x = 17.2 gives 5.73, which rounds to package 6.
		int nearest = (int)Mathf.Round(car.transform.position.x / 3f);
		Assert.Equal(1, PlayerPrefs.GetInt("coll_collected_city_package_" + nearest));
		Assert.True(car.boostFuel > 0.45f);
		Assert.Equal("package_0_collected", parent.GetChild(parent.childCount - 1).name);
		World.Run(2);
		int got = PlayerPrefs.GetInt("num_collected_cache_0");
		// The label is colour-coded text. Its count part is built from the stored collected number
		// and its total part from the 7 packages.
		Assert.Equal("  [DFC960]" + got + "[-][FFFFFF] of [-][DFC960]7[-]", World.LabelText("lbl_line1"));
	}

	[Fact]
	public void TheCitysRoadIsBuiltAsAMeshFromItsCurveFacingUp()
	{
		World.Boot();
		Assert.True(World.RunUntil(() => GameObject.Find("road_main") != null, 600));
		GameObject road = GameObject.Find("road_main");
		Mesh mesh = road.GetComponent<MeshFilter>().sharedMesh;
		// 8 rows along the road, 12 quads across (centre, lanes, 3-part sidewalks and ground on each side)
		Assert.Equal(8 * 12 * 4, mesh.vertices.Length);
		Assert.Equal(8 * 12 * 6, mesh.triangles.Length);
		Assert.Equal(mesh.vertices.Length, mesh.uv.Length);
		// The collider shares the very same mesh object, so driving surfaces match what is drawn.
		Assert.Same(mesh, road.GetComponent<MeshCollider>().sharedMesh);
		Assert.Equal(0f, mesh.bounds.min.z, 3);
		Assert.Equal(120f, mesh.bounds.max.z, 3);
		// The mesh spans z from 0 to 120. More than half its normals point nearly straight up,
		// with y above 0.9.
		Assert.True(mesh.normals.Count(n => n.y > 0.9f) > mesh.normals.Length / 2);
	}

	[Theory]
	[InlineData(false, false, false, false, 0)]
	[InlineData(true, false, false, false, 2 * (4 * 4 + 2))]
	[InlineData(false, true, false, false, 2)]
	[InlineData(false, false, true, false, 4)]
	[InlineData(false, false, false, true, 2 * 4 * 4 + 2 * 4)]
	public void ARoadsMeshHasAQuadPerSegmentOfEachPart(bool barriers, bool caps, bool bottom, bool tunnel, int extraQuads)
	{
		MeshCore.MCRoad rd = new GameObject("road").AddComponent<MeshCore.MCRoad>();
		rd.lengthSegs = 4;
		rd.barrierLeft = rd.barrierRight = barriers;
		rd.addCaps = rd.addEndCaps = caps;
		rd.addBottom = bottom;
		rd.hasTunnel = tunnel;
		rd.updateAll();
		Mesh mesh = rd.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal((4 * 12 + extraQuads) * 6, mesh.triangles.Length);
		Assert.Equal(mesh.vertices.Length, mesh.uv.Length);
		// Every index must fall inside the vertex array, which catches parts whose vertices were
		// left out.
		Assert.DoesNotContain(mesh.triangles, v => v >= mesh.vertices.Length);
	}

	[Fact]
	public void ARoadsLightsAndSupportsSpacedOneApartStandAtEachSegment()
	{
		MeshCore.MCRoad rd = new GameObject("road").AddComponent<MeshCore.MCRoad>();
		rd.lengthSegs = 4;
		rd.sideObjectsLeft = rd.hasMiddleSupports = true;
		rd.sideObjectsSpacing = rd.middleSupportSpacing = 1;
		rd.updateAll();
		// Spacing 1 over 4 segments puts an object at both ends and each segment boundary, giving
		// 5 lights and 5 supports.
		Assert.Equal(5, Enumerable.Range(0, rd.transform.childCount).Count(i => rd.transform.GetChild(i).name == "roadLight_blank"));
		// a support is a box of 6 quads
		Assert.Equal((4 * 12 + 5 * 6) * 6, rd.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
	}

	// The car put at the start of a lane (at x = 40 the boost pad and the cone ahead, at x = 60 the portal), accelerator down.
	static Motorcycle_Controller DriveUpTheLane(float x)
	{
		Motorcycle_Controller car = Play();
		// z = 20 is the start of the lane. The velocity is zeroed so the run begins from rest
		// wherever the car was.
		car.transform.position = new Vector3(x, 0f, 20f);
		car.body.velocity = Vector3.zero;
		World.Key("up", true);
		return car;
	}

	[Fact]
	public void CellsFarFromTheCameraHideAfterTheirTimeoutAndShowAgainWhenItComesBack()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		// the garage is far from the start: what stands by the start hides when its cell times out
		Renderer fence = GameObject.Find("fence_0").GetComponent<Renderer>();
		Renderer farTree = GameObject.Find("tree_far").GetComponent<Renderer>();
		Assert.True(fence.enabled);
		// The fence's cell times out only because the garage camera is far from it. Its grid time
		// then reads 0 for that cell.
		Assert.True(World.RunUntil(() => !fence.enabled, 200));
		Assert.Equal(0f, CObjectManager.gridTimes[GridCulling.getGridForPosition(fence.transform.position)]);
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_play");
		World.Run(5);
		// Five frames into play the camera is back by the start, so the fence shows again. The far
		// tree stays hidden because its cell is still out of range.
		Assert.True(fence.enabled);
		Assert.False(farTree.enabled);
	}

	[Fact]
	public void GridCellsRunRowByRowFromTheLowCornerAndTheWorldsEdgeKeepsTheEdgeCell()
	{
		// 136 is row 8, column 8 of the 16-wide grid.
		Assert.Equal(8 * 16 + 8, GridCulling.getGridForPosition(6f, 17f));
		Assert.Equal(0f, GridCulling.lowBoundX);
		Assert.Equal(128f, GridCulling.highBoundY);
		// The Vector3 overload takes x and z. (130, 0, 5) gives 137, one column past 136.
		Assert.Equal(8 * 16 + 9, GridCulling.getGridForPosition(new Vector3(130f, 0f, 5f)));
		// Points far outside the grid clamp to the first cell, 0, and the last cell, 16 × 16 − 1 =
		// 255. The test checks the bounds between these calls.
		Assert.Equal(0, GridCulling.getGridForPosition(-5000f, -5000f));
		Assert.Equal(-1024f, GridCulling.lowBoundY);
		Assert.Equal(16 * 16 - 1, GridCulling.getGridForPosition(5000f, 5000f));
	}

	[Fact]
	public void ABoostPadBoostsTheCarAndAConeAddsFuelAndStandsAgainAfterEightSeconds()
	{
		Motorcycle_Controller car = DriveUpTheLane(40f);
		CGroundBoost pad = GameObject.Find("boost_pad_0").GetComponent<CGroundBoost>();
		CGroundBoost cone = GameObject.Find("cone_0").GetComponent<CGroundBoost>();
		// Fuel starts at 0.2 so the cone's addition can be measured.
		car.boostFuel = 0.2f;
		Assert.True(World.RunUntil(() => car.boostLevel > 0, 300));
		// The boost must begin between z 35 and 45, which places it at the pad.
		Assert.True(car.transform.position.z > 35f && car.transform.position.z < 45f);
		Assert.NotNull(pad.mySource.clip);
		Assert.True(World.RunUntil(() => cone.m_state == CObject.PickupState.state_regenerating, 300));
		float hit = Time.time;
		// The cone added 0.24 of fuel: 0.2 + 0.24 = 0.44.
		Assert.Equal(0.44f, car.boostFuel, 2);
		// stop, and wait near the cone
		World.Key("up", false);
		World.Key("down", true);
		// The car is braked to a stop near the cone. Time.time is still read while the cone
		// regenerates, so the elapsed time is measured from the hit.
		Assert.True(World.RunUntil(() => car.body.velocity.magnitude < 1f, 900));
		World.Key("down", false);
		Assert.True(World.RunUntil(() => cone.m_state == CObject.PickupState.state_ready, 600));
		// With a precision of 0, the cone's regeneration must round to 8 s.
		Assert.Equal(8f, Time.time - hit, 0);
		// By then the pad, passed earlier, is ready again too.
		Assert.Equal(CObject.PickupState.state_ready, pad.m_state);
	}

	[Fact]
	public void ATrafficCarThatMeetsTheConeTakesItsFuel()
	{
		Motorcycle_Controller car = Play();
		// The transform and body positions are set in one chained assignment. The 120 frames that
		// follow let the camera come up to the cone, so its cell is shown.
		car.transform.position = car.body.position = new Vector3(40f, 0f, 45f);
		// the camera catches up: the cone is near the player
		World.Run(120);
		CGroundBoost cone = GameObject.Find("cone_0").GetComponent<CGroundBoost>();
		Motorcycle_Controller traffic = FirstTrafficCar().GetComponent<Motorcycle_Controller>();
		float fuel = traffic.boostFuel;
		traffic.transform.position = traffic.body.position = cone.transform.position;
		World.Run(2);
		Assert.Equal(CObject.PickupState.state_regenerating, cone.m_state);
		// A traffic car collects the cone like the player does and gains the same 0.24 fuel.
		Assert.Equal(fuel + 0.24f, traffic.boostFuel, 2);
	}

	[Fact]
	public void AFenceFindsTheBodyOfWhatMeetsItAboveItsCollider()
	{
		Motorcycle_Controller car = Play();
		FenceCollider fence = GameObject.Find("fence_0").GetComponent<FenceCollider>();
		// its own body, which it takes when its cell shows
		Assert.NotNull(fence.GetComponent<Rigidbody>());
		// findRigidParent is given the car's "Collider" child and must return the car's own body
		// above it, not null.
		Assert.Same(car.body, fence.findRigidParent(car.transform.Find("Collider")));
	}

	[Fact]
	public void APortalPutsTheCarAtItsExitHeadingOutAtTheExitsSpeed()
	{
		Motorcycle_Controller car = DriveUpTheLane(60f);
		Transform exit = GameObject.Find("portal_exit").transform;
		// The lane at x = 60 leads into the portal. Crossing x = 150 is taken as having gone
		// through it.
		Assert.True(World.RunUntil(() => car.transform.position.x > 150f, 600));
		Assert.True(Vector3.Distance(car.transform.position, exit.position) < 2f);
		Assert.True(Vector3.Angle(car.body.velocity, Vector3.right) < 5f);
		// The car leaves near the exit point, heading within 5° of +x at 19 m/s or more.
		Assert.True(car.body.velocity.magnitude >= 19f);
		World.Run(60);
		// After 60 more frames the exit has shrunk to zero scale, and the car has kept going past
		// x = 205.
		Assert.Equal(Vector3.zero, exit.localScale);
		Assert.True(car.transform.position.x > 205f);
	}

	[Fact]
	public void TheHudsDebugLabelsShowTheCarsGridCellAndItChangesAfterThePortal()
	{
		DriveUpTheLane(60f);
		World.Run(1);
		// The debug bar names the car's cell out of 256. At the lane start it is cell 136, and the
		// grid label has 16 lines, one per row.
		Assert.StartsWith("\n CAR136 / 256", World.LabelText("lbl_debug_bar"));
		Assert.Equal(16, World.LabelText("lbl_debug_grid").Split('\n').Length - 1);
		// The cell changes to 137 once the portal has moved the car past x = 150.
		Assert.True(World.RunUntil(() => World.LabelText("lbl_debug_bar").StartsWith("\n CAR137 / 256"), 600));
		Assert.True(World.PlayerCar.transform.position.x > 150f);
	}

	[Fact]
	public void ASpinningPickupBobsAndTurnsToAndFro()
	{
		Play();
		Transform spinner = GameObject.Find("spinning_pickup").transform;
		List<float> heights = new List<float>(), headings = new List<float>();
		// 60 samples two frames apart cover a full cycle of the bob and the turn.
		for (int i = 0; i < 60; i++)
		{
			World.Run(2);
			heights.Add(spinner.position.y);
			float y = spinner.eulerAngles.y;
			// eulerAngles.y runs from 0 to 360, so values above 180 are shifted down by 360 to get
			// signed headings near ±45°.
			headings.Add(y > 180f ? y - 360f : y);
		}
		Assert.InRange(heights.Min(), 1f, 1.05f);
		Assert.InRange(heights.Max(), 1.2f, 1.25f);
		Assert.InRange(headings.Min(), -50f, -40f);
		Assert.InRange(headings.Max(), 40f, 50f);
	}

	[Fact]
	public void TrafficDrivesItsRouteInFullDetailNearThePlayerPlainFurtherOffAndGoesBackToItsStartOutOfRange()
	{
		Play();
		// The vehicle with initial waypoint 1 starts at (-30, 0, 0) and first heads to (-30, 0,
		// 140).
		CVehicle car = CObjectManager.alwaysEnabledObjects.OfType<CVehicle>().First(v => v.GetComponent<AIHandler>().initialWaypoint == 1);
		AIHandler ai = car.GetComponent<AIHandler>();
		GameObject body = car.transform.Find("body").gameObject, lod = car.transform.Find("body_lod").gameObject;
		Assert.True(car.gameObject.activeSelf);
		Assert.True(body.activeSelf && !lod.activeSelf);
		// Full detail shows the "body" mesh, which must be one of the first two high-detail
		// meshes.
		Assert.Contains(body.GetComponent<MeshFilter>().sharedMesh, car.hiSharedMeshes.Take(2));
		Assert.Equal(new Vector3(-30f, 0f, 140f), ai.StoredDestination);
		Assert.True(World.RunUntil(() => car.transform.position.z > 70f, 900));
		// Past z = 70 the car is far enough from the player to switch to its body_lod. It still
		// keeps near x = -30.
		Assert.True(!body.activeSelf && lod.activeSelf);
		Assert.InRange(car.transform.position.x, -32f, -28f);
		Assert.True(World.RunUntil(() => ai.StoredDestination == new Vector3(-100f, 0f, 140f), 900));
		Assert.True(World.RunUntil(() => !car.gameObject.activeSelf, 900));
		// Once its destination becomes (-100, 0, 140) and it leaves range, the car is deactivated
		// and put back at its start.
		Assert.Equal(new Vector3(-30f, 0f, 0f), car.transform.position);
	}

	[Fact]
	public void TheHelpSignFlashesItsMeshesFacingTheCameraWithAStarOnTheMinimapAndTheSideWallKeepsAbreast()
	{
		Motorcycle_Controller car = Play();
		GameObject sign = GameObject.Find("help_sign");
		MeshFlasher flasher = sign.GetComponent<MeshFlasher>();
		MeshFilter filter = sign.GetComponent<MeshFilter>();
		Mesh first = filter.sharedMesh;
		// After 0.45 s the flasher has swapped in another of its meshes.
		Engine.Run(0.45f);
		Assert.NotSame(first, filter.sharedMesh);
		Assert.Contains(filter.sharedMesh, flasher.flashMeshes);
		Vector3 toCamera = CamEffects.currentCamera.transform.position - sign.transform.position;
		Assert.True(Vector3.Angle(sign.transform.forward, toCamera) < 15f);
		// Exactly one four-star marker must sit at the sign's position. It is always visible and
		// rotates away.
		MinimapManager.Marker star = MinimapManager.Instance.markers[MinimapManager.MarkerType.ng_tex_4star_fourstar].Values.Single(m => m.location == sign.transform.position);
		Assert.True(star.alwaysVisible && star.rotateAway);
		Transform wall = GameObject.Find("side_wall").transform;
		World.Key("up", true);
		World.Run(120);
		Assert.True(car.transform.position.z > 30f);
		// While the car drives, the side wall matches its z to within 0.1 and stays at x = -24.
		Assert.Equal(car.transform.position.z, wall.position.z, 1);
		Assert.Equal(-24f, wall.position.x);
	}

	[Fact]
	public void TheFareTurnsToThePlayerWavesAndKnowsWhenTheCarStopsInHerSpot()
	{
		Motorcycle_Controller car = Play();
		CStartPlayer fare = GameObject.Find("mission_0_start_player").GetComponent<CStartPlayer>();
		Animation anim = fare.GetComponent<Animation>();
		// Placed at (-55, 0, 20), the car is close enough for the fare's mission to become
		// current. It is not inside her spot.
		car.transform.position = new Vector3(-55f, 0f, 20f);
		car.body.velocity = Vector3.zero;
		World.Run(180);
		Assert.Same(fare.myMission, MissionStarter.currentMisison);
		Assert.False(fare.carInside);
		Vector3 toCamera = CamEffects.currentCamera.transform.position - fare.transform.position;
		// Height is removed so only her heading toward the camera is compared.
		toCamera.y = 0f;
		Assert.True(Vector3.Angle(fare.transform.forward, toCamera) < 10f);
		Assert.Equal("female_dance happy", anim.Played.Last());
		// drive up into her spot and stop there
		World.Key("up", true);
		Assert.True(World.RunUntil(() => car.body.velocity.magnitude > 4f, 300));
		World.Key("up", false);
		// "up" is released once the car passes 4 m/s, and it coasts into her spot. The brake then
		// brings it to a stop.
		Assert.True(World.RunUntil(() => fare.carInside, 600));
		World.Key("down", true);
		Assert.True(World.RunUntil(() => car.body.velocity.magnitude < 0.5f, 300));
		World.Key("down", false);
		World.Run(60);
		Assert.True(fare.carInside);
		// With the car stopped inside, her last animation changes from the dance to the hail.
		Assert.Equal("female_ahoy!!", anim.Played.Last());
	}

	[Fact]
	public void DrivingHardIntoAFenceKnocksItDownAndCountsAsVandalismAndARaceStandsItAgain()
	{
		Motorcycle_Controller car = Play();
		FenceCollider fence = GameObject.Find("fence_0").GetComponent<FenceCollider>();
		Rigidbody body = fence.GetComponent<Rigidbody>();
		Vector3 stood = fence.transform.position;
		// A standing fence has a solid collider, a frozen body and no gravity.
		Assert.False(fence.GetComponent<BoxCollider>().isTrigger);
		// The car starts at (16, 0, 0) from rest and accelerates into fence_0.
		car.transform.position = new Vector3(16f, 0f, 0f);
		car.body.velocity = Vector3.zero;
		World.Key("up", true);
		Assert.True(World.RunUntil(() => fence.isFalling, 300));
		Assert.True(body.useGravity);
		Assert.Equal(RigidbodyConstraints.None, body.constraints);
		World.Run(2);
		Assert.Equal("Vandalism: x[DFC960]1[-]", World.LabelText("lbl_stunt_vandal"));
		World.Key("up", false);
		// where it came down (the physics stand-in passes no push from the car on)
		fence.transform.position = stood + new Vector3(0f, 0f, 1f);
		fence.transform.eulerAngles = new Vector3(90f, 0f, 0f);

		World.Press("btn_exit");
		Assert.True(World.RunUntil(() => World.CurrentMenu is Moo_Purchase, 120));
		World.Click("btn_gotoraces");
		World.Run(30);
		// Starting the race with vs0 restores the fence's original position, zero rotation, no
		// gravity and frozen constraints.
		World.Click("vs0");
		World.Run(1);
		Assert.False(fence.isFalling);
		Assert.Equal(stood, fence.transform.position);
		Assert.Equal(Vector3.zero, fence.transform.eulerAngles);
		Assert.False(body.useGravity);
		Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);
	}

	[Fact]
	public void TheCityRecountsItsPackagesFromWhatWasCollectedBeforeAndShowsThoseAsCollected()
	{
		Play(() =>
		{
			PlayerPrefs.SetInt("coll_collected_city_package_6", 1);
			PlayerPrefs.SetInt("num_collected_cache_0", 5);
		});
		// The saved count of 5 is ignored. One package key is set, so the count is rebuilt as 1.
		Assert.Equal(1, PlayerPrefs.GetInt("num_collected_cache_0"));
		Assert.Equal(7, PlayerPrefs.GetInt("max_cache_0"));
		Assert.Equal(0, PlayerPrefs.GetInt("max_cache_1"));
		Transform parent = GameObject.Find("!_NOSParent").transform;
		List<string> made = Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).name).ToList();
		// Of the 7 packages, the one with a saved key is made as collected and the other 6 as new.
		Assert.Equal(6, made.Count(n => n == "package_0_new"));
		Assert.Equal(1, made.Count(n => n == "package_0_collected"));
	}

	static CZombie TheZombie()
	{
		// Exactly one zombie must be among all cells' moving objects, or Single throws.
		return CObjectManager.movingObjects.SelectMany(cell => cell).OfType<CZombie>().Single();
	}

	[Fact]
	public void AZombieWalksToThePlayerAndAttacksTheCarInItsWay()
	{
		Motorcycle_Controller car = Play();
		List<string> log = Log();
		CZombie zombie = TheZombie();
		// Turning the zombie to 180° faces it toward -z. The car at (-12, 0, 92) stands in its
		// way.
		zombie.transform.eulerAngles = new Vector3(0f, 180f, 0f);
		car.transform.position = new Vector3(-12f, 0f, 92f);
		car.body.velocity = Vector3.zero;
		// The log line is the zombie's attack on the car. The zombie has walked to z 94 to 97 and
		// stays on the ground.
		Assert.True(World.RunUntil(() => log.Contains("TODO: manually apply damage!"), 900));
		Assert.InRange(zombie.transform.position.z, 94f, 97f);
		Assert.Equal(0f, zombie.transform.position.y, 2);
		Assert.Contains(zombie.GetComponent<Animation>().Played, a => a == "Attack01" || a == "Attack02");
		World.Run(120);
		// After 120 more frames it still faces -z, within 15°.
		Assert.True(Vector3.Angle(zombie.transform.forward, -Vector3.forward) < 15f);
	}

	[Fact]
	public void RammingAZombieKnocksItOutAndCollectsItsPackage()
	{
		Motorcycle_Controller car = Play();
		car.transform.position = new Vector3(-12f, 0f, 70f);
		car.body.velocity = Vector3.zero;
		CZombie zombie = TheZombie();
		zombie.transform.eulerAngles = new Vector3(0f, 180f, 0f);
		World.Key("up", true);
		// Driving at the zombie from z = 70 collects its package key. The zombie is renamed as
		// knocking out and loses its collider.
		Assert.True(World.RunUntil(() => PlayerPrefs.GetInt("coll_collected_city_zombie_0") == 1, 600));
		Assert.EndsWith("_knockingout", zombie.name);
		Assert.Null(zombie.GetComponent<Collider>());
		// The zombie's package counts 1 of 1 in the label.
		Assert.Equal("  [DFC960]1[-][FFFFFF] of [-][DFC960]1[-]", World.LabelText("lbl_line1"));
	}

	[Fact]
	public void AZombieFacingAFenceAttacksItUntilItFalls()
	{
		Motorcycle_Controller car = Play();
		FenceCollider fence = GameObject.Find("fence_1").GetComponent<FenceCollider>();
		// Turning the zombie to 270° faces it toward fence_1. The car is set beside it, facing +x.
		TheZombie().transform.eulerAngles = new Vector3(0f, 270f, 0f);
		car.transform.position = new Vector3(-24f, 0f, 100f);
		car.transform.eulerAngles = new Vector3(0f, 90f, 0f);
		car.body.velocity = Vector3.zero;
		Assert.True(World.RunUntil(() => fence.isFalling, 900));
		Assert.True(fence.GetComponent<Rigidbody>().useGravity);
		// Once the fence falls, no hit is left pending.
		Assert.False(FenceCollider.pendingHit);
		Assert.Contains(TheZombie().GetComponent<Animation>().Played, a => a == "Attack01" || a == "Attack02");
	}

	[Fact]
	public void ChoosingLessDetailInTheSettingsSwapsTheFencesForTheirLowDetailMesh()
	{
		World.Boot();
		Assert.True(World.ToGarage());
		MeshFilter fence = GameObject.Find("fence_0").GetComponent<MeshFilter>();
		FenceCollider fc = fence.GetComponent<FenceCollider>();
		World.Click("btn_selectcar");
		World.Run(60);
		World.Click("btn_settings");
		Assert.True(World.RunUntil(() => World.CurrentMenu is Moo_Settings && World.CurrentMenu.state == MooMenu.stateType.state_up, 300));
		World.Choose("popup_detail", "Less detail");
		// Each detail choice sets the fence's shared mesh to the matching low or high detail mesh.
		Assert.Same(fc.lowDetailMesh, fence.sharedMesh);
		World.Choose("popup_detail", "Full detail");
		Assert.Same(fc.highDetailMesh, fence.sharedMesh);
	}
	static CVehicle FirstTrafficCar()
	{
		// The vehicle whose AIHandler starts at waypoint 1 has a known route, used by the traffic
		// tests.
		return CObjectManager.alwaysEnabledObjects.OfType<CVehicle>().First(v => v.GetComponent<AIHandler>().initialWaypoint == 1);
	}

	[Fact]
	public void ATrafficCarSensingThePlayersCarAheadLetsOffBrakesAndSteersPastIt()
	{
		Motorcycle_Controller player = Play();
		CVehicle car = FirstTrafficCar();
		Motorcycle_Controller mc = car.GetComponent<Motorcycle_Controller>();
		Assert.True(World.RunUntil(() => car.transform.position.z > 40f, 600));
		car.transform.eulerAngles = new Vector3(0f, 3f, 0f);     // a little off its line, so that it wants to steer
		// the player's car parked 6 m ahead and 1 m to the left, facing the traffic car
		Vector3 at = car.transform.position + car.transform.forward * 6f - car.transform.right;
		player.transform.position = at;
		player.transform.forward = -car.transform.forward;
		player.body.velocity = Vector3.zero;
		World.Run(10);
		// After 10 frames with the player ahead, the traffic car has no throttle, brakes at 0.5
		// and steers more than 0.5.
		Assert.Equal(0f, mc.cachedInSpeed);
		Assert.Equal(0.5f, mc.cachedBrake);
		Assert.True(mc.cachedInSteer > 0.5f);
		Assert.True(World.RunUntil(() => car.transform.position.z > at.z + 5f, 300));
		// It gets past: 5 m beyond the player's z it is more than 2 m to the side, and it then
		// carries on 20 m beyond.
		Assert.True(car.transform.position.x > at.x + 2f);
		Assert.True(World.RunUntil(() => car.transform.position.z > at.z + 20f, 300));
	}

	[Fact]
	public void ATrafficCarSensesAnotherEnteringItsTriggerAndBrakesAndSteersAwayForThatStep()
	{
		Play();
		CVehicle car = FirstTrafficCar(), other = CObjectManager.alwaysEnabledObjects.OfType<CVehicle>().First(v => v != car);
		Motorcycle_Controller mc = car.GetComponent<Motorcycle_Controller>();
		Assert.True(World.RunUntil(() => car.transform.position.z > 40f, 600));
		car.transform.eulerAngles = new Vector3(0f, 3f, 0f);
		other.transform.position = car.transform.position + car.transform.forward * 6f - car.transform.right;
		other.transform.forward = -car.transform.forward;
		// Another traffic car placed in its trigger causes half braking within 5 frames.
		Assert.True(World.RunUntil(() => mc.cachedBrake == 0.5f, 5));
		Assert.True(mc.cachedInSteer > 0.5f);
		World.Run(1);
		// One frame later the brake is back to 0.
		Assert.Equal(0f, mc.cachedBrake);
	}

	[Fact]
	public void ATrafficCarWithCarsAheadOnBothSidesStopsDead()
	{
		Motorcycle_Controller player = Play();
		CVehicle car = FirstTrafficCar(), other = CObjectManager.alwaysEnabledObjects.OfType<CVehicle>().First(v => v != car);
		Motorcycle_Controller mc = car.GetComponent<Motorcycle_Controller>();
		Assert.True(World.RunUntil(() => car.transform.position.z > 40f, 600));
		car.transform.eulerAngles = new Vector3(0f, 3f, 0f);
		// the player's car 6 m ahead and 1.5 m to the left, the other traffic car as far to the right, both facing it
		player.transform.position = car.transform.position + car.transform.forward * 6f - car.transform.right * 1.5f;
		player.transform.forward = -car.transform.forward;
		player.body.velocity = Vector3.zero;
		other.transform.position = car.transform.position + car.transform.forward * 6f + car.transform.right * 1.5f;
		other.transform.forward = -car.transform.forward;
		// With cars ahead on both sides it brakes fully and holds no throttle and no steering.
		Assert.True(World.RunUntil(() => mc.cachedBrake == 1f, 5));
		Assert.Equal(0f, mc.cachedInSpeed);
		Assert.Equal(0f, mc.cachedInSteer);
	}

	[Fact]
	public void WithTheSpawnersDebugModeATrafficCarDrawsItsPathAsATrailAboveTheRoad()
	{
		// the city's spawner as a developer ticks it
		Play(() => UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
		{
			SimpleTrafficSpawner spawner = Object.FindObjectOfType<SimpleTrafficSpawner>();
			// The handler runs on every scene load. It sets the flag only where a spawner is
			// found.
			if (spawner != null) spawner.debugModeAll = true;
		});
		AIGPSHandler gps = FirstTrafficCar().GetComponent<AIGPSHandler>();
		Assert.True(World.RunUntil(() => gps.GPSTrail.positionCount > 0, 300));
		Assert.True(gps.GPSTrail.enabled);
		Vector3[] corners = gps.SelfAI.StoredPath.corners;
		Assert.Equal(corners.Length, gps.GPSTrail.positionCount);
		// The trail has one point per path corner. The last point is the destination raised 10 m
		// above the road.
		Assert.Equal(new Vector3(-30f, 10f, 140f), gps.GPSTrail.GetPosition(corners.Length - 1));
	}

	[Fact]
	public void ATrafficCarHeldStillReversesThenDrivesOnAndHeldAgainIsTakenBackToItsStart()
	{
		Play();
		CVehicle car = FirstTrafficCar();
		Motorcycle_Controller mc = car.GetComponent<Motorcycle_Controller>();
		Assert.True(World.RunUntil(() => car.transform.position.z > 20f, 600));
		Vector3 held = car.transform.position;
		// holdUntil pins the car at held with zero velocity each step until its condition holds,
		// with a limit of 900.
		System.Func<System.Func<bool>, bool> holdUntil = done => World.RunUntil(() =>
		{
			if (done()) return true;
			car.transform.position = held;
			mc.body.velocity = Vector3.zero;
			return false;
		}, 900);
		float from = Time.time;
		Assert.True(holdUntil(() => mc.cachedInSpeed < 0f));
		// Held from the start, the car begins reversing after 1.4 to 1.6 s.
		Assert.InRange(Time.time - from, 1.4f, 1.6f);
		Assert.True(holdUntil(() => mc.cachedInSpeed > 0f));
		// It drives forward again 5 to 5.2 s after the hold began, facing within 5° of +z.
		Assert.InRange(Time.time - from, 5f, 5.2f);
		Assert.True(Vector3.Angle(car.transform.forward, Vector3.forward) < 5f);
		Assert.True(holdUntil(() => !car.gameObject.activeSelf));
		// Held again, it is deactivated and put back at its start, (-30, 0, 0).
		Assert.Equal(new Vector3(-30f, 0f, 0f), car.transform.position);
	}
}
