// Stands in for UnityEngine's rendering types (Renderer, SpriteRenderer, MeshRenderer, MeshFilter, Mesh, Material, Shader,
// textures, Sprite, SortingLayer, Graphics, RenderSettings, Light, LineRenderer, TrailRenderer): plain, they hold their values.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

	public class Shader : Object
	{
		static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

		/// <summary>
		/// Only recorded: no shader reads these values, unlike Unity's global shader properties.
		/// </summary>
		public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			foreach (KeyValuePair<string, object> v in source.values) values[v.Key] = v.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetColor(string name, Color value) { values[name] = value; }
		Color GetColor(string name) { return values.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
		public void SetTexture(string name, Texture value) { values[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST.offset"] = value; }
		Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? v as Texture : null; }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetFloat(string name, float value) { floats[name] = value; }
		internal void CopyFrom(MaterialPropertyBlock other)
		{
			floats.Clear();
			foreach (KeyValuePair<string, float> f in other.floats) floats[f.Key] = f.Value;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		// A blank placeholder for a texture asset without art.
		internal Texture2D() : this(1, 1, TextureFormat.RGBA32, false) { }
		/// <summary>
		/// textureFormat and mipChain are ignored; pixels are always kept as Color, unlike Unity,
		/// which stores the texture in the given format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width; this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			// A pixel outside the texture is dropped in this stub, unlike Unity, which clamps or
			// repeats the coordinate by the texture's wrap mode.
			if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
		}

		/// <summary>
		/// Empty, unlike Unity, which uploads the pixels to the GPU here.
		/// </summary>
		public void Apply() { }

		// The pixels as a PNG file (8-bit RGBA, rows from the top).
		public byte[] EncodeToPNG()
		{
			using (System.IO.MemoryStream png = new System.IO.MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				byte[] header = new byte[13];
				BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
				header[8] = 8; header[9] = 6;
				Chunk(png, "IHDR", header);
				byte[] raw = new byte[height * (width * 4 + 1)];
				int k = 0;
				for (int y = height - 1; y >= 0; y--)
				{
					raw[k++] = 0;
					for (int x = 0; x < width; x++)
					{
						Color32 c = pixels[y * width + x];
						raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b; raw[k++] = c.a;
					}
				}
				using (System.IO.MemoryStream z = new System.IO.MemoryStream())
				{
					z.WriteByte(0x78); z.WriteByte(0x9C);
					using (System.IO.Compression.DeflateStream d = new System.IO.Compression.DeflateStream(z, System.IO.Compression.CompressionLevel.Optimal, true))
						d.Write(raw, 0, raw.Length);
					uint a = 1, b = 0;
					foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
					byte[] adler = new byte[4];
					BigEndian(adler, 0, (b << 16) | a);
					z.Write(adler, 0, 4);
					Chunk(png, "IDAT", z.ToArray());
				}
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void Chunk(System.IO.Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			BigEndian(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] body = new byte[4 + data.Length];
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			System.Array.Copy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte v in body)
			{
				crc ^= v;
				for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] c = new byte[4];
			BigEndian(c, 0, ~crc);
			s.Write(c, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		bool created;

		public bool IsCreated() { return created; }
		public bool Create() { created = true; return true; }
		public void Release() { created = false; }
	}

	public class Sprite : Object
	{
		// Without art a sprite is taken as one unit square (100 pixels at 100 pixels per unit).
		public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
		public Vector4 border { get; set; }
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get { return SortingLayer.NameToID(sortingLayerName); } set { sortingLayerName = SortingLayer.IDToName(value); } }
		public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}

		// Reading material gives this renderer its own copy, as in the engine.
		public Material material
		{
			get
			{
				if (m_Materials.Length > 0 && m_Materials[0] != null && !owned.Contains(m_Materials[0]))
				{
					m_Materials[0] = new Material(m_Materials[0]);
					owned.Add(m_Materials[0]);
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
		readonly HashSet<Material> owned = new HashSet<Material>();

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
					if (m_Materials[i] != null && !owned.Contains(m_Materials[i])) { m_Materials[i] = new Material(m_Materials[i]); owned.Add(m_Materials[i]); }
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { block.CopyFrom(properties); }
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(block); }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public SpriteDrawMode drawMode { get; set; }
		public Vector2 size { get; set; } = Vector2.one;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;

		public int positionCount
		{
			get { return positions.Length; }
			set { System.Array.Resize(ref positions, value); }
		}

		/// <summary>
		/// An index outside positionCount throws here, while Unity logs an error and leaves the
		/// positions unchanged.
		/// </summary>
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	// Arrays are replaced, never changed in place, so a copy made by Instantiate keeps its own data.
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector4[][] m_Uvs = new Vector4[8][];
		int[] m_Triangles = new int[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Color32[] m_Colors = new Color32[0];

		public int vertexCount { get { return m_Vertices.Length; } }
		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return GetUv(0); } set { SetUv(0, value); } }
		public Vector2[] uv2 { get { return GetUv(1); } set { SetUv(1, value); } }
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = (Vector4[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])m_Colors.Clone(); } set { m_Colors = (Color32[])value.Clone(); } }

		Vector2[] GetUv(int channel)
		{
			Vector4[] u = m_Uvs[channel] ?? new Vector4[0];
			Vector2[] r = new Vector2[u.Length];
			for (int i = 0; i < u.Length; i++) r[i] = new Vector2(u[i].x, u[i].y);
			return r;
		}

		void SetUv(int channel, Vector2[] value)
		{
			Vector4[] u = new Vector4[value.Length];
			for (int i = 0; i < value.Length; i++) u[i] = new Vector4(value[i].x, value[i].y, 0f, 0f);
			m_Uvs = (Vector4[][])m_Uvs.Clone();
			m_Uvs[channel] = u;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0]; m_Uvs = new Vector4[8][]; m_Triangles = new int[0];
			m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color32[0];
		}

		public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
		public void SetUVs(int channel, List<Vector4> uvs) { Vector4[] u = uvs.ToArray(); m_Uvs = (Vector4[][])m_Uvs.Clone(); m_Uvs[channel] = u; }
		public void SetUVs(int channel, List<Vector2> uvs) { SetUv(channel, uvs.ToArray()); }
		public void SetColors(List<Color32> inColors) { m_Colors = inColors.ToArray(); }
		/// <summary>
		/// submesh is ignored: the list replaces the one triangle array, unlike Unity, which sets
		/// only that submesh's triangles.
		/// </summary>
		public void SetTriangles(List<int> triangles, int submesh) { m_Triangles = triangles.ToArray(); }
		public void MarkDynamic() { }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		// Reading mesh makes one when there is none, as in the engine.
		public Mesh mesh { get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; } set { m_Mesh = value; } }
	}

	// Sorting layers of the project; an unknown name gets the next free id.
	public struct SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };

		/// <summary>
		/// Ids here are list positions and unknown names become new layers; Unity's ids are the
		/// project's fixed unique layer ids, and it adds no layer at run time.
		/// </summary>
		public static int NameToID(string name)
		{
			lock (names)
			{
				int i = names.IndexOf(name ?? "Default");
				if (i < 0) { names.Add(name); i = names.Count - 1; }
				return i;
			}
		}

		public static string IDToName(int id)
		{
			lock (names) return id >= 0 && id < names.Count ? names[id] : "Default";
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// Both overloads do nothing, unlike Unity, which renders the source through the material
		/// or into the destination texture.
		/// </summary>
		public static void Blit(Texture source, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest) { }
	}

	public static class QualitySettings
	{
		/// <summary>
		/// Only stored: no texture is reduced, unlike Unity, which drops mip levels by this value.
		/// </summary>
		public static int masterTextureLimit { get; set; }
	}

	// Nothing is drawn, so a screenshot is a blank image of the screen's size.
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename)
		{
			string path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.dataPath, "..", filename);
			// The file is written before this call returns; Unity writes it later, once the frame
			// is rendered.
			System.IO.File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false).EncodeToPNG());
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}
}
