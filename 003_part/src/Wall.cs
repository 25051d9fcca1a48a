using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// What a wall collider stops. affUnit / affUtil: 0 nothing, 1 everything, 2 only those not on the wall's team
/// (a team-owned area). A wall a unit carries (isUnitWall, see UnitWall) never stops its own unit or that unit's
/// utilities. affUtilTypes turns kinds of effect off, e.g. "aa" 0 lets area effects through.
/// </summary>
public class Wall : MonoBehaviour
{
	public int affUnit = 1;
	public int affUtil = 1;
	public int team = 0;
	public int isUnitWall = 0;
	public Dictionary<string, int> affUtilTypes = new Dictionary<string, int>();

	private Vector3 scanPos;
	private double scanTime = -1;

	// Every wall sits on the wall layer, which the movers, aimers, area effects and spawners test against.
	void Awake()
	{
		gameObject.layer = MasterGame.GetLayer("wall");
	}

	public int AffectsUnit(Unit inc_unit)
	{
		if (inc_unit == null || IsOwner(inc_unit.gameObject)) { return 0; }
		return Affects(affUnit, inc_unit.GetTeamID());
	}

	public int AffectsUtil(Utility inc_util)
	{
		if (inc_util == null || (inc_util.ownerOb != null && IsOwner(inc_util.ownerOb))) { return 0; }
		return Affects(affUtil, inc_util.GetTeamID());
	}

	private int Affects(int inc_aff, int inc_team)
	{
		if (inc_aff == 1) { return 1; }
		if (inc_aff == 2 && inc_team != team) { return 1; }
		return 0;
	}

	private bool IsOwner(GameObject inc_ob)
	{
		return isUnitWall > 0 && transform.parent != null && transform.parent.gameObject == inc_ob;
	}

	/// <summary>
	/// The velocity of the body the wall moves with (its own or its unit's), zero for a fixed wall.
	/// </summary>
	public Vector3 GetVelocity()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body == null && transform.parent != null) { body = transform.parent.GetComponent<Rigidbody>(); }
		return body != null ? body.velocity : Vector3.zero;
	}

	/// <summary>
	/// Called every frame for a moving wall that blocks units: asks for a new path scan once it has moved a unit
	/// or more since the last one, at most once a second (server only, where units find paths).
	/// </summary>
	public void CheckPathScan()
	{
		if (!Network.isServer) { return; }
		if ((transform.position - scanPos).sqrMagnitude < 1f || scanTime + 1.0 > MasterTime.gameTime) { return; }
		scanPos = transform.position;
		scanTime = MasterTime.gameTime;
		MasterGame.PathScan();
	}
}
