/*
 * Writes colorVec × colorBrightness with alpha colorAlpha into a material's main color, or into
 * _SpecColor when useSpecular is nonzero. Start falls back to the MeshRenderer's material if none
 * is assigned and applies colorVec. SetColor and SetAlpha change one field and reapply through
 * SetupColor.
 */
using UnityEngine;

[System.Serializable]
public class SetShaderColor : MonoBehaviour
{
	
	public Vector3 colorVec;
	
	public float colorAlpha;
	public float colorBrightness;
	
	public Material uiMaterial;
	
	public int disableOnApp;
	
	public int useSpecular ;

    public SetShaderColor() {
        colorAlpha = 1.0f;
        colorBrightness = 1.0f;
        disableOnApp = 1;
    }

	void Start ()
	{
		// The second assignment replaces the first, leaving the renderer's own material instance.
		if (! uiMaterial
		    && transform.GetComponent(typeof(MeshRenderer)))
		{
			//first material is actually material 0
			uiMaterial = (transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).materials[0] ;	
			
			// other option is to actually fully create a new material
			uiMaterial = (transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).material ;
		}
		SetColor (colorVec);
	}
	
	void Update ()
	{

	}
	
	public void SetAlpha (float incAlpha)
	{
		
		// Alpha outside 0..1 is ignored, but the color is still reapplied.
		if (incAlpha >= 0
		    && incAlpha <= 1)
		    colorAlpha = incAlpha ;
		    
		SetupColor () ;
	}
		
	public void SetColor (Vector3 incColorVec)
	{

		colorVec = incColorVec ;
		
		SetupColor () ;
	}
	
	public void SetupColor ()
	{
		// Without a material, nothing is colored and only a log line is written.
		if (uiMaterial)
		{
			if( useSpecular != 0 )
			{
				// Brightness scales RGB only: colorVec (1, 0.5, 0) at brightness 0.8 gives (0.8,
				// 0.4, 0).
				uiMaterial.SetColor ("_SpecColor", new Color (colorVec.x * colorBrightness, colorVec.y * colorBrightness, colorVec.z * colorBrightness, colorAlpha)) ;
			}
			else	
			{
				uiMaterial.color = new Color (colorVec.x * colorBrightness, colorVec.y * colorBrightness, colorVec.z * colorBrightness, colorAlpha) ;
			}
		} else {
			Debug.Log ("ui Material not set setshadercolor line 56" + transform.name) ;
		}
	}
}
