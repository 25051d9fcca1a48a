using UnityEngine;

/// <summary>
/// A tooltip box over the UI: its text (wrapped at 60 characters) on a dark plane, width and height in UI pixels from
/// the text, its bottom left corner at coord (UI pixels from the screen's bottom left). It closes itself maxDuration
/// seconds of game time after startTime (0 or less: only Close closes it).
/// </summary>
public class UITooltipFrame : MonoBehaviour {
	public Vector3 coord = new Vector3(0f, 0f, 0f);
	public float width = 0f;
	public float height = 0f;
	public double startTime = 0;
	public double maxDuration = 3;
	public TextAnchor textAnchor = TextAnchor.UpperLeft;
	public string text = string.Empty;

	private TextMesh textMesh;
	private GameObject bgOb;

	public static UITooltipFrame CreateFrame(string inc_text) {
		GameObject frameOb = new GameObject("tooltip");
		frameOb.layer = MasterGame.GetLayer("ui");
		if (MasterUI.uiTrans != null) {
			frameOb.Localize(MasterUI.uiTrans);
		}
		UITooltipFrame frame = frameOb.AddComponent<UITooltipFrame>();
		frame.startTime = MasterTime.gameTime;
		frame.SetText(inc_text);
		return frame;
	}

	void Awake() {
		textMesh = MasterUI.NewTextMesh(gameObject, "tooltip_text");

		bgOb = MasterUI.NewBackground(gameObject, "tooltip_bg");
		bgOb.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(0.02f, 0.02f, 0.03f, 0.88f));
	}

	void LateUpdate() {
		if (maxDuration > 0 && MasterTime.gameTime > startTime + maxDuration) {
			Close();
			return;
		}
		RefreshPosition();
	}

	public void SetText(string inc_text) {
		int lines;
		int widest;
		text = inc_text == null ? string.Empty : inc_text;
		textMesh.text = UIMenuItem.WrapText(text, 60, out lines, out widest);
		width = widest * MasterUI.fontSize * 0.5f + 12f;
		height = lines * (MasterUI.fontSize + 2f) + 8f;
		RefreshPosition();
	}

	public void RefreshPosition() {
		transform.localPosition = new Vector3(coord.x * 0.1f, (coord.y + height) * 0.1f, -30f);
		int col = (int)textAnchor % 3;
		textMesh.anchor = (TextAnchor)col;
		textMesh.alignment = (TextAlignment)col;
		textMesh.transform.localPosition = new Vector3(col == 0 ? 0.6f : col == 1 ? width * 0.05f : width * 0.1f - 0.6f, -0.4f, -0.1f);
		bgOb.transform.localPosition = new Vector3(width * 0.05f, height * -0.05f, 0.1f);
		bgOb.transform.localScale = new Vector3(width * 0.1f, height * 0.1f, 1f);
	}

	public void Close() {
		Destroy(gameObject);
		gameObject.SetActive(false);
	}
}
