using UnityEngine;

/// <summary>
/// The flat world the top-down camera looks at: play happens at height baseY. passive is the first one made
/// (MasterCamera puts one on its main camera).
/// </summary>
public class FlatCamera : MonoBehaviour
{
	public static FlatCamera passive;
	public float baseY = 10f;

	void Awake()
	{
		if (passive == null) { passive = this; }
	}

	public float GetBaseY()
	{
		return baseY;
	}
}
