// Stand-in for the A* Pathfinding Project (namespace Pathfinding): nothing is known of the map, so a path runs
// straight from start to end and is ready at once. Pathfinding.Ionic.Zip is only named in a using line.
// AstarPath keeps no graph, so its Scan has nothing to rebuild.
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
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			Path p = new Path();
			p.vectorPath.Add(start);
			p.vectorPath.Add(end);
			p.done = true;
			if (callback != null) callback(p);
			return p;
		}
	}
}

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;
	void Awake() { active = this; }
	public void Scan() { }
}

namespace Pathfinding.Ionic.Zip
{
	internal class NamespaceHolder { }
}
