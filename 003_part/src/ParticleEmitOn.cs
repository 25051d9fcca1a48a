/*
 * Drives a particle system through bursts or continuous emission, started on Awake or Start or
 * repeated at an interval. It can cap the emit count, stop when a watched object is gone, and
 * destroy itself once emission has stopped and the last particles' lifetime has passed. Emit and
 * Update share timeLastEmit and emitting to make these decisions.
 */
using UnityEngine;

public class ParticleEmitOn : MonoBehaviour {
	public ParticleSystem partSys;
	public int emitOnStart = 0;
	public int emitQty = 0;
	public int useEmitWhileObject = 0;
	public GameObject emitWhileObject;
	[HideInInspector]
	public int emits = 0;
	public double emitInterval = -1;
	public int destroyWhenDone = 1;
	public int emitting = -1;
	public int screenOnly = 1;
	public int maxEmits = -1;

	[HideInInspector]
	public double timeLastEmit = -1;

	public void Awake(){
		if(partSys == null){
			partSys = gameObject.GetComponent<ParticleSystem>();
		}
		// emitOnStart 2 emits already in Awake; 1 waits for Start.
		if(emitOnStart == 2){
			Emit();
		}
	}
	// Use this for initialization
	public void Start () {
		if(partSys == null){
			partSys = gameObject.GetComponent<ParticleSystem>();
		}
		if(partSys == null){
			enabled = false;
			return;
		}
		// Mode 2 watches the parent, then behaves as mode 1.
		if(useEmitWhileObject == 2 && transform.parent != null){
			emitWhileObject = transform.parent.gameObject;
			useEmitWhileObject = 1;
		}
		timeLastEmit = MasterTime.gameTime;
		if(emitOnStart == 1)
			Emit();
		// -1 means decide now: an interval, or active emission with a positive rate, turns
		// emitting on.
		if(emitting == -1){
			if(emitInterval >= 0 || (partSys.enableEmission && partSys.emissionRate > 0)){
				emitting = 1;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(useEmitWhileObject > 0 && emitWhileObject == null){
			StopEmitting();
		}
		if((destroyWhenDone > 0) && emitting < 1){
			// Destroys once the system is dead, or once startLifetime has passed since the last
			// emit.
			if(partSys.IsAlive() == false || MasterTime.gameTime > (partSys.startLifetime + timeLastEmit)){
				Destroy(gameObject);
				return;
			}
		}
			
		if(emitting == 1){
			if(emitInterval >= 0){
				// The interval is divided by timeScale: interval 2 at timeScale 0.5 waits until
				// timeLastEmit + 4.
				if((emitInterval/Time.timeScale + timeLastEmit) <= MasterTime.gameTime){
					if(useEmitWhileObject != -1 || emitWhileObject == null)
						Emit();
				}
			} else {
				// Continuous emission keeps timeLastEmit current, so the destroy countdown starts
				// when emission stops.
				if(partSys.enableEmission)
					timeLastEmit = MasterTime.gameTime;
			}
		}
	}

	public void Emit(){
		// -1 means unlimited. With maxEmits 3, calls at emits 0, 1 and 2 pass, and the fourth sets
		// emitting to 0.
		if(maxEmits > -1 && emits > (maxEmits -1)){
			emitting = 0;
			return;
		}
		timeLastEmit = MasterTime.gameTime;
		// Off-screen calls still reset the timer and count toward maxEmits.
		if(screenOnly == 0 || Viewer.IsPositionOnScreen(transform.position) > 0){
			if(emitQty > 0){
				partSys.Emit(emitQty);
				partSys.Play();
			} else {
				partSys.Play();
				partSys.enableEmission = true;
			}
		}
		emits++;
	}

	public void StopEmitting(){
		partSys.enableEmission = false;
		emitting = 0;
	}

}
