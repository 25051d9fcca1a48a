/*
 * Manages a unit's visible model alongside the Unit component that Awake fetches and that Update
 * and Destroying rely on. SetModelID swaps the model instance under modelParent and reapplies the
 * stored visibility. Update shrinks the model while the unit is on screen, and Destroying spawns
 * explosion, debris and sound on clients only.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitModel : MonoBehaviour
{
	public string modelID = string.Empty;
	public GameObject modelOb;
	public Transform modelTrans;
	public GameObject modelFab;
	public Transform modelParent;
	public GameObject explosionFab;
	public GameObject explosionFabTwo;
	public int visible = 1;

	public float scaleInDuration;
	public float scaleInElapsed;
	public Vector3 scaleInPerSecond = Vector3.zero;
	public Vector3 scaleInInit = Vector3.one;

	public Unit unitScript;

	private string debugString;

	public List<GameObject> attachments = new List<GameObject>();


	public void Awake()
	{
		unitScript = transform.GetComponent<Unit>();
		if(modelParent == null)
		{
			modelParent = transform.Find("unitModel");
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// A zero duration means no scale-in, so the component turns itself off and the check below
		// also fails.
		if(scaleInDuration == 0)
		{this.enabled = false;}

		if(unitScript.IsOnScreen() > 0 && scaleInDuration > scaleInElapsed)
		{
			scaleInElapsed += Time.deltaTime;

			// start
			if(scaleInPerSecond == Vector3.zero)
			{
				scaleInInit = modelTrans.localScale;
				scaleInPerSecond = transform.localScale / scaleInDuration;
			}

			// end
			if(scaleInElapsed >= scaleInDuration)
			{
				// Restoring the saved scale undoes the shrink; the subtraction below is skipped on
				// this frame.
				modelTrans.localScale = scaleInInit;
				this.enabled = false;
				return;
			}

			// mid
			modelTrans.localScale -= scaleInPerSecond * Time.deltaTime;		
		}
	}

	public void Destroying(string inc_string)
	{
		if(MasterConnect.isDedicatedServer >= 1)
		{return;}

		modelOb.SendMessage("Destroying", inc_string, SendMessageOptions.DontRequireReceiver);

		if(unitScript != null 
			&& unitScript.IsOnScreen() > 0
			&& unitScript.destroyMode != "silent")
		{
			CreateExplosion();

			List<UnitDebris> debrisL = new List<UnitDebris>();
				debrisL.AddRange( modelOb.GetComponentsInChildren<UnitDebris>() );
						
			// Models without debris components get one added with cutMe set to 2, so each
			// on-screen, non-silent destruction cuts at least once.
			if(debrisL.Count < 1)
			{
				UnitDebris ud = modelOb.AddComponent<UnitDebris>();
				ud.cutMe = 2;

				debrisL.Add(ud);
			}

			foreach(UnitDebris ud in debrisL)
			{
				ud.debrisUnit = unitScript;
				if(unitScript.IsPrimary() == 1)
				{ud.crossSectionSubmesh = -2;}
				ud.CutMT(this.gameObject, 3.137f, unitScript.GetVelocity());
			}

			PlayAudioOn playAudioOn = modelOb.GetComponent<PlayAudioOn>();

			// The unit's destroy sound plays only when the model carries no PlayAudioOn component.
			if(playAudioOn == null 
				&& unitScript.destroySound != null)
			{
				// Play my boom sample
				AudioSource aSource = MasterAudio.PlayAt(
					unitScript.destroySound, 
					transform.position,
					0.511f,
					Random.Range(0.911f, 0.989f));

				if(aSource != null)
				{aSource.gameObject.name = "u " + unitScript.unitID + " - destroy";}
			}
		}
	}

	[RPC]
	public void SetModelID(string incModelId)
	{
		modelID = incModelId;
		if(MasterConnect.isDedicatedServer >= 1)
		{
			return;
		}
		// get modelFab
		modelFab = MasterUnits.GetModelFab(modelID);

		// destroy old 
		if(modelOb)
		{Destroy(modelOb);}

		// create new
		modelOb = Instantiate(
			modelFab,
			transform.position,
			transform.rotation) as GameObject;
			modelOb.layer = LayerMask.NameToLayer("unit");
			modelOb.SendMessage("SetOwner", this.gameObject, SendMessageOptions.DontRequireReceiver);
		modelTrans = modelOb.transform;
		modelTrans.parent = modelParent;

		// Reapplying the stored mode lets a SetVisible call made before any model existed take
		// effect on the new instance.
		SetVisible(visible);
	}

	public GameObject CreateExplosion()
	{
		// The main explosion spawns slightly below the unit under the shared effects transform;
		// primary units also get a second one told its owner and team.
		GameObject retOb = Instantiate(
			explosionFab,
			transform.position + Vector3.down * 0.666f,
			transform.rotation) as GameObject;
			retOb.transform.parent = MasterGame.effectsTrans;

		SubExplosion subExplo = retOb.transform.GetComponent<SubExplosion>();
		if(subExplo != null)
		{subExplo.SetAnimColor(unitScript.unitColor);}

		// primary cruiser
		if(unitScript.IsPrimary() == 1)
		{
			GameObject retObTwo = Instantiate(
				explosionFabTwo,
				transform.position,
				transform.rotation) as GameObject;
				retObTwo.transform.parent = MasterGame.effectsTrans;
				retObTwo.SendMessage("SetOwner", this.gameObject, SendMessageOptions.DontRequireReceiver);
				retObTwo.SendMessage("SetTeam", unitScript.GetTeamID(), SendMessageOptions.DontRequireReceiver);
		}

		return retOb;
	}

	public void SetVisible(int inc_mode)
	{
		// update local
		visible = inc_mode;

		// The mode is stored even without a model so SetModelID can apply it later; 1 activates,
		// below 1 deactivates, above 1 changes nothing.
		if(modelOb == null)
		{return;}

		// provide a visual update
		if(visible == 1)
		{modelOb.SetActive(true);}

		if(visible < 1)
		{modelOb.SetActive(false);}
	}

	public void AddAttachment(GameObject inc_ob)
	{
		// Null and already-listed objects are ignored, so each attachment appears once.
		if(inc_ob == null)
		{return;}

		if(!attachments.Contains(inc_ob))
		{attachments.Add(inc_ob);}
	}
}
