// Stand-in for the Unity engine: a plain physics step. Rigidbodies integrate velocity, forces and
// gravity; box colliders overlap-test as world-aligned boxes each fixed step, push apart, and send
// OnTriggerEnter/Exit and OnCollisionEnter; Raycast and OverlapSphere query the same boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		[NonSerialized] Vector3 force;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }
		public void AddForce(Vector3 f, ForceMode mode)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: force += f / mass; break;
				case ForceMode.Acceleration: force += f; break;
				case ForceMode.Impulse: velocity += f / mass; break;
				case ForceMode.VelocityChange: velocity += f; break;
			}
		}
		/// <summary>The linear part as AddForce, plus a spin about the body's centre (inertia of 2 per unit of mass).</summary>
		public void AddForceAtPosition(Vector3 f, Vector3 pos, ForceMode mode)
		{
			AddForce(f, mode);
			if (isKinematic) return;
			Vector3 torque = Vector3.Cross(pos - position, f);
			float k = (mode == ForceMode.VelocityChange || mode == ForceMode.Acceleration ? 1f : 1f / mass) * 0.5f;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) k *= Time.fixedDeltaTime;
			angularVelocity += torque * k;
		}

		internal void Integrate(float dt)
		{
			if (isKinematic) return;
			velocity += (force + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			force = Vector3.zero;
			velocity *= Math.Max(0f, 1f - drag * dt);
			angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
			transform.position = transform.position + velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 1e-5f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
		/// <summary>
		/// A collider that is not a BoxCollider is treated here, and in Box, as a unit box at its
		/// transform, whereas Unity uses the collider's own shape.
		/// </summary>
		public virtual Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public override Bounds bounds { get { return Physics.WorldBox(transform, center, size); } }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public Vector3 relativeVelocity { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
		public GameObject gameObject { get { return transform.gameObject; } }
		public ContactPoint[] contacts { get; internal set; }
		/// <summary>The velocity change the contact gave this body.</summary>
		public Vector3 impactForceSum { get; internal set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider.transform; } }
	}

	public struct LayerMask
	{
		internal static readonly Dictionary<string, int> names = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }
		};
		/// <summary>
		/// Only these four built-in names resolve here and any other name gives -1, whereas Unity
		/// also resolves layers named in the project settings.
		/// </summary>
		public static int NameToLayer(string layerName) { int l; return names.TryGetValue(layerName, out l) ? l : -1; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float Restitution = 0.1f;
		static readonly HashSet<long> ignored = new HashSet<long>();
		static HashSet<long> triggers = new HashSet<long>(), contacts = new HashSet<long>();
		static readonly Dictionary<long, Collider[]> pairColliders = new Dictionary<long, Collider[]>();

		internal static void Reset() { ignored.Clear(); triggers.Clear(); contacts.Clear(); pairColliders.Clear(); }

		static long Key(Collider a, Collider b)
		{
			long x = a.id, y = b.id;
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		/// <summary>World-aligned box around a (center, size) box under a transform.</summary>
		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 half = Vector3.Scale(size * 0.5f, t.lossyScale);
			Quaternion r = t.rotation;
			Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
			Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(t.TransformPoint(center), ext * 2f);
		}

		/// <summary>A collider as a box turned about the vertical only, plus its world-aligned bounds.</summary>
		class Box
		{
			public Collider collider;
			public Rigidbody body;
			public Vector3 c, ax, az;
			public float hx, hz, ymin, ymax;
			public Bounds aabb;

			public Box(Collider col)
			{
				collider = col;
				body = col.attachedRigidbody;
				BoxCollider bc = col as BoxCollider;
				Vector3 center = bc == null ? Vector3.zero : bc.center, size = bc == null ? Vector3.one : bc.size;
				Transform t = col.transform;
				aabb = WorldBox(t, center, size);
				Vector3 half = Vector3.Scale(size * 0.5f, t.lossyScale);
				Vector3 f = t.rotation * Vector3.forward;
				f.y = 0;
				// Only the heading in the horizontal plane is kept, so a tilted or rolled box is
				// tested as an upright box turned about y, with its height taken from the
				// world-aligned bounds; Unity tests the true oriented box.
				az = f.sqrMagnitude < 1e-6f ? Vector3.forward : f.normalized;
				ax = new Vector3(az.z, 0, -az.x);
				hx = Math.Abs(half.x); hz = Math.Abs(half.z);
				c = aabb.center; ymin = aabb.min.y; ymax = aabb.max.y;
			}

			public float Radius(Vector3 n) { return hx * Math.Abs(Vector3.Dot(ax, n)) + hz * Math.Abs(Vector3.Dot(az, n)); }
		}

		/// <summary>Separating axes: false when further apart than margin, else the shallowest axis (pointing from b to a) and its depth.</summary>
		static bool Overlap(Box a, Box b, float margin, out Vector3 normal, out float depth)
		{
			normal = Vector3.up; depth = Math.Min(a.ymax, b.ymax) - Math.Max(a.ymin, b.ymin);
			if (depth + margin <= 0) return false;
			if (a.c.y < b.c.y) normal = -Vector3.up;
			Vector3 d = a.c - b.c;
			foreach (Vector3 n in new[] { a.ax, a.az, b.ax, b.az })
			{
				float dist = Vector3.Dot(d, n);
				float pen = a.Radius(n) + b.Radius(n) - Math.Abs(dist);
				if (pen + margin <= 0) return false;
				if (pen < depth) { depth = pen; normal = dist >= 0 ? n : -n; }
			}
			return true;
		}

		static List<Collider> Colliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in Engine.SceneObjects())
				if (go.active)
					foreach (Component c in go.components)
						if (c is Collider && ((Collider)c).enabled && !c.destroyed) list.Add((Collider)c);
			return list;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
		}

		/// <summary>
		/// Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter come out of a step here; Unity
		/// also sends OnTriggerStay, OnCollisionStay and OnCollisionExit.
		/// </summary>
		internal static void Step(float dt)
		{
			foreach (GameObject go in Engine.SceneObjects())
				if (go.active)
				{
					Rigidbody rb = go.GetComponent<Rigidbody>();
					if (rb != null) rb.Integrate(dt);
				}
			List<Box> moving = new List<Box>(), still = new List<Box>();
			foreach (Collider c in Colliders())
			{
				Box b = new Box(c);
				(b.body == null ? still : moving).Add(b);
			}
			// Still colliders are looked up along the axis they spread most on (the road's way); the few
			// very long ones (the ground) meet every body.
			int axis = still.Count > 0 && still.Max(b => b.c.x) - still.Min(b => b.c.x) < still.Max(b => b.c.z) - still.Min(b => b.c.z) ? 2 : 0;
			List<Box> wide = still.Where(b => b.aabb.size[axis] > 500f).ToList();
			still.RemoveAll(b => b.aabb.size[axis] > 500f);
			still.Sort((p, q) => p.aabb.min[axis].CompareTo(q.aabb.min[axis]));
			float widest = still.Count == 0 ? 0 : still.Max(b => b.aabb.size[axis]);
			float[] starts = still.Select(b => b.aabb.min[axis]).ToArray();
			HashSet<long> nowTriggers = new HashSet<long>(), nowContacts = new HashSet<long>();
			List<KeyValuePair<Collider[], Collision[]>> entered = new List<KeyValuePair<Collider[], Collision[]>>();
			List<Collider[]> triggerEnter = new List<Collider[]>();
			List<Box> others = new List<Box>();
			for (int i = 0; i < moving.Count; i++)
			{
				Box a = moving[i];
				others.Clear();
				for (int j = i + 1; j < moving.Count; j++) others.Add(moving[j]);
				others.AddRange(wide);
				int k = Array.BinarySearch(starts, a.aabb.min[axis] - widest);
				for (k = k < 0 ? ~k : k; k < still.Count && starts[k] <= a.aabb.max[axis]; k++) others.Add(still[k]);
				foreach (Box b in others)
				{
					if (a.body == b.body || !a.aabb.Intersects(b.aabb)) continue;
					long key = Key(a.collider, b.collider);
					Vector3 n;
					float depth;
					// A contact lasts while the boxes stay within a few centimetres (Unity's contact offset).
					if (ignored.Contains(key) || !Overlap(a, b, contacts.Contains(key) ? 0.05f : 0f, out n, out depth)) continue;
					pairColliders[key] = new[] { a.collider, b.collider };
					if (a.collider.isTrigger || b.collider.isTrigger)
					{
						nowTriggers.Add(key);
						if (!triggers.Contains(key)) triggerEnter.Add(new[] { a.collider, b.collider });
						continue;
					}
					if (depth <= 0) { nowContacts.Add(key); continue; }
					Collision[] info = Resolve(a, b, n, depth);
					if (info == null) continue;
					nowContacts.Add(key);
					if (!contacts.Contains(key)) entered.Add(new KeyValuePair<Collider[], Collision[]>(new[] { a.collider, b.collider }, info));
				}
			}
			List<long> ended = triggers.Where(k => !nowTriggers.Contains(k)).ToList();
			triggers = nowTriggers;
			contacts = nowContacts;
			foreach (Collider[] p in triggerEnter) { Send(p[0], "OnTriggerEnter", p[1]); Send(p[1], "OnTriggerEnter", p[0]); }
			foreach (long k in ended)
			{
				Collider[] p = pairColliders[k];
				pairColliders.Remove(k);
				if (p[0].destroyed || p[1].destroyed || !p[0].gameObject.active || !p[1].gameObject.active) continue;
				Send(p[0], "OnTriggerExit", p[1]); Send(p[1], "OnTriggerExit", p[0]);
			}
			foreach (KeyValuePair<Collider[], Collision[]> e in entered)
			{
				Send(e.Key[0], "OnCollisionEnter", e.Value[0]);
				Send(e.Key[1], "OnCollisionEnter", e.Value[1]);
			}
		}

		static void Send(Collider c, string message, object arg)
		{
			if (c.destroyed) return;
			Engine.Notify(c.gameObject, message, arg);
			Rigidbody rb = c.attachedRigidbody;
			if (rb != null && rb.gameObject != c.gameObject) Engine.Notify(rb.gameObject, message, arg);
		}

		/// <summary>Pushes two overlapping boxes apart along n (from b to a) and exchanges momentum.</summary>
		static Collision[] Resolve(Box a, Box b, Vector3 n, float depth)
		{
			Rigidbody ra = a.body, rb = b.body;
			float ia = ra == null || ra.isKinematic ? 0f : 1f / ra.mass;
			float ib = rb == null || rb.isKinematic ? 0f : 1f / rb.mass;
			if (ia + ib == 0f) return null;
			if (ia > 0) ra.position = ra.position + n * (depth * ia / (ia + ib));
			if (ib > 0) rb.position = rb.position - n * (depth * ib / (ia + ib));
			Vector3 va = ra == null ? Vector3.zero : ra.velocity, vb = rb == null ? Vector3.zero : rb.velocity;
			Vector3 rel = va - vb;
			float vn = Vector3.Dot(rel, n);
			// Only the velocity along n changes, with a fixed restitution of 0.1 and no friction,
			// whereas Unity combines the colliders' physic materials, whose default has no bounce
			// and some friction.
			float j = vn < 0 ? -(1f + Restitution) * vn / (ia + ib) : 0f;
			if (ia > 0) ra.velocity = va + n * (j * ia);
			if (ib > 0) rb.velocity = vb - n * (j * ib);
			Vector3 point = a.c - n * (n.y != 0 ? (a.ymax - a.ymin) * 0.5f : a.Radius(n));
			return new[]
			{
				new Collision { relativeVelocity = rel, rigidbody = rb, collider = b.collider, impactForceSum = n * (j * ia),
					contacts = new[] { new ContactPoint { point = point, normal = n } } },
				new Collision { relativeVelocity = -rel, rigidbody = ra, collider = a.collider, impactForceSum = -n * (j * ib),
					contacts = new[] { new ContactPoint { point = point, normal = -n } } }
			};
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			bool found = false;
			foreach (Collider c in Colliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Box box = new Box(c);
				// In the box's frame: x along ax, y up, z along az.
				Vector3 o = origin - box.c;
				Vector3 lo = new Vector3(Vector3.Dot(o, box.ax), o.y, Vector3.Dot(o, box.az));
				Vector3 ld = new Vector3(Vector3.Dot(dir, box.ax), dir.y, Vector3.Dot(dir, box.az));
				Vector3 half = new Vector3(box.hx, (box.ymax - box.ymin) * 0.5f, box.hz);
				float tmin = 0f, tmax = distance, sign = 0f;
				int hitAxis = -1;
				bool miss = false;
				for (int k = 0; k < 3 && !miss; k++)
				{
					if (Math.Abs(ld[k]) < 1e-8f)
					{
						if (Math.Abs(lo[k]) > half[k]) miss = true;
						continue;
					}
					float t1 = (-half[k] - lo[k]) / ld[k], t2 = (half[k] - lo[k]) / ld[k];
					float s = -1f;
					if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
					if (t1 > tmin) { tmin = t1; hitAxis = k; sign = s; }
					if (t2 < tmax) tmax = t2;
					if (tmin > tmax) miss = true;
				}
				if (miss || (found && tmin >= hitInfo.distance)) continue;
				// An origin inside a box gives a hit at distance 0 with a normal of -dir, because
				// tmin stays 0 and hitAxis stays -1; Unity's Raycast does not report colliders
				// that contain the origin.
				Vector3 normal = hitAxis == 0 ? box.ax * sign : hitAxis == 2 ? box.az * sign : hitAxis == 1 ? Vector3.up * sign : -dir;
				hitInfo = new RaycastHit { point = origin + dir * tmin, normal = normal, distance = tmin, collider = c };
				found = true;
			}
			return found;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			return Raycast(origin, direction, out hitInfo, distance, ~(1 << 2));
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return Colliders().Where(c =>
			{
				Box b = new Box(c);
				Vector3 d = position - b.c;
				float x = Mathf.Clamp(Vector3.Dot(d, b.ax), -b.hx, b.hx), z = Mathf.Clamp(Vector3.Dot(d, b.az), -b.hz, b.hz);
				Vector3 p = b.c + b.ax * x + b.az * z;
				p.y = Mathf.Clamp(position.y, b.ymin, b.ymax);
				return (p - position).sqrMagnitude <= radius * radius;
			}).ToArray();
		}
	}
}
