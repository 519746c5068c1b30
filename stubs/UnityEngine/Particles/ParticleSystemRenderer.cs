// Stand-in for UnityEngine: ParticleSystemRenderer, the renderer of a particle system (material and sorting state from Renderer).
namespace UnityEngine
{
	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
