// Stand-in for UnityEngine: Rigidbody2D as plain state; forces change the kept velocity, each physics step moves bodies by it; contacts are reported, never solved.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public sealed class Rigidbody2D : Component
	{
		Vector2 m_Velocity;
		float m_AngularVelocity;
		float m_Mass = 1f;
		float m_Drag, m_AngularDrag = 0.05f;
		RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
		public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 0.0001f); } }
		public float drag { get { return m_Drag; } set { m_Drag = Mathf.Max(value, 0f); } }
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

		static HashSet<long> s_Touching = new HashSet<long>();

		// Engine side, after each FixedUpdate: every non-static body moves by its velocity and turns by its
		// angular velocity, slowed by its drags (no gravity); two bodies whose circle colliders begin to overlap each get
		// OnCollisionEnter2D. Bodies pass through each other and through edges.
		internal static void Simulate(float dt)
		{
			Rigidbody2D[] bodies = Object.FindObjectsOfType<Rigidbody2D>();
			foreach (Rigidbody2D b in bodies) {
				if (b.m_BodyType == RigidbodyType2D.Static) continue;
				b.m_Velocity *= 1f / (1f + dt * b.m_Drag);
				b.m_AngularVelocity *= 1f / (1f + dt * b.m_AngularDrag);
				b.position += b.m_Velocity * dt;
				if (b.m_AngularVelocity != 0f) b.transform.Rotate(0f, 0f, b.m_AngularVelocity * dt, Space.World);
			}
			var touching = new HashSet<long>();
			for (int i = 0; i < bodies.Length; i++) {
				CircleCollider2D a = bodies[i].GetComponent<CircleCollider2D>();
				if (a == null || !a.enabled) continue;
				for (int j = i + 1; j < bodies.Length; j++) {
					CircleCollider2D c = bodies[j].GetComponent<CircleCollider2D>();
					if (c == null || !c.enabled) continue;
					Vector2 pa = a.transform.TransformPoint(a.offset), pc = c.transform.TransformPoint(c.offset);
					float ra = a.radius * Mathf.Abs(a.transform.lossyScale.x), rc = c.radius * Mathf.Abs(c.transform.lossyScale.x);
					if ((pa - pc).sqrMagnitude > (ra + rc) * (ra + rc)) continue;
					int ia = a.GetInstanceID(), ic = c.GetInstanceID();
					long key = ((long)System.Math.Min(ia, ic) << 32) | (uint)System.Math.Max(ia, ic);
					touching.Add(key);
					if (s_Touching.Contains(key)) continue;
					Vector2 point = pa + (pc - pa).normalized * ra;
					Report(a.gameObject, new Collision2D(c.gameObject, new ContactPoint2D(point, (pa - pc).normalized)));
					Report(c.gameObject, new Collision2D(a.gameObject, new ContactPoint2D(point, (pc - pa).normalized)));
				}
			}
			s_Touching = touching;
		}

		// OnCollisionEnter2D(Collision2D) on each MonoBehaviour of the object, the most derived declaration.
		static void Report(GameObject go, Collision2D collision)
		{
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
				for (System.Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					MethodInfo m = t.GetMethod("OnCollisionEnter2D", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
						null, new[] { typeof(Collision2D) }, null);
					if (m == null) continue;
					try {
						m.Invoke(mb, new object[] { collision });
					} catch (TargetInvocationException e) {
						Debug.LogException(e.InnerException ?? e);
					}
					break;
				}
				if (go == null) return;
			}
		}
	}

	public class PhysicsMaterial2D : Object
	{
		public PhysicsMaterial2D() { }
	}
}
