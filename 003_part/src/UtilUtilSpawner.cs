/*
 * Spawns a second util on the server, either as soon as this component initialises (affectOn 1) or
 * when Destroying is called (affectOn 2). init runs once, reads the Utility on the same object and
 * its owner unit, and resolves utilID from utilLabel or from that Utility's parameter string;
 * spawn calls init first, so it works even before Start has run. The spawn pose comes from this
 * object or the owner unit, shifted by relPos, and team, player and unit IDs come from the Utility
 * or, if asked, from the owner unit's destroyer.
 */
using UnityEngine;

public class UtilUtilSpawner : MonoBehaviour
{
    [HideInInspector]
    public Unit ownerUnit;
    [HideInInspector]
	public Utility utilObScript;

	/// <summary>
	/// -1 with a non-empty utilLabel means look the ID up by label; -2 means use the attached
	/// Utility's parameter string as the label.
	/// </summary>
	public int utilID = -1;
	public string utilLabel = string.Empty;
	public Vector3 relPos = Vector3.zero;
	public float relRot;
	public int spawnAtOwner = 0;
	public int affectOn = 0;
	public int setOwnerUnitDestroyer = 0;
	public int playerID = -2;
	public int teamID = -1;
	public int setVelocityOwner = 0;
	public string param =string.Empty;
	
	int inited = 0;
	
	// Use this for initialization
	public void Start () {
		init();
	}	

	public void init()
	{
		// The inited flag makes repeated calls from Start and spawn do nothing after the first.
		if (inited > 0){return;}
		inited = 1;
		utilObScript = transform.GetComponent<Utility>();
		ownerUnit = MasterUnits.GetUnit(utilObScript.GetUnitID());
		// Clients keep the component disabled; the remaining lookups still run, but spawn returns
		// early there.
		if (Network.isServer == false){enabled = false;}
		if (utilID == -1 && utilLabel != string.Empty){ utilID = MasterUtils.GetUtilID(utilLabel); }
		if (utilID == -2){utilID = MasterUtils.GetUtilID(utilObScript.parameter);	}
		if (affectOn == 1){	spawn();}
	}
	
	public void Destroying(string destroyMode = "")
	{
		// A "silent" destroy or a quitting game skips the spawn; resetting affectOn to 0 stops a
		// second Destroying call from spawning again.
		if (affectOn == 2 && destroyMode !="silent" && MasterGame.isQuitting < 1)
		{	
			spawn();
			affectOn = 0;
		}
	}

	public void spawn()
	{
		if (Network.isServer == false){return;}
		init();
		int unitID = -1;
		
		// The temporary object only serves as a scratch transform for Translate and is destroyed
		// at the end of spawn.
		GameObject newOb = new GameObject();
		newOb.name = "UtilUtilSpawn-" + gameObject.name;
		Transform newTrans = newOb.transform;
		
		//set up new obs transform
		newTrans.position = transform.position;
		newTrans.rotation = transform.rotation;
		
		if (spawnAtOwner > 0)
		{
			newTrans.position = ownerUnit.transform.position ;
			newTrans.rotation = ownerUnit.transform.rotation ;
		}
		
		if (relPos != Vector3.zero)
		{
			// Space.Self moves along the rotation already applied, so relPos (0,0,2) places the
			// spawn two units ahead of that facing.
			newTrans.Translate(relPos,Space.Self);
		}
		
		if (utilObScript)
		{
			unitID = utilObScript.GetUnitID();
			// These assign the component's fields, so the values persist and feed later spawns as
			// well.
			teamID = utilObScript.GetTeamID();
			playerID = utilObScript.GetPlayerID();
		}
		if (setOwnerUnitDestroyer > 0 && ownerUnit.destroyer != null)
		{
			Utility destroyerUtilScript = ownerUnit.destroyer.GetComponent<Utility>();
			if (destroyerUtilScript!=null)
			{
				teamID = destroyerUtilScript.GetTeamID();
				playerID = destroyerUtilScript.GetPlayerID();
				unitID = destroyerUtilScript.GetUnitID();
			}
			
		}
		
		Vector3 vel= Vector3.zero;
		if(setVelocityOwner > 0)
		{
			vel = ownerUnit.GetComponent<UnitMovement>().GetVelocity();
		}

		if (MasterUtils.util_fabs.ContainsKey(utilID) == true)
		{
			// Only yaw is passed: a source facing of 90 degrees with relRot 45 gives 135.
			Transform returnedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, utilID, teamID, playerID, unitID, newTrans.position, newTrans.rotation.eulerAngles.y+relRot , vel,param);
		}
		else
		{
			Debug.Log ("util id not valid to spawn");
		}
		
		Destroy (newOb);
	}
	
	public int GetTypeID()
	{
		// A positive ID is returned as is; -1 with a label or -2 with a Utility is resolved by
		// type lookup, and anything else (0, or -1 without a label) comes back unchanged.
		if (utilID > 0)
		{
			return utilID;
		}
		else if (utilID == -1 && utilLabel != string.Empty)
		{
			return MasterUtils.GetTypeID(utilLabel);
		}
		else if (utilID == -2 && utilObScript != null)
		{
			return MasterUtils.GetTypeID(utilObScript.parameter);
		}
		
		return utilID;
	}
	
}
