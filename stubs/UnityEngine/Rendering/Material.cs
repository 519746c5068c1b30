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

		internal Shader() {}

		public static Shader Find(string name)
		{
			Shader s;
			if (name == null)
				return null;
			// Unknown names get a new Shader; Unity returns null.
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
		readonly Dictionary<int, object> m_Properties = new Dictionary<int, object>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();

		internal Material() {}

		/// <summary>
		/// The shader argument is dropped; Unity's material keeps it.
		/// </summary>
		public Material(Shader shader) {}

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			foreach (var kv in source.m_Properties)
				m_Properties[kv.Key] = kv.Value;
			m_Keywords.UnionWith(source.m_Keywords);
		}

		/// <summary>
		/// Not linked to SetColor, unlike Unity, where color is the main color property.
		/// </summary>
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		/// <summary>
		/// Always true, unlike Unity, which checks the shader.
		/// </summary>
		public bool HasProperty(string name) { return true; }

		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_Properties[nameID] = value; }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_Properties[nameID] = value; }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_Properties[nameID] = value; }
	}
}
