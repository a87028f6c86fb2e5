// Stand-in for Unity's rendering (Renderer, Material, Shader, Texture2D, Mesh, MeshFilter, Camera, Light, LensFlare,
// Line/TrailRenderer): value holders with real bounds, normals and camera projection; only what the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		[SerializeField] Material[] mats = new Material[0];
		readonly HashSet<Material> owned = new HashSet<Material>();

		[field: SerializeField] public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { SetSlot(0, value); }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
		// material and materials are the renderer's own copies, made on first use as Unity does.
		public Material material
		{
			get { return mats.Length > 0 ? Instance(0) : null; }
			set { SetSlot(0, value); if (value != null) owned.Add(value); }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mats.Length; i++) Instance(i);
				return (Material[])mats.Clone();
			}
			set
			{
				mats = value == null ? new Material[0] : (Material[])value.Clone();
				foreach (Material m in mats) if (m != null) owned.Add(m);
			}
		}
		Material Instance(int i)
		{
			if (mats[i] == null || owned.Contains(mats[i])) return mats[i];
			Material copy = new Material(mats[i]);
			copy.name = mats[i].name + " (Instance)";
			SetSlot(i, copy);
			owned.Add(copy);
			return copy;
		}
		void SetSlot(int i, Material m)
		{
			Material[] nm = new Material[Math.Max(mats.Length, i + 1)];
			Array.Copy(mats, nm, mats.Length);
			nm[i] = m;
			mats = nm;
		}

		internal virtual Mesh BoundsMesh
		{
			get { MeshFilter f = GetComponent<MeshFilter>(); return f == null ? null : f.sharedMesh; }
		}
		// The world-space box of the mesh under the transform.
		public Bounds bounds
		{
			get
			{
				Mesh m = BoundsMesh;
				if (m == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = m.bounds;
				Vector3 lo = local.min, hi = local.max;
				Bounds world = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int c = 1; c < 8; c++)
					world.Encapsulate(transform.TransformPoint(new Vector3((c & 1) == 0 ? lo.x : hi.x, (c & 2) == 0 ? lo.y : hi.y, (c & 4) == 0 ? lo.z : hi.z)));
				return world;
			}
		}
		// True while an enabled camera sees the renderer's bounds.
		public bool isVisible
		{
			get
			{
				if (!enabled || destroyed || !gameObject.Live) return false;
				Bounds b = bounds;
				// Unity sets isVisible from the last rendered frame, and it also counts rendering
				// needed for shadows and, in the editor, the scene view cameras; this stub works
				// the value out when it is read, from the enabled game cameras and the bounds
				// alone.
				return Camera.allCameras.Any(c => c.Sees(b, gameObject.layer));
			}
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		[field: SerializeField] public Mesh sharedMesh { get; set; }
		internal override Mesh BoundsMesh { get { return sharedMesh; } }
	}

	public partial class MeshFilter : Component
	{
		[SerializeField] Mesh shared;
		Mesh owned;
		public Mesh sharedMesh { get { return shared; } set { shared = value; } }
		// The filter's own copy of its mesh, made on first use as Unity does (a new empty mesh when it has none).
		public Mesh mesh
		{
			get
			{
				if (shared == null) shared = owned = new Mesh();
				else if (owned != shared) shared = owned = shared.Copy(shared.name + " Instance");
				return shared;
			}
			set { shared = owned = value; }
		}
	}

	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			if (name == null) return null;
			// Unity returns null for a name that matches no shader; this stub makes and keeps a
			// new shader for any name, so only a null name gives null here.
			if (!found.TryGetValue(name, out Shader s) || s.destroyed) found[name] = s = new Shader { name = name };
			return s;
		}
		internal static void Reset() { found.Clear(); }
	}

	public partial class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		int propsOwner;
		Shader shaderValue;

		public Material(Shader shader) { shaderValue = shader; Set("_Color", Color.white); }
		public Material(Material source)
		{
			shaderValue = source.shaderValue;
			renderQueue = source.renderQueue;
			props = new Dictionary<string, object>(source.props);
			propsOwner = GetInstanceID();
			name = source.name;
		}
		// Instantiate copies a material memberwise; the copy takes its own properties before it changes one.
		void Set(string key, object value)
		{
			if (propsOwner != GetInstanceID()) { props = new Dictionary<string, object>(props); propsOwner = GetInstanceID(); }
			props[key] = value;
		}

		public Shader shader { get { return shaderValue; } set { shaderValue = value; } }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string key, T fallback) { return props.TryGetValue(key, out object v) && v is T t ? t : fallback; }
		/// <summary>
		/// In Unity a material has every property its shader declares; here a property exists only
		/// once it has been set, so a new material has only _Color and a copy has its source's
		/// properties.
		/// </summary>
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
		public Color GetColor(string propertyName) { return Get(propertyName, new Color(0f, 0f, 0f, 0f)); }
		public void SetColor(string propertyName, Color value) { Set(propertyName, value); }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetFloat(string propertyName, float value) { Set(propertyName, value); }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTexture(string propertyName, Texture value) { Set(propertyName, value); }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public partial class Texture : Object
	{
		internal int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	// A blank placeholder image: its pixels start clear, ReadPixels reads a black screen, EncodeToPNG writes a real PNG.
	public partial class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipmap)
		{
			w = Math.Max(1, width); h = Math.Max(1, height);
			format = textureFormat;
		}
		public TextureFormat format { get; private set; }

		int pixelsOwner;
		// Instantiate copies a texture memberwise; the copy takes its own pixels before it changes one.
		Color32[] Pixels
		{
			get
			{
				if (pixels == null) pixels = new Color32[w * h];
				else if (pixelsOwner != GetInstanceID()) pixels = (Color32[])pixels.Clone();
				pixelsOwner = GetInstanceID();
				return pixels;
			}
		}
		// Copies a rectangle of the screen into the texture; the stand-in's screen is black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < w && destY + y < h) Pixels[(destY + y) * w + destX + x] = new Color32(0, 0, 0, 255);
		}
		/// <summary>
		/// Unity uploads the CPU pixel data to the GPU here; this stub keeps no GPU copy, so Apply
		/// does nothing.
		/// </summary>
		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
			int bpp = alpha ? 4 : 3;
			byte[] raw = new byte[h * (1 + w * bpp)];
			int i = 0;
			for (int y = h - 1; y >= 0; y--)
			{
				raw[i++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels == null ? new Color32(0, 0, 0, 0) : pixels[y * w + x];
					raw[i++] = c.r; raw[i++] = c.g; raw[i++] = c.b;
					if (alpha) raw[i++] = c.a;
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, w); BigEndian(header, 4, h);
			header[8] = 8; header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] buf = new byte[12 + data.Length];
			BigEndian(buf, 0, data.Length);
			for (int k = 0; k < 4; k++) buf[4 + k] = (byte)type[k];
			Array.Copy(data, 0, buf, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int k = 4; k < 8 + data.Length; k++)
			{
				crc ^= buf[k];
				for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian(buf, 8 + data.Length, (int)~crc);
			s.Write(buf, 0, buf.Length);
		}
	}

	public partial class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector4[] tans = new Vector4[0];
		Vector2[] uvs = new Vector2[0], uvs2 = new Vector2[0];
		Color[] cols = new Color[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Mesh() { }
		internal Mesh Copy(string copyName)
		{
			Mesh m = new Mesh { verts = verts, norms = norms, tans = tans, uvs = uvs, uvs2 = uvs2, cols = cols, subMeshes = new List<int[]>(subMeshes), bounds = bounds };
			m.name = copyName;
			return m;
		}

		public Bounds bounds { get; set; }
		public int vertexCount { get { return verts.Length; } }
		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
		}
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = Checked(value, "normals") ?? norms; } }
		public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = Checked(value, "tangents") ?? tans; } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = Checked(value, "uv") ?? uvs; } }
		public Vector2[] uv2 { get { return (Vector2[])uvs2.Clone(); } set { uvs2 = Checked(value, "uv2") ?? uvs2; } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = Checked(value, "colors") ?? cols; } }
		// A per-vertex array must match the vertices (or be empty); Unity refuses it otherwise.
		T[] Checked<T>(T[] value, string what)
		{
			if (value == null || value.Length == 0) return new T[0];
			if (value.Length == verts.Length) return (T[])value.Clone();
			Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
			return null;
		}

		public int subMeshCount
		{
			get { return subMeshes.Count; }
			set
			{
				List<int[]> next = new List<int[]>();
				for (int i = 0; i < Math.Max(1, value); i++) next.Add(i < subMeshes.Count ? subMeshes[i] : new int[0]);
				subMeshes = next;
			}
		}
		public int[] triangles
		{
			get { return subMeshes.SelectMany(s => s).ToArray(); }
			set
			{
				int[] t = value ?? new int[0];
				if (!ValidTriangles(t)) return;
				subMeshes = new List<int[]> { (int[])t.Clone() };
			}
		}
		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh)
		{
			int[] t = triangles ?? new int[0];
			if (submesh < 0 || submesh >= subMeshes.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
			if (!ValidTriangles(t)) return;
			subMeshes = new List<int[]>(subMeshes);
			subMeshes[submesh] = (int[])t.Clone();
		}
		bool ValidTriangles(int[] t)
		{
			if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return false; }
			if (t.Any(i => i < 0 || i >= verts.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return false; }
			return true;
		}

		public void Clear() { Clear(true); }
		/// <summary>
		/// keepVertexLayout is ignored: Unity uses it only to keep the vertex attribute layout,
		/// which this stub does not model, so both overloads empty every array in the same way.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0];
			uvs = new Vector2[0]; uvs2 = new Vector2[0]; cols = new Color[0];
			subMeshes = new List<int[]> { new int[0] };
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
		// Each vertex gets the normalised sum of the area-weighted normals of the triangles that use it.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] tris in subMeshes)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
					n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public partial class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();
		[SerializeField] float aspectValue = -1f;

		void OnEnable() { if (!cameras.Contains(this)) cameras.Add(this); }

		[field: SerializeField] public float fieldOfView { get; set; } = 60f;
		[field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
		[field: SerializeField] public float farClipPlane { get; set; } = 1000f;
		[field: SerializeField] public float[] layerCullDistances { get; set; } = new float[32];
		[field: SerializeField] public int cullingMask { get; set; } = -1;
		[field: SerializeField] public float depth { get; set; }
		[field: SerializeField] public bool orthographic { get; set; }
		[field: SerializeField] public float orthographicSize { get; set; } = 5f;
		[field: SerializeField] public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Rect pixelRect
		{
			get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); }
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect
		{
			get { return aspectValue > 0f ? aspectValue : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
			set { aspectValue = value; }
		}

		static IEnumerable<Camera> Enabled()
		{
			cameras.RemoveAll(c => c.destroyed);
			return cameras.Where(c => c.enabled && c.gameObject.Live).ToList();
		}
		// The first enabled camera tagged "MainCamera".
		public static Camera main { get { return Enabled().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public static Camera[] allCameras { get { return Enabled().ToArray(); } }
		internal static IEnumerable<Camera> InDepthOrder() { return Enabled().OrderBy(c => c.depth).ToList(); }
		internal static void Reset() { cameras.Clear(); }

		// Camera space: x right, y up, z forward along the transform, as Unity's viewport and screen points measure depth.
		float HalfHeightAt(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeightAt(p.z), hw = hh * aspect;
			return new Vector3(0.5f + 0.5f * p.x / hw, 0.5f + 0.5f * p.y / hh, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeightAt(position.z), hw = hh * aspect;
			Vector3 p = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
			return transform.position + transform.rotation * p;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(near, transform.forward);
			return new Ray(near, near - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		/// <summary>
		/// Unity culls against the whole view frustum and also by layerCullDistances and occlusion.
		/// This test only checks whether the camera sits inside the box, or whether one of its 8
		/// corners or its centre lands in the viewport between the clip planes. A large box that
		/// crosses the view with all 9 points outside therefore counts as unseen here.
		/// </summary>
		internal bool Sees(Bounds b, int layer)
		{
			if ((cullingMask & (1 << layer)) == 0) return false;
			if (b.Contains(transform.position)) return true;
			Vector3 lo = b.min, hi = b.max;
			for (int c = 0; c < 9; c++)
			{
				Vector3 p = c == 8 ? b.center : new Vector3((c & 1) == 0 ? lo.x : hi.x, (c & 2) == 0 ? lo.y : hi.y, (c & 4) == 0 ? lo.z : hi.z);
				Vector3 v = WorldToViewportPoint(p);
				if (v.z >= nearClipPlane && v.z <= farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
			}
			return false;
		}
	}

	public enum LightShadows { None, Hard, Soft }
	public enum LightType { Spot, Directional, Point, Area }

	public partial class Light : Behaviour
	{
		[field: SerializeField] public LightType type { get; set; } = LightType.Point;
		[field: SerializeField] public float intensity { get; set; } = 1f;
		[field: SerializeField] public Color color { get; set; } = Color.white;
		[field: SerializeField] public float range { get; set; } = 10f;
		[field: SerializeField] public LightShadows shadows { get; set; }
	}

	public partial class LensFlare : Behaviour
	{
		[field: SerializeField] public float brightness { get; set; } = 1f;
		[field: SerializeField] public Color color { get; set; } = Color.white;
	}

	public partial class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] points = new Vector3[0];
		[field: SerializeField] public float startWidth { get; set; } = 1f;
		[field: SerializeField] public float endWidth { get; set; } = 1f;
		public int positionCount
		{
			get { return points.Length; }
			set { Vector3[] p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; }
		}
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			points[index] = position;
		}
		public Vector3 GetPosition(int index) { return points[index]; }
	}

	public partial class TrailRenderer : Renderer
	{
		[field: SerializeField] public float time { get; set; } = 5f;
		/// <summary>
		/// Unity removes all points of the trail here; this stub records no trail points, so there
		/// is nothing to remove.
		/// </summary>
		public void Clear() { }
	}

	public static partial class Engine
	{
		static partial void RenderCameras()
		{
			GUI.BeginPass();
			foreach (Camera cam in Camera.InDepthOrder())
			{
				if (cam.destroyed || !cam.enabled || !cam.gameObject.Live) continue;
				// Unity also sends OnPreCull to the camera's scripts and OnWillRenderObject and
				// OnRenderObject to other objects; here each live camera's enabled scripts get
				// only OnPreRender and then OnPostRender, in depth order, with nothing drawn
				// between them.
				foreach (string message in new[] { "OnPreRender", "OnPostRender" })
					foreach (Component c in cam.gameObject.components.ToArray())
						if (c is MonoBehaviour b && !b.destroyed && b.enabled) Call(b, message, null, false);
			}
		}
		static partial void ResetRendering()
		{
			Camera.Reset();
			Shader.Reset();
			GUI.Reset();
			Resources.Reset();
			ForgetPrimitives();
		}
	}
}
