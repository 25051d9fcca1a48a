// Stand-in for the engine's Component (UnityEngine): a part attached to a GameObject.
using System;

namespace UnityEngine;

public class Component : Object
{
	[NonSerialized] internal GameObject _go;

	public GameObject gameObject => _go;
	public Transform transform => _go.transform;

	public T GetComponent<T>() => _go.GetComponent<T>();
	public Component GetComponent(Type type) => _go.GetComponent(type);
	public Component GetComponent(string type) => _go.GetComponent(type);
	public T[] GetComponents<T>() => _go.GetComponents<T>();
	public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>(false);
	public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
	public void SendMessage(string methodName, object value) => _go.SendMessage(methodName, value);

	// Destroy's last step for this component (MonoBehaviour sends OnDestroy first).
	internal virtual void Gone() => destroyed = true;
}
