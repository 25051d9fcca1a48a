/*
 * Static helpers that copy materials loaded from Resources and color a renderer's materials.
 * Others turn a color into a six-digit hex string, coerce boxed values to numbers or strings,
 * break up rich-text tags and sum dictionary values.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialHelper : MonoBehaviour {

	public MaterialHelper(){}
	/// <summary>
	/// Digit lookup table used by IntToHex.
	/// </summary>
	public static string hexAlpha = "0123456789ABCDEF";

	public static Material CreateMaterialTransparent(){
		// new Material makes a copy, so the loaded resource stays unchanged.
		Material temp = new Material(Resources.Load("materials/StandardFadeDull") as Material);
		temp.SetFloat("_Mode", 2);
		temp.SetFloat("_Glossiness", 0f);
		return temp;
	}

	public static Material CreateMaterialDull(){
		Material temp = new Material(Resources.Load("materials/StandardDull") as Material);
		return temp;
	}

	public static void SetObjectColor(GameObject inc_ob, Color inc_color, int mat_index = 0){
		Renderer ourRend = inc_ob.GetComponent<MeshRenderer>();
		if(ourRend != null){
			// A renderer with no materials gets a dull one only when index 0 was asked for; other
			// out-of-range indices do nothing.
			if(mat_index == 0 && ourRend.materials.Length == 0){
				ourRend.material = CreateMaterialDull();
			}
			// Reading renderer.materials gives this renderer its own material instances, so other
			// objects sharing the material are unaffected.
			if(ourRend.materials.Length > mat_index)
				ourRend.materials[mat_index].color = inc_color;
		}
	}

	public static void SetObjectEmissionColor(GameObject inc_ob, Color inc_color, int mat_index = 0){
		Renderer ourRend = inc_ob.GetComponent<MeshRenderer>();
		if(ourRend != null){
			if(ourRend.materials.Length > mat_index){
				ourRend.materials[mat_index].SetColor("_EmissionColor", inc_color);
				ourRend.materials[mat_index].EnableKeyword("_EMISSION");
			}
		}
	}

	public static string ColorToHex(Color color) {
		// Two digits per channel, alpha ignored. For r = 0.5: 127.5 / 16 floors to 7 and 127.5 %
		// 16 = 15.5 rounds to 16, which IntToHex turns into F, giving 7F.
		return IntToHex( ((int)Mathf.Floor((((float)color.r) * 255)/16)) )  + IntToHex( ((int)Mathf.Round((((float)color.r) * 255)%16))) + IntToHex( ((int)Mathf.Floor((((float)color.g) * 255)/16)) )  + IntToHex( ((int)Mathf.Round((((float)color.g) * 255)%16))) + IntToHex( ((int)Mathf.Floor((((float)color.b) * 255)/16)) )  + IntToHex( ((int)Mathf.Round((((float)color.b ) * 255)%16)));
	}


	private static string IntToHex(int inc_int){
		// Any out-of-range digit, including 16 from rounding, becomes F.
		if(inc_int > 15 || inc_int < 0)
			return "F";
		return string.Empty + hexAlpha[inc_int];
	}

	/// <summary>
	/// Floats and doubles are truncated toward zero. Unparsable strings, null and other types give
	/// 0.
	/// </summary>
	public static int ParseInt(object inc_object){
		if(inc_object is int)
			return (int) inc_object;
		if(inc_object is float)
			return (int) ((float) inc_object);
		if(inc_object is double)
			return (int) ((double) inc_object);
		if(inc_object is string){
			int result = 0;
			int.TryParse((string) inc_object, out result);
			return result;
		}
		return 0;
	}

	public static float ParseFloat(object inc_object){
		if(inc_object is float)
			return (float) inc_object;
		if(inc_object is double)
			return (float) ((double) inc_object);
		if(inc_object is int)
			return (float) ((int) inc_object);
		if(inc_object is string){
			float result = 0;
			float.TryParse((string) inc_object, out result);
			return result;
		}
		return 0f;
	}

	public static double ParseDouble(object inc_object){
		if(inc_object is double)
			return (double) inc_object;
		if(inc_object is float)
			return (double) ((float) inc_object);
		if(inc_object is int)
			return (double) ((int) inc_object);
		if(inc_object is string){
			double result = 0;
			double.TryParse((string) inc_object, out result);
			return result;
		}
		return 0;
	}

	/// <summary>
	/// Expects a non-null argument; anything that isn't a string is converted with ToString.
	/// </summary>
	public static string ParseString(object inc_object){
		if(inc_object is string)
			return (string) inc_object;
		return inc_object.ToString();
	}

	/// <summary> Returns a clone of the input string, with empty bold tags (<b></b>) added after the opening bracket of every color, italic, bold, material, size or quad rich text tag. </summary>
	public static string SanitizeRichText(string inc_string){
		string outString = string.Empty;
		// Copies each character, then inserts <b></b> after a < or a </ when the next letters
		// start co, i, b, ma, si or qu. For example, <color=red> becomes <<b></b>color=red>.
		for(int i = 0; i < inc_string.Length; i++){
			outString += inc_string[i];
			// Two characters must follow; a < in the last two positions is copied unchanged.
			if(inc_string.Length > (i + 2)){
				if((inc_string[i] == '<')
				|| ((inc_string[i] == '/') && ((i > 0) && (inc_string[i -1] == '<')))){
					if((inc_string[i+1] == 'c' && inc_string[i+2] == 'o')
					|| inc_string[i+1] == 'i'
					|| inc_string[i+1] == 'b'
					|| (inc_string[i+1] == 'm' && inc_string[i+2] == 'a')
					|| (inc_string[i+1] == 's' && inc_string[i+2] == 'i')
					|| (inc_string[i+1] == 'q' && inc_string[i+2] == 'u')
					){
						outString += "<b></b>";
					}
				}
			}
		}
		return outString;
	}

	/// <summary>
	/// An empty dictionary gives 0.
	/// </summary>
	public static int SumDictionaryInt(Dictionary<int, int> inc_dict){
		int theSum = 0;
		foreach(KeyValuePair<int, int> entry in inc_dict){
			theSum += entry.Value;
		}
		return theSum;
	}
}
