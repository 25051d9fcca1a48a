// Stand-in for the engine's audio (UnityEngine): sources, clips and the listener as data; nothing is heard.
namespace UnityEngine {
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object {
		public float length { get; set; }
	}

	public class AudioListener : Behaviour {
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour {
		[System.NonSerialized] bool playing;
		float end; // Time.time at which the clip has played through
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, dopplerLevel = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
		public bool mute, loop;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		// Plays until Stop, or until the clip's length has passed (a looping clip or one without a length plays until stopped).
		public bool isPlaying { get { return playing && (loop || clip.length <= 0f || Time.time < end); } }
		public void Play() {
			playing = clip != null;
			if (playing) end = Time.time + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
		}
		public void Stop() { playing = false; }

		// A "One shot audio" object with a source playing the clip, removed when the clip is over.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) {
			if (clip == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource s = go.AddComponent<AudioSource>();
			s.clip = clip; s.volume = volume; s.spatialBlend = 1f;
			s.Play();
			Object.Destroy(go, clip.length * Time.timeScale);
		}
	}
}
