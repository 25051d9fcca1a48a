// Stand-in for the engine's Plane (UnityEngine): a unit normal and a distance from the origin.
namespace UnityEngine;

public struct Plane
{
	public Vector3 normal;
	public float distance;

	public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

	public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;

	// distance along the ray to the plane; false when parallel or behind (enter is then negative or 0)
	public bool Raycast(Ray ray, out float enter)
	{
		float vd = Vector3.Dot(ray.direction, normal), nd = -Vector3.Dot(ray.origin, normal) - distance;
		if (Mathf.Approximately(vd, 0f)) { enter = 0f; return false; }
		enter = nd / vd;
		return enter > 0f;
	}
}
