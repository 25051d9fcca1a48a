// Stand-in for the engine's Physics (UnityEngine): the fixed physics step (bodies, joints, trigger and collision messages, touching solid pairs pushed apart, a sphere as round; pairs found by sweep and prune along x), ray and sphere queries on collider bounds, RaycastHit, Collision, ContactPoint.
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

	// one fixed step, after the scripts' FixedUpdate: move bodies, hold jointed bodies, tell touching pairs, then push touching solid pairs apart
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

		var bodies = cols.ConvertAll(c => c.body);
		var boxes = cols.ConvertAll(c => c.bounds);
		var now = new Dictionary<(Collider, Collider), bool>();
		foreach (var (i, k) in Overlaps(boxes, bodies)) {
			Rigidbody ra = bodies[i], rb = bodies[k];
			if (ra is null || !ra.detectCollisions || ReferenceEquals(ra, rb) || (!(rb is null) && (k < i || !rb.detectCollisions))) continue;
			Collider a = cols[i], b = cols[k];
			bool trigger = a.isTrigger || b.isTrigger;
			// collisions need a body moved by the simulation; triggers need any body
			if (!trigger && ra.isKinematic && (rb is null || rb.isKinematic)) continue;
			if (!Meet(a.gameObject.layer, b.gameObject.layer) || !boxes[i].Intersects(boxes[k]) || ignored.Contains((a, b))) continue;
			var key = touching.ContainsKey((b, a)) ? (b, a) : (a, b);
			now[key] = trigger;
		}
		var was = touching;
		touching = now;
		foreach (var p in now) {
			string phase = was.TryGetValue(p.Key, out bool t) && t == p.Value ? "Stay" : "Enter";
			Tell(p.Key.Item1, p.Key.Item2, p.Value, phase);
		}
		foreach (var p in was)
			if (p.Value && !now.ContainsKey(p.Key) && p.Key.Item1.Live && p.Key.Item2.Live) Tell(p.Key.Item1, p.Key.Item2, true, "Exit");
		foreach (var p in now) if (!p.Value && !ignored.Contains(p.Key)) Separate(p.Key.Item1, p.Key.Item2);
	}

	// the ordered pairs (i, k) of boxes, one of them on a body, whose spans along x overlap, in order of i then k: the
	// boxes sorted by their lower x, each compared only with those that start before it ends (sweep and prune)
	static List<(int, int)> Overlaps(List<Bounds> boxes, List<Rigidbody> bodies)
	{
		int n = boxes.Count;
		var order = new int[n];
		var lo = new float[n];
		for (int i = 0; i < n; i++) { order[i] = i; lo[i] = boxes[i].min.x; }
		System.Array.Sort(lo, order);
		var pairs = new List<(int, int)>();
		for (int p = 0; p < n; p++) {
			int i = order[p];
			float hi = boxes[i].max.x;
			for (int q = p + 1; q < n && lo[q] <= hi; q++) {
				int k = order[q];
				if (bodies[i] is null && bodies[k] is null) continue;
				pairs.Add((i, k));
				pairs.Add((k, i));
			}
		}
		pairs.Sort();
		return pairs;
	}

	// a solid pair moved out of each other along the shallowest face of their turned boxes (a sphere round, where its
	// centre is outside the other), the push split by mass
	// (kinematic bodies and static colliders don't move), and the velocity into each other taken away, reflected by
	// the average bounciness
	static void Separate(Collider a, Collider b)
	{
		if (!a.Live || !b.Live) return;
		Rigidbody ra = Moved(a), rb = Moved(b);
		float ia = ra is null ? 0f : 1f / (ra.mass > 0f ? ra.mass : 1f), ib = rb is null ? 0f : 1f / (rb.mass > 0f ? rb.mass : 1f);
		if (ia + ib == 0f) return;
		var (ca, xa, ea) = Box(a);
		var (cb, xb, eb) = Box(b);
		Vector3 d = ca - cb, n = Vector3.zero;	// n from b to a
		float depth = float.MaxValue;
		foreach (var u in new[] { xa[0], xa[1], xa[2], xb[0], xb[1], xb[2] }) {
			float o = Reach(xa, ea, u) + Reach(xb, eb, u) - Mathf.Abs(Vector3.Dot(d, u));
			if (o < depth) { depth = o; n = Vector3.Dot(d, u) >= 0f ? u : -u; }
		}
		// a sphere meets the other shape where its round surface does: along the line from the other's nearest point
		// (a box's, or a sphere's centre) to its centre, by the radii less that distance
		float sa = a is SphereCollider ? ea.x : 0f, sb = b is SphereCollider ? eb.x : 0f;
		if (sa + sb > 0f) {
			Vector3 pa = sa > 0f ? ca : Nearest(cb, ca, xa, ea), pb = sb > 0f ? cb : Nearest(pa, cb, xb, eb);
			float dist = (pa - pb).magnitude;
			if (dist > 0f) { n = (pa - pb) / dist; depth = sa + sb - dist; }
		}
		if (depth <= 0f) return;
		float vn = Vector3.Dot((ra is null ? Vector3.zero : ra.velocity) - (rb is null ? Vector3.zero : rb.velocity), n);
		float j = vn < 0f ? -(1f + (a.material.bounciness + b.material.bounciness) * 0.5f) * vn / (ia + ib) : 0f;
		if (!(ra is null)) { ra.position += ra.Free(n * (depth * ia / (ia + ib))); ra.velocity += ra.Free(n * (j * ia)); }
		if (!(rb is null)) { rb.position -= rb.Free(n * (depth * ib / (ia + ib))); rb.velocity -= rb.Free(n * (j * ib)); }
	}

	// the collider as a box turned with its object: centre, axes, half sizes (a sphere as its world box, half sizes its radius)
	internal static (Vector3, Vector3[], Vector3) Box(Collider c)
	{
		var t = c.transform;
		if (c is SphereCollider) return (c.bounds.center, new[] { Vector3.right, Vector3.up, Vector3.forward }, c.bounds.extents);
		Bounds l = c.Local;
		Vector3 s = t.lossyScale;
		return (t.TransformPoint(l.center), new[] { t.rotation * Vector3.right, t.rotation * Vector3.up, t.rotation * Vector3.forward },
			Vector3.Scale(l.extents, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
	}

	// the point of the box (centre c, axes x, half sizes e) nearest to p
	static Vector3 Nearest(Vector3 p, Vector3 c, Vector3[] x, Vector3 e)
	{
		Vector3 d = p - c;
		return c + x[0] * Mathf.Clamp(Vector3.Dot(d, x[0]), -e.x, e.x) + x[1] * Mathf.Clamp(Vector3.Dot(d, x[1]), -e.y, e.y) + x[2] * Mathf.Clamp(Vector3.Dot(d, x[2]), -e.z, e.z);
	}

	// half the box's length along the axis u
	static float Reach(Vector3[] x, Vector3 e, Vector3 u) =>
		Mathf.Abs(e.x * Vector3.Dot(x[0], u)) + Mathf.Abs(e.y * Vector3.Dot(x[1], u)) + Mathf.Abs(e.z * Vector3.Dot(x[2], u));

	// the body the simulation moves this collider with, if any
	static Rigidbody Moved(Collider c) { var rb = c.body; return rb is null || rb.isKinematic ? null : rb; }

	// the project's layer settings are not shipped; as the code uses them: units pass through units (one that stops
	// others carries a wall, UnitWall), and a unit's debris capsule (layer only_debris) meets debris only
	static readonly int unit = LayerMask.NameToLayer("unit"), onlyDebris = LayerMask.NameToLayer("only_debris"), debris = LayerMask.NameToLayer("debris");
	static bool Meet(int la, int lb) => (la != unit || lb != unit) && (la != onlyDebris || lb == debris) && (lb != onlyDebris || la == debris);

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
