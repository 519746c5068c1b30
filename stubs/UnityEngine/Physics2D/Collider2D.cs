// Stand-in for UnityEngine: the 2D colliders, their shapes kept as plain state (no collision detection).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		Vector2 m_Offset;
		PhysicsMaterial2D m_SharedMaterial;
		/// <summary>
		/// Stored with no accessor, unlike Unity's isTrigger.
		/// </summary>
		bool m_IsTrigger;

		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public PhysicsMaterial2D sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; } }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		float m_Radius = 0.5f;

		public float radius { get { return m_Radius; } set { m_Radius = value; } }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		// Copies, as Unity's.
		public Vector2[] points {
			get { return (Vector2[])m_Points.Clone(); }
			set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}
	}

	// What a contact reports to OnCollisionEnter2D/Stay2D; the host or a test builds them.
	public class Collision2D
	{
		GameObject m_GameObject;
		ContactPoint2D[] m_Contacts;

		public Collision2D() { m_Contacts = new ContactPoint2D[0]; }

		public Collision2D(GameObject other, params ContactPoint2D[] contacts)
		{
			m_GameObject = other;
			m_Contacts = contacts ?? new ContactPoint2D[0];
		}

		public GameObject gameObject { get { return m_GameObject; } }
		public ContactPoint2D[] contacts { get { return m_Contacts; } }
	}

	public struct ContactPoint2D
	{
		Vector2 m_Point;
		Vector2 m_Normal;

		public ContactPoint2D(Vector2 point, Vector2 normal) { m_Point = point; m_Normal = normal; }

		/// <summary>
		/// The normal is stored but has no getter, unlike Unity's ContactPoint2D.normal.
		/// </summary>
		public Vector2 point { get { return m_Point; } }
	}
}
