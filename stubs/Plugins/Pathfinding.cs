// Stand-in for the A* Pathfinding Project (namespace Pathfinding): AstarPath.Scan takes in the colliders on the "wall"
// layer as the physics pushes them (turned boxes, a sphere round); Seeker.StartPath searches a grid of 2-unit cells on the plane of the start (A*, at most 20000 cells
// taken), a cell blocked where a wall's shape grown by a unit's half width covers it (an end inside a wall is taken to
// the nearest open cell), and the path is ready at once.
// Pathfinding.Ionic.Zip is only named in a using line.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public bool error;
		internal bool done;
		public bool IsDone() { return done; }
		public override string ToString() { return "Path (" + vectorPath.Count + " points" + (error ? ", error)" : ")"); }
	}

	public class Seeker : MonoBehaviour
	{
		const float cell = 2f, grow = 1f;	// grow: about a unit's half width
		const int nodeLimit = 20000;

		// the route from start to end through open cells: the start, the cells where it turns, the end; error where
		// none is found within the limit. Boxes holding the start (a unit's own wall) don't block; an end inside a wall
		// is taken to the open cell nearest to it, ring by ring round its cell, as a grid has no node there.
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			Path p = new Path();
			var walls = AstarPath.Walls().FindAll(w => !w.Covers(start, 0f));
			(int, int) goal = (Mathf.RoundToInt((end.x - start.x) / cell), Mathf.RoundToInt((end.z - start.z) / cell));
			Vector3 Point((int x, int z) c) => new Vector3(start.x + c.x * cell, start.y, start.z + c.z * cell);
			var blocked = new Dictionary<(int, int), bool>();
			bool Blocked((int, int) c) => c != (0, 0) && (blocked.TryGetValue(c, out bool b) ? b : blocked[c] = walls.Exists(w => w.Covers(Point(c), grow)));
			Vector3 last = end;
			if (Blocked(goal)) {
				var near = goal;
				float best = float.MaxValue;
				for (int r = 1; r <= 50 && best == float.MaxValue; r++)
					for (int dx = -r; dx <= r; dx++)
						for (int dz = -r; dz <= r; dz += System.Math.Abs(dx) == r ? 1 : 2 * r) {
							var c = (goal.Item1 + dx, goal.Item2 + dz);
							Vector3 d = Point(c) - end;
							if (d.x * d.x + d.z * d.z < best && !Blocked(c)) { best = d.x * d.x + d.z * d.z; near = c; }
						}
				goal = near;
				last = Point(near);
			}
			float H((int x, int z) c) { int dx = System.Math.Abs(goal.Item1 - c.x), dz = System.Math.Abs(goal.Item2 - c.z); return System.Math.Max(dx, dz) + 0.414f * System.Math.Min(dx, dz); }

			var open = new PriorityQueue<(int, int), float>();
			var cost = new Dictionary<(int, int), float> { [(0, 0)] = 0f };
			var from = new Dictionary<(int, int), (int, int)>();
			var closed = new HashSet<(int, int)>();
			open.Enqueue((0, 0), H((0, 0)));
			while (!Blocked(goal) && open.TryDequeue(out var c, out _) && closed.Count < nodeLimit) {
				if (c == goal) break;
				if (!closed.Add(c)) continue;
				for (int dx = -1; dx <= 1; dx++)
					for (int dz = -1; dz <= 1; dz++) {
						var n = (c.Item1 + dx, c.Item2 + dz);
						// no corner cut between two cells of which one is blocked
						if (n == c || Blocked(n) || (dx != 0 && dz != 0 && (Blocked((c.Item1 + dx, c.Item2)) || Blocked((c.Item1, c.Item2 + dz))))) continue;
						float g = cost[c] + (dx != 0 && dz != 0 ? 1.414f : 1f);
						if (cost.TryGetValue(n, out float was) && was <= g) continue;
						cost[n] = g;
						from[n] = c;
						open.Enqueue(n, g + H(n));
					}
			}
			if (from.ContainsKey(goal) || goal == (0, 0)) {
				var cells = new List<(int x, int z)> { goal };
				while (cells[0] != (0, 0)) cells.Insert(0, from[cells[0]]);
				p.vectorPath.Add(start);
				for (int i = 1; i < cells.Count - 1; i++)
					if (cells[i].x - cells[i - 1].x != cells[i + 1].x - cells[i].x || cells[i].z - cells[i - 1].z != cells[i + 1].z - cells[i].z) p.vectorPath.Add(Point(cells[i]));
				p.vectorPath.Add(last);
			}
			else p.error = true;
			p.done = true;
			if (callback != null) callback(p);
			return p;
		}
	}
}

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;
	static List<WallBox> walls;
	void Awake() { active = this; }

	public void Scan() { walls = null; Walls(); }

	// the wall colliders as the physics pushes them (turned boxes, a sphere round), as the last scan found them
	internal static List<WallBox> Walls()
	{
		if (walls != null) return walls;
		walls = new List<WallBox>();
		foreach (Collider c in Physics.OverlapSphere(Vector3.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("wall"))) {
			var (center, axes, extents) = Physics.Box(c);
			walls.Add(new WallBox { center = center, axes = axes, extents = extents, round = c is SphereCollider });
		}
		return walls;
	}

	internal class WallBox
	{
		public Vector3 center, extents;
		public Vector3[] axes;
		public bool round;	// a sphere: extents are its radius

		public bool Covers(Vector3 p, float grow)
		{
			Vector3 d = p - center;
			if (round) return d.magnitude <= extents.x + grow;
			return Mathf.Abs(Vector3.Dot(d, axes[0])) <= extents.x + grow && Mathf.Abs(Vector3.Dot(d, axes[1])) <= extents.y + grow && Mathf.Abs(Vector3.Dot(d, axes[2])) <= extents.z + grow;
		}
	}
}

namespace Pathfinding.Ionic.Zip
{
	internal class NamespaceHolder { }
}
