/*
 * Draws a unit's name as a separate TextMesh object under the shared nameTain container, created
 * in Awake. Each frame it hides the label when the unit is off screen or the text is empty.
 * Otherwise it places the label at an offset turned by the viewer's yaw and faces it to the
 * camera. Scale is recomputed whenever the world camera's orthographic size changes, so the label
 * keeps its screen size, and enabling, disabling and destroying the component carry over to the
 * label object.
 */
using UnityEngine;

public class UnitLabel : MonoBehaviour
{
	public static Camera UICamera;
	public static Camera worldCamera;

	public Font textFont;
	public GameObject nameOb;
	public TextMesh textMesh;
	string lastText;
	float lastCamSize;
	public Color textColor = Color.white;
	public float textAlpha = 0.8f;
	public float textScale = 0.4995f;
	public Vector3 textFollowPosition = new Vector3(0.05f,-0.405f,1.61f);
	//mesh only
	[HideInInspector]
	public MeshRenderer textmeshRenderer;
	public static Transform nameTain;

	private Transform thisTransform;
	[HideInInspector]
	public Unit unitScript;

	// Use this for initialization
	public void Awake (){
		unitScript = transform.GetComponent<Unit>();
		thisTransform = transform;

		if (!textFont)
		{
			textFont = (Font)Resources.Load("other/fonts/atomics");
		}

		// These are static, so each Awake overwrites them for all labels.
		UICamera = MasterCamera.uiCamera;
		worldCamera = MasterCamera.mainCamera;
		makeNameObject();
		SetPosition();
	}

	public void Start(){
		SetScale();
		SetPosition();
	}

	// Update is called once per frame
	public void Update (){
		if (unitScript.IsOnScreen() < 1 || textMesh.text == "")
		{
			if (nameOb.active)
			{
				nameOb.SetActive(false);
			}
		}
		else
		{
			if (!nameOb.active)
			{
				nameOb.SetActive(true);
			}
			SetPosition();
		}
	}

	public void SetPosition(){
		// The follow offset is rotated by the viewer's yaw and subtracted, so the label stays on
		// the same screen side of the unit whatever the camera heading.
		Vector3 temPos = (thisTransform.position - Quaternion.Euler(0, Viewer.GetYRot(), 0) * textFollowPosition);
		if(MasterCamera.rotationMode < -1)
		{
			nameOb.transform.rotation = MasterCamera.thirdCamera.transform.rotation;
		}else
		{
			nameOb.transform.rotation = Trans.QuatEul(90, Viewer.GetYRot(), 0);
		}
		if (lastCamSize != worldCamera.orthographicSize)
		{
			SetScale();
		}
		nameOb.transform.position = temPos + new Vector3(0, -1.62f, 0);
	}

	public void SetScale(){
		lastCamSize = worldCamera.orthographicSize;
		float tempPrimFactor = 1;
		if (unitScript.IsPrimary() > 0){
			tempPrimFactor = 2;
		}
		// Scale grows with the ratio of world to UI camera size, so sizes 20 and 10 double it, and
		// primary units are doubled again.
		nameOb.transform.localScale = new Vector3(tempPrimFactor*MasterUI.UIScale*textScale*lastCamSize/MasterUI.GetFontScaleFactor()/UICamera.orthographicSize,
		                                          tempPrimFactor*MasterUI.UIScale*textScale*lastCamSize/MasterUI.GetFontScaleFactor()/UICamera.orthographicSize, nameOb.transform.localScale.z);
	}


	public void SetText(string incText){
		if (!textMesh){
			return;
		}
		textMesh.text = incText;
		nameOb.name = "label " + unitScript.unitID + " " + unitScript.GetClass().GetName();

		// The label sits 1.382 radii out, using the stat bar radius when it is set and the
		// collider radius otherwise.
		if (unitScript.statbar.statbarRadius > 0)
		{
			textFollowPosition.z = 1.382f * unitScript.statbar.statbarRadius;
		}else{
			textFollowPosition.z = 1.382f * unitScript.colliderRadius;
		}
	}

	public void makeNameObject()
	{
		nameOb = new GameObject();
		nameOb.name = "" + unitScript.unitID;

		Quaternion tempRot = nameOb.transform.localRotation;
		tempRot.eulerAngles = new Vector3(90,tempRot.eulerAngles.y,tempRot.eulerAngles.z);
		nameOb.transform.localRotation = tempRot;

		SetScale();
		nameOb.transform.parent = nameTain;
		nameOb.transform.position = transform.position;

		textmeshRenderer = nameOb.AddComponent<MeshRenderer>();
		textMesh = nameOb.AddComponent<TextMesh>();

		textMesh.text = unitScript.unitName;
		textMesh.alignment = TextAlignment.Center;
		textMesh.anchor = TextAnchor.UpperCenter;

		// The material is copied so per-label colour changes leave the font's shared material
		// alone.
		textmeshRenderer.material = new Material(textFont.material);
		SetTextColor(textColor);

		textMesh.font = textFont;
	}

	public void SetTextColor(){
		SetTextColor(textColor);
	}

	public void SetTextColor(Color inc_color)
	{
		textColor = inc_color;
		// Alpha always comes from textAlpha, whatever the incoming colour has.
		textColor.a = textAlpha;
		if(textmeshRenderer!=null) textmeshRenderer.material.color = textColor;
	}

	public void Destroying(string inc_param)
	{
		if (nameOb != null){
			nameOb.SetActive(false);
		}
	}


	public void SetTeam(int inc_team) {
		SetTextColor(MasterPlayers.GetTeam(inc_team).GetColor());
	}

	public void OnTeamSet(int inc_team)
	{
		SetTeam(inc_team);
	}

	public void OnEnable(){
		if (nameOb != null){
			nameOb.SetActive(true);
		}
	}

	public void OnDisable()
	{
		if (nameOb != null){
			nameOb.SetActive(false);
		}
	}

	public void OnDestroy()
	{
		Destroy(nameOb);
	}



}
