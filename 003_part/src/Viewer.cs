using UnityEngine;

/// <summary>
/// What the player looks from (on the viewer object, which also carries the audio listener). It follows the
/// target: the own unit in spectate mode 0; in a spectate mode (1 watching, 2 overview after dying or changing
/// team) the unit of the player being spectated, when there is one. MasterCamera places the cameras from it.
/// </summary>
public class Viewer : MonoBehaviour
{
	public static GameObject theViewer;
	public static Transform viewerTrans;
	public static Transform listenerTrans;
	public static double spectatePlayerSent = 0;   // realTime of the last spectate request (MasterPlayers)

	private static Transform target;
	private static int spectateMode = 1;
	private static int spectatePlayerID = -1;

	void Awake()
	{
		theViewer = gameObject;
		viewerTrans = transform;
		GameObject listenerOb = new GameObject("listener");
		listenerTrans = listenerOb.transform;
		listenerTrans.parent = viewerTrans;
		listenerTrans.localPosition = Vector3.zero;
		listenerOb.AddComponent<AudioListener>();
	}

	void LateUpdate()
	{
		Transform follow = target;
		if (spectateMode > 0 && spectatePlayerID > -1)
		{
			SubPlayer player = MasterPlayers.GetPlayer(spectatePlayerID);
			if (player != null && player.GetPrimaryUnit() != null) { follow = player.GetPrimaryUnit().transform; }
		}
		if (follow != null) { viewerTrans.position = follow.position; }
		viewerTrans.rotation = Quaternion.Euler(0f, MasterCamera.rotationY, 0f);
	}

	public static void SetTarget(Transform inc_target)
	{
		target = inc_target;
	}

	public static Transform GetTarget()
	{
		return target;
	}

	public static void SetSpectateMode(int inc_mode)
	{
		spectateMode = inc_mode;
	}

	public static void SpectateMode(int inc_mode)
	{
		SetSpectateMode(inc_mode);
	}

	/// <summary>
	/// The player whose unit to watch while spectating; -1 for none.
	/// </summary>
	public static void SetSpectatePlayer(int inc_player_id)
	{
		spectatePlayerID = inc_player_id;
	}

	public static Vector3 GetPosition()
	{
		return viewerTrans != null ? viewerTrans.position : Vector3.zero;
	}

	public static float GetYRot()
	{
		return MasterCamera.rotationY;
	}

	/// <summary>
	/// The minimap turns with the view, so north on it is the view's y rotation.
	/// </summary>
	public static float GetYRotMinimap()
	{
		return MasterCamera.rotationY;
	}

	/// <summary>
	/// 1 when the point is in (or within 5% of) the view of the camera in use, else 0; always 0 with the viewer
	/// switched off (a dedicated server).
	/// </summary>
	public static int IsPositionOnScreen(Vector3 inc_pos)
	{
		Camera cam = (MasterCamera.thirdCamera != null && MasterCamera.thirdCamera.enabled) ? MasterCamera.thirdCamera : MasterCamera.mainCamera;
		if (cam == null || theViewer == null || !theViewer.activeInHierarchy) { return 0; }
		Vector3 v = cam.WorldToViewportPoint(inc_pos);
		return (v.z > 0f && v.x > -0.05f && v.x < 1.05f && v.y > -0.05f && v.y < 1.05f) ? 1 : 0;
	}

	public static float SquareDistanceFromViewer(Vector3 inc_pos)
	{
		return (inc_pos - GetPosition()).sqrMagnitude;
	}
}
