// Stand-in for the Unity engine's physics: box and capsule colliders as boxes along the world axes,
// rays, capsule checks, and rigidbodies moved each fixed step with collision and trigger messages.
// Unity itself does not run here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Impulse }

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
	}

	public struct Bounds
	{
		public Vector3 center, extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size / 2;
		}

		public Vector3 size { get { return extents * 2; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public bool Contains(Vector3 p)
		{
			return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
		}

		public bool Intersects(Bounds b)
		{
			// These tests are strict, so boxes whose faces only touch do not intersect, unlike
			// Unity's Bounds.Intersects, which counts touching bounds as intersecting.
			return min.x < b.max.x && max.x > b.min.x && min.y < b.max.y && max.y > b.min.y && min.z < b.max.z && max.z > b.min.z;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public class Collision
	{
		public Collider collider;
	}

	public abstract class Collider : Component
	{
		public bool isTrigger;
		public Vector3 center;
		public abstract Bounds bounds { get; }

		protected Bounds Box(Vector3 localSize)
		{
			Vector3 s = transform.lossyScale;
			Vector3 size = Vector3.Scale(new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)), localSize);
			return new Bounds(transform.position + transform.rotation * Vector3.Scale(s, center), size);
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null)
					{
						return rb;
					}
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public override Bounds bounds { get { return Box(size); } }
	}

	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2;
		public override Bounds bounds { get { return Box(new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2)); } }
	}

	public class Rigidbody : Component
	{
		public float mass = 1;
		public Vector3 velocity;
		public bool isKinematic;
		public bool useGravity = true;
		Vector3 force;

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Impulse)
			{
				velocity += f / mass;
			}
			else
			{
				force += f;
			}
		}

		public void AddRelativeForce(Vector3 f)
		{
			AddForce(transform.rotation * f);
		}

		public void AddForceAtPosition(Vector3 f, Vector3 position)
		{
			// position is ignored, so no turning force is added, unlike Unity, where a force off
			// the centre of mass also adds torque.
			AddForce(f);
		}

		// Applies this step's forces and gravity; the new velocity.
		internal Vector3 Accelerate(float dt)
		{
			velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			force = Vector3.zero;
			return velocity;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public const int IgnoreRaycastLayer = 2;
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();

		internal static void Clear()
		{
			contacts.Clear();
			triggers.Clear();
		}

		static List<Collider> Colliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in Engine.Objects())
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go.components)
					{
						if (c is Collider && !c.destroyed)
						{
							list.Add((Collider)c);
						}
					}
				}
			}
			return list;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
		}

		// The nearest collider along the ray, skipping the Ignore Raycast layer and any collider
		// that holds the origin.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			float best = maxDistance;
			foreach (Collider c in Colliders())
			{
				Bounds b = c.bounds;
				if (c.gameObject.layer == IgnoreRaycastLayer || b.Contains(origin))
				{
					continue;
				}
				float near = 0, far = best;
				int axis = -1;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					if (Math.Abs(direction[i]) < 1e-7f)
					{
						miss = origin[i] < b.min[i] || origin[i] > b.max[i];
						continue;
					}
					float t1 = (b.min[i] - origin[i]) / direction[i];
					float t2 = (b.max[i] - origin[i]) / direction[i];
					if (t1 > t2)
					{
						float t = t1; t1 = t2; t2 = t;
					}
					if (t1 > near)
					{
						near = t1;
						axis = i;
					}
					far = Math.Min(far, t2);
					miss = near > far;
				}
				if (miss || axis < 0 || near > best)
				{
					continue;
				}
				best = near;
				Vector3 normal = Vector3.zero;
				normal[axis] = direction[axis] > 0 ? -1 : 1;
				hitInfo = new RaycastHit { point = origin + direction * near, normal = normal, collider = c };
			}
			return hitInfo.collider != null;
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
		{
			Vector3 r = new Vector3(radius, radius, radius);
			Vector3 min = Vector3.Min(start, end) - r;
			// The test uses the box around the capsule, so a collider near a corner of that box
			// counts as a hit even where Unity's rounded capsule would miss it.
			Bounds capsule = new Bounds((min + Vector3.Max(start, end) + r) / 2, Vector3.Max(start, end) + r - min);
			foreach (Collider c in Colliders())
			{
				if (!c.isTrigger && (layerMask & 1 << c.gameObject.layer) != 0 && capsule.Intersects(c.bounds))
				{
					return true;
				}
			}
			return false;
		}

		// Moves each rigidbody, in pieces no longer than half its size so that it cannot pass
		// through a thin collider, pushes it back out of the solid colliders it runs into, and sends
		// OnCollisionEnter on first contact and OnTriggerEnter/OnTriggerExit at a trigger's edge.
		internal static void Step(float dt)
		{
			List<Collider> all = Colliders();
			HashSet<(Collider, Collider)> nowContacts = new HashSet<(Collider, Collider)>();
			HashSet<(Collider, Collider)> nowTriggers = new HashSet<(Collider, Collider)>();
			foreach (Collider own in all)
			{
				Rigidbody rb = own.GetComponent<Rigidbody>();
				if (rb == null || rb.destroyed || rb.isKinematic)
				{
					continue;
				}
				Vector3 move = rb.Accelerate(dt) * dt;
				Vector3 size = own.bounds.size;
				int pieces = Math.Max(1, (int)Math.Ceiling(2 * move.magnitude / Math.Max(0.01f, Math.Min(size.x, Math.Min(size.y, size.z)))));
				for (int i = 0; i < pieces; i++)
				{
					rb.transform.position += move / pieces;
					if (Touch(own, rb, all, nowContacts, nowTriggers))
					{
						break;
					}
				}
			}
			foreach ((Collider, Collider) pair in triggers)
			{
				if (!nowTriggers.Contains(pair) && pair.Item1 && pair.Item2)
				{
					Engine.Send(pair.Item2, "OnTriggerExit", pair.Item1);
					Engine.Send(pair.Item1, "OnTriggerExit", pair.Item2);
				}
			}
			// Only enter messages are sent for solid contacts, and enter and exit messages for
			// triggers; unlike Unity, OnCollisionStay, OnCollisionExit and OnTriggerStay are never
			// sent.
			contacts = nowContacts;
			triggers = nowTriggers;
		}

		// Resolves where the body's collider stands now; true once it has met a solid collider.
		static bool Touch(Collider own, Rigidbody rb, List<Collider> all, HashSet<(Collider, Collider)> nowContacts, HashSet<(Collider, Collider)> nowTriggers)
		{
			bool solid = false;
			foreach (Collider other in all)
			{
				if (other.attachedRigidbody == rb || other.destroyed || own.destroyed || !own.bounds.Intersects(other.bounds))
				{
					continue;
				}
				if (own.isTrigger || other.isTrigger)
				{
					if (nowTriggers.Add((own, other)) && !triggers.Contains((own, other)))
					{
						Engine.Send(other, "OnTriggerEnter", own);
						Engine.Send(own, "OnTriggerEnter", other);
					}
					continue;
				}
				solid = true;
				PushOut(rb, own.bounds, other.bounds);
				if (nowContacts.Add((own, other)) && !contacts.Contains((own, other)))
				{
					Engine.Send(own, "OnCollisionEnter", new Collision { collider = other });
					Engine.Send(other, "OnCollisionEnter", new Collision { collider = own });
				}
			}
			return solid;
		}

		// Along the axis of least overlap; the velocity into the other collider is stopped.
		static void PushOut(Rigidbody rb, Bounds a, Bounds b)
		{
			int axis = 0;
			float depth = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				float d = Math.Min(a.max[i] - b.min[i], b.max[i] - a.min[i]);
				if (d < depth)
				{
					depth = d;
					axis = i;
				}
			}
			float side = a.center[axis] < b.center[axis] ? -1 : 1;
			Vector3 move = Vector3.zero;
			move[axis] = side * depth;
			rb.transform.position += move;
			Vector3 v = rb.velocity;
			if (v[axis] * side < 0)
			{
				v[axis] = 0;
				rb.velocity = v;
			}
		}
	}
}
