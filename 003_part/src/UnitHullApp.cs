using UnityEngine;

//for unit hull app history..., who damaged what, and when
public class UnitHullApp 
{
	public float hullApp;
	public double gameTime;
	public int teamID = -1;
	public int playerID = -1;
}
