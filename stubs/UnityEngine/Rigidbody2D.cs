// Stands in for UnityEngine.Rigidbody2D (body moved by Physics2D.Step), RigidbodyType2D and ForceMode2D.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public class Rigidbody2D : Component
	{
		internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
		// Bumped whenever a body is made, so colliders look for their body again.
		internal static int version;

		[SerializeField] private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
		[SerializeField] private bool m_Simulated = true;
		[SerializeField] private float m_Mass = 1f;
		[SerializeField] private float m_GravityScale = 1f;
		private Vector2 m_Velocity;
		internal Vector2 force;
		internal float restTime;

		public Rigidbody2D() { lock (all) { all.Add(this); version++; } }

		public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
		public bool isKinematic
		{
			get { return m_BodyType == RigidbodyType2D.Kinematic; }
			set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}
		public bool simulated
		{
			get { return m_Simulated; }
			set
			{
				if (value == m_Simulated) return;
				m_Simulated = value;
				restTime = 0f;
				// Its colliders are placed again from their transforms when they rejoin.
				if (!ReferenceEquals(m_GameObject, null))
					foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true)) Physics2D.MarkDirty(c);
			}
		}
		public float mass { get { return m_Mass; } set { m_Mass = value; } }
		public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
		public float angularVelocity { get; set; }

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; if (value != Vector2.zero) restTime = 0f; }
		}

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (m_BodyType != RigidbodyType2D.Dynamic) return;
			if (mode == ForceMode2D.Impulse) velocity += force / m_Mass;
			else { this.force += force; restTime = 0f; }
		}

		// The force acts at its full size; the turn it would give is not modelled.
		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
		{
			AddForce(force, mode);
		}

		// A body falls asleep after resting still for half a second, as the engine's timeToSleep.
		public bool IsAwake() { return restTime < 0.5f; }
	}
}
