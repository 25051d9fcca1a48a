using UnityEngine;

/// <summary>
/// Runs a DelegateGameObject later: after a delay (DelegateDelay), or when the object it sits on goes, handing
/// the callback that object: invokeOnDestroy 1 once when its unit begins to be destroyed in any mode (the unit's
/// "Destroying" message; floral harbor's carrier then checks the hulls) or else when the object is destroyed,
/// 2 once when its unit is destroyed in play, not when it is cleared away silently.
/// </summary>
public class ObjectDelegator : MonoBehaviour
{
	public DelegateGameObject callback;
	public int invokeOnDestroy = 0;
	public GameObject delegateOb;        // what a delayed callback is handed

	private static GameObject delayHost; // holds the delayed callbacks, so they outlive the objects they are handed

	/// <summary>
	/// Calls inc_del(inc_ob) once inc_delay seconds of game time have passed (so a time scale stretches it).
	/// </summary>
	public static void DelegateDelay(DelegateGameObject inc_del, float inc_delay, GameObject inc_ob = null)
	{
		if (delayHost == null) { delayHost = new GameObject("ObjectDelegator"); }
		ObjectDelegator delegator = delayHost.AddComponent<ObjectDelegator>();
		delegator.callback = inc_del;
		delegator.delegateOb = inc_ob;
		delegator.Invoke("RunDelayed", inc_delay);
	}

	void RunDelayed()
	{
		DelegateGameObject del = callback;
		callback = null;
		Destroy(this);
		if (del != null) { del(delegateOb); }
	}

	void Destroying(string inc_mode)
	{
		if (invokeOnDestroy < 1 || (invokeOnDestroy == 2 && inc_mode == "silent") || callback == null) { return; }
		DelegateGameObject del = callback;
		callback = null;
		del(gameObject);
	}

	void OnDestroy()
	{
		// no game effects while the game is being torn down
		if (invokeOnDestroy == 1 && callback != null && MasterGame.isQuitting < 1) { callback(gameObject); }
	}
}
