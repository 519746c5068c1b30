// Stand-in for UnityEngine: AnimationClip and RuntimeAnimatorController, assets kept as plain state.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public sealed class AnimationClip : Object
	{
		float m_FrameRate = 60f;

		public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }
	}
}
