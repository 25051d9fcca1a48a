/*
 * Plays one-shot 3D sounds by spawning a temporary GameObject with an AudioSource, and does
 * nothing on a dedicated server. Play parents the object under the listener, so incPos is an
 * offset from the listener. PlayAt gets its object from NewAudioSource, which parents it under
 * MasterGame.soundsTrans, and skips positions that are off screen. Both set linear rolloff and
 * turn off doppler, then schedule the object's destruction once the clip has finished.
 */
using UnityEngine;

public class MasterAudio : MonoBehaviour {
	

	public MasterAudio () {

	}

	
	public static AudioSource Play (AudioClip clip, float volume=0.5f, float pitch=1f, int prior=130, Vector3 incPos = default(Vector3)) {
		
		if (clip == null || MasterConnect.isDedicatedServer > 0) {
			return null;
		}
		
		GameObject obj = new GameObject("MasterAudioSpawn");
		// With the listener as parent, the default zero incPos puts the sound on the listener
		// itself.
		obj.transform.parent = Viewer.listenerTrans;
		
		AudioSource source = obj.AddComponent<AudioSource>();
		source.transform.localPosition = incPos;
		
		
		//name object
		source.gameObject.name = clip.name;
		
		source.rolloffMode = AudioRolloffMode.Linear;
		
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		
		source.spatialBlend = 1f;
		source.dopplerLevel = 0f;
		
		
		source.Play();

		//destroy gameObject when done
		Destroy(source.gameObject, clip.length / Mathf.Abs(pitch) + 0.333f);
		
		return source;
	}
	
	public static AudioSource PlayAt (AudioClip clip, Vector3 incPos = default(Vector3), float volume=1f, float pitch=1f, int prior=129) {
		
		//return null if: missing clip, not on screen, server
		if (clip == null || Viewer.IsPositionOnScreen(incPos) < 1 || MasterConnect.isDedicatedServer > 0) {
			return null;
		}
		
		AudioSource source = NewAudioSource();
		source.transform.localPosition = incPos;
		
		
		//name object
		source.gameObject.name = clip.name;
		
		source.rolloffMode = AudioRolloffMode.Linear;
		
		// Full volume within 4.667 units, then linear fade to silence at 57.
		source.minDistance = 4.667f;
		source.maxDistance = 57;
		
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		
		source.spatialBlend = 1f;
		source.dopplerLevel = 0f;
		
		source.Play();

		//destroy gameobject
		Destroy(source.gameObject, clip.length / Mathf.Abs(pitch) + 0.337f);
		
		return source;
	}
	
	
	public static AudioSource NewAudioSource () {
		
		GameObject NewSoundObj = new GameObject("MasterAudioSpawn");
		NewSoundObj.transform.parent = MasterGame.soundsTrans;
		
		AudioSource source = NewSoundObj.AddComponent<AudioSource>();
		
		return source;
	}

}
