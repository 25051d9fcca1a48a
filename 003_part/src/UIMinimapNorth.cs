/*
 * Keeps the north marker on a circle around the minimap centre as the viewer's minimap yaw
 * changes.
 */
using UnityEngine;

public class UIMinimapNorth : MonoBehaviour
{
	public float minimapRadius 	=	4.6f;

	void Start()
	{

	}

	void Update()
	{
		// At yaw 0 the marker sits at the top; at yaw 90 it sits at the left.
		transform.localPosition	=	new Vector3
		(
		-Mathf.Sin(Viewer.GetYRotMinimap() * Mathf.Deg2Rad) * minimapRadius,
		+Mathf.Cos(Viewer.GetYRotMinimap() * Mathf.Deg2Rad) * minimapRadius,
		0
		);
	}
}
