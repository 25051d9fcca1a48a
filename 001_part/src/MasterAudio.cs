/*
 * Plays one-shot 3D sounds through static helpers. Each call creates a fresh GameObject with an
 * AudioSource under MasterGame.soundsTrans, then sets linear rolloff from 4.667 to 57 units, full
 * 3D blend and no doppler. It plays the clip and schedules the object's destruction. The
 * four-argument overload forwards to MasterAudio.PlayAt with 128 as the extra argument.
 */
using UnityEngine;

[System.Serializable]
public class masterAudio : MonoBehaviour
{
	
	void Start ()
	{
	}
	
	void Update ()
	{
	}
	
	public static AudioSource PlayAt(AudioClip clip, Vector3 incLoc, float volume, float pitch)
	{
		return MasterAudio.PlayAt (clip, incLoc, volume, pitch, 128);
	}
	
	public static AudioSource PlayAt(AudioClip clip, Vector3 incLoc, float volume, float pitch, int prior)
	{
		AudioSource source = NewAudioSource ();
		// incLoc is applied as a local position under MasterGame.soundsTrans.
		source.transform.localPosition = incLoc;
		source.gameObject.name = clip.name;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.minDistance = 4.667f;
		source.maxDistance = 57;
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.spatialBlend = 1;
		source.dopplerLevel = 0;
		// Lifetime example: a 2 s clip at pitch 0.5 lives (2 + 0.337) / 0.5 = 4.674 s; Mathf.Abs
		// keeps negative pitches positive.
		source.Play ();
		// destroy the spawned source once the clip has finished at this pitch
		Destroy (source.gameObject, (clip.length + 0.337f) / Mathf.Abs (pitch));
		return source;
	}
	
	public static AudioSource NewAudioSource ()
	{
		GameObject spawn = new GameObject ("MasterAudioSpawn");
		spawn.transform.parent = MasterGame.soundsTrans;
		return spawn.AddComponent (typeof(AudioSource)) as AudioSource;
	}
	
}
