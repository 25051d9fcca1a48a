/*
 * One row of the list: a background plane with a trigger collider and hover tooltip, a name text
 * mesh on the left and a score text mesh on the right, stacked by pos. SetTeam and SetPlayer link
 * their owner to the row, fill in colours, name and score, and set a click handler that opens the
 * owner's menu. Both text meshes come from one shared static TextGenerator, so each Populate must
 * be followed by its own GetMesh before the next text is built. bgColors[0] is the resting colour
 * and bgColors[1] the hover colour.
 */
using UnityEngine;

public class UIPlayerListItem : MonoBehaviour, ITextShown
{
	public string shownText { get { return nameText + (score != 0 ? " " + Mathf.Floor(score) : ""); } }   // the text the row shows: the name, and the score unless 0
	public static float height = 12f;
	public SubPlayer player;
	public int pos = -1;
	public float score = 0;
	
	public GameObject scoreTextOb;
	public GameObject nameTextOb;
	public GameObject bgOb;
	
	public UITooltipHover tooltip;
	
	private string nameText = string.Empty;
	
	public Color[] bgColors = new Color[3] {
		new Color(0.21f, 0.21f, 0.21f, 0.1f),
		new Color(0.01f, 0.01f, 0.01f, 0.75f),
		new Color(0f, 0f, 0f, 0.88f)
	};
	
	public float width = 88f;
	
	public static TextGenerator textGenerator = null;
	
	// Use this for initialization
	void Start ()
	{
		RefreshPosition();
		gameObject.SetLayerChildren(MasterGame.GetLayer("ui"));
	}
	
	public void SetTeam(SubTeam inc_team)
	{
		inc_team.uiPlayerListItem = this;
		// RefreshBg must come before SetName, since it creates the tooltip that SetName writes to.
		RefreshBg();
		SetName("<color=#" + MaterialHelper.ColorToHex(inc_team.GetColor()) + ">" + inc_team.GetName() + "</color>");
		
		SetScore(inc_team.GetScore("point"));
		
		// A team ID of zero or less gets a fully transparent score, which hides it.
		if(inc_team.teamID > 0)
		{
			SetScoreColor(inc_team.GetColor());
		}
		else
		{
			SetScoreColor(new Color(0f, 0f, 0f, 0f));
		}
		
		tooltip.callbackClick = delegate (object inc_ob) {
			// Right clicks are ignored; any other click opens the team menu.
			if((
				inc_ob is UnityEngine.EventSystems.PointerEventData) && 
				(
					(UnityEngine.EventSystems.PointerEventData)inc_ob
				).button == UnityEngine.EventSystems.PointerEventData.InputButton.Right
			)
			{
				return;
			}
			SetBgColor(bgColors[0]);
			UIMenuFrame.CloseFrames();
			inc_team.OpenMenu();
		};
	}
	
	public void SetPlayer(SubPlayer inc_player)
	{
		inc_player.uiPlayerListItem = this;
		// Each row has its own array, so tinting index 0 with the team colour at alpha 0.25
		// affects only this row. It is set before RefreshBg so the background uses it.
		bgColors[0] = inc_player.GetTeam().GetColor();
		bgColors[0].a = 0.25f;
		RefreshBg();
		SetName(inc_player.GetName());
		
		tooltip.callbackClick = delegate (object inc_ob) {
			SetBgColor(bgColors[0]);
			UIMenuFrame.CloseFrames();
			inc_player.OpenMenu();
		};
		
		SetScore(inc_player.GetScore("point"));
	}
	public void SetCallbackPress(DelegateGameObject incDel)
	{
		if(tooltip == null)
		{
			CreateBGOb();
		}
		if(tooltip != null)
		{
			tooltip.callbackPress = incDel;
		}
	}
	
	public void Refresh()
	{
		RefreshBg();
		SetName(nameText);
		SetScore(score);
		RefreshPosition();
		gameObject.SetLayerChildren(MasterGame.GetLayer("ui"));
	}
	
	public void RefreshPosition()
	{
		// Each row sits height*0.1 below the previous one; with height 12, pos 3 sits at y -3.6.
		transform.localPosition = new Vector3(width * -0.1f, height * -0.1f * pos, 0);
		transform.localRotation = Trans.QuatEul(0, 0, 0);
	}
	public void SetPosition(int inc_pos)
	{
		pos = inc_pos;
		RefreshPosition();
	}
	
	public void SetName(string inc_name)
	{
		nameText = inc_name;
		if(nameTextOb == null)
		{
			nameTextOb = new GameObject(gameObject.name + "txt");
			nameTextOb.layer = MasterGame.GetLayer("ui");
			nameTextOb.AddComponent<MeshRenderer>();
			nameTextOb.AddComponent<MeshFilter>();
			
			nameTextOb.transform.parent = this.transform;
			nameTextOb.Localize();
		}
		
		UnityEngine.TextGenerationSettings textSettings = MasterUI.GetTextGenSettings();
		
		textSettings.textAnchor = TextAnchor.MiddleLeft;
		textSettings.color = Color.white;
		// Text is laid out at twice the row size and scaled by 0.05. With width 88, 176*0.05 =
		// 8.8, which matches the background width of width*0.1 when the font scale factor is 1.
		textSettings.generationExtents = new Vector2(width * 2f, height * 2f);
		
		textSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
		
		if(textGenerator == null)
		{
			textGenerator = new TextGenerator ();
		}
		
		textGenerator.Populate(nameText, textSettings);
		
		nameTextOb.transform.localPosition = new Vector3(0.1f + width * 0.05f, -0.05f * height, -0.01f);
		nameTextOb.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f) * 0.5f / MasterUI.GetFontScaleFactor();
		
		MeshFilter postMesh = nameTextOb.GetComponent<MeshFilter>();
		postMesh.mesh = textGenerator.GetMesh(postMesh.mesh);
		MeshRenderer postMeshRender = nameTextOb.GetComponent<MeshRenderer>();
		postMeshRender.sharedMaterial = MasterUI.GetDefaultFontMaterial();
		postMeshRender.material.color = new Color(1f, 1f, 1f, 0.91f);
		
		// Requires the tooltip to exist already, which RefreshBg or CreateBGOb provides.
		tooltip.text = nameText;
	}
	
	public void SetNameColor(Color inc_color)
	{
		if(nameTextOb == null) {return;}
		MeshRenderer postMeshRender = nameTextOb.GetComponent<MeshRenderer>();
		postMeshRender.material.color = inc_color;
	}
	
	public void SetScore(float inc_score)
	{
		score = inc_score;
		// The score is floored before display, so 12.9 shows as 12. The score colour is set only
		// when the object is first created, and after that through SetScoreColor.
		string score_string = Mathf.Floor(inc_score) + string.Empty;
		if(scoreTextOb == null)
		{
			scoreTextOb = new GameObject(gameObject.name + "txt");
			scoreTextOb.layer = MasterGame.GetLayer("ui");
			MeshRenderer scoreMeshRender = scoreTextOb.AddComponent<MeshRenderer>();
			scoreMeshRender.sharedMaterial = MasterUI.GetDefaultFontMaterial();
			scoreMeshRender.material.color = new Color(1f, 1f, 1f, 0.62f);
			scoreTextOb.AddComponent<MeshFilter>();
			
			scoreTextOb.transform.parent = this.transform;
			scoreTextOb.Localize();
		}
		
		UnityEngine.TextGenerationSettings textSettings = MasterUI.GetTextGenSettings();
		
		textSettings.textAnchor = TextAnchor.MiddleRight;
		textSettings.color = Color.white;
		textSettings.generationExtents = new Vector2(width * 2f, height * 2f);
		
		textSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
		
		if(textGenerator == null)
		{
			textGenerator = new TextGenerator ();
		}
		
		textGenerator.Populate(score_string, textSettings);
		
		scoreTextOb.transform.localPosition = new Vector3(-0.1f + width * 0.05f, -0.05f * height, -0.01f);
		scoreTextOb.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f) * 0.5f / MasterUI.GetFontScaleFactor();
		
		MeshFilter postMesh = scoreTextOb.GetComponent<MeshFilter>();
		postMesh.mesh = textGenerator.GetMesh(postMesh.mesh);
	}
	
	public void SetScoreColor(Color inc_color)
	{
		if(scoreTextOb == null) {return;}
		MeshRenderer postMeshRender = scoreTextOb.GetComponent<MeshRenderer>();
		postMeshRender.material.color = inc_color;
	}
	
	public void RefreshBg()
	{
		if(bgOb == null)
		{
			CreateBGOb();
		}
		if(bgOb != null)
		{
			// The plane is scaled to width*0.1 by height*0.1 and shifted by half of that, down and
			// right of the row origin.
			bgOb.transform.localScale = new Vector3(width * 0.1f, height * 0.1f, 1);
			bgOb.transform.localPosition = new Vector3(width * 0.05f, -height * 0.05f, 0.01f);
			
			SetBgColor(bgColors[0]);
			
			tooltip.relativePos = new Vector3(-width / 20f, 0f, 0f);
		}
	}
	
	public void SetBgColor(Color inc_color)
	{
		if(bgOb == null) {return;}
		MeshRenderer bgRender = bgOb.GetComponent<MeshRenderer>();
		bgRender.material.SetColor("_Color", inc_color);
	}
	
	public void CreateBGOb()
	{
		// Calling this again replaces the background together with its tooltip and collider.
		if(bgOb != null)
		{
			Destroy(bgOb);
		}
		bgOb = new GameObject(gameObject.name + "_bg");
		bgOb.layer = MasterGame.GetLayer("ui");
		bgOb.transform.parent = gameObject.transform;
		bgOb.Localize();
		MeshRenderer bgRender = bgOb.AddComponent<MeshRenderer>();
		MeshFilter bgMesh = bgOb.AddComponent<MeshFilter>();
		bgMesh.mesh = MeshGenPlane.CreatePlane();
		bgRender.material = MaterialHelper.CreateMaterialTransparent();
		bgRender.material.SetColor("_Color", bgColors[0]);
		
		BoxCollider bgCollide = bgOb.AddComponent<BoxCollider>();
		bgCollide.isTrigger = true;
		bgCollide.size = new Vector3(1, 1, 1);
		
		tooltip = bgOb.AddComponent<UITooltipHover>();
		tooltip.textAnchor = TextAnchor.UpperRight;
		// Hover switches the background to bgColors[1], and leaving restores bgColors[0].
		tooltip.callbackPointerEnter = delegate (GameObject inc_ob) {
			SetBgColor(bgColors[1]);
		};
		tooltip.callbackPointerExit = delegate (GameObject inc_ob) {
			SetBgColor(bgColors[0]);
		};
	}
}
