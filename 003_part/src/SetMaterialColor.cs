using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Colour helpers that act on the material at mat_index of every renderer on an object and its children.
/// </summary>
public class SetMaterialColor : MonoBehaviour {

	public static Color RandomColor() {
		return new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f);
	}

	public static void SetObjectColor(GameObject inc_ob, Color inc_color, int mat_index = 0) {
		foreach (Material mat in GetMaterials(inc_ob, mat_index)) {
			mat.color = inc_color;
		}
	}

	/// <summary>
	/// Keeps each material's colour and changes only its alpha.
	/// </summary>
	public static void SetObjectColorAlpha(GameObject inc_ob, float inc_alpha, int mat_index = 0) {
		foreach (Material mat in GetMaterials(inc_ob, mat_index)) {
			Color tempColor = mat.color;
			tempColor.a = inc_alpha;
			mat.color = tempColor;
		}
	}

	public static void SetObjectEmissionColor(GameObject inc_ob, Color inc_color, int mat_index = 0) {
		foreach (Material mat in GetMaterials(inc_ob, mat_index)) {
			mat.SetColor("_EmissionColor", inc_color);
			mat.EnableKeyword("_EMISSION");
		}
	}

	/// <summary>
	/// Reading materials gives each renderer its own copies, so other objects sharing a material keep their colour.
	/// </summary>
	private static List<Material> GetMaterials(GameObject inc_ob, int mat_index) {
		List<Material> mats = new List<Material>();
		if (inc_ob == null) { return mats; }
		foreach (Renderer rend in inc_ob.GetComponentsInChildren<Renderer>()) {
			Material[] rendMats = rend.materials;
			if (rendMats.Length > mat_index) {
				mats.Add(rendMats[mat_index]);
			}
		}
		return mats;
	}
}
