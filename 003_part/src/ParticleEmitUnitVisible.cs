/*
 * Plays the particle system while the owning Unit's visibleLocal is positive and stops it
 * otherwise. The owner comes from Utility.GetOwner.
 */
using UnityEngine;

public class ParticleEmitUnitVisible : MonoBehaviour {

	public Utility utilScript;
	public Unit unitScript;
	public ParticleSystem partSys;

	void Start () {
		partSys = transform.GetComponent<ParticleSystem>();
		if(utilScript != null)
			unitScript = utilScript.GetOwner();
	}
	
	void Update () {
		if(unitScript != null){
			if(unitScript.visibleLocal > 0){
				if(!partSys.isPlaying)
					partSys.Play();
			} else {
				if(partSys.isPlaying)
					partSys.Stop();
			}
		}
	}
}
