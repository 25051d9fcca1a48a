// Stand-in for the engine's Transform (UnityEngine): hierarchy and local/world position, rotation, scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World = 0, Self = 1 }

public class Transform : Component, IEnumerable
{
	internal Vector3 lp, ls = Vector3.one;
	internal Quaternion lr = Quaternion.identity;
	internal Transform _parent;
	internal readonly List<Transform> children = new List<Transform>();

	public Vector3 localPosition { get => lp; set => lp = value; }
	public Quaternion localRotation { get => lr; set => lr = value.normalized; }	// an all-zero quaternion becomes identity
	public Vector3 localScale { get => ls; set => ls = value; }
	public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

	public Vector3 position {
		get => _parent is null ? lp : _parent.TransformPoint(lp);
		set => lp = _parent is null ? value : _parent.InverseTransformPoint(value);
	}
	public Quaternion rotation {
		get => _parent is null ? lr : _parent.rotation * lr;
		set => lr = _parent is null ? value.normalized : Quaternion.Inverse(_parent.rotation) * value.normalized;
	}
	public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
	/// <summary>
	/// Here the scales are multiplied axis by axis and the parents' rotations are ignored. Unity's
	/// lossyScale also takes rotation into account, so the two can differ under a rotated, unevenly
	/// scaled parent.
	/// </summary>
	public Vector3 lossyScale => _parent is null ? ls : Vector3.Scale(_parent.lossyScale, ls);
	public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

	// Setting the parent keeps the world position, rotation and scale.
	public Transform parent {
		get => _parent;
		set {
			if (ReferenceEquals(value, _parent)) return;
			Vector3 pos = position, sc = lossyScale; Quaternion rot = rotation;
			gameObject.ChangeActive(() => {
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
				position = pos; rotation = rot;
				ls = value is null ? sc : Div(sc, value.lossyScale);
			});
		}
	}

	public int childCount => children.Count;
	public Transform GetChild(int index) => children[index];
	public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

	public Transform Find(string name)
	{
		Transform t = this;
		foreach (var s in name.Split('/')) {
			t = t.children.Find(c => c.gameObject._name == s);
			if (t is null) return null;
		}
		return t;
	}

	public Vector3 TransformPoint(Vector3 p)
	{
		var v = lp + lr * Vector3.Scale(ls, p);
		return _parent is null ? v : _parent.TransformPoint(v);
	}
	public Vector3 InverseTransformPoint(Vector3 p)
	{
		if (!(_parent is null)) p = _parent.InverseTransformPoint(p);
		return Div(Quaternion.Inverse(lr) * (p - lp), ls);
	}
	public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
	public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);

	public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
	{
		var q = Quaternion.Euler(eulers);
		if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
	}
	public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
	public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
	{
		if (relativeTo == Space.Self) axis = TransformDirection(axis);
		rotation = Quaternion.AngleAxis(angle, axis) * rotation;
	}

	public void Translate(Vector3 translation, Space relativeTo = Space.Self)
	{
		position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
	}

	static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
}
