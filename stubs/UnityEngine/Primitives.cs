// Stand-in for Unity's primitive objects (GameObject.CreatePrimitive): a shared unit mesh of the shape, a renderer with
// the default material and the shape's collider, sized as Unity's are (cube 1, sphere 1 across, capsule and cylinder 2 high).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Engine
	{
		static readonly Dictionary<PrimitiveType, Mesh> primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
		static Material defaultMaterial;

		internal static void MakePrimitive(GameObject go, PrimitiveType type)
		{
			if (!primitiveMeshes.TryGetValue(type, out Mesh mesh) || mesh == null) primitiveMeshes[type] = mesh = PrimitiveMesh(type);
			if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
			switch (type)
			{
				case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
				default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
			}
		}
		static void ForgetPrimitives() { primitiveMeshes.Clear(); defaultMaterial = null; }

		static Mesh PrimitiveMesh(PrimitiveType type)
		{
			MeshBuilder b = new MeshBuilder();
			switch (type)
			{
				case PrimitiveType.Cube:
					foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, -Vector3.forward })
					{
						Vector3 u = n.x != 0f ? Vector3.forward : Vector3.right, v = n.y != 0f ? Vector3.forward : Vector3.up;
						b.Grid(n * 0.5f - u * 0.5f - v * 0.5f, u, v, 1, 1, n);
					}
					break;
				case PrimitiveType.Plane: b.Grid(new Vector3(-5f, 0f, -5f), Vector3.right * 10f, Vector3.forward * 10f, 10, 10, Vector3.up); break;
				case PrimitiveType.Quad: b.Grid(new Vector3(-0.5f, -0.5f, 0f), Vector3.right, Vector3.up, 1, 1, -Vector3.forward); break;
				case PrimitiveType.Sphere: b.Lathe(Arc(0f, 180f, 16, 0f)); break;
				case PrimitiveType.Capsule:
					List<Vector2> profile = Arc(0f, 90f, 8, 0.5f);
					profile.AddRange(Arc(90f, 180f, 8, -0.5f));
					b.Lathe(profile);
					break;
				case PrimitiveType.Cylinder:
					b.Lathe(new List<Vector2> { new Vector2(0.5f, 1f), new Vector2(0.5f, -1f) });
					b.Disc(1f, true); b.Disc(-1f, false);
					break;
			}
			Mesh m = b.Build();
			m.name = type.ToString();
			return m;
		}
		// Rings of a half-sphere of radius 0.5 from the polar angle a0 to a1 (degrees), as (ring radius, height).
		static List<Vector2> Arc(float a0, float a1, int steps, float centerY)
		{
			List<Vector2> rings = new List<Vector2>();
			for (int i = 0; i <= steps; i++)
			{
				double a = (a0 + (a1 - a0) * i / steps) * Math.PI / 180.0;
				rings.Add(new Vector2(0.5f * (float)Math.Sin(a), centerY + 0.5f * (float)Math.Cos(a)));
			}
			return rings;
		}

		class MeshBuilder
		{
			const int Segments = 24;
			readonly List<Vector3> verts = new List<Vector3>();
			readonly List<Vector2> uvs = new List<Vector2>();
			readonly List<int> tris = new List<int>();
			readonly List<int> smoothFrom = new List<int>(), smoothTo = new List<int>();

			// A grid of nu by nv cells from origin along u and v, wound so that its faces look along normal.
			public void Grid(Vector3 origin, Vector3 u, Vector3 v, int nu, int nv, Vector3 normal)
			{
				int start = verts.Count;
				for (int j = 0; j <= nv; j++)
					for (int i = 0; i <= nu; i++)
					{
						verts.Add(origin + u * ((float)i / nu) + v * ((float)j / nv));
						uvs.Add(new Vector2((float)i / nu, (float)j / nv));
					}
				bool flip = Vector3.Dot(Vector3.Cross(u, v), normal) < 0f;
				for (int j = 0; j < nv; j++)
					for (int i = 0; i < nu; i++)
					{
						int a = start + j * (nu + 1) + i, bb = a + 1, c = a + nu + 1, d = c + 1;
						if (flip) tris.AddRange(new[] { a, c, bb, bb, c, d });
						else tris.AddRange(new[] { a, bb, c, bb, d, c });
					}
			}
			// A surface of revolution about the y axis through rings given top to bottom as (radius, height); faces look outwards.
			public void Lathe(List<Vector2> rings)
			{
				int start = verts.Count;
				smoothFrom.Add(start); smoothTo.Add(start + rings.Count * (Segments + 1));
				for (int i = 0; i < rings.Count; i++)
					for (int j = 0; j <= Segments; j++)
					{
						double t = 2.0 * Math.PI * j / Segments;
						verts.Add(new Vector3(rings[i].x * (float)Math.Cos(t), rings[i].y, rings[i].x * (float)Math.Sin(t)));
						uvs.Add(new Vector2((float)j / Segments, 1f - (float)i / (rings.Count - 1)));
					}
				for (int i = 0; i + 1 < rings.Count; i++)
					for (int j = 0; j < Segments; j++)
					{
						int a = start + i * (Segments + 1) + j, bb = a + 1, c = a + Segments + 1, d = c + 1;
						tris.AddRange(new[] { a, bb, c, bb, d, c });
					}
			}
			// A flat cap of radius 0.5 at height y, facing up or down.
			public void Disc(float y, bool up)
			{
				int center = verts.Count;
				verts.Add(new Vector3(0f, y, 0f));
				uvs.Add(new Vector2(0.5f, 0.5f));
				for (int j = 0; j <= Segments; j++)
				{
					double t = 2.0 * Math.PI * j / Segments;
					verts.Add(new Vector3(0.5f * (float)Math.Cos(t), y, 0.5f * (float)Math.Sin(t)));
					uvs.Add(new Vector2(0.5f + 0.5f * (float)Math.Cos(t), 0.5f + 0.5f * (float)Math.Sin(t)));
				}
				for (int j = 0; j < Segments; j++)
					tris.AddRange(up ? new[] { center, center + j + 2, center + j + 1 } : new[] { center, center + j + 1, center + j + 2 });
			}
			static (int, int, int) Key(Vector3 v) { return ((int)Math.Round(v.x * 1e4), (int)Math.Round(v.y * 1e4), (int)Math.Round(v.z * 1e4)); }
			public Mesh Build()
			{
				Mesh m = new Mesh();
				m.vertices = verts.ToArray();
				m.uv = uvs.ToArray();
				m.triangles = tris.ToArray();
				m.RecalculateNormals();
				// A surface of revolution is smooth across its seam and at its poles: vertices at one place share one normal.
				Vector3[] n = m.normals;
				for (int r = 0; r < smoothFrom.Count; r++)
				{
					Dictionary<(int, int, int), Vector3> sum = new Dictionary<(int, int, int), Vector3>();
					for (int i = smoothFrom[r]; i < smoothTo[r]; i++) sum[Key(verts[i])] = (sum.TryGetValue(Key(verts[i]), out Vector3 s) ? s : Vector3.zero) + n[i];
					for (int i = smoothFrom[r]; i < smoothTo[r]; i++) n[i] = sum[Key(verts[i])].normalized;
				}
				m.normals = n;
				return m;
			}
		}
	}
}
