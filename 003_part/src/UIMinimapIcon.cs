/*
 * Moves its object onto the "map" physics layer once, at Start.
 */
using UnityEngine;

public class UIMinimapIcon : MonoBehaviour
{
	void Start()
	{
		gameObject.layer = MasterGame.phys_layers["map"];
	}

	void Update()
	{
	}
}
