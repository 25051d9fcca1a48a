/*
 * Plays a random clip from audioClips through MasterAudio at this object's position. playOn picks
 * the moment: 5 in Awake, 1 in Start, 2 in OnDestroy, 3 or 4 when Destroying is called, or every
 * playFreq seconds of MasterTime.gameTime from Update. The single audioClip is folded into the
 * list before the first play.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class PlayAudioOn : MonoBehaviour {

	public AudioClip audioClip;
	public List<AudioClip> audioClips;
	public float audioVolume = 0.9f;
	public float audioPitch = 1f;
	public float audioPitchRand = 1f;
	public int priority = 128;

	[FormerlySerializedAs("playOnStart")]
	public int playOn = 1;
	public string playOnParam = string.Empty;
	
	public double playFreq = -1f;
	private double prevPlayed = -1f;

	private void Awake () {
		if ( playOn == 5 )
			PlayAudio();
	}

	// Use this for initialization
	private void Start () {
		if ( playOn == 1 )
			PlayAudio();

		// With the default of -1, Update stops; a playFreq of 0 keeps Update running, but it never
		// plays anything.
		if ( playFreq < 0f )
			this.enabled = false;
	}
	
	// Update is called once per frame
	private void Update () {
		if ( playFreq > 0f )
			PlayAudio();
	}

	public void Destroying ( string inc_param ) {
		if ( playOn == 3 || ( playOn == 4 && inc_param == "hit" ) ) {
			// With no playOnParam, any parameter except "silent" plays; otherwise only an exact
			// match plays. Mode 4 also requires "hit".
			if ( ( playOnParam == string.Empty && inc_param != "silent" )
			    || playOnParam == inc_param )
				PlayAudio();
		}
	}

	public void OnDestroy () {
		if ( playOn == 2 )
			PlayAudio();
	}

	public void PrepareClips () {
		// prevPlayed is -1 only until the first play, so the clip is moved into the list once;
		// afterwards audioClip holds the most recently chosen clip.
		if ( prevPlayed == -1d && audioClip != null ) {
			audioClips.Add( audioClip );
			audioClip = null;
		}
	}

	public void PlayAudio () {
		PrepareClips();
		if ( playFreq > 0f ) {
			// With playFreq 2 and a last play at gameTime 10, calls are skipped until gameTime
			// reaches 12; the equality check blocks a second play in the same tick.
			if ( ( prevPlayed + playFreq > MasterTime.gameTime )
			    || ( prevPlayed == MasterTime.gameTime ) )
				return;
		}
		prevPlayed = MasterTime.gameTime;
		if ( audioClips.Count < 1 )
			return;
		audioClip = audioClips[ Random.Range( 0, audioClips.Count ) ];
		if ( audioClip == null )
			return;
		// Pitch is scaled by a random factor between 1 and audioPitchRand, so 1.2 gives a pitch of
		// 1 to 1.2 and the default 1 keeps it fixed.
		AudioSource asource = MasterAudio.PlayAt( audioClip, transform.position, audioVolume, audioPitch * Random.Range(1f, audioPitchRand), priority );
		if ( asource != null )
			asource.gameObject.name = gameObject.name + " -PlayAudioOn";
	}
}
