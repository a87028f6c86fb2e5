using System.Collections.Generic;
using UnityEngine;

namespace MeshCore {
	// Vertex normals smoothed across the faces that meet at a vertex's position at less than the given angle
	// (in degrees); sharper edges keep their faces' own normals. MCRoad's quads don't share vertices, so faces
	// are joined by position.
	public static class NormalSolver {

		public static void RecalculateNormals(Mesh mesh, float angle) {
			Vector3[] verts = mesh.vertices;
			int[] tris = mesh.triangles;
			float cosThreshold = Mathf.Cos(angle * Mathf.Deg2Rad);

			// each face's unit normal; degenerate faces (MCRoad's unused slots) get none
			int numFaces = tris.Length / 3;
			Vector3[] faceNormals = new Vector3[numFaces];
			List<int>[] facesOfVert = new List<int>[verts.Length];
			Dictionary<System.ValueTuple<long, long, long>, List<int>> facesAtPos = new Dictionary<System.ValueTuple<long, long, long>, List<int>>();
			for (int f = 0; f < numFaces; f++) {
				int a = tris[f * 3], b = tris[f * 3 + 1], c = tris[f * 3 + 2];
				Vector3 n = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
				if (n.sqrMagnitude < 1e-12f) continue;
				faceNormals[f] = n.normalized;
				for (int k = 0; k < 3; k++) {
					int v = tris[f * 3 + k];
					if (facesOfVert[v] == null) facesOfVert[v] = new List<int>();
					if (!facesOfVert[v].Contains(f)) facesOfVert[v].Add(f);
					System.ValueTuple<long, long, long> key = posKey(verts[v]);
					List<int> list;
					if (!facesAtPos.TryGetValue(key, out list)) {
						list = new List<int>();
						facesAtPos[key] = list;
					}
					if (!list.Contains(f)) list.Add(f);
				}
			}

			Vector3[] normals = new Vector3[verts.Length];
			for (int v = 0; v < verts.Length; v++) {
				if (facesOfVert[v] == null) continue;
				// the vertex's own faces give its direction...
				Vector3 own = Vector3.zero;
				foreach (int f in facesOfVert[v]) own += faceNormals[f];
				own = own.normalized;
				// ...and the other faces at its position join in where they meet it at less than the angle
				Vector3 sum = Vector3.zero;
				foreach (int f in facesAtPos[posKey(verts[v])]) {
					if (facesOfVert[v].Contains(f) || Vector3.Dot(own, faceNormals[f]) >= cosThreshold) {
						sum += faceNormals[f];
					}
				}
				normals[v] = sum.normalized;
			}
			mesh.normals = normals;
		}

		// positions that round to the same 1e-4 share a key
		static System.ValueTuple<long, long, long> posKey(Vector3 p) {
			return new System.ValueTuple<long, long, long>((long)System.Math.Round(p.x * 10000.0), (long)System.Math.Round(p.y * 10000.0), (long)System.Math.Round(p.z * 10000.0));
		}
	}
}
