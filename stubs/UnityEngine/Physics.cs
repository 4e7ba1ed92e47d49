// Stand-in for Unity's physics (engine not rebuilt), plain: a Rigidbody moves by its velocity each fixed step;
// sphere and box colliders (boxes axis-aligned, scale applied plainly) that overlap, one of them a trigger,
// raise OnTriggerEnter/Stay/Exit on both objects; OverlapSphere and SphereCastAll test the same shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static readonly Dictionary<string, int> named = new Dictionary<string, int>();
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };

		// The project's own layers are numbered from 8 in the order they are first asked for.
		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(builtIn, layerName);
			if (i >= 0 && layerName != "") return i;
			// Unity returns -1 for a name that is no layer; here an unknown name gets a new number
			// from 8, counting up as new names are asked for.
			if (!named.TryGetValue(layerName, out i)) named[layerName] = i = 8 + named.Count;
			return i;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
		/// <summary>
		/// This moves the transform at once; Unity's Rigidbody.MovePosition takes effect in the
		/// next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) => transform.position = position;
		/// <summary>
		/// This does nothing, because bodies here never sleep.
		/// </summary>
		public void WakeUp() { }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		internal virtual Vector3 Center => transform.position;
		internal virtual Vector3 HalfSize => Vector3.zero;
		internal virtual float Radius => -1f;   // a sphere's radius, or -1 for a box

		public Bounds bounds
		{
			get
			{
				float r = Radius;
				return new Bounds(Center, r >= 0 ? Vector3.one * (2 * r) : HalfSize * 2);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }
		internal override Vector3 Center => transform.TransformPoint(center);
		internal override float Radius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
		internal override Vector3 Center => transform.TransformPoint(center);
		/// <summary>
		/// Rotation is ignored and the half-size follows only scale, so a rotated box stays
		/// axis-aligned, unlike Unity's oriented BoxCollider.
		/// </summary>
		internal override Vector3 HalfSize
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
			}
		}
	}

	public static class Physics
	{
		internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

		static List<Collider> Colliders(int layerMask)
		{
			var list = new List<Collider>();
			foreach (GameObject go in UnityHost.objects)
				if (go.Live && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
					foreach (Component c in go.components)
						if (c is Collider col && col.enabled && !col.destroyed) list.Add(col);
			return list;
		}

		// Distance from a point to a collider's surface (0 inside).
		static float Distance(Collider c, Vector3 p)
		{
			float r = c.Radius;
			if (r >= 0) return Math.Max(0f, (p - c.Center).magnitude - r);
			return (p - c.ClosestPointOnBounds(p)).magnitude;
		}

		static bool Overlap(Collider a, Collider b)
		{
			if (a.Radius >= 0) return Distance(b, a.Center) <= a.Radius;
			if (b.Radius >= 0) return Distance(a, b.Center) <= b.Radius;
			Vector3 d = a.Center - b.Center, s = a.HalfSize + b.HalfSize;
			return Math.Abs(d.x) <= s.x && Math.Abs(d.y) <= s.y && Math.Abs(d.z) <= s.z;
		}

		internal static void Step()
		{
			// Only velocity moves a body, with no gravity, drag or collision response, all of
			// which Unity's Rigidbody applies.
			foreach (GameObject go in UnityHost.objects.ToArray())
				if (go.Live && go.activeInHierarchy && go.GetComponent<Rigidbody>() is Rigidbody body && !body.isKinematic)
					go.transform.position += body.velocity * Time.fixedDeltaTime;

			List<Collider> all = Colliders(-1);
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					// Unity raises trigger messages only when one of the pair has a Rigidbody;
					// here any two overlapping colliders on different objects count if either is a
					// trigger.
					if (a.go == b.go || !(a.isTrigger || b.isTrigger) || !Overlap(a, b)) continue;
					var pair = contacts.Contains((b, a)) ? (b, a) : (a, b);
					now.Add(pair);
					Raise(contacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", pair.Item1, pair.Item2);
				}
			foreach (var pair in contacts)
				if (!now.Contains(pair) && all.Contains(pair.Item1) && all.Contains(pair.Item2))
					Raise("OnTriggerExit", pair.Item1, pair.Item2);
			contacts.Clear();
			contacts.UnionWith(now);
		}

		static void Raise(string message, Collider a, Collider b)
		{
			UnityHost.SendMessage(a.go, message, b);
			UnityHost.SendMessage(b.go, message, a);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
			=> Colliders(-1).FindAll(c => Distance(c, position) <= radius).ToArray();

		// Every collider the sphere touches as it moves from origin along direction up to maxDistance
		// (a box is taken grown by the radius on each side).
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask = -1)
		{
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			foreach (Collider c in Colliders(layerMask))
			{
				float t = Cast(c, origin, dir, radius, maxDistance);
				if (t < 0) continue;
				hits.Add(new RaycastHit { collider = c, distance = t, point = t == 0 ? Vector3.zero : c.ClosestPointOnBounds(origin + dir * t) });
			}
			return hits.ToArray();
		}

		// The distance along the ray at which the moving sphere first touches c, or -1.
		static float Cast(Collider c, Vector3 o, Vector3 dir, float radius, float max)
		{
			if (c.Radius >= 0)
			{
				Vector3 oc = o - c.Center;
				float r = c.Radius + radius, b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r;
				if (q <= 0) return 0;
				float disc = b * b - q;
				if (disc < 0) return -1;
				float t = -b - (float)Math.Sqrt(disc);
				return t >= 0 && t <= max ? t : -1;
			}
			Vector3 min = c.Center - c.HalfSize, mx = c.Center + c.HalfSize;
			float tmin = 0, tmax = max;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? dir.x : i == 1 ? dir.y : dir.z;
				float lo = (i == 0 ? min.x : i == 1 ? min.y : min.z) - radius, hi = (i == 0 ? mx.x : i == 1 ? mx.y : mx.z) + radius;
				if (Math.Abs(di) < 1E-06f) { if (oi < lo || oi > hi) return -1; continue; }
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
				if (tmin > tmax) return -1;
			}
			return tmin;
		}
	}
}
