// Stand-in for the engine's Physics (UnityEngine): the fixed physics step (bodies, joints, trigger and collision messages), ray and sphere queries on collider bounds, RaycastHit, Collision, ContactPoint.
using System.Collections.Generic;

namespace UnityEngine;

public struct RaycastHit
{
	public Vector3 point { get; set; }
	public float distance { get; set; }
	public Collider collider { get; internal set; }
	public Transform transform => collider is null ? null : collider.body?.transform ?? collider.transform;
}

public struct ContactPoint
{
	public Vector3 point { get; internal set; }
	public Vector3 normal { get; internal set; }
}

// what one side of a touching pair is told about the other
public class Collision
{
	internal Rigidbody body;
	public Collider collider { get; internal set; }
	public ContactPoint[] contacts { get; internal set; }
	public Component other => body is null ? (Component)collider : body;
	public GameObject gameObject => other.gameObject;
	public Transform transform => other.transform;
}

public static class Physics
{
	const int DefaultRaycastLayers = ~(1 << 2);
	public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

	static bool hooked;
	static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
	static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();	// pair -> is trigger

	internal static void Hook() { if (!hooked) { hooked = true; EngineLoop.AfterFixedUpdate += Step; } }

	public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
	public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
	{
		if (!collider1 || !collider2) return;
		if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); touching.Remove((collider1, collider2)); touching.Remove((collider2, collider1)); }
		else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
	}

	static List<Collider> Colliders(int layerMask) =>
		GameObject.AllComponents<Collider>(true).FindAll(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

	public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
		Colliders(layerMask).FindAll(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

	// ray against the collider's bounds; a ray starting inside misses, as in the engine
	internal static bool Cast(Collider c, Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
	{
		Bounds b = c.bounds;
		var ray = new Ray(origin, direction);
		if (ray.direction == Vector3.zero || b.Contains(origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) return false;
		hit = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c };
		return true;
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers);
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
	{
		var all = RaycastAll(origin, direction, maxDistance, layerMask);
		hitInfo = all.Length > 0 ? all[0] : default;
		return all.Length > 0;
	}

	public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers);
	public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
	{
		var hits = new List<RaycastHit>();
		var h = new RaycastHit();
		foreach (var c in Colliders(layerMask)) if (Cast(c, origin, direction, maxDistance, ref h)) hits.Add(h);
		hits.Sort((a, b) => a.distance.CompareTo(b.distance));
		return hits.ToArray();
	}

	// one fixed step, after the scripts' FixedUpdate: move bodies, hold jointed bodies, then tell touching pairs
	static void Step()
	{
		float dt = Time.fixedDeltaTime;
		var cols = new List<Collider>();
		var joints = new List<Joint>();
		foreach (var g in GameObject.all.ToArray()) {
			if (g.destroyed || !g.activeInHierarchy) continue;
			foreach (var c in g.components.ToArray())
				if (c is Rigidbody rb) rb.Step(dt);
				else if (c is Collider col && col.enabled) cols.Add(col);
				else if (c is Joint j) joints.Add(j);
		}
		var held = new HashSet<Joint>();
		foreach (var j in joints) j.Hold(held);
		ignored.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);

		int n = cols.Count;
		var bodies = cols.ConvertAll(c => c.body);
		var boxes = cols.ConvertAll(c => c.bounds);
		var now = new Dictionary<(Collider, Collider), bool>();
		for (int i = 0; i < n; i++) {
			Rigidbody ra = bodies[i];
			if (ra is null || !ra.detectCollisions) continue;
			for (int k = 0; k < n; k++) {
				Rigidbody rb = bodies[k];
				if (k == i || ReferenceEquals(ra, rb) || (!(rb is null) && (k < i || !rb.detectCollisions))) continue;
				Collider a = cols[i], b = cols[k];
				bool trigger = a.isTrigger || b.isTrigger;
				// collisions need a body moved by the simulation; triggers need any body
				if (!trigger && ra.isKinematic && (rb is null || rb.isKinematic)) continue;
				if (!boxes[i].Intersects(boxes[k]) || ignored.Contains((a, b))) continue;
				var key = touching.ContainsKey((b, a)) ? (b, a) : (a, b);
				now[key] = trigger;
			}
		}
		var was = touching;
		touching = now;
		foreach (var p in now) {
			string phase = was.TryGetValue(p.Key, out bool t) && t == p.Value ? "Stay" : "Enter";
			Tell(p.Key.Item1, p.Key.Item2, p.Value, phase);
		}
		foreach (var p in was)
			if (p.Value && !now.ContainsKey(p.Key) && p.Key.Item1.Live && p.Key.Item2.Live) Tell(p.Key.Item1, p.Key.Item2, true, "Exit");
	}

	static void Tell(Collider a, Collider b, bool trigger, string phase)
	{
		if (trigger) { Send(a, "OnTrigger" + phase, b); Send(b, "OnTrigger" + phase, a); return; }
		Bounds ba = a.bounds, bb = b.bounds;
		Send(a, "OnCollision" + phase, Hit(ba, bb, b));
		Send(b, "OnCollision" + phase, Hit(bb, ba, a));
	}

	// the contact seen from the box 'self': centre of the overlap, normal along the shallowest axis pointing from the other box to self
	static Collision Hit(Bounds self, Bounds other, Collider otherCollider)
	{
		Vector3 lo = Vector3.Max(self.min, other.min), hi = Vector3.Min(self.max, other.max), normal = Vector3.zero;
		int axis = 0;
		for (int i = 1; i < 3; i++) if (hi[i] - lo[i] < hi[axis] - lo[axis]) axis = i;
		normal[axis] = self.center[axis] >= other.center[axis] ? 1f : -1f;
		return new Collision { collider = otherCollider, body = otherCollider.body, contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = normal } } };
	}

	// to the collider's object and its rigid body's object
	static void Send(Collider c, string message, object arg)
	{
		if (c.destroyed) return;
		GameObject g = c.gameObject, bg = c.body?.gameObject;
		g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		if (!(bg is null) && bg != g && !bg.destroyed) bg.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}
}
