// A stand-in for the Unity engine: 2D bodies that move their objects, box colliders and ray casts.
// No collision shapes are resolved: contacts are reported by the host (Engine.Touch).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum CollisionDetectionMode2D { Discrete, Continuous }

	public enum RigidbodyConstraints2D { None, FreezePositionX, FreezePositionY, FreezePosition, FreezeRotation, FreezeAll = 7 }

	public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

	public class Rigidbody2D : Component {
		public float mass = 1;
		public Vector2 velocity;
		public bool isKinematic;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1;
		public float inertia;
		public bool freezeRotation;
		public CollisionDetectionMode2D collisionDetectionMode;
		public RigidbodyConstraints2D constraints;
		public RigidbodyInterpolation2D interpolation;
		Vector2 force;
		Vector2? moveTo;

		public void AddForce(Vector2 f) {
			force += f;
		}

		public void AddRelativeForce(Vector2 f) {
			force += Vector2.Rotate(f, transform.eulerAngles.z);
		}

		public void MovePosition(Vector2 position) {
			moveTo = position;
		}

		/// <summary>
		/// gravityScale, constraints, freezeRotation and angularDrag are ignored here and nothing
		/// collides, unlike Unity's physics, which applies gravity and keeps these settings.
		/// </summary>
		internal void Step(float dt) {
			if (!isKinematic) {
				velocity += force / mass * dt;
				velocity *= 1 / (1 + dt * drag);
			}
			force = Vector2.zero;
			Vector3 pos = transform.position;
			if (moveTo.HasValue) {
				transform.position = new Vector3(moveTo.Value.x, moveTo.Value.y, pos.z);
				moveTo = null;
			} else if (velocity != Vector2.zero) {
				transform.position = pos + (Vector3)(velocity * dt);
			}
		}
	}

	public class FrictionJoint2D : Behaviour {
		public Rigidbody2D connectedBody;
	}

	public class Collider2D : Behaviour {
		public Vector2 offset;
		public bool isTrigger;

		public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); } }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;

		public override Bounds bounds {
			get {
				Bounds box = new Bounds(transform.TransformPoint(offset), Vector3.zero);
				for (int i = 0; i < 4; i++) {
					Vector2 corner = offset + new Vector2(size.x * (i % 2 - 0.5f), size.y * (i / 2 - 0.5f));
					box.Encapsulate(new Bounds(transform.TransformPoint(corner), Vector3.zero));
				}
				return box;
			}
		}
	}

	public struct ContactPoint2D {
		public Vector2 normal;
	}

	public class Collision2D {
		public Collider2D collider;
		public ContactPoint2D[] contacts;
		public Vector2 relativeVelocity;

		/// <summary>What self is told of its contact with other.</summary>
		internal Collision2D(Collider2D self, Collider2D other) {
			collider = other;
			Vector2 away = (Vector2)(self.transform.position - other.transform.position);
			contacts = new[] { new ContactPoint2D { normal = away.normalized } };
			relativeVelocity = Velocity(other) - Velocity(self);
		}

		static Vector2 Velocity(Collider2D c) {
			var body = c.GetComponentInParent<Rigidbody2D>();
			return body != null ? body.velocity : Vector2.zero;
		}
	}

	public struct RaycastHit2D {
		public Collider2D collider;
		public float distance;
		public Vector2 point;
	}

	public static class Physics2D {
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity) {
			var hits = new List<RaycastHit2D>();
			var ray = new Ray(origin, direction);
			foreach (var go in Engine.objects.Where(o => o.activeInHierarchy)) {
				foreach (var c in go.GetComponents<Collider2D>().Where(c => c.enabled)) {
					// The ray is tested against the axis-aligned bounds, not the collider's shape,
					// so a rotated box is hit over a larger area than in Unity.
					Bounds b = c.bounds;
					b.Expand(new Vector3(0, 0, 1));
					b.center = new Vector3(b.center.x, b.center.y, 0);
					if (b.IntersectRay(ray, out float d) && d <= distance) {
						d = Math.Max(d, 0);
						hits.Add(new RaycastHit2D { collider = c, distance = d, point = ray.GetPoint(d) });
					}
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		/// <summary>The enabled colliders of active objects whose bounds hold the point.</summary>
		public static Collider2D[] OverlapPointAll(Vector2 point) {
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Collider2D>())
				.Where(c => c.enabled && c.bounds.Contains(new Vector3(point.x, point.y, c.bounds.center.z))).ToArray();
		}

		internal static void Step(float dt) {
			foreach (var go in Engine.objects.ToList().Where(o => o.activeInHierarchy)) {
				foreach (var body in go.GetComponents<Rigidbody2D>()) {
					body.Step(dt);
				}
			}
		}
	}
}
