// Stand-in for the engine's Camera (UnityEngine): viewport settings and the world/screen/viewport conversions as real projection math.
namespace UnityEngine {
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour {
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

		// The enabled camera tagged "MainCamera" in the scene.
		public static Camera main {
			get { return GameObject.AllComponents<Camera>(true).Find(c => c.enabled && c.gameObject.CompareTag("MainCamera")); }
		}

		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		// Half the view's height at distance z along the camera's forward axis.
		float HalfHeight(float z) { return orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * 0.5f * System.Math.PI / 180.0); }

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(v.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, v.z);
			return new Vector3(0.5f + v.x / (2f * h * aspect), 0.5f + v.y / (2f * h), v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float h = HalfHeight(position.z);
			Vector3 v = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * v;
		}
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			Rect p = pixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }
		Vector3 ScreenToViewport(Vector3 s) {
			Rect p = pixelRect;
			return new Vector3(p.width != 0f ? (s.x - p.x) / p.width : 0f, p.height != 0f ? (s.y - p.y) / p.height : 0f, s.z);
		}
		// A ray from the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 v = ScreenToViewport(position);
			Vector3 o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			if (orthographic) return new Ray(o, transform.rotation * Vector3.forward);
			return new Ray(o, (ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)) - transform.position).normalized);
		}
	}

	public struct Resolution {
		public int width;
		public int height;
		public int refreshRate;
	}

	// The screen of a 1920x1080 desktop at 60 Hz, with a 1280x720 window to begin with.
	public static class Screen {
		static readonly Resolution desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		/// <summary>
		/// Starts at 1280x720 and changes only through SetResolution, unlike Unity, where it
		/// reports the actual window's width.
		/// </summary>
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution { get { return desktop; } }
		/// <summary>
		/// A fixed list of two sizes, unlike Unity, where it lists the modes the monitor supports.
		/// </summary>
		public static Resolution[] resolutions { get { return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, desktop }; } }
		// The size is kept within the desktop's, as the engine does.
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) {
			// The new size applies at once and the refresh rate is not used, unlike Unity, which
			// switches once the current frame is finished.
			Screen.width = Mathf.Clamp(width, 1, desktop.width);
			Screen.height = Mathf.Clamp(height, 1, desktop.height);
			fullScreen = fullscreen;
		}
		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
	}
}
