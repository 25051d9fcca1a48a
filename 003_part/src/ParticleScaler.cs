/*
 * Records each child particle system's start size on Awake, plus its renderer's length and
 * velocity scales. Start or UpdateScale multiplies them by the magnitude of this object's local
 * scale. initialSizes is a flat list read back in the same order, so the children and their
 * renderers must be unchanged since Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleScaler : MonoBehaviour {
	List<float> initialSizes = new List<float>();
	void Awake () {
		ParticleSystem[] ourPartSys = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem partSys in ourPartSys){
			initialSizes.Add(partSys.startSize);
			ParticleSystemRenderer partRend = partSys.GetComponent<ParticleSystemRenderer>();
			if(partRend){
				initialSizes.Add(partRend.lengthScale);
				initialSizes.Add(partRend.velocityScale);
			}
		}
	}
	
	public void Start () {
		UpdateScale();
	}

	public void UpdateScale(){
		int initPtr = 0;
		ParticleSystem[] ourPartSys = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem partSys in ourPartSys){
			// Scale (1,1,1) has magnitude about 1.732, so a start size of 1 becomes about 1.732.
			partSys.startSize = initialSizes[initPtr++] * gameObject.transform.localScale.magnitude;
			ParticleSystemRenderer partRend = partSys.GetComponent<ParticleSystemRenderer>();
			if(partRend){
				partRend.lengthScale = initialSizes[initPtr++] * gameObject.transform.localScale.magnitude;
				partRend.velocityScale = initialSizes[initPtr++] * gameObject.transform.localScale.magnitude;
			}
		}
	}
}
