using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A menu: its UIMenuItems laid out on a grid of cells gridWidth by gridHeight UI pixels, gridSizeX cells wide. The
/// frame is centred on the screen, or when alignX/alignY are 0 or more its top left corner sits that fraction of the
/// UI's width from the left and of its height from the top; offsetX/offsetY then move it right/down in UI pixels.
/// openFrames holds every open frame. A frame created with stack 0 hides the frames showing before it until it
/// closes, when they show again (callbackEnable lets their menus rebuild); stack 1 opens over them. A menu rebuilt (closed
/// and created again under its name in the same frame, as Refresh does) goes back to its place, hiding only frames under it.
/// The frame showing on top takes the keys: Up/Down move the selected item (after the item's callbackUpSelected /
/// callbackDownSelected, when it returns 1), Return calls callbackEnter and, when that returns 1, presses the item.
/// </summary>
public class UIMenuFrame : MonoBehaviour {
	public static List<UIMenuFrame> openFrames = new List<UIMenuFrame>();
	private static int closingAll = 0;
	private static string rebuiltName;
	private static int rebuiltIndex, rebuiltFrame = -1;

	public float gridWidth = 300f;
	public float gridHeight = 30f;
	public float gridSizeX = 1f;
	public float gridSizeY = 0f;
	public float alignX = -1f;
	public float alignY = -1f;
	public float offsetX = 0f;
	public float offsetY = 0f;
	public int active = 0;
	public int disableInput = 0;
	public Color bgColor = new Color(0.05f, 0.05f, 0.07f, 0.82f);
	public List<UIMenuItem> items = new List<UIMenuItem>();
	public Dictionary<string, UIMenuItem> itemsDict = new Dictionary<string, UIMenuItem>();
	public UIMenuItem selectedItem;
	public DelegateGameObject callbackEnable;
	public IntDelegateGameObject callbackEnter;

	private List<UIMenuFrame> hiddenFrames = new List<UIMenuFrame>();
	private UIMenuItem newestItem;
	private GameObject bgOb;

	public static UIMenuFrame CreateFrame(string inc_name, int inc_stack = 0) {
		GameObject frameOb = new GameObject(inc_name);
		frameOb.layer = MasterGame.GetLayer("ui");
		if (MasterUI.framesTrans != null) {
			frameOb.Localize(MasterUI.framesTrans);
		}
		List<UIMenuFrame> hide = new List<UIMenuFrame>();
		int at = rebuiltFrame == Time.frameCount && rebuiltName == inc_name ? Mathf.Min(rebuiltIndex, openFrames.Count) : openFrames.Count;
		rebuiltFrame = -1;
		if (inc_stack == 0) {
			for (int i = 0; i < at; i++) {
				if (openFrames[i] != null && openFrames[i].active > 0) { hide.Add(openFrames[i]); }
			}
		}
		UIMenuFrame newFrame = frameOb.AddComponent<UIMenuFrame>();
		newFrame.hiddenFrames = hide;
		foreach (UIMenuFrame frame in hide) {
			frame.gameObject.SetActive(false);
		}
		openFrames.Insert(at, newFrame);
		newFrame.RefreshPosition();
		return newFrame;
	}

	/// <summary>
	/// Closes every open frame; none of them shows a hidden one again.
	/// </summary>
	public static void CloseFrames() {
		closingAll = 1;
		foreach (UIMenuFrame frame in openFrames.ToArray()) {
			if (frame != null) { frame.Close(); }
		}
		openFrames.Clear();
		closingAll = 0;
	}

	void OnEnable() {
		active = 1;
		if (callbackEnable != null) {
			callbackEnable(gameObject);
		}
	}

	void OnDisable() {
		active = 0;
	}

	void OnDestroy() {
		openFrames.Remove(this);
	}

	/// <summary>
	/// The frame goes at once (its object is destroyed at the frame's end) and shows the frames it hid.
	/// </summary>
	public void Close() {
		int index = openFrames.IndexOf(this);
		openFrames.Remove(this);
		Destroy(gameObject);
		gameObject.SetActive(false);
		if (closingAll > 0) { return; }
		// A frame closed under another one (a menu that opened the next, then closed itself) hands its hidden frames up.
		UIMenuFrame cover = openFrames.Find(f => f != null && f.hiddenFrames.Contains(this));
		if (cover != null) { cover.hiddenFrames.AddRange(hiddenFrames); hiddenFrames.Clear(); }
		foreach (UIMenuFrame frame in hiddenFrames) {
			if (frame != null && openFrames.Contains(frame) && frame.active == 0) {
				frame.gameObject.SetActive(true);
			}
		}
		hiddenFrames.Clear();
		if (index >= 0) { rebuiltName = gameObject.name; rebuiltIndex = index; rebuiltFrame = Time.frameCount; }
	}

	/// <summary>
	/// A new item in this frame. Type 1 (UIMenuItem.Type.BUTTON, UITypes.MENUBUTTON) puts it on a new row at the
	/// bottom; type 0 leaves it at the top left for the caller to place.
	/// </summary>
	public UIMenuItem CreateMenuItem(int inc_type = 1) {
		GameObject itemOb = new GameObject(gameObject.name + "_item" + items.Count);
		UIMenuItem item = itemOb.AddComponent<UIMenuItem>();
		AddItem(item);
		if (inc_type == (int)UIMenuItem.Type.BUTTON) {
			AddItemBottom(item);
		}
		newestItem = item;
		return item;
	}

	public void AddItem(UIMenuItem inc_item) {
		if (!items.Contains(inc_item)) {
			items.Add(inc_item);
		}
		if (inc_item.menuFrame != this) {
			inc_item.menuFrame = this;
			inc_item.gameObject.Localize(gameObject);
		}
		inc_item.RefreshPosition();
	}

	/// <summary>
	/// Puts the item on a new row under all the others.
	/// </summary>
	public void AddItemBottom(UIMenuItem inc_item) {
		float bottom = 0f;
		foreach (UIMenuItem item in items) {
			if (item != null && item != inc_item) {
				bottom = Mathf.Max(bottom, item.gridY + item.gridHeight);
			}
		}
		inc_item.gridY = bottom;
		AddItem(inc_item);
	}

	/// <summary>
	/// The row of the lowest item, leaving out the newest one (the item the caller is placing), so an item can join
	/// the row of the one before it.
	/// </summary>
	public float GetMaxY() {
		float maxY = 0f;
		foreach (UIMenuItem item in items) {
			if (item != null && item != newestItem) {
				maxY = Mathf.Max(maxY, item.gridY);
			}
		}
		return maxY;
	}

	/// <summary>
	/// Where the items end on the right, in cells, leaving out the newest one.
	/// </summary>
	public float GetExtentX() {
		float extent = 0f;
		foreach (UIMenuItem item in items) {
			if (item != null && item != newestItem) {
				extent = Mathf.Max(extent, item.gridX + item.gridWidth);
			}
		}
		return extent;
	}

	public float GetBottom() {
		float bottom = 0f;
		foreach (UIMenuItem item in items) {
			if (item != null) { bottom = Mathf.Max(bottom, item.gridY + item.gridHeight); }
		}
		return bottom;
	}

	/// <summary>
	/// The selected item is the one the keys act on; inc_set above 0 also sets the item's selected state.
	/// </summary>
	public void SetSelectedItem(UIMenuItem inc_item, int inc_set = 0) {
		UIMenuItem prevItem = selectedItem;
		selectedItem = inc_item;
		if (prevItem != null && prevItem != inc_item) {
			prevItem.RefreshBg();
		}
		if (inc_item != null) {
			if (inc_set > 0 && inc_item.selected > -2) {
				inc_item.selected = inc_set;
			}
			inc_item.RefreshBg();
		}
	}

	public void SetBgColor(Color inc_color) {
		bgColor = inc_color;
		if (bgOb != null) {
			bgOb.GetComponent<MeshRenderer>().material.SetColor("_Color", bgColor);
		}
	}

	public void Refresh(bool inc_items = false) {
		RefreshPosition();
		if (inc_items) {
			foreach (UIMenuItem item in items) {
				if (item != null) { item.Refresh(); }
			}
		}
	}

	public void RefreshPosition() {
		float frameW = gridSizeX * gridWidth;
		float frameH = GetBottom() * gridHeight;
		float uiW = MasterUI.GetUIWidth();
		float uiH = MasterUI.GetUIHeight();
		float left = (alignX < 0f ? (uiW - frameW) / 2f : alignX * uiW) + offsetX;
		float top = (alignY < 0f ? (uiH - frameH) / 2f : alignY * uiH) + offsetY;
		transform.localPosition = new Vector3(left * 0.1f, (uiH - top) * 0.1f, -2f * (openFrames.IndexOf(this) + 1));
		if (bgOb == null) {
			bgOb = MasterUI.NewBackground(gameObject, gameObject.name + "_bg");
			SetBgColor(bgColor);
		}
		bgOb.transform.localPosition = new Vector3(frameW * 0.05f, -frameH * 0.05f, 1f);
		bgOb.transform.localScale = new Vector3(frameW * 0.1f + 1f, frameH * 0.1f + 1f, 1f);
	}

	void Update() {
		// Typed text reaches the focused input before any menu script reads it this frame.
		if (UITextInput.focused != null) {
			UITextInput.focused.TakeInput();
		}
		if (disableInput > 0 || GetTopFrame() != this) { return; }
		if (Input.GetKeyDown(KeyCode.DownArrow)) {
			MoveSelected(1);
		}
		if (Input.GetKeyDown(KeyCode.UpArrow)) {
			MoveSelected(-1);
		}
		if (Input.GetKeyDown(KeyCode.Return)) {
			if ((callbackEnter == null || callbackEnter(gameObject) > 0) && selectedItem != null) {
				selectedItem.Press(gameObject);
			}
		}
	}

	void LateUpdate() {
		RefreshPosition();
	}

	public static UIMenuFrame GetTopFrame() {
		for (int i = openFrames.Count - 1; i >= 0; i--) {
			if (openFrames[i] != null && openFrames[i].active > 0) { return openFrames[i]; }
		}
		return null;
	}

	/// <summary>
	/// Steps the selection through the items that can be selected, row by row and left to right, wrapping around.
	/// </summary>
	private void MoveSelected(int inc_dir) {
		if (selectedItem != null) {
			IntDelegateGameObject itemCallback = inc_dir > 0 ? selectedItem.callbackDownSelected : selectedItem.callbackUpSelected;
			if (itemCallback != null && itemCallback(gameObject) < 1) { return; }
		}
		List<UIMenuItem> order = items.FindAll(item => item != null && item.selected > -2);
		if (order.Count == 0) { return; }
		order.Sort((a, b) => a.gridY != b.gridY ? a.gridY.CompareTo(b.gridY) : a.gridX.CompareTo(b.gridX));
		int index = order.IndexOf(selectedItem);
		index = index < 0 ? (inc_dir > 0 ? 0 : order.Count - 1) : (index + inc_dir + order.Count) % order.Count;
		SetSelectedItem(order[index]);
	}
}
