/*
 * Each instance is one console message line that registers itself in MasterConsole.openMessages
 * while it exists. It counts real time only while no console menu frame is open, and removes
 * itself once that time passes its lifetime. SetParams reads the "t" text and an optional "c" map
 * from character index to color code. It builds a colored rich-text string and a plain shadow
 * string, renders each as a mesh through SetText and SetTextShadow, then calls CreateLinks and
 * RefreshPosition. The height in rows is taken from the rendered mesh bounds, and RefreshPosition
 * combines it with ypos to place the line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class UIConsoleMessage : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Holds -1 until Start records MasterTime.realTime.
	/// </summary>
	public double startTime;
	public double elapsed;
	/// <summary>
	/// Seconds before removal; a value of zero or less keeps the message until Remove is called.
	/// </summary>
	public double lifetime;
	public int ypos;
	/// <summary>
	/// Height in console rows, starting at 1 and recomputed from mesh bounds each time text is
	/// rendered.
	/// </summary>
	public int height;
	public string json;
	public System.Collections.Generic.Dictionary<string,object> messageParams;
	public string otext;
	public string textSet;
	public string textShadowSet;
	public TextGenerator textGenerator;
	public UnityEngine.GameObject textOb;
	public UnityEngine.GameObject textShadowOb;
	private List<UnityEngine.GameObject> linkObs = new List<UnityEngine.GameObject>();
	public UIConsoleMessage() {
		this.startTime = -1.0;
		this.lifetime = 15.0;
		this.height = 1;
	}
	
	private void Awake() {
		MasterConsole.openMessages.Add( this );
		gameObject.layer = MasterGame.phys_layers["ui"];
	}
	
	private void OnDestroy() {
		MasterConsole.openMessages.Remove( this );
	}
	
	private void Start() {
		this.startTime = MasterTime.realTime;
	}
	
	private void Update() {
		// Elapsed time advances only while MenuConsole.menuFrame is null, so messages do not age
		// while that menu is open.
		bool flag = MenuConsole.menuFrame == null;
		if ( flag ) {
			this.elapsed = this.elapsed + MasterTime.GetRealDelta();
		}
		// With the default lifetime of 15, the message is removed on the first frame where elapsed
		// exceeds 15.
		bool flag2 = this.lifetime > 0.0 && this.lifetime < this.elapsed;
		if ( flag2 ) {
			this.Remove();
		}
	}
	
	public void Remove() {
		// OnDestroy removes it from the list again; List.Remove returns false when the item is
		// absent, so the second removal does nothing.
		MasterConsole.openMessages.Remove( this );
		UnityEngine.Object.Destroy( gameObject );
	}
	
	public void RefreshPosition() {
		// Example: ypos 0, height 2 and a row height of 10 give y = 2.2 + 2 * 10 * 0.1 = 4.2.
		transform.localPosition = new UnityEngine.Vector3( 0.2f,2.2f + (float)( this.ypos + this.height ) * MasterConsole.GetRowHeight() * 0.1f,1f );
	}
	
	public void SetParams(System.Collections.Generic.Dictionary<string,object> inc_message_params) {
		this.messageParams = inc_message_params;
		// If "t" is missing or not a string, only a log entry is written and the current text and
		// meshes stay as they were.
		bool flag = this.messageParams == null || !this.messageParams.ContainsKey( "t" ) || !( this.messageParams["t"] is string );
		if ( flag ) {
			MasterConsole.Log( "ConsoleMessage params missing t",1,0 );
		} else {
			this.otext = (string)this.messageParams["t"];
			this.textSet = string.Empty;
			this.textShadowSet = string.Empty;
			int num = 0;
			System.Collections.Generic.Dictionary<string,object> dictionary = new System.Collections.Generic.Dictionary<string, object>();
			bool flag2 = this.messageParams.ContainsKey( "c" );
			if ( flag2 ) {
				// A "c" value that is not this dictionary type throws InvalidCastException here.
				dictionary = (System.Collections.Generic.Dictionary<string,object>)this.messageParams["c"];
			}
			for (int i = 0; i < this.otext.Length; i = i + 1) {
				string key = i.ToString();
				// Keys are decimal character indexes. "0" closes the color and any other string
				// opens one; for example {"0":"ff0000","3":"0"} on "abcdef" gives
				// "<color=#ff0000>abc</color>def".
				bool flag3 = dictionary != null && dictionary.ContainsKey( key ) && dictionary[key] is string;
				if ( flag3 ) {
					bool flag4 = (string)dictionary[key] == "0";
					if ( flag4 ) {
						this.textSet = this.textSet + "</color>";
						num = 0;
					} else {
						this.textSet = this.textSet + "<color=#" + (string)dictionary[key] + ">";
						num = 1;
					}
				}
				this.textSet = this.textSet + this.otext[i];
				this.textShadowSet = this.textShadowSet + this.otext[i];
				bool flag5 = this.otext.Length > i + 2;
				if ( flag5 ) {
					// After a '<', or a '/' that follows '<', if the next character starts a
					// rich-text tag name (c, i, b, m, s, q), an empty "<b></b>" is inserted so the
					// text is not read as a tag. For example, "<color" becomes "<<b></b>color".
					bool flag6 = this.otext[i] == '<' || ( this.otext[i] == '/' && i > 0 && this.otext[i - 1] == '<' );
					if ( flag6 ) {
						bool flag7 = this.otext[i + 1] == 'c' || this.otext[i + 1] == 'i' || this.otext[i + 1] == 'b' || this.otext[i + 1] == 'm' || this.otext[i + 1] == 's' || this.otext[i + 1] == 'q';
						if ( flag7 ) {
							this.textSet = this.textSet + "<b></b>";
							this.textShadowSet = this.textShadowSet + "<b></b>";
						}
					}
				}
			}
			// Closes a color still open at the end, so the markup passed to SetText stays
			// balanced.
			bool flag8 = num == 1;
			if ( flag8 ) {
				this.textSet = this.textSet + "</color>";
			}
			// The shadow text carries no color tags, so it keeps the dark shadow color.
			// RefreshPosition runs last so it uses the height from the rendered meshes.
			this.SetText( this.textSet );
			this.SetTextShadow( this.textShadowSet );
			this.CreateLinks();
			this.RefreshPosition();
		}
	}
	
	public void SetText(string inc_text) {
		string text = inc_text;
		bool flag = this.textOb == null;
		if ( flag ) {
			// Created on the first call and reused afterwards.
			this.textOb = new UnityEngine.GameObject( gameObject.name + "txt" );
			this.textOb.layer = MasterGame.GetLayer( "ui" );
			this.textOb.AddComponent<MeshRenderer>();
			this.textOb.AddComponent<MeshFilter>();
			this.textOb.transform.parent = transform;
			GameObjectExtension.Localize( this.textOb );
		}
		TextGenerationSettings textGenSettings = MasterUI.GetTextGenSettings();
		textGenSettings.textAnchor = TextAnchor.UpperLeft;
		textGenSettings.richText = true;
		// The width is fixed to the console width and wrapping is on, so long text breaks into
		// several rows.
		textGenSettings.generationExtents = new UnityEngine.Vector2( MasterConsole.GetWidth(), 0f );
		textGenSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
		bool flag2 = this.textGenerator == null;
		if ( flag2 ) {
			this.textGenerator = new TextGenerator();
		}
		this.textGenerator.Populate( text, textGenSettings );
		MeshFilter component = this.textOb.GetComponent<MeshFilter>();
		component.mesh = TextExtensions.GetMesh( this.textGenerator,component.mesh );
		MeshRenderer component2 = this.textOb.GetComponent<MeshRenderer>();
		// Extents are half sizes, so dividing by half a row height counts full rows; extents.z 0.9
		// with UIScale 1 and row height 1 gives ceil(1.8) = 2.
		this.height = (int)UnityEngine.Mathf.Ceil( component2.bounds.extents.z / MasterUI.UIScale / ( MasterConsole.GetRowHeight() / 2f ) );
		component2.sharedMaterial = MasterUI.GetDefaultFont().material;
		this.textOb.transform.localPosition = new UnityEngine.Vector3( textGenSettings.generationExtents.x / 20f,0f,0.2f );
		this.textOb.transform.localScale = new UnityEngine.Vector3( 0.1f,0.1f,0.1f ) / MasterUI.GetFontScaleFactor();
	}
	
	public void SetTextShadow(string inc_text) {
		// On a dedicated server no shadow is built, and height keeps the value from SetText.
		bool flag = MasterConnect.isDedicatedServer > 0;
		if ( !flag ) {
			string text = inc_text;
			bool flag2 = this.textShadowOb == null;
			if ( flag2 ) {
				this.textShadowOb = new UnityEngine.GameObject( gameObject.name + "txt" );
				this.textShadowOb.layer = MasterGame.GetLayer( "ui" );
				this.textShadowOb.AddComponent<MeshRenderer>();
				this.textShadowOb.AddComponent<MeshFilter>();
				this.textShadowOb.transform.parent = transform;
				GameObjectExtension.Localize( this.textShadowOb );
			}
			TextGenerationSettings textGenSettings = MasterUI.GetTextGenSettings();
			textGenSettings.textAnchor = TextAnchor.UpperLeft;
			textGenSettings.color = new UnityEngine.Color( 0.1f,0.1f,0.1f,0.8f );
			textGenSettings.richText = true;
			textGenSettings.generationExtents = new UnityEngine.Vector2( MasterConsole.GetWidth(), 0f );
			textGenSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
			// Uses the same generator as SetText.
			bool flag3 = this.textGenerator == null;
			if ( flag3 ) {
				this.textGenerator = new TextGenerator();
			}
			this.textGenerator.Populate( text, textGenSettings );
			MeshFilter component = this.textShadowOb.GetComponent<MeshFilter>();
			component.mesh = TextExtensions.GetMesh( this.textGenerator,component.mesh );
			MeshRenderer component2 = this.textShadowOb.GetComponent<MeshRenderer>();
			// Unlike SetText, the font scale factor is also divided out. When this runs, its
			// height replaces the one from SetText.
			this.height = (int)UnityEngine.Mathf.Ceil( component2.bounds.extents.z / ( MasterUI.UIScale * MasterUI.GetFontScaleFactor() ) / ( MasterConsole.GetRowHeight() / 2f ) );
			component2.sharedMaterial = MasterUI.GetDefaultFont().material;
			// Offset 0.2 right and 0.1 down from the main text, with a z of 0.3 against 0.2 for
			// the main text.
			this.textShadowOb.transform.localPosition = new UnityEngine.Vector3( 0.2f,-0.1f,0.1f ) + new UnityEngine.Vector3( textGenSettings.generationExtents.x / 20f,0f,0.2f );
			this.textShadowOb.transform.localScale = new UnityEngine.Vector3( 0.1f,0.1f,0.1f ) / MasterUI.GetFontScaleFactor();
		}
	}
}
