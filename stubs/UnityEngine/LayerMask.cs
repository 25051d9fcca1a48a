// Stand-in for the engine's LayerMask (UnityEngine): layer bits and the project's layer names.
namespace UnityEngine;

public struct LayerMask
{
	// the engine's built-in layers, then the names the game asks for (the project's layer settings are not shipped)
	static readonly string[] names = BuildNames();

	static string[] BuildNames()
	{
		string[] n = new string[32];
		n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
		n[8] = "unit"; n[9] = "wall"; n[10] = "util"; n[11] = "debris"; n[12] = "only_debris";
		n[13] = "projectile"; n[14] = "ui"; n[15] = "map";
		return n;
	}

	int mask;

	public int value { get => mask; set => mask = value; }

	public static implicit operator int(LayerMask m) => m.mask;
	public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

	public static int NameToLayer(string name) => name == null ? -1 : System.Array.IndexOf(names, name);
	public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

	public static int GetMask(params string[] layerNames)
	{
		int m = 0;
		foreach (string s in layerNames) { int l = NameToLayer(s); if (l != -1) m |= 1 << l; }
		return m;
	}
}
