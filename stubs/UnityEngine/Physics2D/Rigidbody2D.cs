// Stand-in for UnityEngine: Rigidbody2D as plain state; forces change the kept velocity, nothing is simulated or solved.
namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public sealed class Rigidbody2D : Component
	{
		Vector2 m_Velocity;
		float m_AngularVelocity;
		float m_Mass = 1f;
		RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
		public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 0.0001f); } }
		public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }

		// The body's position is its transform's.
		public Vector2 position {
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		// Force acts over one physics step; an impulse changes the velocity at once. Only dynamic bodies move.
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (m_BodyType != RigidbodyType2D.Dynamic) return;
			Vector2 dv = force / m_Mass;
			if (mode == ForceMode2D.Force) dv *= Time.fixedDeltaTime;
			m_Velocity += dv;
		}
	}

	public class PhysicsMaterial2D : Object
	{
		public PhysicsMaterial2D() { }
		public PhysicsMaterial2D(string name) { this.name = name; }

		public float friction { get; set; } = 0.4f;
		public float bounciness { get; set; }
	}
}
