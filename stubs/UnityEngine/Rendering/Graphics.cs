// Stand-in for UnityEngine rendering: Graphics, GL and CommandBuffer record nothing and draw nothing; the rendering enums.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
	public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

	public struct RenderTargetIdentifier
	{
		public Texture texture;
		public BuiltinRenderTextureType type;

		public RenderTargetIdentifier(Texture tex)
		{
			texture = tex;
			type = BuiltinRenderTextureType.None;
		}

		public RenderTargetIdentifier(BuiltinRenderTextureType type)
		{
			texture = null;
			this.type = type;
		}

		public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
	}

	// Nothing is drawn here: the commands are accepted and dropped.
	public class CommandBuffer
	{
		public void Clear() {}
		public void Blit(Texture source, RenderTargetIdentifier dest) {}
		public void SetRenderTarget(RenderTargetIdentifier rt) {}
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) {}
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) {}
		public void Release() {}
	}
}

namespace UnityEngine
{
	public static class Graphics
	{
		/// <summary>
		/// Blits leave dest unchanged, unlike Unity, which renders source into it.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) {}
		public static void Blit(Texture source, RenderTexture dest, Material mat) {}
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) {}
		public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer) {}
	}

	public static class GL
	{
		public static Matrix4x4 modelview = Matrix4x4.identity;

		public static void LoadProjectionMatrix(Matrix4x4 mat) {}

		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
		{
			// Returned as is, whereas Unity adjusts it to the graphics API's conventions.
			return proj;
		}
	}
}
