/*
 * Stores one UnityEngine CharacterInfo record on a game object.
 */
using UnityEngine;

public class CharData : MonoBehaviour {
	public CharacterInfo cinfo = new CharacterInfo();
}
