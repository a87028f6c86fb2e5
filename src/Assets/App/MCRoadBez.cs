using UnityEngine;

namespace MeshCore {
	// A cubic Bezier curve: from start to end, pulled by two handles given as offsets,
	// the first from the start, the second from the end.
	public class MCRoadBez {

		Vector3 p0, p1, p2, p3;

		public MCRoadBez(Vector3 start, Vector3 handle1Offset, Vector3 handle2Offset, Vector3 end) {
			p0 = start;
			p1 = start + handle1Offset;
			p2 = end + handle2Offset;
			p3 = end;
		}

		// t from 0 (the start) to 1 (the end)
		public Vector3 pointAtTime(float t) {
			float u = 1f - t;
			return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
		}
	}
}
