using UnityEngine;

/// <summary>
/// Shows the icon of the utility named utilLabel on this object, e.g. over a vendor.
/// </summary>
public class UtilIcon : MonoBehaviour {

	public string utilLabel = string.Empty;
	public GameObject iconOb;

	private void Start () {
		GameObject fab = MasterUtils.GetUtilFab( utilLabel );
		if ( fab == null || fab.GetComponent<Utility>() == null )
			return;
		iconOb = fab.GetComponent<Utility>().GetIcon();
		if ( iconOb != null )
			iconOb.Localize( gameObject );
	}
}
