// Stand-in for UnityEngine: the 3D Collider and CapsuleCollider, shape fields only.
namespace UnityEngine
{
	public class Collider : Component
	{
		/// <summary>
		/// Unity's Collider exposes enabled and isTrigger; this one does not.
		/// </summary>
		bool m_Enabled = true;
		bool m_IsTrigger;
	}

	public sealed class CapsuleCollider : Collider
	{
		Vector3 m_Center;
		float m_Radius = 0.5f;
		float m_Height = 2f;
		int m_Direction = 1;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public int direction { get { return m_Direction; } set { m_Direction = value; } }
	}
}
