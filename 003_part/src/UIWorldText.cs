/*
 * Creates world-space text by packing the text under "t", the position under "posvec" and the
 * scale, which defaults to 1, under "scale", then passing them to the dictionary overload of
 * Create.
 */
using UnityEngine;

public partial class UIWorldText : UnityEngine.MonoBehaviour {
	public TextGenerator textGenerator;
	public System.Collections.Generic.Dictionary<string,object> textParams;
	public UIWorldText() {
	}
	
	public static UnityEngine.GameObject Create(string inc_rich_text, UnityEngine.Vector3 inc_pos, float inc_scale = 1.0f) {
		System.Collections.Generic.Dictionary<string,object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
		dictionary.Add( "t", inc_rich_text );
		dictionary.Add( "posvec", inc_pos );
		dictionary.Add( "scale", inc_scale );
		return UIWorldText.Create( dictionary );
	}
}
