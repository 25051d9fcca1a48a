using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The UI's root, one object in the scene. It makes the UI camera and the transforms the menus, tooltips, console
/// lines and affector icons hang from, keeps the UI scale, icons and fonts, the cursors the units steer and aim by,
/// and the objects listening on the "UI" channel (player colour, UI scale and screen size changes).
/// UI space: uiTrans lies flat under the UI camera, which looks down; locally x runs right and y up from the
/// screen's bottom left corner at 0.1 unit a UI pixel, negative z toward the camera; a UI pixel is UIScale screen pixels.
/// </summary>
public class MasterUI : MonoBehaviour {
	public enum CursorType { NONE = 0, POINT = 1, UTILITY = 2, UNIT = 4 }

	public static MasterUI thisScript;
	public static Camera UICam;
	public static Transform uiTrans;
	public static Transform framesTrans;
	public static Transform consoleTrans;
	public static Transform affectorsTrans;
	public static Transform cursorAimTrans;

	public static float UIScale = 1f;
	public static float pixelsw = 0f;
	public static float pixelsh = 0f;
	public static float minimapWidth = 0f;
	public static float minimapHeight = 0f;
	public static int disableInput = 0;
	public static int isEditor = 0;
	public static float doubleClickThresh = 0.3f;
	public static float mouseStillTime = 0f;

	public static int cursorAim = 0;
	public static int cursorMove = 0;
	public static Vector3 cursorAimPos;
	public static Vector3 cursorMovePos;
	public static Transform cursorAimTarget;

	public static Dictionary<string, GameObject> icon_dict = new Dictionary<string, GameObject>();
	public static List<GameObject> uiListeners = new List<GameObject>();

	public static float fontScaleFactor = 1f;
	public static int fontSize = 14;
	private static Font defaultFont;
	private static Vector3 lastMouse;
	private static int overlayHeld = 0;

	void Awake() {
		thisScript = this;
		int uiLayer = MasterGame.GetLayer("ui");

		uiTrans = NewTrans("ui", transform);
		uiTrans.position = new Vector3(0f, 2000f, 0f);
		uiTrans.rotation = Quaternion.Euler(90f, 0f, 0f);
		framesTrans = NewTrans("frames", uiTrans);
		consoleTrans = NewTrans("console", uiTrans);
		// The affector icons are laid out in world axes (x right, z up), so their parent undoes the root's turn.
		affectorsTrans = NewTrans("affectors", uiTrans);
		affectorsTrans.localRotation = Quaternion.Euler(-90f, 0f, 0f);

		GameObject camOb = new GameObject("UICamera");
		camOb.transform.parent = transform;
		camOb.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		camOb.layer = uiLayer;
		UICam = camOb.AddComponent<Camera>();
		UICam.orthographic = true;
		UICam.cullingMask = 1 << uiLayer;
		UICam.depth = 10f;
		UICam.nearClipPlane = 0.3f;
		UICam.farClipPlane = 1000f;
		UICam.clearFlags = CameraClearFlags.Depth;

		cursorAimTrans = new GameObject("cursorAim").transform;
		cursorAimTrans.parent = transform;

		LoadIcon("steam");
		Layout();
	}

	void Start() {
		if (MasterConnect.isDedicatedServer < 1) { MenuMain.Open(); }
	}

	void Update() {
		// The game's "Escape", "TeamMenu" and "ClassMenu" bindings show and hide those menus.
		if (disableInput == 0 && cInput.GetKeyDown("Escape")) { MenuMain.Toggle(); }
		if (disableInput == 0 && cInput.GetKeyDown("TeamMenu")) { MenuTeam.Toggle(); }
		if (disableInput == 0 && cInput.GetKeyDown("ClassMenu")) { MenuClass.Toggle(); }
		if (Screen.width != pixelsw || Screen.height != pixelsh) {
			OnScreenResize();
		}
		if (Input.mousePosition != lastMouse) {
			lastMouse = Input.mousePosition;
			mouseStillTime = 0f;
		} else {
			mouseStillTime += Time.deltaTime;
		}
		UpdateCursors();
	}

	/// <summary>
	/// A rich-text TextMesh in the default font, on a new child of inc_parent with its layer.
	/// </summary>
	public static TextMesh NewTextMesh(GameObject inc_parent, string inc_name) {
		GameObject textOb = new GameObject(inc_name);
		textOb.layer = inc_parent.layer;
		textOb.Localize(inc_parent);
		textOb.transform.localScale = Vector3.one / GetFontScaleFactor();
		textOb.AddComponent<MeshRenderer>().sharedMaterial = GetDefaultFontMaterial();
		TextMesh textMesh = textOb.AddComponent<TextMesh>();
		textMesh.font = GetDefaultFont();
		textMesh.fontSize = (int)(fontSize * GetFontScaleFactor());
		textMesh.richText = true;
		return textMesh;
	}

	/// <summary>
	/// A transparent plane on a new child of inc_parent with its layer, the background of a menu, item or tooltip.
	/// </summary>
	public static GameObject NewBackground(GameObject inc_parent, string inc_name) {
		GameObject bgOb = new GameObject(inc_name);
		bgOb.layer = inc_parent.layer;
		bgOb.Localize(inc_parent);
		bgOb.AddComponent<MeshFilter>().mesh = MeshGenPlane.CreatePlane();
		bgOb.AddComponent<MeshRenderer>().material = MaterialHelper.CreateMaterialTransparent();
		return bgOb;
	}

	private static Transform NewTrans(string inc_name, Transform inc_parent) {
		GameObject ob = new GameObject(inc_name);
		ob.layer = MasterGame.GetLayer("ui");
		ob.transform.parent = inc_parent;
		ob.transform.localPosition = Vector3.zero;
		ob.transform.localRotation = Quaternion.identity;
		ob.transform.localScale = Vector3.one;
		return ob.transform;
	}

	/// <summary>
	/// Fits the UI space and the camera to the screen: the camera shows 0.1 world unit a screen pixel.
	/// </summary>
	private static void Layout() {
		pixelsw = Screen.width;
		pixelsh = Screen.height;
		if (uiTrans == null) { return; }
		uiTrans.localScale = Vector3.one * UIScale;
		UICam.orthographicSize = pixelsh * 0.05f;
		UICam.transform.position = uiTrans.position + new Vector3(pixelsw * 0.05f, 100f, pixelsh * 0.05f);
		// Console lines stack upward from 500 pixels below the top, under the chat line at the top.
		consoleTrans.localPosition = new Vector3(0f, (GetUIHeight() - 500f) * 0.1f, 0f);
		affectorsTrans.localPosition = new Vector3(3f, (GetUIHeight() - 60f) * 0.1f, -2f);
	}

	public static void OnScreenResize() {
		Layout();
		if (uiTrans != null) {
			uiTrans.gameObject.BroadcastMessage("OnScreenResize", UIScale, SendMessageOptions.DontRequireReceiver);
		}
		SendUI("OnScreenResize", UIScale, 1);
	}

	/// <summary>
	/// The listeners on the UI channel get the UI messages (OnTeamSet, UIScaleSet, OnScreenResize; the last also
	/// goes to everything under the UI root, so inc_skip_ui keeps those from getting it twice).
	/// </summary>
	public static void AddUIListener(GameObject inc_ob) {
		if (!uiListeners.Contains(inc_ob)) {
			uiListeners.Add(inc_ob);
		}
	}

	public static void SendUI(string inc_method, object inc_value, int inc_skip_ui = 0) {
		uiListeners.RemoveAll(item => item == null);
		foreach (GameObject listener in uiListeners.ToArray()) {
			if (listener != null && (inc_skip_ui == 0 || !InUI(listener.transform))) {
				listener.SendMessage(inc_method, inc_value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private static bool InUI(Transform inc_trans) {
		for (Transform trans = inc_trans; trans != null; trans = trans.parent) {
			if (trans == uiTrans) { return true; }
		}
		return false;
	}

	/// <summary>
	/// The local player's team or colour changed: the listeners colour themselves again.
	/// </summary>
	public static void SetPlayerColor() {
		SendUI("OnTeamSet", MasterPlayers.myTeam);
	}

	public static float GetUIScale() {
		return UIScale;
	}

	/// <summary>
	/// A scale of 0 or less goes back to the one the screen size suggests.
	/// </summary>
	public static void SetUIScale(float inc_scale) {
		if (inc_scale <= 0f) {
			CheckDPIScale();
			return;
		}
		UIScale = inc_scale;
		Layout();
		SendUI("UIScaleSet", UIScale);
		OnScreenResize();
	}

	/// <summary>
	/// The screen's pixel density is not known here, so the scale follows the screen height: 1 up to 720 pixels high,
	/// then a quarter more for every 180 pixels (1.5 at 1080, 2 at 1440).
	/// </summary>
	public static void CheckDPIScale() {
		SetUIScale(Mathf.Max(1f, Mathf.Floor(Screen.height / 180f) * 0.25f));
	}

	public static float GetUIWidth() {
		return Screen.width / UIScale;
	}

	public static float GetUIHeight() {
		return Screen.height / UIScale;
	}

	/// <summary>
	/// Sets the game's input block: 1 while the player types into the UI, 0 (the default) lets the controls through.
	/// </summary>
	public static void DisableInput(int inc_disable = 0) {
		disableInput = inc_disable;
	}

	/// <summary>
	/// A new primary unit of the local player: the cursors start over and the UI takes its colours again.
	/// </summary>
	public static void NewPrimary() {
		cursorMove = 0;
		cursorAim = 0;
		cursorAimTarget = null;
		SetPlayerColor();
	}

	/// <summary>
	/// An overlay (HUD icon or menu item) took a mouse press: the cursors ignore the mouse until its buttons are up.
	/// </summary>
	public static void OverlayClick(object inc_ob) {
		overlayHeld = 2;
	}

	/// <summary>
	/// While "CursorMove" is held the local unit steers toward the map point under the mouse; while "CursorAim" is held
	/// it turns toward it, aiming at the unit there if there is one.
	/// </summary>
	private static void UpdateCursors() {
		bool moveKey = cInput.GetKey("CursorMove");
		bool aimKey = cInput.GetKey("CursorAim");
		if (overlayHeld > 0) {
			if (!moveKey && !aimKey) { overlayHeld--; }
			moveKey = false;
			aimKey = false;
		}
		Camera cam = MasterCamera.mainCamera;
		if (disableInput > 0 || cam == null) {
			moveKey = false;
			aimKey = false;
		}
		if (!moveKey && !aimKey) {
			cursorMove = 0;
			cursorAim = 0;
			cursorAimTarget = null;
			return;
		}
		Ray ray = cam.ScreenPointToRay(Input.mousePosition);
		Vector3 point = ray.origin;
		if (ray.direction.y != 0f) {
			point = ray.origin - ray.direction * (ray.origin.y / ray.direction.y);
		}
		point.y = 0f;
		cursorMove = moveKey ? 1 : 0;
		if (moveKey) { cursorMovePos = point; }
		cursorAim = 0;
		cursorAimTarget = null;
		if (aimKey) {
			cursorAim = (int)CursorType.POINT;
			cursorAimPos = point;
			RaycastHit hit;
			if (Physics.Raycast(ray.origin, ray.direction, out hit) && hit.collider.GetComponent<Unit>() != null) {
				cursorAim = (int)CursorType.UNIT;
				cursorAimTarget = hit.collider.transform;
				cursorAimPos = new Vector3(cursorAimTarget.position.x, 0f, cursorAimTarget.position.z);
			}
			cursorAimTrans.position = cursorAimPos;
		}
	}

	private static GameObject LoadIcon(string inc_name) {
		if (!icon_dict.ContainsKey(inc_name) || icon_dict[inc_name] == null) {
			icon_dict[inc_name] = Resources.Load("1prefabs/ui/icon/" + inc_name) as GameObject;
		}
		return icon_dict[inc_name];
	}

	/// <summary>
	/// A new copy of the icon prefab "1prefabs/ui/icon/NAME", or null when there is none.
	/// </summary>
	public static GameObject GetIcon(string inc_name) {
		GameObject iconFab = LoadIcon(inc_name);
		if (iconFab == null) { return null; }
		GameObject icon = (GameObject)Instantiate(iconFab);
		icon.name = inc_name;
		return icon;
	}

	public static Font GetDefaultFont() {
		if (defaultFont == null) {
			defaultFont = Resources.Load<Font>("other/fonts/atomics");
		}
		return defaultFont;
	}

	/// <summary>
	/// A copy of the default font's material, so colouring one text leaves the others alone.
	/// </summary>
	public static Material GetDefaultFontMaterial() {
		return new Material(GetDefaultFont().material);
	}

	/// <summary>
	/// Texts are generated this many times the UI's font size and shrunk back by the same factor.
	/// </summary>
	public static float GetFontScaleFactor() {
		return fontScaleFactor;
	}

	public static TextGenerationSettings GetTextGenSettings() {
		TextGenerationSettings settings = new TextGenerationSettings();
		settings.font = GetDefaultFont();
		settings.fontSize = (int)(fontSize * GetFontScaleFactor());
		settings.fontStyle = FontStyle.Normal;
		settings.color = Color.white;
		settings.richText = true;
		settings.lineSpacing = 1f;
		settings.scaleFactor = 1f;
		settings.textAnchor = TextAnchor.UpperLeft;
		settings.pivot = Vector2.zero;
		settings.horizontalOverflow = HorizontalWrapMode.Wrap;
		settings.verticalOverflow = VerticalWrapMode.Overflow;
		return settings;
	}

	/// <summary>
	/// Puts FlyingText's settings back to the ones the UI starts from, so one caller's changes don't carry to the next.
	/// </summary>
	public static void FlyingTextDefaults() {
		FlyingText.defaultFont = 0;
		FlyingText.defaultLetterSpacing = 1f;
		FlyingText.defaultLineSpacing = 1f;
		FlyingText.defaultJustification = FlyingText3D.Justify.Left;
		FlyingText.anchor = TextAnchor.UpperLeft;
		FlyingText.colliderType = FlyingText3D.ColliderType.None;
		FlyingText.verticalLayout = false;
	}

	public static void FlyingTextCenter() {
		FlyingText.anchor = TextAnchor.MiddleCenter;
		FlyingText.defaultJustification = FlyingText3D.Justify.Center;
	}
}
