// Stand-in for the Unity engine's 2D physics (UnityEngine.Rigidbody2D, Collider2D,
// CircleCollider2D, EdgeCollider2D, Collision2D, Physics2D): not Unity's code. Bodies move by their
// forces, gravity and velocity; circles meet circles and edges, which sends the trigger and
// collision messages and pushes bodies out of solid overlaps. No friction, bounce or joints.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float rotation;
		public float gravityScale = 1f;
		public float mass = 1f;
		internal Vector2 force;

		public void AddForce(Vector2 f)
		{
			force += f;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		internal Rigidbody2D body;
		internal Rect bounds;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
	}

	/// <summary>
	/// A line through points, relative to the object's position, thickened by edgeRadius.
	/// </summary>
	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
		public float edgeRadius;
	}

	public struct ContactPoint2D
	{
		public Vector2 point;
	}

	public class Collision2D
	{
		ContactPoint2D contact;

		internal Collision2D(Vector2 point)
		{
			contact.point = point;
		}

		public ContactPoint2D GetContact(int index)
		{
			return contact;
		}
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0f, -9.81f);

		static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
		{
			if (ignore)
			{
				ignored.Add((a, b));
				ignored.Add((b, a));
			}
			else
			{
				ignored.Remove((a, b));
				ignored.Remove((b, a));
			}
		}

		internal static void Clear()
		{
			ignored.Clear();
			touching.Clear();
		}

		/// <summary>
		/// One fixed step: bodies move, then overlapping colliders are found and answered.
		/// </summary>
		internal static void Simulate(float dt)
		{
			List<Collider2D> colliders = new List<Collider2D>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				Rigidbody2D body = go.GetComponent<Rigidbody2D>();
				if (body is not null)
				{
					body.velocity += (body.force / body.mass + gravity * body.gravityScale) * dt;
					body.force = Vector2.zero;
					go.transform.position += (Vector3)(body.velocity * dt);
					body.rotation += body.angularVelocity * dt;
					go.transform.rotation = Quaternion.Euler(0f, 0f, body.rotation);
				}
				foreach (Collider2D c in go.GetComponents<Collider2D>())
				{
					if (c.enabled)
					{
						c.body = body;
						c.bounds = Bounds(c);
						colliders.Add(c);
					}
				}
			}

			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider2D a = colliders[i];
					Collider2D b = colliders[j];
					Rigidbody2D bodyA = a.body;
					Rigidbody2D bodyB = b.body;
					if ((bodyA is null && bodyB is null) || a.gameObject == b.gameObject || !a.bounds.Overlaps(b.bounds) || ignored.Contains((a, b)))
					{
						continue;
					}
					if (a is EdgeCollider2D)
					{
						// The circle first.
						Collider2D t = a; a = b; b = t;
						Rigidbody2D tb = bodyA; bodyA = bodyB; bodyB = tb;
					}
					Vector2 normal, point;
					float depth;
					if (!Overlap(a as CircleCollider2D, b, out normal, out point, out depth))
					{
						continue;
					}
					bool stay = touching.Contains((a, b));
					now.Add((a, b));
					if (a.isTrigger || b.isTrigger)
					{
						string message = stay ? "OnTriggerStay2D" : "OnTriggerEnter2D";
						Engine.Send(a.gameObject, message, b);
						Engine.Send(b.gameObject, message, a);
						continue;
					}
					// The normal points from b to a; each body leaves the overlap, half each when
					// both move.
					float share = bodyA is not null && bodyB is not null ? 0.5f : 1f;
					PushOut(bodyA, normal, depth * share);
					PushOut(bodyB, normal * -1f, depth * share);
					string collision = stay ? "OnCollisionStay2D" : "OnCollisionEnter2D";
					Engine.Send(a.gameObject, collision, new Collision2D(point));
					Engine.Send(b.gameObject, collision, new Collision2D(point));
				}
			}
			touching = now;
		}

		/// <summary>
		/// The box around the collider, in world units.
		/// </summary>
		static Rect Bounds(Collider2D c)
		{
			Vector2 origin = c.transform.position;
			CircleCollider2D circle = c as CircleCollider2D;
			if (circle is not null)
			{
				return new Rect(origin.x - circle.radius, origin.y - circle.radius, 2f * circle.radius, 2f * circle.radius);
			}
			EdgeCollider2D edge = (EdgeCollider2D)c;
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			foreach (Vector2 p in edge.points)
			{
				minX = Mathf.Min(minX, p.x);
				minY = Mathf.Min(minY, p.y);
				maxX = Mathf.Max(maxX, p.x);
				maxY = Mathf.Max(maxY, p.y);
			}
			float r = edge.edgeRadius;
			return new Rect(origin.x + minX - r, origin.y + minY - r, maxX - minX + 2f * r, maxY - minY + 2f * r);
		}

		/// <summary>
		/// Moves the body along normal and takes away the part of its velocity that goes against it.
		/// </summary>
		static void PushOut(Rigidbody2D body, Vector2 normal, float distance)
		{
			if (body is null)
			{
				return;
			}
			body.transform.position += (Vector3)(normal * distance);
			float into = body.velocity.x * normal.x + body.velocity.y * normal.y;
			if (into < 0f)
			{
				body.velocity -= normal * into;
			}
		}

		/// <summary>
		/// Whether circle a overlaps b; normal points from b toward a's centre, point is where they
		/// touch.
		/// </summary>
		static bool Overlap(CircleCollider2D a, Collider2D b, out Vector2 normal, out Vector2 point, out float depth)
		{
			normal = point = Vector2.zero;
			depth = 0f;
			if (a is null)
			{
				return false;
			}
			Vector2 centre = a.transform.position;
			CircleCollider2D circle = b as CircleCollider2D;
			if (circle is not null)
			{
				Vector2 other = circle.transform.position;
				return Touch(centre, a.radius, other, circle.radius, ref normal, ref point, ref depth);
			}
			EdgeCollider2D edge = b as EdgeCollider2D;
			if (edge is null || edge.points.Length < 2)
			{
				return false;
			}
			Vector2 origin = edge.transform.position;
			bool hit = false;
			for (int i = 1; i < edge.points.Length; i++)
			{
				Vector2 p0 = edge.points[i - 1] + origin;
				Vector2 p1 = edge.points[i] + origin;
				Vector2 d = p1 - p0;
				float length = d.x * d.x + d.y * d.y;
				float t = length > 0f ? Mathf.Clamp01(((centre.x - p0.x) * d.x + (centre.y - p0.y) * d.y) / length) : 0f;
				Vector2 nearest = p0 + d * t;
				Vector2 n = Vector2.zero, p = Vector2.zero;
				float deep = 0f;
				if (Touch(centre, a.radius, nearest, edge.edgeRadius, ref n, ref p, ref deep) && deep > depth)
				{
					hit = true;
					normal = n;
					point = p;
					depth = deep;
				}
			}
			return hit;
		}

		static bool Touch(Vector2 centre, float radius, Vector2 other, float otherRadius, ref Vector2 normal, ref Vector2 point, ref float depth)
		{
			Vector2 d = centre - other;
			float distance = d.magnitude;
			if (distance >= radius + otherRadius)
			{
				return false;
			}
			normal = distance > 1e-6f ? d / distance : new Vector2(0f, 1f);
			point = other + normal * otherRadius;
			depth = radius + otherRadius - distance;
			return true;
		}
	}
}
