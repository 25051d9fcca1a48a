using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Objects that every peer builds the same way, found by a shared label (e.g. "carrier_2", "otop_5"), since they
/// have no network view of their own. An object of a prefab registers itself under its label when it wakes.
/// </summary>
public class NetOb : MonoBehaviour
{
	public static Dictionary<string, GameObject> netObs = new Dictionary<string, GameObject>();

	public string label = string.Empty;

	void Awake()
	{
		if (label != string.Empty) { SetNetOb(label, gameObject); }
	}

	public static void SetNetOb(string inc_label, GameObject inc_ob)
	{
		netObs[inc_label] = inc_ob;
	}

	/// <summary>
	/// Null when nothing is registered under the label or the object is gone.
	/// </summary>
	public static GameObject GetNetOb(string inc_label)
	{
		GameObject ob;
		if (netObs.TryGetValue(inc_label, out ob) && ob != null) { return ob; }
		return null;
	}

	public static void DestroyNetOb(string inc_label)
	{
		GameObject ob = GetNetOb(inc_label);
		if (ob != null) { Destroy(ob); }
		netObs.Remove(inc_label);
	}
}
