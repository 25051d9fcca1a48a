/*
 * Extension helpers for GameObject: assigning a layer to an object and every descendant,
 * reparenting an object and then passing its transform to Trans.Localize, telling a destroyed
 * Unity object apart from a plain null reference, and turning a loosely typed value into an int.
 */
using UnityEngine;

public static class GameObjectExtension {

	// layers
	public static void SetLayer ( this GameObject parent, string layer_name ) {
		SetLayerChildren( parent, layer_name );
	}

	public static void SetLayerChildren ( this GameObject parent, string layer_name ) {
		SetLayerChildren( parent, MasterGame.GetLayer( layer_name ) );
	}

	public static void SetLayerChildren ( this GameObject parent, int layer ) {
		parent.layer = layer;
		// Passing true includes inactive descendants, and the result also contains the parent's
		// own transform.
		Transform[] transforms = parent.transform.GetComponentsInChildren<Transform>( true );
		foreach ( Transform child in transforms ) {
			child.gameObject.layer = layer;
		}
	}

	public static void Localize ( this GameObject gob, GameObject inc_parent ) {
		Localize( gob, inc_parent.transform );
	}

	public static void Localize ( this GameObject gob, Transform inc_parent ) {
		gob.transform.parent = inc_parent;
		Localize( gob );
	}

	public static void Localize ( this GameObject parent ) {
		Trans.Localize( parent.transform );
	}

	public static bool IsDestroyed(this GameObject go)
	{
		// Unity's overloaded == reports a destroyed object as null while the C# reference is still
		// set, so this is true only for destroyed objects and false for a real null.
		return go == null && !object.ReferenceEquals(go, null);
	}

	public static bool IsNullOrDestroyed(this GameObject gameObject)
	{
		object obj = gameObject;
		return obj == null || (obj is Object && (Object)obj == null);
	}

	public static int ParseInt ( this MonoBehaviour thisMono, object inc_object ) {
		// Floats and doubles are cast, which truncates toward zero (2.9f gives 2, -2.9 gives -2);
		// a string that fails to parse, or any other type such as long, gives 0.
		if ( inc_object is int ) return (int) inc_object;
		else if ( inc_object is float ) return (int) (float) inc_object;
		else if ( inc_object is double ) return (int) (double) inc_object;
		else if ( inc_object is string ) {
			int intt = 0;
			int.TryParse( inc_object as string, out intt );
			return intt;
		}
		return 0;
	}
}
