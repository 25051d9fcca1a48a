using UnityEngine;
using System;

/// <summary>
/// The game's clocks. gameTime and frameNo run with the time scale and are set to the server's when a zone is
/// sent (MasterGame.SyncTime), so round times and projectile frames agree on every peer; realTime is the network
/// clock (Network.time: shared by all peers, and already far from zero at start, so "last done + interval" checks
/// starting from 0 fire at once); localTime is this machine's unscaled clock.
/// </summary>
public class MasterTime : MonoBehaviour
{
	public static int frameNo = 0;       // fixed steps of game time
	public static int updates = 0;       // frames drawn
	public static double gameTime = 0;
	public static double realTime = 0;
	public static double localTime = 0;
	public static double timeScale = 1;
	public static float timeScaleFloat = 1f;
	public static float fps = 60f;

	private static double realDelta = 0;

	void Awake()
	{
		localTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		updates++;
		double now = Time.realtimeSinceStartup;
		realDelta = now - localTime;
		localTime = now;
		realTime = Network.time;
		gameTime += Time.deltaTime;
		// smoothed so one slow frame does not swing the rotation code reading it
		if (realDelta > 0) { fps = Mathf.Lerp(fps, (float)(1.0 / realDelta), 0.1f); }
	}

	void FixedUpdate()
	{
		frameNo++;
	}

	/// <summary>
	/// Unscaled seconds between the last two frames.
	/// </summary>
	public static double GetRealDelta()
	{
		return realDelta;
	}

	public static void SetTimeScale(float inc_scale)
	{
		timeScale = inc_scale;
		timeScaleFloat = inc_scale;
		Time.timeScale = inc_scale;
		if (Network.isServer) { MasterGame.SendTime(null); }
	}

	/// <summary>
	/// Seconds since 1970-01-01 UTC.
	/// </summary>
	public static double GetEpochTime()
	{
		return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}
}
