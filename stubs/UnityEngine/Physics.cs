// Stand-in for the Unity engine's physics, plain: no rotation or joint solving. A body under a
// HingeJoint stays put against its parent; a free non-kinematic body falls under gravity and comes to
// rest on what it lands on. Each fixed step, an overlap that begins between enabled colliders of
// different root objects sends OnCollisionEnter, or OnTriggerEnter where one is a trigger.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1f;
		public Vector3 centerOfMass;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		/// <summary>Without rotation, a push at a point moves the body as a push at its centre does.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { AddForce(force, mode); }

		/// <summary>Pushes away from the centre, weaker with distance, nothing beyond the radius.</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 away = position - explosionPosition;
			float distance = away.magnitude;
			if (distance < explosionRadius) AddForce(away.normalized * explosionForce * (1f - distance / explosionRadius), ForceMode.Force);
		}

		internal bool isFree { get { return !isKinematic && GetComponent<HingeJoint>() == null; } }
	}

	public class HingeJoint : Component
	{
		public Rigidbody connectedBody;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// <summary>The body on this object or the nearest one above it.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		internal virtual Bounds worldBounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		/// <summary>An axis-aligned box: the collider turns with nothing, as the bodies don't.</summary>
		internal override Bounds worldBounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				Vector3 worldSize = Vector3.Scale(scale, size);
				worldSize = new Vector3(Mathf.Abs(worldSize.x), Mathf.Abs(worldSize.y), Mathf.Abs(worldSize.z));
				return new Bounds(transform.position + transform.rotation * Vector3.Scale(scale, center), worldSize);
			}
		}
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
	}

	public class Collision
	{
		public GameObject gameObject;
		public Collider collider;
		public Rigidbody rigidbody;
		public ContactPoint[] contacts;
		public Vector3 relativeVelocity;
		public Vector3 impactForceSum;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static void Reset() { touching.Clear(); }

		static GameObject Root(Component c)
		{
			Transform t = c.transform;
			while (t.parent != null) t = t.parent;
			return t.gameObject;
		}

		internal static void Simulate(float dt)
		{
			List<Collider> colliders = new List<Collider>();
			foreach (Object o in Engine.FindComponents(typeof(Collider)))
			{
				if (((Collider)o).enabled) colliders.Add((Collider)o);
			}
			foreach (Object o in Engine.FindComponents(typeof(Rigidbody)))
			{
				Rigidbody body = (Rigidbody)o;
				if (!body.isFree)
				{
					body.velocity = Vector3.zero;
					continue;
				}
				if (body.useGravity) body.velocity += gravity * dt;
				body.position += body.velocity * dt;
				if (Blocked(body, colliders))
				{
					body.position -= body.velocity * dt;
					body.velocity = Vector3.zero;
				}
			}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if (Root(a) == Root(b) || !a.worldBounds.Intersects(b.worldBounds)) continue;
					now.Add((a, b));
					if (!touching.Contains((a, b))) Begin(a, b);
				}
			}
			touching = now;
		}

		/// <summary>A free body stops on a solid collider that no body carries, such as the ground.</summary>
		static bool Blocked(Rigidbody body, List<Collider> colliders)
		{
			foreach (Collider own in body.GetComponentsInChildren<Collider>())
			{
				if (!own.enabled || own.isTrigger) continue;
				foreach (Collider other in colliders)
				{
					if (!other.isTrigger && other.attachedRigidbody == null && own.worldBounds.Intersects(other.worldBounds)) return true;
				}
			}
			return false;
		}

		static void Begin(Collider a, Collider b)
		{
			if (a.isTrigger || b.isTrigger)
			{
				Tell(a, "OnTriggerEnter", b);
				Tell(b, "OnTriggerEnter", a);
				return;
			}
			Bounds ba = a.worldBounds, bb = b.worldBounds;
			Vector3 min = Vector3.Max(ba.min, bb.min), max = Vector3.Min(ba.max, bb.max);
			Vector3 point = (min + max) * 0.5f;
			Tell(a, "OnCollisionEnter", Describe(b, a, point));
			Tell(b, "OnCollisionEnter", Describe(a, b, point));
		}

		static Collision Describe(Collider other, Collider self, Vector3 point)
		{
			Collision collision = new Collision();
			collision.gameObject = other.gameObject;
			collision.collider = other;
			collision.rigidbody = other.attachedRigidbody;
			ContactPoint contact = new ContactPoint();
			contact.point = point;
			contact.normal = (self.worldBounds.center - other.worldBounds.center).normalized;
			collision.contacts = new ContactPoint[] { contact };
			Rigidbody mine = self.attachedRigidbody;
			collision.relativeVelocity = (collision.rigidbody != null ? collision.rigidbody.velocity : Vector3.zero) - (mine != null ? mine.velocity : Vector3.zero);
			collision.impactForceSum = collision.relativeVelocity;
			return collision;
		}

		/// <summary>To the collider's object, and to its body's object where that differs.</summary>
		static void Tell(Collider c, string message, object arg)
		{
			Tell(c.gameObject, message, arg);
			Rigidbody body = c.attachedRigidbody;
			if (body != null && body.gameObject != c.gameObject) Tell(body.gameObject, message, arg);
		}

		static void Tell(GameObject go, string message, object arg)
		{
			foreach (Component target in go.components.ToArray())
			{
				if (target.awoken && !target._destroyed) Engine.Send(target, message, arg);
			}
		}
	}
}
