// Stand-in for UnityEngine rendering: Shader (found by name, property ids, globals) and Material (a bag of named properties and keywords).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

		public static int globalMaximumLOD = int.MaxValue;
		public int maximumLOD = int.MaxValue;

		internal Shader() {}

		public static Shader Find(string name)
		{
			Shader s;
			if (name == null)
				return null;
			if (!s_Shaders.TryGetValue(name, out s) || s == null) {
				s = new Shader { name = name };
				s_Shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id)) {
				id = s_PropertyIds.Count + 1;
				s_PropertyIds[name] = id;
			}
			return id;
		}

		public static void SetGlobalFloat(int nameID, float value) { s_Globals[nameID] = value; }
	}

	public class Material : Object
	{
		static readonly int s_Color = Shader.PropertyToID("_Color");
		static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

		readonly Dictionary<int, object> m_Properties = new Dictionary<int, object>();
		readonly Dictionary<int, Vector2> m_TexOffsets = new Dictionary<int, Vector2>();
		readonly Dictionary<int, Vector2> m_TexScales = new Dictionary<int, Vector2>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();

		public Shader shader;

		internal Material() {}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (var kv in mat.m_Properties)
				m_Properties[kv.Key] = kv.Value;
			foreach (var kv in mat.m_TexOffsets)
				m_TexOffsets[kv.Key] = kv.Value;
			foreach (var kv in mat.m_TexScales)
				m_TexScales[kv.Key] = kv.Value;
			foreach (string k in mat.m_Keywords)
				m_Keywords.Add(k);
		}

		T Get<T>(int id, T fallback)
		{
			object v;
			return m_Properties.TryGetValue(id, out v) && v is T ? (T)v : fallback;
		}

		public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
		public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset(s_MainTex); } set { SetTextureOffset(s_MainTex, value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale(s_MainTex); } set { SetTextureScale(s_MainTex, value); } }

		public bool HasProperty(string name) { return true; }

		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_Properties[nameID] = value; }
		public Color GetColor(int nameID) { return Get(nameID, nameID == s_Color ? Color.white : new Color(0, 0, 0, 0)); }

		public void SetFloat(int nameID, float value) { m_Properties[nameID] = value; }
		public float GetFloat(int nameID) { return Get(nameID, 0f); }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_Properties[nameID] = value; }
		public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_Properties[nameID] = value; }
		public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

		public void SetTextureOffset(int nameID, Vector2 value) { m_TexOffsets[nameID] = value; }
		public Vector2 GetTextureOffset(int nameID) { Vector2 v; return m_TexOffsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }

		public void SetTextureScale(int nameID, Vector2 value) { m_TexScales[nameID] = value; }
		public Vector2 GetTextureScale(int nameID) { Vector2 v; return m_TexScales.TryGetValue(nameID, out v) ? v : Vector2.one; }
	}
}
