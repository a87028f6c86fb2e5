using UnityEngine;

namespace MeshCore {
	// Triangles and UVs for MCRoad's quads. A quad's four vertices come in the order
	// start-left, end-left, end-right, start-right (along the road, then across it).
	// The road texture is an atlas of skins side by side, one strip per roadTypes value,
	// each running along the road.
	public static class RoadUVs {

		public enum roadTypes { PLAIN, STRIPES, LANE_NOLINES, GROUND, WARNING }

		static readonly int numSkins = System.Enum.GetValues(typeof(roadTypes)).Length;

		// flip: the quad faces up (towards +Y for a road surface); otherwise it faces the other way.
		public static int setTri(int vertStart, int triCursor, int[] tris, bool flip) {
			if (flip) {
				tris[triCursor] = vertStart;
				tris[triCursor + 1] = vertStart + 1;
				tris[triCursor + 2] = vertStart + 2;
				tris[triCursor + 3] = vertStart;
				tris[triCursor + 4] = vertStart + 2;
				tris[triCursor + 5] = vertStart + 3;
			} else {
				tris[triCursor] = vertStart;
				tris[triCursor + 1] = vertStart + 2;
				tris[triCursor + 2] = vertStart + 1;
				tris[triCursor + 3] = vertStart;
				tris[triCursor + 4] = vertStart + 3;
				tris[triCursor + 5] = vertStart + 2;
			}
			return triCursor + 6;
		}

		// skipMiddle: -1 uses the skin's first half across, 1 its second half, 0 all of it.
		// width: the share of that part laid across the quad; negative mirrors it, as flip does.
		// rotate: the skin runs across the quad instead of along it.
		// slideIdx/slideScale: the skin stretches over slideScale quads along the road, this being quad slideIdx.
		public static int setUV(int uvCursor, Vector2[] uvs, roadTypes skin, bool flip, bool rotate, int skipMiddle, float width, int slideIdx = 0, int slideScale = 0) {
			float across0 = 0f;
			float across1 = 1f;
			if (skipMiddle < 0) across1 = 0.5f;
			if (skipMiddle > 0) across0 = 0.5f;
			across1 = across0 + (across1 - across0) * Mathf.Clamp01(Mathf.Abs(width));
			if (flip != (width < 0)) {
				float t = across0;
				across0 = across1;
				across1 = t;
			}

			float along0 = 0f;
			float along1 = 1f;
			if (slideScale > 0) {
				along0 = (float)slideIdx / slideScale;
				along1 = (float)(slideIdx + 1) / slideScale;
			}

			uvs[uvCursor] = skinUV(skin, rotate, across0, along0);
			uvs[uvCursor + 1] = skinUV(skin, rotate, across0, along1);
			uvs[uvCursor + 2] = skinUV(skin, rotate, across1, along1);
			uvs[uvCursor + 3] = skinUV(skin, rotate, across1, along0);
			return uvCursor + 4;
		}

		static Vector2 skinUV(roadTypes skin, bool rotate, float across, float along) {
			if (rotate) {
				float t = across;
				across = along;
				along = t;
			}
			return new Vector2(((int)skin + across) / numSkins, along);
		}
	}
}
