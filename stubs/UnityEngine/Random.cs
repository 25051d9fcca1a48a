// Stand-in for the engine's Random (UnityEngine): seedable xorshift128 generator.
using System;

namespace UnityEngine;

public static class Random
{
	static uint s0, s1, s2, s3;
	static Random() { seed = Environment.TickCount; }

	public static int seed {
		get => (int)s0;
		set { s0 = (uint)value; s1 = s0 * 1812433253u + 1u; s2 = s1 * 1812433253u + 1u; s3 = s2 * 1812433253u + 1u; }
	}

	static uint Next()
	{
		uint t = s0 ^ (s0 << 11);
		s0 = s1; s1 = s2; s2 = s3;
		return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
	}

	public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;	// 0..1 inclusive
	public static float Range(float min, float max) => min + (max - min) * value;
	public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));

	public static Vector3 insideUnitSphere {
		get {
			while (true) {
				var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				if (v.sqrMagnitude <= 1f) return v;
			}
		}
	}

	public static Vector3 onUnitSphere {
		get {
			while (true) {
				var v = insideUnitSphere;
				if (v.sqrMagnitude > 1e-6f) return v.normalized;
			}
		}
	}
}
