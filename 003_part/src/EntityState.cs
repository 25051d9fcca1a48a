/*
 * Holds one snapshot of an entity's motion: timing values, position, planar acceleration,
 * velocity, rotation and move direction. The copy constructor duplicates every field, so one
 * snapshot can be kept while another copy changes.
 */
using UnityEngine;

public class EntityState
{
	public double timestamp;
	public double transitTime;

	public Vector3 position;
	public float posx, posz;

	public float ax,az;

	public float vx,vz;

	public float rot;
	public float rotSpeed;

	public int moveDirection;

	public EntityState()
	{
		timestamp = 0;
		transitTime = 0;

		// Everything starts at zero except position, which starts 10 units up.
		position = new Vector3(0, 10, 0);
		posx = 0;
		posz = 0;

		ax = 0;
		az = 0;

		vx = 0;
		vz = 0;

		rot = 0;
		rotSpeed = 0;

		moveDirection = 0;
	}

	public EntityState(EntityState copiedState)
	{
		timestamp = copiedState.timestamp;
		transitTime = copiedState.transitTime;

		position = copiedState.position;
		posx = copiedState.posx;
		posz = copiedState.posz;

		ax = copiedState.ax;
		az = copiedState.az;

		vx = copiedState.vx;
		vz = copiedState.vz;

		rot = copiedState.rot;
		rotSpeed = copiedState.rotSpeed;

		moveDirection = copiedState.moveDirection;
	}
}
