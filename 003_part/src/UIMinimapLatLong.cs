/*
 * Shows the viewer's position divided by ten, rounded to whole X,Z values on the label and to one
 * decimal in the hover tooltip.
 */
using UnityEngine;

public class UIMinimapLatLong : MonoBehaviour
{
	public TextMesh textMesh;
	UITooltipHover tooltipHover;

	void Start()
	{
		textMesh	=	this.gameObject.GetComponent<TextMesh>();
		tooltipHover = this.gameObject.GetComponent<UITooltipHover>();
	}

	void Update()
	{
		// Refreshes only on every 23rd update tick, not every frame.
		if ( MasterTime.updates%23 == 0 )
		{
			Vector3 v	=	Viewer.GetPosition();

			string str = Mathf.Round(v.x/10f) + "," + Mathf.Round(v.z/10f);
			textMesh.text = "(" + str + ")";
			tooltipHover.text = "Coords X: "+string.Format("{0:0.#}",v.x / 10) +" Y: " + string.Format("{0:0.#}",v.z/10);
		}
	}
}
