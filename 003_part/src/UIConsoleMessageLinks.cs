using UnityEngine;
using System.Collections.Generic;

public partial class UIConsoleMessage : ITextShown {

	// The text the message shows.
	public string shownText { get { return otext; } }

	/// <summary>
	/// Makes the linked stretches of the message live. Each of these parameters maps a start character (its index, as a
	/// string) to a dictionary: "p" a player {"id", "c" length} opens the player's menu, "unit" a unit {"id", "c"} opens
	/// the unit's menu, "util" a utility type {"u", "c"} opens its details, and in "tip" the entries that are
	/// dictionaries {"tip", "c"} show a tooltip; "utili" {"u", "t" team} puts the utility's icon on that character.
	/// A link is a box over its characters with a UITooltipHover. The objects are kept in linkObs and made anew each call.
	/// </summary>
	private void CreateLinks() {
		foreach (GameObject linkOb in linkObs) {
			if (linkOb != null) { Destroy(linkOb); }
		}
		linkObs.Clear();
		if (textOb == null || textGenerator == null || messageParams == null) { return; }
		foreach (string linkType in new string[] { "p", "unit", "util", "tip", "utili" }) {
			Dictionary<string, object> links = null;
			if (messageParams.ContainsKey(linkType)) {
				links = messageParams[linkType] as Dictionary<string, object>;
			}
			if (links == null) { continue; }
			foreach (KeyValuePair<string, object> pair in links) {
				Dictionary<string, object> link = pair.Value as Dictionary<string, object>;
				int start;
				if (link == null || !int.TryParse(pair.Key, out start)) { continue; }
				if (linkType == "utili") {
					CreateLinkIcon(start, link);
				} else {
					CreateLink(linkType, start, link);
				}
			}
		}
	}

	private void CreateLink(string inc_type, int inc_start, Dictionary<string, object> inc_link) {
		int length = inc_link.ContainsKey("c") ? MaterialHelper.ParseInt(inc_link["c"]) : 1;
		Vector3 min;
		Vector3 max;
		if (!GetCharBounds(inc_start, length, out min, out max)) { return; }
		int linkID = inc_link.ContainsKey("id") ? MaterialHelper.ParseInt(inc_link["id"]) : -1;
		int utilID = inc_link.ContainsKey("u") ? MaterialHelper.ParseInt(inc_link["u"]) : -1;

		GameObject linkOb = new GameObject(gameObject.name + "_link");
		linkOb.layer = gameObject.layer;
		linkOb.Localize(textOb);
		linkOb.transform.localPosition = (min + max) / 2f + new Vector3(0f, 0f, -0.5f);
		BoxCollider linkCollider = linkOb.AddComponent<BoxCollider>();
		linkCollider.isTrigger = true;
		linkCollider.size = new Vector3(max.x - min.x, max.y - min.y, 1f);
		UITooltipHover hover = linkOb.AddComponent<UITooltipHover>();
		hover.textAnchor = TextAnchor.LowerLeft;

		if (inc_type == "p") {
			SubPlayer player = MasterPlayers.GetPlayer(linkID);
			if (player != null) { hover.text = player.GetName(); }
			hover.callbackClick = delegate(object inc_ob) {
				SubPlayer clickedPlayer = MasterPlayers.GetPlayer(linkID);
				if (clickedPlayer != null) { clickedPlayer.OpenMenu(); }
			};
		} else if (inc_type == "unit") {
			Unit unit = MasterUnits.GetUnit(linkID);
			if (unit != null) { hover.text = unit.GetName(); }
			hover.callbackClick = delegate(object inc_ob) {
				Unit clickedUnit = MasterUnits.GetUnit(linkID);
				if (clickedUnit != null) { MenuUnit.Open(clickedUnit.gameObject); }
			};
		} else if (inc_type == "util") {
			if (MasterUtils.util_fabs.ContainsKey(utilID) && MasterUtils.util_fabs[utilID] != null) {
				Utility util = MasterUtils.util_fabs[utilID].GetComponent<Utility>();
				if (util != null) { hover.text = util.GetTitle(); }
			}
			hover.callbackClick = delegate(object inc_ob) {
				if (MasterUtils.util_fabs.ContainsKey(utilID)) { MenuUtil.Open(MasterUtils.util_fabs[utilID]); }
			};
		} else if (inc_link.ContainsKey("tip")) {
			hover.text = MaterialHelper.ParseString(inc_link["tip"]);
		}
		linkObs.Add(linkOb);
	}

	private void CreateLinkIcon(int inc_start, Dictionary<string, object> inc_link) {
		int utilID = inc_link.ContainsKey("u") ? MaterialHelper.ParseInt(inc_link["u"]) : -1;
		if (!MasterUtils.util_fabs.ContainsKey(utilID) || MasterUtils.util_fabs[utilID] == null) { return; }
		Utility util = MasterUtils.util_fabs[utilID].GetComponent<Utility>();
		Vector3 min;
		Vector3 max;
		if (util == null || !GetCharBounds(inc_start, 1, out min, out max)) { return; }
		GameObject icon = util.GetIcon();
		if (icon == null) { return; }
		icon.Localize(textOb);
		// A line high and a bit, on the character's place in front of the text.
		icon.transform.localPosition = (min + max) / 2f + new Vector3(0f, 0f, -1f);
		icon.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		icon.transform.localScale = Vector3.one * (max.y - min.y) * 1.2f;
		if (inc_link.ContainsKey("t")) {
			icon.SendMessage("SetTeam", MaterialHelper.ParseInt(inc_link["t"]), SendMessageOptions.DontRequireReceiver);
		}
		icon.SetLayerChildren(gameObject.layer);
		linkObs.Add(icon);
	}

	/// <summary>
	/// The corners, in the text mesh's space, of the quads the generator made for the characters from inc_start on
	/// (four vertices a character).
	/// </summary>
	private bool GetCharBounds(int inc_start, int inc_length, out Vector3 min, out Vector3 max) {
		IList<UIVertex> verts = textGenerator.verts;
		min = Vector3.zero;
		max = Vector3.zero;
		bool found = false;
		for (int v = inc_start * 4; v < (inc_start + Mathf.Max(1, inc_length)) * 4 && v < verts.Count; v++) {
			if (v < 0) { continue; }
			Vector3 pos = verts[v].position;
			min = found ? Vector3.Min(min, pos) : pos;
			max = found ? Vector3.Max(max, pos) : pos;
			found = true;
		}
		return found;
	}
}
