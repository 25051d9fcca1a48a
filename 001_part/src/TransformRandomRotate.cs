/*
 * Has empty Start and FixedUpdate, so attaching it changes nothing.
 */
using UnityEngine;

[System.Serializable]
public class TransformRandomRotate : MonoBehaviour
{

	void Start ()
	{
	}
	
	void FixedUpdate ()
	{
	}
	
}
