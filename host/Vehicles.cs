// The vehicle prefabs that VehicleManager holds (each a car as Motorcycle_Controller, CarMain and the EVP
// controller want it: a body, four wheels, the AI and network parts), their trail and HUD prefabs, the traffic
// car, and PoolManager's named prefabs.
using UnityEngine;
using UnityEngine.AI;
using static Build;

public static partial class World
{
	/// <summary>A car of the garage: its name, and how it unlocks.</summary>
	public class Car
	{
		public string Name;
		public string Title;
		public Motorcycle_Controller.UNLOCKTYPE Unlock;
		public int Value;
		public Color Paint;
		public float Power;
		public bool Sirens;
		public bool Axle;
	}

	/// <summary>The garage's cars in VehicleManager's order: two free ones, and one that the distance driven unlocks.</summary>
	public static readonly Car[] Cars =
	{
		new Car { Name = "vehicle_hatchback", Title = "Hatchback", Unlock = Motorcycle_Controller.UNLOCKTYPE.ALWAYS, Paint = new Color(0.8f, 0.2f, 0.2f), Power = 9000f },
		new Car { Name = "vehicle_pickup", Title = "Pickup", Unlock = Motorcycle_Controller.UNLOCKTYPE.ALWAYS, Paint = new Color(0.2f, 0.4f, 0.8f), Power = 10000f, Sirens = true, Axle = true },
		new Car { Name = "vehicle_muscle", Title = "Muscle car", Unlock = Motorcycle_Controller.UNLOCKTYPE.DISTANCE, Value = 5000, Paint = new Color(0.9f, 0.8f, 0.1f), Power = 12000f },
	};

	static void BuildVehicles(VehicleManager vm)
	{
		vm.CarHudPrefab = CarHudPrefab();
		vm.WheelTrailPrefab = TrailPrefab("wheel_trail", typeof(WheelTrail));
		vm.BoostTrailPrefab = TrailPrefab("boost_trail", typeof(BoostTrail));
		vm.WindTrailPrefab = TrailPrefab("wind_trail", typeof(WindTrail));
		vm.cameraPointsPrefab = CameraPointsPrefab();
		vm.marker4Prefab = MarkerPrefab("marker4");
		vm.marker5Prefab = MarkerPrefab("marker5");
		foreach (Car car in Cars)
		{
			GameObject p = CarPrefab(car, false);
			PhotonNetwork.RegisterPrefab(p.name, p);
			vm.availableVehicles.Add(p.GetComponent<Motorcycle_Controller>());
		}
		// the races' and missions' opponents drive the free cars
		vm.opponentVehicles.Add(vm.availableVehicles[0]);
		vm.opponentVehicles.Add(vm.availableVehicles[1]);
	}

	static readonly Vector3[] wheelPlaces = { new Vector3(-0.8f, 0.4f, 1.3f), new Vector3(0.8f, 0.4f, 1.3f), new Vector3(-0.8f, 0.4f, -1.3f), new Vector3(0.8f, 0.4f, -1.3f) };
	static readonly string[] wheelNames = { "wheel_FL", "wheel_FR", "wheel_RL", "wheel_RR" };

	/// <summary>A car prefab; a traffic car keeps its CVehicle and AI on, as the traffic spawner makes it.</summary>
	static GameObject CarPrefab(Car car, bool traffic)
	{
		GameObject p = Prefab(car.Name);
		Transform t = p.transform;
		Rigidbody body = Add<Rigidbody>(p);
		body.mass = 1000f;
		body.centerOfMass = new Vector3(0f, 0.5f, 0f);
		// the body's box is what traffic senses of another car (AIHandler: AIVehicle)
		GameObject solid = Node("Collider", t);
		solid.tag = "AIVehicle";
		Box(solid, new Vector3(0f, 0.95f, 0f), new Vector3(1.8f, 0.9f, 4f));

		MeshRenderer paint = Shape("body", t, PrimitiveType.Cube, new Vector3(0f, 0.95f, 0f), new Vector3(1.8f, 0.9f, 4f));
		paint.sharedMaterial.SetColor("_DiffuseColor", car.Paint);
		paint.sharedMaterial.SetColor("_ReflectionColor", car.Paint);
		Shape("cabin", t, PrimitiveType.Cube, new Vector3(0f, 1.6f, -0.3f), new Vector3(1.6f, 0.5f, 2f));

		EVP.VehicleController vc = Add<EVP.VehicleController>(p);
		vc.maxDriveForce = car.Power;
		vc.wheels = new EVP.Wheel[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject w = Node(wheelNames[i], t, wheelPlaces[i]);
			WheelCollider wc = Add<WheelCollider>(w);
			wc.radius = 0.4f;
			MeshRenderer tyre = Shape("tyre", w.transform, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.8f, 0.15f, 0.8f));
			tyre.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
			vc.wheels[i] = new EVP.Wheel { wheelCollider = wc, wheelTransform = tyre.transform, steer = i < 2 };
		}
		Add<EVP.VehicleAudio>(p);
		Add<EVP.VehicleDamage>(p);
		EVP.VehicleVisuals visuals = Add<EVP.VehicleVisuals>(p);
		visuals.steeringWheel = Shape("steering_wheel", t, PrimitiveType.Cylinder, new Vector3(-0.4f, 1.3f, 0.5f), new Vector3(0.35f, 0.02f, 0.35f)).transform;
		// the brake light: a part that breaks off on a hard hit in a race (MonitorJoint), glowing while the car brakes
		GameObject brakeLight = Shape("light_brake", t, PrimitiveType.Cube, new Vector3(0f, 1.1f, -2.02f), new Vector3(1.2f, 0.15f, 0.05f)).gameObject;
		Add<MonitorJoint>(brakeLight);
		Add<LensFlare>(Node("flare", brakeLight)).brightness = 0.6f;
		// a garage car with sirens: off until the HUD's siren button turns them on, with their sound
		if (car.Sirens)
		{
			policeSirens sirens = LightBar(p);
			sirens.sirenAudio = Add<AudioSource>(sirens.gameObject);
			sirens.sirenAudio.clip = Clip("siren");
			sirens.sirenAudio.loop = true;
			sirens.sirenAudio.playOnAwake = false;
		}
		// a truck's rear axle (TruckAxle): on the left rear wheel, turned toward the right one
		if (car.Axle)
		{
			TruckAxle axle = Add<TruckAxle>(Node("rear_axle", t));
			axle.positionTarget = vc.wheels[2].wheelTransform;
			axle.rotationTarget = vc.wheels[3].wheelTransform;
			Shape("axle_bar", axle.transform, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.8f), new Vector3(0.15f, 0.8f, 0.15f)).transform.localEulerAngles = new Vector3(90f, 0f, 0f);
		}

		Motorcycle_Controller mc = Add<Motorcycle_Controller>(p);
		mc.colourRenderer = paint;
		mc.myUnlockType = car.Unlock;
		mc.distanceUnlockValue = car.Value;
		mc.nosUnlockValue = car.Value;
		mc.trailLeft = Node("trail_left", t, new Vector3(-0.5f, 0.5f, -2.05f));
		mc.trailRight = Node("trail_right", t, new Vector3(0.5f, 0.5f, -2.05f));
		mc.simpleMapMarker = Shape("map_marker", t, PrimitiveType.Quad, new Vector3(0f, 3f, 0f), Vector3.one * 3f).gameObject;
		mc.simpleMapMarker.SetActive(false);
		mc._garageSliderSpeed = car.Power / 13000f;
		mc._garageSliderAccel = car.Power / 14000f;
		mc._garageSliderTraction = 0.6f;
		Node("seat_driver", t, new Vector3(-0.4f, 1.1f, -0.2f));
		// the driver: left out of the garage's preview (NotInGarage), at the wheel in play
		Add<NotInGarage>(Shape("driver", t, PrimitiveType.Capsule, new Vector3(-0.4f, 1.5f, -0.2f), new Vector3(0.5f, 0.4f, 0.5f)).gameObject);

		CarMain cm = Add<CarMain>(p);
		cm.dashTarget = Node("dash_target", t, new Vector3(-0.4f, 1.5f, 0.4f)).transform;
		cm.followTarget = Node("follow_target", t, new Vector3(0f, 1.5f, 0f)).transform;
		// cameras that look at the car, not rendering: one stays where it was turned on, one keeps behind it (off an
		// anchor 10 m back)
		GameObject look = Node("cam_lookat", t, new Vector3(8f, 4f, -8f));
		Add<Camera>(look).enabled = false;
		Add<CamSmoothLookAt>(look).target = t;
		GameObject chase = Node("cam_lookat_behind", t, new Vector3(0f, 6f, -20f));
		Add<Camera>(chase).enabled = false;
		CamSmoothLookAtFromPos behind = Add<CamSmoothLookAtFromPos>(chase);
		behind.pos = Node("cam_anchor", t, new Vector3(0f, 1.5f, -10f)).transform;
		behind.target = t;

		NavMeshAgent agent = Add<NavMeshAgent>(p);
		AIHandler ai = Add<AIHandler>(p);
		ai.NavAgent = agent;
		AIGPSHandler gps = Add<AIGPSHandler>(p);
		gps.NavAgent = agent;
		gps.SelfAI = ai;
		gps.GPSTrail = Add<LineRenderer>(Node("gps_trail", t));
		gps.GPSTrail.enabled = false;
		ai.NavGPS = gps;

		CVehicle cv = Add<CVehicle>(p);
		cv.m_alwaysEnabled = true;
		Add<PhotonView>(p);
		CarSync sync = Add<CarSync>(p);
		sync.smoothingOnFixedUpdate = true;     // a remote car's body is eased toward what its owner sent

		// the player's car is set up by VehicleManager.configureVehicleStartup; a traffic car runs as the scene holds it
		agent.enabled = traffic;
		ai.enabled = traffic;
		gps.enabled = false;
		cv.enabled = traffic;
		sync.enabled = false;
		cm.enabled = !traffic;
		if (traffic)
		{
			// traffic keeps the paint it was made with
			mc.colourRenderer = null;
			mc.enabled = true;
			mc.isAI = true;
			mc.spawnedByVehicleManager = true;
			// what traffic senses by: a trigger as wide and as long as AIHandler's avoidance zones
			Box(Node("sensor", t), new Vector3(0f, 1f, 0f), new Vector3(10f, 2f, 18f), true);
		}
		return p;
	}

	static GameObject TrafficPrefab()
	{
		Car car = new Car { Name = "traffic_sedan", Title = "Sedan", Paint = new Color(0.6f, 0.6f, 0.6f), Power = 6000f };
		GameObject p = CarPrefab(car, true);
		// its looks (CVehicle picks one of them, never the last) in high and low detail: the full body and cabin near
		// the player, one plain block further off
		CVehicle cv = p.GetComponent<CVehicle>();
		Transform body = p.transform.Find("body");
		MeshRenderer lod = Shape("body_lod", p.transform, PrimitiveType.Cube, new Vector3(0f, 1.1f, 0f), new Vector3(1.8f, 1.3f, 4f));
		cv.hiMeshFilters = new[] { body.GetComponent<MeshFilter>() };
		cv.loMeshFilters = new[] { lod.GetComponent<MeshFilter>() };
		cv.hiSharedMeshes = new[] { Mesh(PrimitiveType.Cube), Mesh(PrimitiveType.Capsule), Mesh(PrimitiveType.Cylinder) };
		cv.loSharedMeshes = new[] { Mesh(PrimitiveType.Cube), Mesh(PrimitiveType.Capsule), Mesh(PrimitiveType.Cylinder) };
		cv.highQualityObjects = new[] { body.gameObject, p.transform.Find("cabin").gameObject };
		cv.lowQualityObjects = new[] { lod.gameObject };
		// the culling readout (CarDebugger): one marker shows while the car is on, one while it is in high detail
		CarDebugger dbg = Add<CarDebugger>(p);
		dbg.objEnabled = Node("dbg_enabled", p, new Vector3(0f, 3f, 0f));
		dbg.objSub = Node("dbg_sub", p, new Vector3(0f, 3.5f, 0f));
		// a patrol car: its sirens on from the start
		LightBar(p).startEnabled = true;
		return p;
	}

	// a light bar (policeSirens): its two lamps flash by turns while the sirens are on
	static policeSirens LightBar(GameObject p)
	{
		policeSirens sirens = Add<policeSirens>(Node("light_bar", p, new Vector3(0f, 1.9f, -0.3f)));
		sirens.vehicleID = 1;
		sirens.Sirens.Add(Add<LensFlare>(Node("lamp_blue", sirens.gameObject, new Vector3(-0.4f, 0f, 0f))));
		LensFlare red = Add<LensFlare>(Node("lamp_red", sirens.gameObject, new Vector3(0.4f, 0f, 0f)));
		red.brightness = 0f;
		sirens.Sirens.Add(red);
		return sirens;
	}

	static GameObject TrailPrefab(string name, System.Type script)
	{
		GameObject p = Prefab(name);
		p.AddComponent(script);
		TrailRenderer trail = Add<TrailRenderer>(Node("trail", p));
		trail.sharedMaterial = Material(name);
		trail.time = 0.5f;
		return p;
	}

	static GameObject CarHudPrefab()
	{
		GameObject p = Prefab("car_hud");
		CarHud hud = Add<CarHud>(p);
		hud.weaponIcons = new GameObject[System.Enum.GetValues(typeof(Competitor.WeaponType)).Length];
		for (int i = 0; i < hud.weaponIcons.Length; i++)
		{
			hud.weaponIcons[i] = Shape("icon_" + (Competitor.WeaponType)i, p.transform, PrimitiveType.Quad, Vector3.zero, Vector3.one).gameObject;
			hud.weaponIcons[i].SetActive(false);
		}
		return p;
	}

	static GameObject CameraPointsPrefab()
	{
		GameObject p = Prefab("camera_points");
		CarCamPoints points = Add<CarCamPoints>(p);
		points.cameraPoints = new[]
		{
			Node("cam_bonnet", p, new Vector3(0f, 1.4f, 1.6f)).transform,
			Node("cam_rear", p, new Vector3(0f, 2.5f, -7f)).transform
		};
		return p;
	}

	static GameObject MarkerPrefab(string name)
	{
		GameObject p = Prefab(name);
		Shape("marker", p.transform, PrimitiveType.Quad, Vector3.zero, Vector3.one);
		return p;
	}

	// ---- PoolManager's prefabs: each named as its pool ----------------------------------------------------
	static GameObject[] PoolPrefabs()
	{
		System.Collections.Generic.List<GameObject> pools = new System.Collections.Generic.List<GameObject>();
		GameObject puff = Prefab(Puff.POOL_NAME);
		Add<Puff>(puff);
		Shape("smoke", puff.transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one);
		pools.Add(puff);

		// a package of each collectable group, new and already collected
		for (int g = 0; g < CollectableManager.numTypes; g++)
		{
			foreach (string state in new[] { "_new", "_collected" })
			{
				GameObject pack = Prefab("package_" + g + state);
				Shape("box", pack.transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.8f);
				if (g == ZombieGroup && state == "_new") Zombie(pack);
				pools.Add(pack);
			}
		}

		pools.Add(MissilePrefab("weapon_missile", false));
		pools.Add(MissilePrefab("weapon_cannon", true));
		pools.Add(StopperPrefab("weapon_stopsign"));
		pools.Add(StopperPrefab("weapon_oilslick"));

		GameObject sparkle = Prefab("sparkle_star");
		Add<UISprite>(sparkle).spriteName = "sparkle_star";
		pools.Add(sparkle);
		return pools.ToArray();
	}

	static GameObject MissilePrefab(string name, bool cannon)
	{
		GameObject p = Prefab(name);
		p.AddComponent<MeshFilter>().sharedMesh = Mesh(PrimitiveType.Capsule);
		p.AddComponent<MeshRenderer>().sharedMaterial = Material(name);
		p.transform.localScale = new Vector3(0.3f, 0.3f, 0.6f);
		Rigidbody body = Add<Rigidbody>(p);
		body.isKinematic = true;
		body.useGravity = false;
		Box(p, Vector3.zero, Vector3.one, true);
		Add<TrailRenderer>(p).sharedMaterial = Material(name + "_trail");
		AudioSource a = Add<AudioSource>(p);
		a.playOnAwake = false;
		Missile m = Add<Missile>(p);
		m.isCannon = cannon;
		m.m_AudioSource = a;
		return p;
	}

	static GameObject StopperPrefab(string name)
	{
		GameObject p = Prefab(name);
		p.AddComponent<MeshFilter>().sharedMesh = Mesh(PrimitiveType.Cylinder);
		p.AddComponent<MeshRenderer>().sharedMaterial = Material(name);
		Rigidbody body = Add<Rigidbody>(p);
		body.isKinematic = true;
		Box(p, Vector3.zero, new Vector3(2f, 1f, 2f), true);
		AudioSource a = Add<AudioSource>(p);
		a.playOnAwake = false;
		Stopper s = Add<Stopper>(p);
		s.m_AudioSource = a;
		s.isOilSlick = name.Contains("oil");
		return p;
	}
}
