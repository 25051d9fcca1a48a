/*
 * Rotates continuously about the local left axis at 24°/s and the local forward axis at 14°/s. It
 * copies the resulting x Euler angle into debugvar1.
 */
using UnityEngine;

[System.Serializable]
public class TransformSpinner : MonoBehaviour
{
	public float debugvar1 ;

	void Start ()
	{
	}
	
	void Update ()
	{
		transform.Rotate (Vector3.left, Time.deltaTime * 24, Space.Self);
		transform.Rotate (Vector3.forward, Time.deltaTime * 14, Space.Self);
		debugvar1 = transform.rotation.eulerAngles.x ;
	}
	
}
