// Stand-in for the engine's Vector4 (UnityEngine): 4D vector, converts to and from Vector3.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector4 : IEquatable<Vector4>
{
	public float x, y, z, w;

	public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

	public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
	public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);

	public bool Equals(Vector4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
	public override bool Equals(object o) => o is Vector4 v && Equals(v);
	/// <summary>
	/// Varies between runs here, unlike Unity's hash, which is fixed.
	/// </summary>
	public override int GetHashCode() => HashCode.Combine(x, y, z, w);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
}
