// Stand-in for Unity's physics (Rigidbody, colliders, Physics, WheelCollider): plain integration and bounds overlap, only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	// What Unity saves with a scene carries [SerializeField], so that Instantiate copies it.
	public partial class Rigidbody : Component
	{
		Vector3 linear, angular, deltaV, deltaW, movePos;
		Quaternion moveRot;
		bool moveTo, turnTo;
		[SerializeField] bool kinematic;
		internal bool sleeping;
		internal float drop;
		internal Vector3 impactVelocity;

		public Vector3 velocity { get { return linear; } set { linear = value; sleeping = false; } }
		public Vector3 angularVelocity { get { return angular; } set { angular = value; sleeping = false; } }
		[field: SerializeField] public float mass { get; set; } = 1f;
		[field: SerializeField] public float drag { get; set; }
		[field: SerializeField] public float angularDrag { get; set; } = 0.05f;
		[field: SerializeField] public float maxAngularVelocity { get; set; } = 7f;
		[field: SerializeField] public bool useGravity { get; set; } = true;
		public bool isKinematic { get { return kinematic; } set { if (kinematic != value) sleeping = false; kinematic = value; } }
		[field: SerializeField] public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// This is stored only and nothing here reads it, so transforms are never smoothed between
		/// steps as Unity's interpolation does.
		/// </summary>
		[field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
		}
		/// <summary>
		/// This stays at the transform's origin unless it is set; Unity works the centre of mass
		/// out from the body's colliders until a script sets it.
		/// </summary>
		[field: SerializeField] public Vector3 centerOfMass { get; set; }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { deltaV += Change(force, mode, mass); sleeping = false; }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { deltaW += Change(torque, mode, Inertia()); sleeping = false; }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}
		// A body that isn't kinematic is teleported at once; a kinematic one is moved at the next step.
		public void MovePosition(Vector3 position) { if (!kinematic) transform.position = position; else { movePos = position; moveTo = true; } }
		public void MoveRotation(Quaternion rot) { moveRot = rot; turnTo = true; }
		public void Sleep() { sleeping = true; linear = angular = deltaV = deltaW = impactVelocity = Vector3.zero; }
		public void WakeUp() { sleeping = false; }

		static Vector3 Change(Vector3 v, ForceMode mode, float inertia)
		{
			float dt = Time.fixedDeltaTime, m = inertia > 0f ? inertia : 1f;
			switch (mode)
			{
				case ForceMode.Force: return v * (dt / m);
				case ForceMode.Acceleration: return v * dt;
				case ForceMode.Impulse: return v / m;
				default: return v;
			}
		}
		// One moment of inertia for every axis: that of a box the size of the body's colliders.
		float Inertia()
		{
			Bounds? all = null;
			foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
				if (c.enabled && !c.isTrigger && ReferenceEquals(c.attachedRigidbody, this))
				{
					Bounds b = c.bounds;
					if (all.HasValue) { Bounds u = all.Value; u.Encapsulate(b); all = u; } else all = b;
				}
			Vector3 s = all.HasValue ? all.Value.size : Vector3.one;
			float i = mass * s.sqrMagnitude / 18f;
			return i > 0f ? i : mass / 6f;
		}
		internal Vector3 PointVelocity(Vector3 point) { return linear + Vector3.Cross(angular, point - worldCenterOfMass); }

		internal void Integrate(float dt)
		{
			Transform t = transform;
			float y = t.position.y;
			if (moveTo) { t.position = movePos; moveTo = false; }
			if (turnTo) { t.rotation = moveRot; turnTo = false; }
			if (kinematic || sleeping)
			{
				deltaV = deltaW = Vector3.zero;
				impactVelocity = linear;
				drop = t.position.y - y;
				return;
			}
			Vector3 v = linear + deltaV, w = angular + deltaW;
			deltaV = deltaW = Vector3.zero;
			if (useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			w *= Mathf.Clamp01(1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			RigidbodyConstraints k = constraints;
			linear = v = Freeze(v, k, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			angular = w = Freeze(w, k, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
			t.position += v * dt;
			float turn = w.magnitude * dt * Mathf.Rad2Deg;
			if (turn > 0f) t.rotation = Quaternion.Normalize(Quaternion.AngleAxis(turn, w) * t.rotation);
			impactVelocity = v;
			drop = t.position.y - y;
		}
		static Vector3 Freeze(Vector3 v, RigidbodyConstraints k, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z)
		{
			if ((k & x) != 0) v.x = 0f;
			if ((k & y) != 0) v.y = 0f;
			if ((k & z) != 0) v.z = 0f;
			return v;
		}
		// Lifts the body out of static ground that it rests on or falls into from above, and stops its fall.
		internal void Rest(List<Collider> own, List<Collider> ground)
		{
			float lift = 0f;
			foreach (Collider c in own)
			{
				Bounds cb = c.World();
				foreach (Collider g in ground)
				{
					Bounds gb = g.stepBox;
					float top = gb.max.y;
					if (cb.min.y >= top || !Across(cb, gb)) continue;
					if (cb.min.y - drop >= top - 0.01f || cb.center.y >= top) lift = Math.Max(lift, top - cb.min.y);
				}
			}
			if (lift <= 0f) return;
			transform.position += Vector3.up * lift;
			if (linear.y < 0f) linear.y = 0f;
		}
		static bool Across(Bounds a, Bounds b)
		{
			Vector3 alo = a.min, ahi = a.max, blo = b.min, bhi = b.max;
			return alo.x < bhi.x && ahi.x > blo.x && alo.z < bhi.z && ahi.z > blo.z;
		}
	}

	public partial class Collider : Component
	{
		[SerializeField] bool on = true;
		internal Rigidbody stepBody;
		internal Bounds stepBox;

		public bool enabled { get { return on; } set { on = value; } }
		[field: SerializeField] public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return owner == null ? null : owner.GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds { get { return World(); } }

		internal virtual bool HasShape { get { return true; } }
		internal bool Active { get { return !destroyed && on && owner != null && owner.Live && HasShape; } }
		internal virtual Bounds World() { return new Bounds(transform.position, Vector3.zero); }

		// The axis-aligned box around a local box turned and scaled by the transform.
		internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 e = size * 0.5f, ax = t.TransformVector(new Vector3(e.x, 0f, 0f)), ay = t.TransformVector(new Vector3(0f, e.y, 0f)), az = t.TransformVector(new Vector3(0f, 0f, e.z));
			Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(t.TransformPoint(center), ext * 2f);
		}
		internal static float MaxScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}
	}

	public partial class BoxCollider : Collider
	{
		[field: SerializeField] public Vector3 center { get; set; }
		[field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds World() { return Box(transform, center, size); }
	}

	public partial class SphereCollider : Collider
	{
		[field: SerializeField] public Vector3 center { get; set; }
		[field: SerializeField] public float radius { get; set; } = 0.5f;
		internal override Bounds World() { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale(transform))); }
	}

	public partial class CapsuleCollider : Collider
	{
		[field: SerializeField] public Vector3 center { get; set; }
		[field: SerializeField] public float radius { get; set; } = 0.5f;
		[field: SerializeField] public float height { get; set; } = 2f;
		[field: SerializeField] public int direction { get; set; } = 1;
		internal override Bounds World()
		{
			float d = 2f * radius, h = Math.Max(height, d);
			return Box(transform, center, direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d));
		}
	}

	public partial class MeshCollider : Collider
	{
		[field: SerializeField] public Mesh sharedMesh { get; set; }
		[field: SerializeField] public bool convex { get; set; }
		internal override bool HasShape { get { return sharedMesh != null; } }
		internal override Bounds World()
		{
			if (sharedMesh == null) return base.World();
			Bounds m = sharedMesh.bounds;
			return Box(transform, m.center, m.size);
		}
	}

	[Serializable]
	public partial struct WheelFrictionCurve
	{
		public float extremumSlip { get; set; }
		public float extremumValue { get; set; }
		public float asymptoteSlip { get; set; }
		public float asymptoteValue { get; set; }
		public float stiffness { get; set; }
	}

	public partial struct WheelHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float force { get; set; }
	}

	public partial class WheelCollider : Collider
	{
		[field: SerializeField] public Vector3 center { get; set; }
		[field: SerializeField] public float radius { get; set; } = 0.5f;
		[field: SerializeField] public float suspensionDistance { get; set; } = 0.3f;
		[field: SerializeField] public float mass { get; set; } = 20f;
		/// <summary>
		/// Both torques are stored only and nothing here reads them, so wheels never drive or brake
		/// the body as Unity's do.
		/// </summary>
		public float motorTorque { get; set; }
		public float brakeTorque { get; set; }
		public float steerAngle { get; set; }
		/// <summary>
		/// The friction curves are stored only, so no tyre grip or slip acts on the body, unlike
		/// Unity.
		/// </summary>
		[field: SerializeField] public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
		[field: SerializeField] public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };

		public bool isGrounded { get { WheelHit hit; return GetGroundHit(out hit); } }
		/// <summary>Turns a minute, from the speed of its body along the wheel's heading.</summary>
		public float rpm
		{
			get
			{
				Rigidbody body = attachedRigidbody;
				float r = Radius;
				if (body == null || r <= 0f) return 0f;
				Vector3 heading = Quaternion.AngleAxis(steerAngle, transform.up) * transform.forward;
				return Vector3.Dot(body.PointVelocity(Hub), heading) / (2f * Mathf.PI * r) * 60f;
			}
		}
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit();
			if (!Active) return false;
			Rigidbody body = attachedRigidbody;
			RaycastHit ray;
			if (!Physics.Cast(Hub, -transform.up, out ray, Radius + suspensionDistance, Physics.AllLayers,
				c => !ReferenceEquals(c, this) && !c.isTrigger && !(c is WheelCollider) && (body == null || !ReferenceEquals(c.attachedRigidbody, body)))) return false;
			int wheels = body == null ? 1 : body.gameObject.GetComponentsInChildren<WheelCollider>().Count(w => w.enabled && ReferenceEquals(w.attachedRigidbody, body));
			hit.collider = ray.collider; hit.point = ray.point; hit.normal = ray.normal;
			// The body's weight is split evenly among its enabled wheels, whether or not they
			// touch ground; Unity reports the suspension force actually acting at that wheel.
			hit.force = body == null ? 0f : body.mass * Physics.gravity.magnitude / Math.Max(1, wheels);
			return true;
		}
		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			Vector3 down = -transform.up;
			WheelHit hit;
			float travel = GetGroundHit(out hit) ? Mathf.Clamp(Vector3.Dot(hit.point - Hub, down) - Radius, 0f, suspensionDistance) : suspensionDistance;
			pos = Hub + down * travel;
			// Only the steer angle turns the pose here; Unity's pose also spins the wheel about
			// its axle as it rolls.
			quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
		}

		Vector3 Hub { get { return transform.TransformPoint(center); } }
		float Radius { get { return radius * MaxScale(transform); } }
		internal override Bounds World() { return new Bounds(Hub, Vector3.one * (2f * Radius)); }
	}

	public partial struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
		public float separation { get; internal set; }
	}

	public partial class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; } }
		public Transform transform { get { GameObject go = gameObject; return go == null ? null : go.transform; } }
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public static partial class Physics
	{
		public const int AllLayers = -1;
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly List<Collider> colliders = new List<Collider>();
		static Dictionary<Tuple<Collider, Collider>, bool> touching = new Dictionary<Tuple<Collider, Collider>, bool>();

		/// <summary>The nearest collider bounds that the ray meets within maxDistance, on the layers of the mask (triggers too, as Unity's default).</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, c => !(c is WheelCollider));
		}

		internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Func<Collider, bool> accept)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			float best = maxDistance;
			bool found = false;
			for (int i = 0; i < colliders.Count; i++)
			{
				Collider c = colliders[i];
				if (!c.Active || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float dist;
				Vector3 normal;
				if (!Slab(origin, d, c.World(), out dist, out normal) || dist > best || !accept(c)) continue;
				best = dist;
				found = true;
				hitInfo = new RaycastHit { point = origin + d * dist, normal = normal, distance = dist, collider = c };
			}
			return found;
		}
		// Ray against a box: the distance to where it enters, and the face it enters by; a ray that starts inside meets nothing, as in Unity.
		static bool Slab(Vector3 o, Vector3 d, Bounds b, out float dist, out Vector3 normal)
		{
			dist = 0f; normal = Vector3.zero;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 lo = b.min, hi = b.max;
			for (int i = 0; i < 3; i++)
			{
				float oi = Axis(o, i), di = Axis(d, i), l = Axis(lo, i), h = Axis(hi, i);
				if (Math.Abs(di) < 1e-8f)
				{
					if (oi < l || oi > h) return false;
					continue;
				}
				float t1 = (l - oi) / di, t2 = (h - oi) / di;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > near)
				{
					near = t1;
					normal = Vector3.zero;
					if (i == 0) normal.x = di > 0f ? -1f : 1f; else if (i == 1) normal.y = di > 0f ? -1f : 1f; else normal.z = di > 0f ? -1f : 1f;
				}
				far = Math.Min(far, t2);
				if (near > far) return false;
			}
			if (near < 0f) return false;
			dist = near;
			return true;
		}
		static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		internal static void Track(Component c)
		{
			if (c is Rigidbody b) { if (!bodies.Any(x => ReferenceEquals(x, b))) bodies.Add(b); }
			else if (c is Collider k && !colliders.Any(x => ReferenceEquals(x, k))) colliders.Add(k);
		}
		internal static void Untrack(Component c)
		{
			if (c is Rigidbody) bodies.RemoveAll(x => ReferenceEquals(x, c));
			if (!(c is Collider)) return;
			colliders.RemoveAll(x => ReferenceEquals(x, c));
			foreach (Tuple<Collider, Collider> key in touching.Keys.Where(p => ReferenceEquals(p.Item1, c) || ReferenceEquals(p.Item2, c)).ToList()) touching.Remove(key);
		}
		internal static void Clear()
		{
			bodies.Clear(); colliders.Clear(); touching.Clear();
			gravity = new Vector3(0f, -9.81f, 0f);
		}

		// One fixed step: bodies move, rest on static ground, then overlaps that begin or end send their messages.
		internal static void Step(float dt)
		{
			bodies.RemoveAll(b => b.destroyed);
			colliders.RemoveAll(c => c.destroyed);
			List<Rigidbody> moving = bodies.Where(b => b.gameObject.Live).ToList();
			foreach (Rigidbody b in moving) b.Integrate(dt);

			List<Collider> active = colliders.Where(c => c.Active).ToList();
			foreach (Collider c in active) c.stepBody = c.attachedRigidbody;
			List<Collider> ground = active.Where(c => c.stepBody == null && !c.isTrigger && !(c is WheelCollider)).ToList();
			foreach (Collider g in ground) g.stepBox = g.World();
			// Bodies rest only on colliders without a body, so a body falls through another body
			// beneath it; Unity stacks bodies on each other.
			foreach (Rigidbody b in moving)
				if (!b.isKinematic && !b.sleeping) b.Rest(active.Where(c => ReferenceEquals(c.stepBody, b) && !c.isTrigger).ToList(), ground);
			foreach (Collider c in active) c.stepBox = c.World();

			// Overlapping colliders only produce messages here: bodies are never pushed apart and
			// get no impulse, while Unity resolves the contact.
			Dictionary<Tuple<Collider, Collider>, bool> now = new Dictionary<Tuple<Collider, Collider>, bool>();
			for (int i = 0; i < active.Count; i++)
			{
				Collider a = active[i];
				if (a.stepBody == null) continue;
				for (int j = 0; j < active.Count; j++)
				{
					Collider c = active[j];
					if (i == j || c.stepBody != null && j < i || ReferenceEquals(a.stepBody, c.stepBody)) continue;
					bool trigger = a.isTrigger || c.isTrigger;
					if (!trigger && (a is WheelCollider || c is WheelCollider || !Dynamic(a.stepBody) && !Dynamic(c.stepBody))) continue;
					if (!a.stepBox.Intersects(c.stepBox)) continue;
					now[Key(a, c)] = trigger;
				}
			}

			// Only enter and exit messages are sent; Unity also sends OnCollisionStay and
			// OnTriggerStay on every step while a pair keeps touching.
			List<Action> events = new List<Action>();
			foreach (KeyValuePair<Tuple<Collider, Collider>, bool> kv in touching)
			{
				bool kind;
				if (now.TryGetValue(kv.Key, out kind) && kind == kv.Value) continue;
				Collider a = kv.Key.Item1, c = kv.Key.Item2;
				if (!a.Active || !c.Active) continue;
				bool trigger = kv.Value;
				events.Add(() => Pair(trigger ? "OnTriggerExit" : "OnCollisionExit", a, c, trigger, false));
			}
			foreach (KeyValuePair<Tuple<Collider, Collider>, bool> kv in now)
			{
				bool was;
				if (touching.TryGetValue(kv.Key, out was) && was == kv.Value) continue;
				Collider a = kv.Key.Item1, c = kv.Key.Item2;
				bool trigger = kv.Value;
				events.Add(() => Pair(trigger ? "OnTriggerEnter" : "OnCollisionEnter", a, c, trigger, true));
			}
			touching = now;
			foreach (Action e in events) e();
		}
		static bool Dynamic(Rigidbody b) { return (object)b != null && !b.isKinematic; }
		static Tuple<Collider, Collider> Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? Tuple.Create(a, b) : Tuple.Create(b, a); }

		static void Pair(string message, Collider a, Collider b, bool trigger, bool enter)
		{
			if (a.destroyed || b.destroyed) return;
			if (trigger) { Send(a, message, b); Send(b, message, a); return; }
			if (enter) foreach (Rigidbody r in new[] { a.stepBody, b.stepBody }) if ((object)r != null) r.sleeping = false;
			Send(a, message, Hit(a, b, enter));
			Send(b, message, Hit(b, a, enter));
		}
		// What self meets: the other collider and body, their velocity relative to self's, and one contact in the middle of the overlap with its normal towards self.
		static Collision Hit(Collider self, Collider other, bool withContact)
		{
			Vector3 vs = (object)self.stepBody == null ? Vector3.zero : self.stepBody.impactVelocity, vo = (object)other.stepBody == null ? Vector3.zero : other.stepBody.impactVelocity;
			Collision hit = new Collision { collider = other, rigidbody = other.stepBody, relativeVelocity = vo - vs };
			if (!withContact) return hit;
			Bounds s = self.stepBox, o = other.stepBox;
			Vector3 lo = Vector3.Max(s.min, o.min), hi = Vector3.Min(s.max, o.max), depth = hi - lo, away = s.center - o.center, normal = Vector3.zero;
			float least;
			if (depth.x <= depth.y && depth.x <= depth.z) { least = depth.x; normal.x = away.x >= 0f ? 1f : -1f; }
			else if (depth.y <= depth.z) { least = depth.y; normal.y = away.y >= 0f ? 1f : -1f; }
			else { least = depth.z; normal.z = away.z >= 0f ? 1f : -1f; }
			hit.contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = normal, thisCollider = self, otherCollider = other, separation = -least } };
			return hit;
		}
		// The message reaches the scripts of the collider's object and of its body's object, disabled ones too, as in Unity.
		static void Send(Collider self, string message, object arg)
		{
			GameObject go = self.gameObject, bodyGo = (object)self.stepBody == null || self.stepBody.destroyed ? null : self.stepBody.gameObject;
			Deliver(go, message, arg);
			if (bodyGo != null && !ReferenceEquals(bodyGo, go)) Deliver(bodyGo, message, arg);
		}
		static void Deliver(GameObject go, string message, object arg)
		{
			if (go == null || !go.Live) return;
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, message, arg, true);
		}
	}

	public static partial class Engine
	{
		static partial void PhysicsStep(float dt) { Physics.Step(dt); }
		static partial void OnComponentLive(Component c) { Physics.Track(c); }
		static partial void OnComponentDestroyed(Component c) { Physics.Untrack(c); }
		static partial void ResetModules() { Physics.Clear(); ResetRendering(); }
		static partial void ResetRendering();
	}
}
