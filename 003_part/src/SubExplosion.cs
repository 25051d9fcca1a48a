/*
 * Holds a colour built from a vector's xyz, with alpha fixed at 0.9.
 */
using UnityEngine;

public class SubExplosion : MonoBehaviour
{
	public Color animColor;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void SetAnimColor(Vector3 incVec)
	{
		animColor = new Color(incVec.x, incVec.y, incVec.z, 0.9f);
	}
}
