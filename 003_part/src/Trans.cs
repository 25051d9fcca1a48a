using UnityEngine;

/// <summary>
/// Static transform helpers. The rotation helpers are UnitRotation's, which already holds them.
/// </summary>
public static class Trans {

	public static Quaternion QuatY ( float inc_y ) { return UnitRotation.QuatY( inc_y ); }
	public static Quaternion QuatEul ( Vector3 inc_vec ) { return UnitRotation.QuatEul( inc_vec ); }
	public static Quaternion QuatEul ( float inc_x, float inc_y, float inc_z ) { return UnitRotation.QuatEul( inc_x, inc_y, inc_z ); }
	public static Quaternion QuatAddY ( Quaternion inc_quat, float inc_y ) { return UnitRotation.QuatAddY( inc_quat, inc_y ); }

	// Wraps into 0..360, e.g. -30 gives 330.
	public static float ClampAngle ( float inc_angle ) { return UnitRotation.ClampAngle( inc_angle ); }

	// Wraps into 0..2pi, e.g. -1 gives 5.28.
	public static float ClampRad ( float inc_rad ) {
		float full = Mathf.PI * 2f;
		inc_rad = inc_rad % full;
		return inc_rad < 0f ? inc_rad + full : inc_rad;
	}

	// A random unit vector.
	public static Vector3 RandomDirection () { return Random.onUnitSphere; }

	// Zeroes the local pose: position zero, no rotation, scale one.
	public static void Localize ( Transform inc_trans ) {
		inc_trans.localPosition = Vector3.zero;
		inc_trans.localRotation = Quaternion.identity;
		inc_trans.localScale = Vector3.one;
	}

	public static void Localize ( GameObject inc_ob ) { Localize( inc_ob.transform ); }

	// Parents inc_ob under inc_parent and zeroes its local pose.
	public static void Localize ( GameObject inc_ob, GameObject inc_parent ) { inc_ob.Localize( inc_parent ); }

	public static int ParseInt ( object inc_object ) { return GameObjectExtension.ParseInt( null, inc_object ); }
}
