// The city scenes that Screen_Manager loads (scene_TheCrazy, the stunt city; scene_TheCity, the drift city): the
// level's managers, the camera, the ground and a road, the respawn and start points, the garage, the pickups, a
// mission, a race and the traffic.
using System.Collections.Generic;
using UnityEngine;
using static Build;

public static partial class World
{
	static void BuildCity(bool stunt)
	{
		BuildLevelManagers();
		BuildCamera();
		BuildGround(stunt);
		BuildGarage();
		BuildPickups();
		BuildMission();
		BuildRace(0, "race_city_loop", "City Loop", Vector3.zero);
		// The loop's points are local to the race's root, so this race is the same loop moved 300
		// south: its centre line runs from z -300 to -190 instead of 0 to 110.
		BuildRace(1, "race_south_loop", "South Loop", new Vector3(0f, 0f, -300f));
		BuildTraffic();
		BuildWater();
		BuildBarrier();
		BuildLauncher();
		BuildStreetObjects();
		BuildBillboards();
		BuildEditorHelpers();
		// Wake runs last, after every object of the level is in place.
		Wake();
	}

	static void BuildLevelManagers()
	{
		GameObject m = Root("LevelManagers");
		Add<LevelManager>(m);
		Add<CObjectManager>(m);
		Add<CollectableManager>(m);
		Add<MissionManager>(m);
		Add<RaceManager>(m);
		Add<MinimapManager>(m);
		Add<RaceSelectorManager>(m);
		GameObject gps = Node("PlayerGPS", m);
		PlayerGPSHandler g = Add<PlayerGPSHandler>(gps);
		// The GPS trail is a LineRenderer on the same object as its handler.
		g.GPSTrail = Add<LineRenderer>(gps);
	}

	// The game's camera: CamSmoothFollow moves its kinematic body after the car; CamEffects sets its field of view.
	static void BuildCamera()
	{
		GameObject sun = Root("Sun", new Vector3(0f, 100f, 0f));
		sun.transform.eulerAngles = new Vector3(50f, -30f, 0f);
		Light light = Add<Light>(sun);
		light.type = LightType.Directional;
		light.shadows = LightShadows.Hard;

		GameObject cam = Root("Main Camera", new Vector3(0f, 5f, -10f));
		cam.tag = "MainCamera";
		Camera c = Add<Camera>(cam);
		c.fieldOfView = 54.4f;
		c.farClipPlane = 600f;
		Rigidbody body = Add<Rigidbody>(cam);
		body.isKinematic = true;
		body.useGravity = false;
		Add<CamSmoothFollow>(cam);
		Add<Foggy>(cam);
		CamEffects fx = Add<CamEffects>(cam);
		fx.medQualityScripts = new Behaviour[] { light };
		Add<CameraSwitch>(cam);
	}

	// A large flat ground tagged Road, a road on it built by MCRoad, the start points and the respawn points.
	static void BuildGround(bool stunt)
	{
		// The box is 1 high with its centre at y -0.5, so its top is at y 0. Unity's plane is 10
		// units across, so a scale of 200 makes it 2000, and raising it 0.5 lays it on that top.
		GameObject ground = Root("ground", new Vector3(0f, -0.5f, 0f));
		ground.tag = "Road";
		ground.isStatic = true;
		Box(ground, Vector3.zero, new Vector3(2000f, 1f, 2000f));
		Shape("ground_mesh", ground.transform, PrimitiveType.Plane, new Vector3(0f, 0.5f, 0f), new Vector3(200f, 1f, 200f));

		GameObject road = Root("road_main", new Vector3(0f, 0f, 0f));
		road.tag = "Road";
		MeshCore.MCRoad rd = Add<MeshCore.MCRoad>(road);
		// The end and both handles lie on the z axis, the handles a third and two thirds of the
		// way along, so every control point of the road is on x = 0 between z 0 and 120.
		rd.endPos = new Vector3(0f, 0f, 120f);
		rd.handle1Pos = new Vector3(0f, 0f, 40f);
		rd.handle2Pos = new Vector3(0f, 0f, 80f);
		Add<MeshFilter>(road);
		Add<MeshRenderer>(road).sharedMaterial = Material("road");
		rd.updateAll();

		Root("start_stunt", new Vector3(0f, 0f, 10f));
		Root("start_drift", new Vector3(0f, 0f, 60f));
		Vector3[] respawns = { new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, 100f), new Vector3(100f, 0f, 100f), new Vector3(-100f, 0f, 0f) };
		for (int i = 0; i < respawns.Length; i++) Root("respawn_" + i, respawns[i]).tag = "Respawn";
		// Only the drift city gets the zone, placed on the drift start at z 60.
		if (!stunt) Root("drift_zone", new Vector3(0f, 0f, 60f));
	}

	// The garage: its set (turned on while the garage shows), the turntable that the preview car stands on, its camera.
	static void BuildGarage()
	{
		GameObject garage = Root("xx_named_Garage_Container", new Vector3(300f, 0f, -300f));
		GameObject set = Node("garage_set", garage);
		// Unity's cylinder is 2 high and 1 across, so this one is 8 across and 0.1 high with its
		// top at y 0. The spawn point stands 0.05 above that top.
		Shape("turntable", set.transform, PrimitiveType.Cylinder, new Vector3(0f, -0.05f, 0f), new Vector3(8f, 0.05f, 8f));
		Node("named_turntable_spawnpoint", set, new Vector3(0f, 0.05f, 0f));
		GameObject cam = Node("GarageCamera", garage, new Vector3(0f, 2f, -6f));
		// A disabled Camera renders nothing, so this one stays out of the main view until it is
		// enabled.
		Add<Camera>(cam).enabled = false;
		Add<GarageCamera>(cam);
		// the garage camera's object is kept up (KeepObjectAwake turns it back on); the set beside it goes in play
		Add<KeepObjectAwake>(garage).targetObject = cam;
	}

	// Packages to collect: a row across the road in front of the start (a car that drives straight on meets one),
	// and more along the road and off it.
	static void BuildPickups()
	{
		List<Vector3> places = new List<Vector3>();
		// Four packages sit at x 0, 3, 6 and 9 on z 40; the one at x 0 is on the road's centre
		// line.
		for (int i = 0; i < 4; i++) places.Add(new Vector3(i * 3f, 0f, 40f));
		places.Add(new Vector3(-3f, 0f, 90f));
		places.Add(new Vector3(40f, 0f, 110f));
		places.Add(new Vector3(-100f, 0f, 20f));
		for (int i = 0; i < places.Count; i++)
		{
			GameObject p = Root("pickup_" + i, places[i]);
			Box(p, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), true);
			Collectable c = Add<Collectable>(p);
			c.myGroup = 0;
			// The index in the name keeps every package's name distinct.
			c.myName = "city_package_" + i;
		}
		// a package beside the road that bobs and turns (a CObject that spins, always ticked)
		GameObject spinner = Root("spinning_pickup", new Vector3(-6f, 1f, 50f));
		Shape("box", spinner.transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.8f);
		CObject spin = Add<CObject>(spinner);
		spin.m_spins = true;
		spin.m_alwaysEnabled = true;
	}

	// The missions, each offered by its own fare: the contraband run (the contraband at its pickup places, and the
	// place to take it), and a chase (the end trigger rides on the chased car, which drives a loop of waypoints).
	static void BuildMission()
	{
		// In world terms, mission 0's 6-wide end trigger is at (-60, 0, 0), the enemy starts 4
		// west of the player, and the two pickup places below are at z 80 and 120.
		MissionHandler mh = Mission(0, "Special Delivery", "Grab the package and take it to the flag before they do!", new Vector3(-60f, 0f, 40f), new Vector3(-4f, 0f, 0f), new Vector3(0f, 0f, -40f), 6f);
		Transform t = mh.transform;
		mh.pickup_locations = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject pick = Node("pickup_location_" + i, t, new Vector3(0f, 0f, 40f + i * 40f));
			Box(pick, new Vector3(0f, 1f, 0f), new Vector3(4f, 2f, 4f), true);
			Add<TriggerUp>(pick);
			mh.pickup_locations[i] = pick;
		}
		// The drop target is a child of the end trigger, so it sits wherever the trigger is.
		GameObject drop = Node("drop_target", mh.endObject);
		Box(drop, new Vector3(0f, 1f, 0f), new Vector3(4f, 2f, 4f), true);
		Shape("flag", drop.transform, PrimitiveType.Cylinder, new Vector3(0f, 2f, 0f), new Vector3(0.2f, 2f, 0.2f));
		Add<MissionTarget>(drop).isDummyItem = true;
		// The contraband starts on pickup_location_0 (local z 40), raised by 1.
		GameObject contra = Node("contraband", t, new Vector3(0f, 1f, 40f));
		Add<MeshFilter>(contra).sharedMesh = Mesh(PrimitiveType.Cube);
		Add<MeshRenderer>(contra).sharedMaterial = Material("contraband");
		Box(contra, Vector3.zero, Vector3.one * 1.5f, true);
		mh.contrabandTarget = Add<MissionTarget>(contra);

		// The chase's end trigger starts exactly where the enemy starts, 20 ahead of the player,
		// and it is only 2 wide.
		MissionHandler chase = Mission(1, "Hot Pursuit", "Ram the getaway car and catch it before the time runs out!", new Vector3(-60f, 0f, -80f), new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 20f), 2f);
		chase.chaseMode = true;
		Vector3[] loop = { new Vector3(0f, 0f, 60f), new Vector3(-80f, 0f, 60f), new Vector3(-80f, 0f, -100f), new Vector3(0f, 0f, -100f) };
		chase.chase_waypoints = new Transform[loop.Length];
		// The waypoints are children of the mission, so in world terms the loop runs (-60, 0,
		// -20), (-140, 0, -20), (-140, 0, -180), (-60, 0, -180).
		for (int i = 0; i < loop.Length; i++) chase.chase_waypoints[i] = Node("chase_waypoint_" + i, chase.transform, loop[i]).transform;
	}

	// A mission at a place: the player's start with a teammate's beside it, the enemy's start, the end trigger (its
	// size), and the fare who offers it.
	static MissionHandler Mission(int number, string title, string text, Vector3 at, Vector3 enemyStart, Vector3 endAt, float endSize)
	{
		GameObject mission = Root("mission_" + number, at);
		Transform t = mission.transform;
		MissionHandler mh = Add<MissionHandler>(mission);
		mh.missionNumber = number;
		mh.missionTitle = title;
		mh.missionText = text;
		// Every mission gets 120 seconds.
		mh.timeLimit = 120f;
		mh.starts_friendly = new[] { Node("start_friendly_0", t, new Vector3(0f, 0f, 0f)), Node("start_friendly_1", t, new Vector3(4f, 0f, 0f)) };
		mh.starts_enemy = new[] { Node("start_enemy_0", t, enemyStart) };
		GameObject end = Node("mission_end", t, endAt);
		Box(end, new Vector3(0f, 1f, 0f), new Vector3(endSize, 2f, endSize), true);
		Add<TriggerUp>(end);
		mh.endObject = end;

		// the fare who offers the mission
		GameObject fare = Root("mission_" + number + "_start_player", at + new Vector3(5f, 0f, 0f));
		// The fare stands 5 east of the player's start, 1 beyond the second friendly start at x 4.
		CapsuleCollider cap = Add<CapsuleCollider>(fare);
		cap.isTrigger = true;
		cap.radius = 3f;
		Animation anim = Add<Animation>(fare);
		// Each clip is a one-second clip added under its own name. Only female_fright plays once;
		// the rest loop.
		foreach (string clip in new[] { "idle", "female_Idle", "female_dance happy", "female_ahoy!!", "female_talk1", "female_fright" })
			anim.AddClip(new AnimationClip { name = clip, length = 1f, wrapMode = clip == "female_fright" ? WrapMode.Once : WrapMode.Loop }, clip);
		CStartPlayer sp = Add<CStartPlayer>(fare);
		sp.myMission = mh;
		sp.m_alwaysEnabled = true;
		sp.spinnyBit = Shape("spinny", fare.transform, PrimitiveType.Cylinder, new Vector3(0f, 0.05f, 0f), new Vector3(3f, 0.02f, 3f)).gameObject;
		sp.SMRenderer = Add<SkinnedMeshRenderer>(Node("fare_body", fare));
		sp.SMRenderer.sharedMesh = Mesh(PrimitiveType.Capsule);
		return mh;
	}

	// A race round a loop (the city's, or the same loop south of the city for the next race): the start positions,
	// the waypoints that the racers steer for, and the "x_race_" triggers that count the laps (under sub_triggers,
	// which the race turns on).
	static void BuildRace(int number, string name, string title, Vector3 at)
	{
		GameObject race = Root("race_" + number, at);
		Transform t = race.transform;
		RaceHandler rh = Add<RaceHandler>(race);
		rh.raceNumber = number;
		rh.myName = name;
		rh.raceTitle = title;
		rh.raceDescription = "Three laps round the block. Top three gets the stars!";
		rh.myBonusType = RaceHandler.BONUSTYPE.NOSBOOSTx5;
		rh.introPostarget = Node("intro_cam", t, new Vector3(10f, 6f, -10f));
		rh.previewPosTarget = Node("preview_cam", t, new Vector3(0f, 10f, -20f));
		// level_bits gets the same false flag as sub_triggers, which the race turns on, and the
		// race pickups below are placed under it.
		rh.levelBits = Node("level_bits", t, Vector3.zero, false);
		rh.startPositions = new GameObject[RaceManager.MAX_COMPETITORS];
		// Each slot's x is (i - 2.5) * 2.5, and every odd slot sits 6 further back. Slot 0 is at
		// (-6.25, 0, 20), slot 1 at (-3.75, 0, 14) and slot 5 at (6.25, 0, 14), so six slots
		// centre on the road's x = 0.
		for (int i = 0; i < rh.startPositions.Length; i++) rh.startPositions[i] = Node("start_position_" + i, t, new Vector3((i - 2.5f) * 2.5f, 0f, 20f - (i % 2) * 6f));

		// pick-ups across the first straight and along the far side, on while the race is (under its level bits)
		foreach (Vector3 place in new[] { new Vector3(-4f, 0f, 80f), new Vector3(0f, 0f, 80f), new Vector3(4f, 0f, 80f), new Vector3(40f, 0f, 110f) })
		{
			GameObject p = Node("race_pickup", rh.levelBits, place);
			Shape("crate", p.transform, PrimitiveType.Cube, new Vector3(0f, 1f, 0f), Vector3.one * 1.5f);
			Box(p, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), true);
			RacePickup rp = Add<RacePickup>(p);
			rp.m_isCollectable = true;
			rp.m_alwaysEnabled = true;
		}

		Vector3[] loop = { new Vector3(0f, 0f, 50f), new Vector3(0f, 0f, 110f), new Vector3(80f, 0f, 110f), new Vector3(80f, 0f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 50f) };
		GameObject waypoints = Node("waypoints", t);
		GameObject triggers = Node("sub_triggers", t, Vector3.zero, false);
		// the last point closes the loop on the first (a lap is highestWaypointIndex waypoints): it heads as the first does
		for (int i = 0; i < loop.Length; i++)
		{
			// The modulo is by 5, not 6, because the last point repeats the first. For i = 4 the
			// next point is loop[0], and for i = 5 it is loop[1], so the closing point heads north
			// just as point 0 does.
			Vector3 next = loop[(i + 1) % (loop.Length - 1)];
			// Up crossed with the heading points to the heading's right. Heading north (0, 0, 1)
			// gives side = (4, 0, 0), so the left waypoint lies 4 west of the centre line and the
			// right one 4 east.
			Vector3 side = Vector3.Cross(Vector3.up, (next - loop[i]).normalized) * 4f;
			Waypoint(waypoints.transform, rh, i, loop[i] - side, RaceWaypoint.WaypointLocation.loc_left);
			Waypoint(waypoints.transform, rh, i, loop[i], RaceWaypoint.WaypointLocation.loc_center);
			Waypoint(waypoints.transform, rh, i, loop[i] + side, RaceWaypoint.WaypointLocation.loc_right);
			// Point 5 repeats point 0, so triggers x_race_0 and x_race_5 stand on the same spot,
			// each 30 by 30 and 4 high.
			GameObject trig = Node("x_race_" + i, triggers.transform, loop[i]);
			Box(trig, new Vector3(0f, 2f, 0f), new Vector3(30f, 4f, 30f), true);
			RaceWaypointTrigger rwt = Add<RaceWaypointTrigger>(trig);
			rwt.myIndex = i;
			rwt.myName = name + "_" + i;
		}
	}

	/// <summary>
	/// Each race point gets three waypoints that share one index and are told apart by location.
	/// The object names carry both.
	/// </summary>
	static void Waypoint(Transform parent, RaceHandler race, int index, Vector3 position, RaceWaypoint.WaypointLocation where)
	{
		RaceWaypoint w = Add<RaceWaypoint>(Node("waypoint_" + index + "_" + where, parent, position));
		w.m_Index = index;
		w.m_Location = where;
		w.myParent = race;
	}

	// Traffic: a loop of waypoints beside the road, and the car that drives it.
	static void BuildTraffic()
	{
		GameObject traffic = Root("traffic");
		SimpleTrafficSpawner sts = Add<SimpleTrafficSpawner>(traffic);
		GameObject route = Node("route_0", traffic);
		Vector3[] points = { new Vector3(-30f, 0f, 0f), new Vector3(-30f, 0f, 140f), new Vector3(-100f, 0f, 140f), new Vector3(-100f, 0f, 0f) };
		// The route is a rectangle from x -30 to -100 and z 0 to 140, west of the road, with its
		// points named waypoint_0 to waypoint_3 in order.
		for (int i = 0; i < points.Length; i++) Node("waypoint_" + i, route, points[i]);
		sts.waypointGroups = new[] { route.transform };
		sts.trafficPrefabs = new[] { TrafficPrefab() };
		sts.carsPerGroup = 2;
	}

	// A house-ad billboard beside the road (its picture from IAS_Manager; a car driving through it knocks it down for
	// a while), and a flat picture that keeps facing the camera, turned by BillboardManager.
	static void BuildBillboards()
	{
		Add<BillboardManager>(Root("BillboardManager"));
		GameObject board = Root("billboard_ad", new Vector3(12f, 0f, 30f));
		MeshRenderer face = Shape("billboard_face", board.transform, PrimitiveType.Quad, new Vector3(0f, 3f, 0f), new Vector3(6f, 3f, 1f));
		GameObject f = face.gameObject;
		// The unit box is in the face's own space, which is scaled 6 by 3.
		Box(f, Vector3.zero, new Vector3(1f, 1f, 1f), true);
		Add<BillboardTrigger>(f);
		Add<IAS_Billboard>(f).myMaterial = face.material;
		GameObject tree = Root("tree_picture", new Vector3(-12f, 0f, 30f));
		Shape("tree_face", tree.transform, PrimitiveType.Quad, new Vector3(0f, 2f, 0f), new Vector3(2f, 4f, 1f));
		Add<Billboarder>(tree);
	}

	// The grid-culled street objects: a fence and trees beside the road (one tree far out of town), a lane at x = 40
	// with a boost pad and a cone, one at x = 60 with a portal whose exit faces east, a flashing help sign with its minimap icon, and a
	// side wall that keeps abreast of the car.
	static void BuildStreetObjects()
	{
		GameObject fence = Root("fence_0", new Vector3(16f, 0f, 20f));
		Piece(fence, PrimitiveType.Cube, new Vector3(0f, 0.9f, 0f), new Vector3(5f, 1.8f, 0.3f), false);
		FenceCollider fc = Add<FenceCollider>(fence);
		fc.highDetailMesh = Mesh(PrimitiveType.Cube);
		fc.lowDetailMesh = Mesh(PrimitiveType.Quad);
		foreach (Vector3 at in new[] { new Vector3(-16f, 0f, 24f), new Vector3(-400f, 0f, 20f) })
		{
			// Only the tree at x -400 is named tree_far; the other is tree_0.
			GameObject tree = Root(at.x < -100f ? "tree_far" : "tree_0", at);
			Piece(tree, PrimitiveType.Cylinder, new Vector3(0f, 2f, 0f), new Vector3(0.6f, 4f, 0.6f), false);
			Add<FenceCollider>(tree).isTree = true;
		}

		GameObject pad = Root("boost_pad_0", new Vector3(40f, 0f, 40f));
		Piece(pad, PrimitiveType.Quad, new Vector3(0f, 0.5f, 0f), new Vector3(4f, 1f, 4f), true);
		Add<CGroundBoost>(pad);
		GameObject cone = Root("cone_0", new Vector3(40f, 0f, 60f));
		Piece(cone, PrimitiveType.Cylinder, new Vector3(0f, 0.5f, 0f), new Vector3(0.6f, 1f, 0.6f), true);
		Add<CGroundBoost>(cone).isCone = true;
		// The exit is built first so that the entry portal can target it. A yaw of 90 faces it
		// east.
		GameObject exit = Root("portal_exit", new Vector3(200f, 0f, 40f));
		exit.transform.eulerAngles = new Vector3(0f, 90f, 0f);
		Piece(exit, PrimitiveType.Cylinder, new Vector3(0f, 2f, 0f), new Vector3(4f, 0.1f, 4f), false);
		CPortal outPortal = Add<CPortal>(exit);
		outPortal.minimum_forcedExitSpeed = 20f;
		GameObject portal = Root("portal_0", new Vector3(60f, 0f, 90f));
		Piece(portal, PrimitiveType.Cylinder, new Vector3(0f, 2f, 0f), new Vector3(4f, 4f, 1f), true);
		CPortal inPortal = Add<CPortal>(portal);
		inPortal.isStart = true;
		inPortal.target = outPortal;
		inPortal.mySource = Add<AudioSource>(portal);
		inPortal.mySource.clip = Clip("portal");

		// a network coin beside the start (it hides while a mission runs)
		GameObject coin = Root("network_coin_0", new Vector3(6f, 0f, 16f));
		Add<MeshFilter>(coin).sharedMesh = Mesh(PrimitiveType.Cylinder);
		Add<MeshRenderer>(coin).sharedMaterial = Material("network_coin");
		Add<CNetworkCoin>(coin);

		GameObject sign = Root("help_sign", new Vector3(-6f, 3f, 14f));
		Add<MeshFilter>(sign).sharedMesh = Mesh(PrimitiveType.Quad);
		Add<MeshRenderer>(sign).sharedMaterial = Material("help_sign");
		Add<MeshFlasher>(sign).flashMeshes = new[] { Mesh(PrimitiveType.Quad), Mesh(PrimitiveType.Plane) };
		Add<MinimapIcon>(sign);

		// a zombie that carries a package of its group, a fence piece beside it
		GameObject carrier = Root("zombie_pickup_0", new Vector3(-12f, 0f, 100f));
		Box(carrier, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), true);
		Collectable zc = Add<Collectable>(carrier);
		zc.myGroup = ZombieGroup;
		zc.myName = "city_zombie_0";
		zc.spawnZombie = true;
		// The fence piece stands 0.8 west of the carrier, thin across x and 2 long along z.
		GameObject zfence = Root("fence_1", new Vector3(-12.8f, 0f, 100f));
		Piece(zfence, PrimitiveType.Cube, new Vector3(0f, 0.9f, 0f), new Vector3(0.3f, 1.8f, 2f), false);
		Add<FenceCollider>(zfence);

		GameObject wall = Root("side_wall", new Vector3(-24f, 0f, 0f));
		Shape("wall", wall.transform, PrimitiveType.Cube, new Vector3(0f, 2f, 0f), new Vector3(0.5f, 4f, 20f));
		SidePortal side = Add<SidePortal>(wall);
		side.matchX = true;
		side.offsetVector = Vector3.zero;
	}

	// A street object's own mesh and box (the CObject shows and hides its own renderer).
	static void Piece(GameObject go, PrimitiveType type, Vector3 center, Vector3 size, bool trigger)
	{
		Add<MeshFilter>(go).sharedMesh = Mesh(type);
		// The material is looked up by the object's own name, so renaming a street object changes
		// the material it gets.
		Add<MeshRenderer>(go).sharedMaterial = Material(go.name);
		Box(go, center, size, trigger);
	}

	// A pond south-east of the start, away from the road, the race and the traffic: a car that drives into it is put
	// back on land (Motorcycle_Controller's "Water" trigger).
	static void BuildWater()
	{
		GameObject pond = Root("pond", new Vector3(50f, 0f, -50f));
		pond.tag = "Water";
		// The trigger spans y 0 to 1 over 20 by 20. The plane, 10 units across scaled by 2, covers
		// the same square just above the ground. At z -50 the pond lies south of the race loop's
		// edge at z 0.
		Box(pond, new Vector3(0f, 0.5f, 0f), new Vector3(20f, 1f, 20f), true);
		Shape("water", pond.transform, PrimitiveType.Plane, new Vector3(0f, 0.05f, 0f), new Vector3(2f, 1f, 2f));
	}

	// A concrete crash barrier across the far end of the road, north of the race's loop: a racer that runs straight
	// into it crashes hard.
	static void BuildBarrier()
	{
		// The road ends at z 120 and the race loop's north edge is at z 110, so the barrier stands
		// 40 and 50 beyond them.
		GameObject barrier = Root("barrier_north", new Vector3(0f, 0f, 160f));
		barrier.isStatic = true;
		Box(barrier, new Vector3(0f, 1f, 0f), new Vector3(30f, 2f, 1f));
		Shape("concrete", barrier.transform, PrimitiveType.Cube, new Vector3(0f, 1f, 0f), new Vector3(30f, 2f, 1f));
	}

	// A launcher in the middle of the race's loop, facing east: a car that drives into it is thrown up and on at 45
	// degrees (Motorcycle_Controller's "CannonTrigger", its name the speed).
	static void BuildLauncher()
	{
		GameObject launcher = Root("launcher_0", new Vector3(50f, 0f, 50f));
		launcher.transform.eulerAngles = new Vector3(0f, 90f, 0f);
		Shape("ramp", launcher.transform, PrimitiveType.Cube, new Vector3(0f, 0.5f, 0f), new Vector3(4f, 0.2f, 3f)).transform.localEulerAngles = new Vector3(-20f, 0f, 0f);
		GameObject cannon = Node("30", launcher, new Vector3(0f, 1f, 0f));
		cannon.tag = "CannonTrigger";
		// Tilted -45 about x, the trigger's forward points 45 degrees up, which with the
		// launcher's yaw of 90 is up and to the east. The ramp below it is tilted 20.
		cannon.transform.localEulerAngles = new Vector3(-45f, 0f, 0f);
		Box(cannon, Vector3.zero, new Vector3(4f, 1f, 1f), true);
	}

	// The green packages are carried by zombies: a new one is a zombie with the package, its feelers three wheel
	// colliders (the ground under it, the ground a step ahead, and what stands in its way at chest height).
	const int ZombieGroup = 2;
	static void Zombie(GameObject p)
	{
		// p must have a child named box, because Transform.Find returns null otherwise and this
		// line throws.
		p.transform.Find("box").localPosition = new Vector3(0f, 1.2f, 0.4f);
		Rigidbody body = Add<Rigidbody>(p);
		body.useGravity = false;
		body.freezeRotation = true;
		CapsuleCollider cap = Add<CapsuleCollider>(p);
		// A centre of 0.9 and a height of 1.8 put the capsule from the feet at y 0 to the head at
		// 1.8.
		cap.center = new Vector3(0f, 0.9f, 0f);
		cap.radius = 0.4f;
		cap.height = 1.8f;
		Add<AudioSource>(p).clip = Clip("zombie_bang");
		Animation anim = Add<Animation>(p);
		// Only the two Hit clips play once; every other clip loops.
		foreach (string clip in new[] { "Idle", "Walk", "Shamble", "Attack01", "Attack02", "Hit_Light", "Hit_Win", "Last_Frame" })
			anim.AddClip(new AnimationClip { name = clip, length = 1f, wrapMode = clip.StartsWith("Hit") ? WrapMode.Once : WrapMode.Loop }, clip);
		SkinnedMeshRenderer skin = Add<SkinnedMeshRenderer>(Node("zombie_body", p));
		skin.sharedMesh = Mesh(PrimitiveType.Capsule);
		CZombie z = Add<CZombie>(p);
		z.materialList = new[] { Material("zombie_0"), Material("zombie_1"), Material("zombie_2"), Material("zombie_big"), Material("zombie_boss") };
		z.wheel_down = Feeler(p, "feel_down", new Vector3(0f, 0.4f, 0f));
		z.wheel_proj = Feeler(p, "feel_step", new Vector3(0f, 0.4f, 0.8f));
		z.wheel_forwards = Feeler(p, "feel_ahead", new Vector3(0f, 2f, 0.9f), 0.3f, 0.5f);
	}

	static WheelCollider Feeler(GameObject p, string name, Vector3 at, float radius = 0.2f, float travel = 0.4f)
	{
		WheelCollider w = Add<WheelCollider>(Node(name, p, at));
		w.radius = radius;
		w.suspensionDistance = travel;
		return w;
	}

	// The level editor's helpers, gone at play: a layout grid (EditorOnly), a marker for the editor's play mode
	// (EditorPlayOnly) and a lamp's gizmo whose light and mesh are off at play (HideMesh)
	static void BuildEditorHelpers()
	{
		Transform t = Root("editor_helpers").transform;
		Add<EditorOnly>(Shape("editor_grid", t, PrimitiveType.Plane, Vector3.zero, new Vector3(20f, 1f, 20f)).gameObject);
		Add<EditorPlayOnly>(Shape("editor_play_marker", t, PrimitiveType.Sphere, new Vector3(0f, 2f, 0f), Vector3.one).gameObject);
		GameObject lamp = Shape("lamp_gizmo", t, PrimitiveType.Sphere, new Vector3(0f, 6f, 0f), Vector3.one * 0.5f).gameObject;
		Add<Light>(lamp);
		Add<HideMesh>(lamp);
	}
}
