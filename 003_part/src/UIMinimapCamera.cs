/*
 * Holds a shared orthographic minimap camera in a static field that the first instance fills. Zoom
 * is a fraction of baseSize. ScreenReize sizes the camera viewport to a fixed pixel size, scaled
 * by UIScale, in the bottom-right corner of the screen.
 */
using UnityEngine;

public class UIMinimapCamera : UnityEngine.MonoBehaviour {
	public static UnityEngine.Camera minimapCamera;
	public RenderTexture renderTexture;
	public float zoomSize = 1f;
	
	public float baseSize;
	public UnityEngine.Material mapMaterial;
	
	public UnityEngine.GameObject mapRendererObject;
	
	public static float portPixWidth = 128f;
	
	public static float portPixHeight = 128f;
	public UIMinimapCamera() {
		this.baseSize = 100f;
	}
	
	public void Awake() {
		// Only the first instance to wake sets the static camera; later ones reuse it.
		bool flag = !UIMinimapCamera.minimapCamera;
		if ( flag ) {
			UIMinimapCamera.minimapCamera = gameObject.GetComponent<Camera>();
		}
	}
	
	public void Start() {
		// 0.94 * 100 gives an orthographic size of 94.
		this.setZoomSize( 0.94f );
	}
	
	public void Update() {
		Graphics.DrawTexture( new UnityEngine.Rect( 10f, 10f, 100f, 100f ),this.renderTexture );
	}
	
	public void setZoomSize(float incZoomSize) {
		this.zoomSize = incZoomSize;
		UIMinimapCamera.minimapCamera.orthographicSize = this.zoomSize * this.baseSize;
	}
	
	public static void ScreenReize() {
		// Converts 128 pixels to a viewport fraction; UIScale 1 at 1280 pixels wide gives 0.1.
		MasterUI.minimapWidth = MasterUI.UIScale * UIMinimapCamera.portPixWidth / MasterCamera.pixelsw;
		MasterUI.minimapHeight = MasterUI.UIScale * ( UIMinimapCamera.portPixHeight / MasterCamera.pixelsh );
		// An x of 1 minus the width keeps the right edge at the screen edge, and a y of 0 puts it
		// at the bottom.
		UIMinimapCamera.minimapCamera.rect = new UnityEngine.Rect( 1f - MasterUI.minimapWidth, 0f, MasterUI.minimapWidth, MasterUI.minimapHeight );
	}
}
