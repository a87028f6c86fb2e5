// Stand-in for Unity's navigation (UnityEngine.AI): every path runs straight to its destination, every position is on the mesh; only what the game calls.
namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public sealed partial class NavMeshPath
	{
		internal Vector3[] points = new Vector3[0];
		public Vector3[] corners { get { return (Vector3[])points.Clone(); } }
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public partial struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public bool hit { get; set; }
	}

	public static partial class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, hit = true };
			return true;
		}
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.points = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public partial class NavMeshAgent : Behaviour
	{
		NavMeshPath route;

		[field: SerializeField] public float speed { get; set; } = 3.5f;
		[field: SerializeField] public float stoppingDistance { get; set; }
		[field: SerializeField] public float radius { get; set; } = 0.5f;
		public bool isStopped { get; set; }
		[field: SerializeField] public bool updatePosition { get; set; } = true;
		[field: SerializeField] public bool updateRotation { get; set; } = true;
		[field: SerializeField] public bool autoRepath { get; set; } = true;
		/// <summary>
		/// This is always false, since paths are made at once here; Unity can report a pending path
		/// while it is still computing one.
		/// </summary>
		public bool pathPending { get { return false; } }
		public bool hasPath { get { return route != null; } }
		public NavMeshPathStatus pathStatus { get { return route == null ? NavMeshPathStatus.PathComplete : route.status; } }
		public Vector3 destination { get { return route == null ? transform.position : route.points[route.points.Length - 1]; } set { SetDestination(value); } }
		public float remainingDistance { get { return route == null ? 0f : Vector3.Distance(transform.position, destination); } }

		public bool SetDestination(Vector3 target)
		{
			route = new NavMeshPath();
			return NavMesh.CalculatePath(transform.position, target, NavMesh.AllAreas, route);
		}
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path); }
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; route = null; return true; }
		public void ResetPath() { route = null; }
		public void Stop() { isStopped = true; }
		public void Resume() { isStopped = false; }

		// Each frame the agent goes straight for its destination at its speed and stops at the stopping distance.
		void Update()
		{
			if (route == null || isStopped) return;
			Vector3 to = destination - transform.position;
			float left = to.magnitude - stoppingDistance;
			if (left <= 0f) return;
			// There is no acceleration or angularSpeed here: the agent moves at full speed from
			// its first frame and faces its heading at once, while Unity's agent speeds up and
			// turns gradually.
			if (updatePosition) transform.position += to.normalized * System.Math.Min(speed * Time.deltaTime, left);
			Vector3 flat = new Vector3(to.x, 0f, to.z);
			if (updateRotation && flat.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(flat);
		}
	}
}
