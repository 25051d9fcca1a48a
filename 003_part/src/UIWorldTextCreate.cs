using UnityEngine;
using System.Collections.Generic;

public partial class UIWorldText {
	public static float defaultLife = 6f;

	/// <summary>
	/// Shows text on the map: the rich text "rt" (what the console line made of a message) or else "t", centred on the
	/// world point "posvec" (a Vector3), lying flat under the top-down camera and scaled by "scale" (default 1). It goes
	/// after "life" seconds (default 6). Returns the text's object.
	/// </summary>
	public static GameObject Create(Dictionary<string, object> inc_params) {
		GameObject textOb = new GameObject("UIWorldText");
		UIWorldText worldText = textOb.AddComponent<UIWorldText>();
		worldText.textParams = inc_params;

		string text = string.Empty;
		if (inc_params.ContainsKey("rt") && inc_params["rt"] is string) {
			text = (string)inc_params["rt"];
		} else if (inc_params.ContainsKey("t") && inc_params["t"] is string) {
			text = (string)inc_params["t"];
		}
		Vector3 pos = Vector3.zero;
		if (inc_params.ContainsKey("posvec") && inc_params["posvec"] is Vector3) {
			pos = (Vector3)inc_params["posvec"];
		}
		float scale = 1f;
		if (inc_params.ContainsKey("scale")) {
			scale = MaterialHelper.ParseFloat(inc_params["scale"]);
		}
		float life = defaultLife;
		if (inc_params.ContainsKey("life")) {
			life = MaterialHelper.ParseFloat(inc_params["life"]);
		}

		textOb.transform.position = pos;
		textOb.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		textOb.transform.localScale = Vector3.one * scale / MasterUI.GetFontScaleFactor();
		textOb.AddComponent<MeshRenderer>().sharedMaterial = MasterUI.GetDefaultFontMaterial();
		TextMesh textMesh = textOb.AddComponent<TextMesh>();
		textMesh.font = MasterUI.GetDefaultFont();
		textMesh.fontSize = (int)(MasterUI.fontSize * MasterUI.GetFontScaleFactor());
		textMesh.richText = true;
		textMesh.anchor = TextAnchor.MiddleCenter;
		textMesh.alignment = TextAlignment.Center;
		textMesh.text = text;

		Destroy(textOb, life);
		return textOb;
	}
}
