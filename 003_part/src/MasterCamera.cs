using UnityEngine;

/// <summary>
/// The cameras, made in Awake as children of this object: mainCamera looks straight down on the viewer
/// (orthographic, turned by rotationY, sized by the zoom, shifted adjustDistance ahead of the viewed unit);
/// thirdCamera orbits the viewer (rotationY around, rotationElev degrees up from level) while third person is on.
/// uiCamera is the UI's own camera (MasterUI.UICam), which shows the "ui" layer over them.
/// </summary>
public class MasterCamera : MonoBehaviour
{
	public static Camera mainCamera;
	public static Camera uiCamera { get { return MasterUI.UICam; } }
	public static Camera thirdCamera;

	public static float rotationY = 0f;
	public static float rotationElev = 45f;
	public static int rotationMode = 0;     // below -1: world labels face the third-person camera
	public static float defaultZoom = 1f;
	public static float zoom = 1f;
	public static float adjustDistance = 6f;
	public static float adjustDistanceDefault = 6f;
	public static float pixelsw;
	public static float pixelsh;

	private const float orthoSizePerZoom = 36f;     // half the view's height in world units at zoom 1
	private const float thirdDistancePerZoom = 120f;
	private const float viewHeight = 200f;
	private static float fluctuate = 0f;           // 1 right after a teleport, fading to 0 in half a second

	void Awake()
	{
		int uiMask = MasterGame.GetLayerMask("ui");
		mainCamera = NewCamera("mainCamera", true, ~uiMask);
		mainCamera.gameObject.tag = "MainCamera";
		mainCamera.gameObject.AddComponent<FlatCamera>();
		thirdCamera = NewCamera("thirdCamera", false, ~uiMask);
		thirdCamera.enabled = false;
		SetPixels();
	}

	private Camera NewCamera(string inc_name, bool inc_orthographic, int inc_mask)
	{
		GameObject ob = new GameObject(inc_name);
		ob.transform.parent = transform;
		ob.transform.localPosition = Vector3.zero;
		Camera cam = ob.AddComponent<Camera>();
		cam.orthographic = inc_orthographic;
		cam.cullingMask = inc_mask;
		return cam;
	}

	void Update()
	{
		if (Screen.width != pixelsw || Screen.height != pixelsh) { SetPixels(); }
		// the zoom keys widen (ZoomOut) or narrow (ZoomIn) the view by its own size per second held
		float zoomKeys = MasterUI.disableInput > 0 ? 0f : (cInput.GetKey("ZoomOut") ? 1f : 0f) - (cInput.GetKey("ZoomIn") ? 1f : 0f);
		if (zoomKeys != 0f) { SetZoom(Mathf.Clamp(zoom * (1f + zoomKeys * (float)MasterTime.GetRealDelta()), 0.25f, 4f)); }
	}

	void LateUpdate()
	{
		if (Viewer.viewerTrans == null) { return; }
		Vector3 pivot = Viewer.viewerTrans.position;
		Vector3 focus = pivot;
		Transform target = Viewer.GetTarget();
		if (target != null)
		{
			Vector3 ahead = target.forward;
			ahead.y = 0f;
			focus += ahead.normalized * adjustDistance;
		}
		float zoomNow = zoom * (1f + 0.25f * fluctuate);
		fluctuate = Mathf.Max(0f, fluctuate - 2f * (float)MasterTime.GetRealDelta());

		mainCamera.transform.position = focus + Vector3.up * viewHeight;
		mainCamera.transform.rotation = Quaternion.Euler(90f, rotationY, 0f);
		mainCamera.orthographicSize = orthoSizePerZoom * zoomNow;

		thirdCamera.transform.rotation = Quaternion.Euler(rotationElev, rotationY, 0f);
		thirdCamera.transform.position = pivot - thirdCamera.transform.rotation * Vector3.forward * (thirdDistancePerZoom * zoomNow);
	}

	private static void SetPixels()
	{
		pixelsw = Screen.width;
		pixelsh = Screen.height;
	}

	public static float GetPixelWidth()
	{
		return pixelsw;
	}

	public static float GetPixelHeight()
	{
		return pixelsh;
	}

	public static void SetZoom(float inc_zoom)
	{
		zoom = inc_zoom;
	}

	/// <summary>
	/// How far ahead of the viewed unit the view centres. No distance (or one below 0): back to the default;
	/// inc_default 1 also makes the distance the default.
	/// </summary>
	public static void SetAdjustDistance(float inc_distance = -1f, int inc_default = 0)
	{
		if (inc_distance < 0f) { inc_distance = adjustDistanceDefault; }
		adjustDistance = inc_distance;
		if (inc_default > 0) { adjustDistanceDefault = inc_distance; }
	}

	public static void EnableThirdPerson()
	{
		thirdCamera.enabled = true;
		mainCamera.enabled = false;
	}

	public static void DisableThirdPerson()
	{
		thirdCamera.enabled = false;
		mainCamera.enabled = true;
	}

	public static void SetBackgroundColor(Color inc_color)
	{
		mainCamera.backgroundColor = inc_color;
		thirdCamera.backgroundColor = inc_color;
	}

	/// <summary>
	/// A short zoom wobble when the own unit teleports.
	/// </summary>
	public static void FluctuateTeleport()
	{
		fluctuate = 1f;
	}
}
