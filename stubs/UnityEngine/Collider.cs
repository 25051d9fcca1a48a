// Stand-in for the engine's colliders (UnityEngine): Collider, Box/Sphere/Capsule/MeshCollider and PhysicMaterial; each shape is tested as its world bounds.
namespace UnityEngine;

public class PhysicMaterial : Object
{
	public float bounciness { get; set; }
}

public class Collider : Component
{
	static Collider() => Physics.Hook();

	public bool enabled { get; set; } = true;
	public bool isTrigger { get; set; }
	PhysicMaterial _material;
	public PhysicMaterial material { get => _material ??= new PhysicMaterial(); set => _material = value; }

	// the shape's box in local space
	internal virtual Bounds Local => new Bounds(Vector3.zero, Vector3.one);

	// world box holding the local box's corners
	public virtual Bounds bounds {
		get {
			Bounds l = Local;
			var t = transform;
			var b = new Bounds(t.TransformPoint(l.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(l.center + Vector3.Scale(l.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
			return b;
		}
	}

	// the rigid body the collider moves with: on its object or the nearest parent
	internal Rigidbody body {
		get {
			for (var t = transform; !(t is null); t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb) return rb; }
			return null;
		}
	}

	internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;

	public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
	{
		hitInfo = default;
		return Live && Physics.Cast(this, ray.origin, ray.direction, maxDistance, ref hitInfo);
	}
}

public class BoxCollider : Collider
{
	public Vector3 center { get; set; }
	public Vector3 size { get; set; } = Vector3.one;
	internal override Bounds Local => new Bounds(center, size);
}

public class SphereCollider : Collider
{
	public Vector3 center { get; set; }
	public float radius { get; set; } = 0.5f;
	public override Bounds bounds {
		get {
			Vector3 s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
		}
	}
}

public class CapsuleCollider : Collider
{
	public Vector3 center { get; set; }
	public float radius { get; set; } = 0.5f;
	public float height { get; set; } = 2f;
	public int direction { get; set; } = 1;	// 0 x, 1 y, 2 z
	internal override Bounds Local {
		get {
			Vector3 size = Vector3.one * (2f * radius);
			size[direction] = Mathf.Max(height, 2f * radius);
			return new Bounds(center, size);
		}
	}
}

// the mesh is not kept: a unit box
public class MeshCollider : Collider { }
