// Stand-in for the engine's Bounds (UnityEngine): an axis-aligned box (center and extents).
namespace UnityEngine;

public struct Bounds
{
	public Vector3 center, extents;

	public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

	public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
	public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
	public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

	public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
	public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
	public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }

	public bool Contains(Vector3 p)
	{
		Vector3 lo = min, hi = max;
		return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
	}

	public bool Intersects(Bounds b)
	{
		Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
		return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
	}

	public Vector3 ClosestPoint(Vector3 p) => Vector3.Max(min, Vector3.Min(max, p));
	public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;

	// slab test; distance is 0 when the ray starts inside
	public bool IntersectRay(Ray ray, out float distance)
	{
		float tmin = 0f, tmax = float.MaxValue;
		Vector3 lo = min, hi = max, o = ray.origin, d = ray.direction;
		for (int i = 0; i < 3; i++)
		{
			if (Mathf.Abs(d[i]) < 1E-12f)
			{
				if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0f; return false; }
				continue;
			}
			float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
			if (t1 > t2) (t1, t2) = (t2, t1);
			tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
			if (tmin > tmax) { distance = 0f; return false; }
		}
		distance = tmin;
		return true;
	}

	public override string ToString() => $"Center: {center}, Extents: {extents}";
}
