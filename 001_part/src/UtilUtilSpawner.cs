/*
 * Spawns a utility through MasterUtils.CreateUtil on the server, either once at start, every
 * frame, or once when this object is destroyed, as affectOn selects. The spawn point is this
 * object's pose, or the owner unit's, moved by relPos in local space. Team, player and unit IDs
 * come from this Utility, or optionally from whatever destroyed the owner unit.
 */
using UnityEngine;

[System.Serializable]
public class UtilUtilSpawner : MonoBehaviour {
	public Unit ownerUnit;
	public Utility utilObScript;
	
	public int utilID;
	public int playerID=-1;
	public int teamID=-1;
	
	public float relRot;
	public Vector3 relPos = Vector3.zero;
	public string param = "";
	
	public int spawnAtOwner;
	
	public int affectOn=1; //0=never, 1=destroy, 2=start, 3=update
	public int setOwnerUnitDestroyer;
	public int setVelocityOwner;
	
	int inited;
	
	// Use this for initialization
	public virtual void Start () {
		init();
	}
	
	public virtual void init()
	{
		// init runs only once, and setting inited before spawn stops the init call inside spawn
		// from recursing.
		if(inited>0) return;
		inited=1;
		utilObScript=(Utility)transform.GetComponent(typeof(Utility));
		ownerUnit=MasterUnits.GetUnit(utilObScript.GetUnitID());
		if(!Network.isServer)this.enabled=false;
		
		if(affectOn==2) this.spawn();
	}
	
	// Update is called once per frame
	public virtual void Update () {
		if(affectOn==3) this.spawn();
	}
	
	public virtual void OnDestroy()
	{
		this.Destroying();
	}
	
	public virtual void Destroying()
	{
		// Clearing affectOn afterwards keeps a second Destroying call from spawning again, and
		// nothing spawns while the game is quitting.
		if(affectOn==1 && MasterGame.isQuitting==0)
		{
			spawn();
			affectOn=0;
		}
	}
	
	public virtual void spawn()
	{
		if(!Network.isServer)return;
		init();
		int unitIDToSpawn=-1;
		// A temporary object only computes the offset position and is destroyed after the call.
		// The yaw passed is this object's plus relRot, even when spawning at the owner.
		GameObject tGO=new GameObject();
		tGO.name="UtilUtilSpawn-"+gameObject.name;
		Transform tTransf=tGO.transform;
		tTransf.position=transform.position;
		tTransf.rotation=transform.rotation;
		
		if(spawnAtOwner!=0)
		{
			tTransf.position=ownerUnit.transform.position;
			tTransf.rotation=ownerUnit.transform.rotation;
		}
		tTransf.Translate(relPos,Space.Self);
		
		
		if(utilObScript)
		{
			unitIDToSpawn=utilObScript.GetUnitID();
			this.teamID=(int)utilObScript.GetTeamID();
			this.playerID=(int)utilObScript.GetPlayerID();
			
		}
		
		if(setOwnerUnitDestroyer!=0 && ownerUnit.destroyer!=null)
		{
			Utility ownerScr=(Utility)ownerUnit.destroyer.GetComponent(typeof(Utility));
			if(ownerScr!=null)
			{
				teamID=(int)ownerScr.GetTeamID();
				playerID=(int)ownerScr.GetPlayerID();
				unitIDToSpawn=ownerScr.GetUnitID();
			
			}
		}
		
		Vector3 veloAffect=Vector3.zero;
		if(setVelocityOwner!=0)
		{
		veloAffect=((UnitMovement)ownerUnit.GetComponent(typeof(UnitMovement))).GetVelocity();
		
		}
		
		Transform spawnedUtil=MasterUtils.CreateUtil(MasterTime.frameNo,utilID,teamID,playerID,unitIDToSpawn,tTransf.position,transform.rotation.eulerAngles.y+relRot,veloAffect,param);
		
		Object.Destroy(tGO);
		
	}
}
