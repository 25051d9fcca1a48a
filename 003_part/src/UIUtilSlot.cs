/*
 * Draws one utility slot as a HUD widget: a ring of ammo chunks around a cloned icon, a keybind
 * label, a hover tooltip and a click menu. SetUtilSlot binds the slot, builds the shared material,
 * icon and label, then Refresh places the widget and syncs its state. Each LateUpdate, StatusCheck
 * reads quantity, reload and cooldown from the slot and rebuilds or toggles chunks through
 * SetAmmoMax and SetAmmo. Those set rotation targets that FrameRotate eases toward, while
 * FrameScale decays the pulses set by SetScaleAdd and SetPieceScaleAdd. The widget destroys itself
 * once its slot is gone or inactive.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIUtilSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {
	/// <summary>
	/// One GameObject per ammo unit, parented under the ring container; replaced wholesale by
	/// SetAmmoMax.
	/// </summary>
	GameObject[] chunks;
	UtilSlot utilSlot;

	public int slotNo = -1;
	public int keyNo = -1;
	public int pos = -1;
	public int ammo = -1;
	public int ammoMax = 0;
	/// <summary>
	/// rotTo is the ring's target angle, rotToRemain the degrees still to travel before FrameRotate
	/// snaps to it, and rotToSpeed the signed degrees per second.
	/// </summary>
	public float rotTo = 0;
	public float rotToRemain = 0;
	public float rotToDefault = 0;
	public float rotToSpeed = 0;
	public int rotDirection = 1;
	/// <summary>
	/// Extra scale added by a pulse, decayed back toward zero each frame by FrameScale.
	/// </summary>
	public float radScaleAdd = 0;
	public float pieceScaleAdd = 0;

	/// <summary>
	/// cdPrev holds the last seen "cooldown ready" flag and reloadState the last reload flag (1
	/// while reloading), so SetCooldown and SetReloading act only on transitions.
	/// </summary>
	bool cdPrev = false;
	int reloadState = 0;
	string nameString;
	public float chunkAngle = 0;
	GameObject iconObject;
	GameObject iconTain;
	Transform iconTrans;

	GameObject radTain;
	Transform radTrans;
	GameObject keybindObject;
	TextMesh keybindText;
	GameObject keybindMeshObject;
	GameObject clickObject;
	BoxCollider clickCollider;
	double prevClickTime = 0;
	static float ySpacing = 4.47f;
	static float xSpacing = 4.47f;

	Material pieceMat;
	/// <summary>
	/// Ring alpha used while the slot is cooling down.
	/// </summary>
	float cdOpac = 0.31f;
	Color standColor = new Color(0.77f, 0.77f, 0.77f, 0.75f);
	Color unitColor = new Color(0.77f, 0.77f, 0.77f,0.75f);
	Color reloadColor = new Color(0f,0f,0f,0.17f);
	UIMenuFrame menuFrame;
	UITooltipFrame tooltipFrame;

    //Awake sets up variables that persist between respawns, and should only be called once in the script lifetime.
    void Awake() {
    	gameObject.layer = MasterGame.phys_layers["ui"];
		chunks = new GameObject[1];
		// The icon container is turned -90 degrees about x; icons cloned later are parented under
		// it.
		iconTain = new GameObject();
		iconTain.name = "icon";
		iconTrans = iconTain.transform;
		iconTrans.parent = transform;
		iconTrans.localPosition = Vector3.zero;
		iconTrans.localScale = Vector3.one;
		Vector3 iconTainEul = iconTrans.localEulerAngles;
		iconTainEul.x = -90f;
		iconTrans.localEulerAngles = iconTainEul;

		radTain = new GameObject();
		radTrans = radTain.transform;
		radTrans.parent = transform;
		radTain.name = "rad";
		radTrans.localPosition = Vector3.zero;
		radTrans.localScale = Vector3.one;

		SetupClickCollider();
    }

    /// <summary>
    /// Copies slot and key numbers from the bound slot and repositions the widget. The label shows
    /// the input text for "Use"+keyNo only when keyNo is in 1..const_max_keys, and is blank
    /// otherwise.
    /// </summary>
    public void Refresh() {
    	slotNo = utilSlot.slotNo;
		this.keyNo = utilSlot.keyNo;
		SetPosition();
		if (keyNo >0 && keyNo <= MasterSettings.const_max_keys) {
			SetKeybind(cInput.GetText("Use"+keyNo.ToString()));
		} else {
			SetKeybind(string.Empty);
		}
		SetupColor();
		StatusCheck();
		gameObject.SetLayerChildren(MasterGame.phys_layers["ui"]);
    }

	// Use this for initialization
	void Start () {
		MasterUI.AddUIListener(gameObject);
	}
	
	// Update is called once per frame
	void LateUpdate () {
		// Runs before the animation steps so that targets set by StatusCheck take effect in the
		// same frame.
		if (utilSlot == null || !utilSlot.gameObject.active) {
			Destroy(gameObject);
			return;
		}

		StatusCheck();
		FrameRotate();
		FrameSpin();
		FrameScale();
	}
	public void StatusCheck() {
		// A slot with max quantity 0 is shown as a single chunk acting as an on/off light: one
		// unit while activated with activatable 1, zero otherwise.
		if (utilSlot.GetMaxQty() == 0) {
			if(ammoMax != 1) {
				SetAmmoMax(1);
			}
			int useAmmo = 0;
			if (utilSlot.activated == 1 && utilSlot.utilScript.activatable == 1) {
				useAmmo = 1;
			}
			if (ammo != useAmmo) {
				SetAmmo(useAmmo);
				SetAmmoOpacity(0.3f);
			}
		} else {
			// A positive max sizes the ring to that max; a max of -1 sizes it to the current
			// quantity, so the ring tracks the stack size.
			if ((utilSlot.GetMaxQty() > 0 && this.ammoMax != utilSlot.GetMaxQty())) {
				SetAmmoMax(utilSlot.GetMaxQty());
			}
			if (utilSlot.GetMaxQty() == -1 && this.ammoMax != utilSlot.GetQty()) {
				SetAmmoMax(utilSlot.GetQty());
			}
			if (utilSlot.activated == 1) {
				SetAmmoOpacity(0.3f);
			}
			SetReloading();
			// While reloading, SetReloading owns the ring, so ammo and cooldown updates are held
			// back.
			if (ammo != utilSlot.GetQty() && reloadState != 1) {
				SetAmmo(utilSlot.GetQty());
			}
			if (reloadState != 1) {
				SetCooldown();
			}
		}
	}
	public void FrameRotate() {
		// Advances the ring by rotToSpeed*deltaTime and subtracts that distance from rotToRemain.
		// Once no more than 0.5 degrees remain, it snaps to rotTo and stops. Example: rotToRemain
		// 90 at 45 degrees per second snaps after about two seconds.
		float radTrZ = UnitRotation.ClampAngle(radTrans.localRotation.eulerAngles.z);
		if (radTrZ != UnitRotation.ClampAngle(rotTo)) {
			Quaternion rotQ = Quaternion.identity;
			float set = radTrZ+rotToSpeed*Time.deltaTime;
			rotToRemain -= Mathf.Abs(rotToSpeed*Time.deltaTime);
			if (rotToRemain > 0.5f) {
				rotQ.eulerAngles = new Vector3(0f, 0f, set);
			} else {
				rotQ.eulerAngles = new Vector3(0f, 0f, rotTo);
				rotToSpeed = 0f;
			}
			radTrans.localRotation = rotQ;
		}
	}
	public void FrameSpin() {
		
	}
	public void FrameScale() {
		// Exponential decay: each frame removes radScaleAdd*2*deltaTime, and below 0.007 both
		// transforms snap back to unit scale.
		if (radScaleAdd > 0f) {
			float lerp = radScaleAdd*2f*Time.deltaTime;
			radTrans.localScale = radTrans.localScale - new Vector3(lerp, lerp, 0f);
			iconTrans.localScale = radTrans.localScale - new Vector3(lerp, lerp, 0f);
			radScaleAdd -= lerp;
			if (radScaleAdd < 0.007f) {
				radScaleAdd = 0f;
				radTrans.localScale = Vector3.one;
				iconTrans.localScale = Vector3.one;
			}
		}
		// pieceScaleAdd may be negative, so it decays toward zero from either side and snaps
		// inside ±0.008.
		if (pieceScaleAdd != 0f) {
			float lerp = pieceScaleAdd*1.6f*Time.deltaTime;
			foreach (GameObject chunk in chunks) {
				chunk.transform.localScale = chunk.transform.localScale 
					- new Vector3(lerp,lerp,lerp);
			}
			pieceScaleAdd -= lerp;
			if (pieceScaleAdd < 0.008f && pieceScaleAdd > -0.008f) {
				pieceScaleAdd = 0f;
				foreach (GameObject chunk in chunks) {
					chunk.transform.localScale = Vector3.one;
				}
			}
		}
	}
	public void SetPosition(int inc_pos = -1) {
		// fit collums to screen
		float MinimapH = -10+(1f-MasterUI.minimapHeight/2f)*MasterUI.pixelsh*.1f;
		int collums = Mathf.Max(1,(int)Mathf.Floor(MinimapH / (ySpacing*MasterUI.UIScale)));
		if (inc_pos == -1) {
			if (pos < 0) {
				pos = keyNo;
			}
		} else {
			pos = inc_pos;
		}
        // (pos-1)/collums is integer division, so Ceil has no further effect.
        int this_row = (int)Mathf.Ceil((pos-1)/collums);
        float posX = this_row*xSpacing;
        float posY = ((pos-1)%collums)*-ySpacing-(ySpacing*.5f);
        if (this_row % 2 == 1) {
        	posY += -(ySpacing * .5f);
        }
   		transform.localPosition = new Vector3(posX, posY, 0f);
	}
	public void SetCooldown() {
		bool check = true;
		// The slot counts as ready when the remaining cooldown is at most 0.02.
		if (utilSlot.GetCooldownTime() > 0.02f) {
			check = false;
		}
		if (check == cdPrev) {
			cdPrev = check;
			return;
		}
		cdPrev = check;
		if (check) {
			SetAmmoOpacity(standColor.a);
		} else {
			SetAmmoOpacity(cdOpac);
			// Spins the ring one chunk over the cooldown. Example: 4 chunks (90 degrees) and a 2 s
			// cooldown give 45 degrees per second.
			rotToSpeed = rotDirection*chunkAngle/(float)utilSlot.GetCooldownDuration();
		}
	}
	public void SetReloading() {
		int check = 0;
		// Reloading is entered when the slot reports no remaining uses. The ring then shows full,
		// in the reload color or in dimmed stand color if activated, and turns a full 360 degrees
		// over the reload duration. Example: a 3 s reload turns at 120 degrees per second.
		if (!utilSlot.CheckRemain()) {
			check = 1;
		}
		if (check == reloadState) {
			return;
		}
		reloadState = check;
		if (reloadState == 1) {
			Color cUse = reloadColor;
			if (utilSlot.activated == 1) {
				cUse = standColor;
				cUse.a = 0.3f;
			}
			SetAmmoColor(cUse);
			SetAmmo(utilSlot.GetMaxQty());
			rotToSpeed = -rotDirection*360f/utilSlot.GetReloadDuration();
			SetRotTo(rotToDefault);
			rotToRemain = 360f;
		} else {
			SetAmmoColor(standColor);
			if (utilSlot.activated == 1) {
				SetAmmoOpacity(0.3f);
			}
		}
	}
	public void SetAmmo(int incAmmo) {
		// Negative counts clamp to 0. A count above the current max rebuilds the ring larger,
		// unless the max is 0.
		if (incAmmo < 0) {incAmmo = 0;}
		if (incAmmo > ammoMax && ammoMax != 0) {
			SetAmmoMax(incAmmo);
		}
		// Old minus new: positive when ammo is spent, negative when ammo is gained.
		int ammoChange = ammo-incAmmo;
		ammo = incAmmo;
		if (chunks.Length < 1 || ammoMax == 0) {
			return;
		}
		// With rotDirection -1 the first incAmmo chunks stay visible. Otherwise the last incAmmo
		// stay visible. Example: max 4, ammo 1, direction 1 shows only chunk 3.
		if (rotDirection == -1) {
			for (int iAmmo = 0; iAmmo < incAmmo; iAmmo++) {
				chunks[iAmmo].SetActive(true);
			}
			for (int iAmmo2 = incAmmo; iAmmo2 < chunks.Length; iAmmo2++) {
				chunks[iAmmo2].SetActive(false);
			}
		} else {
			for (int iAmmo = chunks.Length-1; iAmmo+1 > (ammoMax-incAmmo); iAmmo--) {
				chunks[iAmmo].SetActive(true);
			}
			for (int iAmmo2 = 0; iAmmo2 < ammoMax-incAmmo; iAmmo2++) {
				chunks[iAmmo2].SetActive(false);
			}
		}
		if (ammoMax > 1) {
			// Turns the ring by one chunk per missing unit. When ammo rises, rotToRemain goes
			// negative, so FrameRotate snaps straight to the target instead of animating.
			SetRotTo(rotToDefault+rotDirection*chunkAngle*(ammoMax-incAmmo));
			rotToSpeed = rotDirection*(ammoChange*chunkAngle) / (float)utilSlot.GetCooldownDuration();
			rotToRemain = ammoChange*chunkAngle;;
		}
	}
	public void SetRotTo(float inc_ang) {
		rotTo = UnitRotation.ClampAngle(inc_ang);
	}
	public void SetAmmoMax(int incAmmoMax) {
		// Any value below 1 becomes 0.
		if (incAmmoMax < 1) {
			incAmmoMax = 0;
		}
		if (incAmmoMax == -1) {
			incAmmoMax = 0;
		}
		for (int i = 0; i < chunks.Length; i++) {
			if (chunks[i] != null) {
				Destroy(chunks[i]);
			}
		}
		// The rotation is cleared while pieces are built so they are laid out in the ring's
		// unrotated frame, then restored with the new default angle.
		Quaternion useRot = radTrans.localRotation;
		radTrans.localRotation = Quaternion.identity;
		this.ammoMax = incAmmoMax;
		chunks = new GameObject[this.ammoMax];
		chunkAngle = 360f/(float)ammoMax;
		float chunkScale = 1f;
		int pieces = 1;
		// A single chunk is built from four 90-degree arcs and a two-chunk ring from two arcs per
		// chunk; larger rings use one arc per chunk.
		if (ammoMax == 2) {
			pieces = 2;
		}
		if (ammoMax == 1) {
			pieces = 4;
		}
		for (int i = 0; i < chunks.Length; i++) {
			GameObject piece = new GameObject("chunk "+i);
			piece.transform.parent = radTrans;
			piece.transform.localPosition = Vector3.zero;
			// For multi-chunk rings each chunk is pushed out along its mid-angle by 0.236/pieces
			// and scaled 0.9, which leaves gaps between chunks. Example: max 4 puts chunk 0 at 135
			// degrees, offset 0.236.
			float nuang = (90-i*chunkAngle);
			if (pieces == 1) {
				nuang += chunkAngle*.5f;
			}
			if (ammoMax != 1) {
				piece.transform.localPosition = new Vector3(Mathf.Cos(nuang*Mathf.Deg2Rad), 
				Mathf.Sin(nuang*Mathf.Deg2Rad), 0f )*.236f / pieces;
				chunkScale = .9f;
			} else {
				piece.transform.localPosition = Vector3.zero;
			}
			piece.transform.localScale = Vector3.one;
			for (int i2 = 0; i2 < pieces; i2++) {
				GameObject sub = new GameObject("piece " + i2);
				sub.transform.parent = piece.transform;
				sub.transform.localPosition = Vector3.zero;
				sub.transform.localScale = Vector3.one*chunkScale;
				RadialPiece radPiece = sub.AddComponent<RadialPiece>();
				radPiece.arcAngle = chunkAngle / pieces;
				// Three-chunk rings reduce the arc's inner radius by 23.6 percent.
				if (ammoMax == 3) {
					radPiece.innerRadius -= radPiece.innerRadius * .236f;
				}
				radPiece.offsetAngle = 90 - i * chunkAngle - i2*(chunkAngle/pieces);
				// Only a one-chunk ring (360 degrees) exceeds 190, and its four arcs are turned by
				// 45.
				if (chunkAngle > 190) {
					radPiece.offsetAngle += 45;
				}
				MeshRenderer render1 = sub.GetComponent<MeshRenderer>();
				// Every arc shares pieceMat, so color and opacity changes reach all chunks at
				// once.
				render1.material = pieceMat;
			}
			chunks[i] = piece;
		}
		// Example: max 4 gives default -45 and a starting angle of 45.
		rotToDefault = -chunkAngle/2;
		if (ammoMax == 2) {
			rotToDefault += 90f;
		}
		useRot.eulerAngles = new Vector3(0 ,0, rotToDefault+chunkAngle);
		radTrans.localRotation = useRot;
		gameObject.SetLayerChildren(MasterGame.phys_layers["ui"]);
	}
	public void SetCooldownPerc(float incPerc) {

	}

	public void SetupPieceMaterial() {
		// Standard shader set up for premultiplied-alpha transparency with no depth write, drawn
		// in the transparent queue (3000). The same material also renders the keybind text.
		pieceMat = new Material(Shader.Find("Standard"));
		pieceMat.SetFloat("_Mode", 3);
		pieceMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
		pieceMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		pieceMat.SetInt("_ZWrite", 0);
		pieceMat.SetFloat("_Glossiness", 0.0f);		
		pieceMat.DisableKeyword("_ALPHATEST_ON");
		pieceMat.DisableKeyword("_ALPHABLEND_ON");
		pieceMat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
		pieceMat.renderQueue = 3000;
		SetupColor();
	}

	public void SetupColor() {
		if (utilSlot != null) {
			// Slots that reload are tinted with the unit's color and others are grey; an active
			// reload overrides both with reloadColor.
			unitColor = utilSlot.GetUnit().GetColor();
			if (utilSlot.GetReloadDuration() != 0) {
				standColor = new Color(unitColor.r, unitColor.g, unitColor.b, 0.75f);
			} else {
				standColor = new Color(0.75f, 0.75f, 0.75f, 0.75f);
			}
			SetAmmoColor(standColor);
			if (reloadState == 1) {
				SetAmmoColor(reloadColor);
			}
		}
	}
	public void SetAmmoColor(Color incColor) {
		if (pieceMat == null) {
			SetupPieceMaterial();
		}
		pieceMat.SetColor("_Color", incColor);
	}
	public void SetAmmoOpacity(float incop) {
		// Changes only alpha and expects pieceMat to exist, which SetUtilSlot ensures.
		if (pieceMat.color.a == incop) { return; }
		Color colSet = pieceMat.color;
		colSet.a = incop;
		pieceMat.SetColor("_Color", colSet);
	}
	public void SetScaleAdd(float inc_add_scale) {
		// A weaker positive pulse never cuts short a stronger one in progress; zero or negative
		// values always apply. A pulse also opens the tooltip.
		if (inc_add_scale > 0f) {
			if (inc_add_scale < radScaleAdd) {
				return;
			}
		}
		radScaleAdd = inc_add_scale;
		radTrans.localScale = new Vector3(1f+inc_add_scale, 1f+inc_add_scale, 1f);
		iconTrans.localScale = new Vector3(1f+inc_add_scale, 1f+inc_add_scale, 1f);
		OpenTooltip();
	}
	public void SetPieceScaleAdd(float inc_add_scale) {
		if (inc_add_scale > 0f) {
			if (inc_add_scale < pieceScaleAdd) {
				return;
			}
		}
		pieceScaleAdd = inc_add_scale;
		foreach (GameObject chunk in chunks) {
			chunk.transform.localScale = new Vector3(1f+inc_add_scale, 1f+inc_add_scale, 1f+inc_add_scale);
		}
	}
	public void SetUtilSlot(UtilSlot incUtilSlot) {
		this.utilSlot = incUtilSlot;
		// Entry point. utilSlot must be set first because SetupPieceMaterial calls SetupColor. The
		// material and label container must exist before Refresh, since SetKeybind uses both.
		int incType = utilSlot.GetType();
		if (pieceMat == null) {
			SetupPieceMaterial();
		}
		SetupIcon(incType);
		SetupKeybindLabel();
		Refresh();
	}
	public void SetupIcon(int utilID) {
		// Clones the prefab's "icon" child. With no prefab, no icon is created and nameString
		// stays unset.
		if (MasterUtils.util_fabs[utilID] != null) {
			nameString = MasterUtils.util_fabs[utilID].name;
			iconObject = Object.Instantiate(MasterUtils.util_fabs[utilID].transform.Find("icon").gameObject, transform.position, transform.rotation) as GameObject;
			iconObject.SetActive(true);
			iconObject.name = "icon "+utilID+nameString;
			iconObject.transform.parent = iconTrans;
			iconObject.transform.localPosition = new Vector3(0f,0f,0f);
			iconObject.transform.localRotation = new Quaternion();
			iconObject.transform.localScale = new Vector3(2.62f, 2.62f, 2.62f);
			iconObject.SendMessage("SetTeam", MasterPlayers.myTeam, SendMessageOptions.DontRequireReceiver);
		}
	}
	public void SetupClickCollider() {
		// Adds at most one 2-unit trigger box as the target for pointer events.
		if (clickCollider != null) {
			return;
		}
		clickCollider = gameObject.AddComponent<BoxCollider>();
		clickCollider.isTrigger = true;
		clickCollider.size = new Vector3(2f,2f,2f);
	}
	public void SetKeybind(string incStroke) {
		// Replaces any earlier label mesh. FlyingText defaults are reset before vertical layout is
		// turned on.
		if (keybindMeshObject != null) {
			Object.Destroy(keybindMeshObject);
		}
		MasterUI.FlyingTextDefaults();
		FlyingText.verticalLayout = true;
		FlyingText.defaultLineSpacing = 1.1f;
		incStroke = MasterSettings.GetNiceKeystroke(incStroke);
		keybindMeshObject = FlyingText.GetObjects(incStroke, pieceMat, pieceMat, 1.2f, .618f,4);
		keybindMeshObject.transform.parent = keybindObject.transform;
		keybindMeshObject.transform.localPosition = Vector3.zero;
		keybindMeshObject.transform.localScale = Vector3.one;
		keybindMeshObject.transform.localRotation = Quaternion.identity;
		// Longer strings are raised further: y = 0.3 + 0.4 per character, so a one-character key
		// sits at 0.7.
		keybindObject.transform.localPosition = new Vector3(2.4f, 0.3f+(incStroke.Length*0.4f), 0f);
	}
	public void SetupKeybindLabel() {
		if (keybindObject != null) {
			return;
		}
		keybindObject = new GameObject();
		keybindObject.transform.parent = transform;
		keybindObject.name = "keylabel";
		keybindObject.transform.localPosition = new Vector3(2.4f, 2.4f, 0f);
		keybindObject.transform.localScale = Vector3.one;
		keybindObject.transform.rotation = new Quaternion();
	}
	public void OpenTooltip() {
		// Closes any open tooltip first, then anchors the new one 4 units right of the slot, in
		// screen space divided by UIScale.
		CloseTooltip();
		int utilId = utilSlot.GetType();
		Utility utilScript = MasterUtils.util_fabs[utilId].GetComponent<Utility>();
		tooltipFrame = UITooltipFrame.CreateFrame(utilScript.GetTitle());
		tooltipFrame.coord = MasterCamera.uiCamera.WorldToScreenPoint(transform.position + new Vector3(4f, 0.0f, 0.0f))/MasterUI.UIScale;
		tooltipFrame.maxDuration = 5;
	}
	public void CloseTooltip() {
		if (tooltipFrame != null) {
			tooltipFrame.Close();
		}
	}
	public void OnPointerEnter(PointerEventData data) {
		OpenTooltip();
	}

	public void OnPointerExit(PointerEventData data) {
		CloseTooltip();
	}
	public void OnPointerDown(PointerEventData data) {
		// Right clicks are ignored. The first click opens the menu; a second click within 0.4 s of
		// game time uses the slot.
		if (data.button == PointerEventData.InputButton.Right) {
			return;
		}
		MasterUI.OverlayClick(this);
		CloseTooltip();
		if (prevClickTime < MasterTime.gameTime - 0.4) {
			MenuOpen();
			prevClickTime = MasterTime.gameTime;
		} else {
			// The click time resets to 0 after a use, so the next click opens the menu again.
			prevClickTime = 0;
			CloseMenu();
			utilSlot.Use();
		}
	}

	public void OnDestroy() {
		CloseTooltip();
	}
	public void CloseMenu() {
		if (menuFrame != null) {
			menuFrame.Close();
		}
	}
	public void MenuOpen() {
		// All menu frames are closed before this one is built.
		UIMenuFrame.CloseFrames();
		if (menuFrame != null) {
			return;
		}
		UIMenuFrame newMenu = UIMenuFrame.CreateFrame(gameObject.name, 1);
		menuFrame = newMenu;
		UIMenuItem menuHeader = newMenu.CreateMenuItem(1);
		menuHeader.selected = -2;
		menuHeader.createBg = 0;
		Utility gotUtil = MasterUtils.GetUtilFab(utilSlot.GetType()).GetComponent<Utility>();
		string titleText = gotUtil.GetTitle();
		// Stackable items with no reload show their count in the header, e.g. " x3".
		if (gotUtil.GetReloadDuration() <= 0f && gotUtil.maxQty != 0) {
			titleText += " x"+utilSlot.GetQty();
		}
		menuHeader.SetText(titleText);
		menuHeader.SetTextColor(standColor);
		// Two separate icon copies flank the title at x -16 and +16.
		GameObject getIcon = gotUtil.GetIcon();
		GameObject getIcon2 = gotUtil.GetIcon();
		if (getIcon != null) {
			menuHeader.AddContent(getIcon);
			getIcon.transform.localPosition = new Vector3(-16f, 0f, -.4f) + menuHeader.GetLocalCenter();
			getIcon.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
			getIcon.transform.localScale = Vector3.one*2.618f;
			getIcon.SendMessage("OnTeamSet", MasterPlayers.myTeam, SendMessageOptions.DontRequireReceiver);

			menuHeader.AddContent(getIcon2);
			getIcon2.transform.localPosition = new Vector3(16f, 0f, -.4f) + menuHeader.GetLocalCenter();
			getIcon2.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
			getIcon2.transform.localScale = Vector3.one*2.618f;
			getIcon2.SendMessage("OnTeamSet", MasterPlayers.myTeam, SendMessageOptions.DontRequireReceiver);
		}

		// The Use button appears only for activatable 0 or 1, and reads "Deactivate" while the
		// slot is activated.
		if (gotUtil.activatable == 0 || gotUtil.activatable == 1) {
			UIMenuItem useButton = newMenu.CreateMenuItem(1);
			if (utilSlot.activated == 1) {
				useButton.SetText("Deactivate");
			} else {
				useButton.SetText("Use");
			}
			useButton.SetSelected(1);
			useButton.bgColors[1] = unitColor;
			useButton.callbackPress = delegate(object inc_string) {
				// The slot may be destroyed while the menu is open, so callbacks check it first.
				if (utilSlot) {
					utilSlot.Use();
				}
				newMenu.Close();
			};
		}

		//util details
		int utilID = utilSlot.GetType();
		if (MasterUtils.util_fabs[utilID] != null) {
			UIMenuItem infoButton = newMenu.CreateMenuItem(1);
			infoButton.SetText("View Details");
			infoButton.callbackPress = delegate(object inc_string) {
				MenuUtil.Open(MasterUtils.util_fabs[utilID], -2);
			};
		}

		if (utilSlot.droppable == 1 || utilSlot.droppable == 2) {
			UIMenuItem dropButton = newMenu.CreateMenuItem(1);
			string label = "Drop";
			if (utilSlot.droppable == 2) {
				label += " (Destroy)";
			}
			dropButton.SetText(label);
			dropButton.gridWidth = 0.75f;
			dropButton.bgColors[1] = unitColor;
			// Shared by the drop callback and the quantity field's callback; it stays 0 unless the
			// field reports input.
			int dropQty = 0;
			dropButton.callbackPress = delegate(object inc_string) {
				if (!utilSlot) {
					return;
				}
				// Droppable 2 asks for confirmation before dropping.
				if (utilSlot.droppable == 2) {
					MenuConfirm.Open(
						delegate(bool inc_bool) {
							if (inc_bool) {
								utilSlot.Drop(dropQty);
								newMenu.Close();
							}
						}, "Are you sure you destroy this "+gotUtil.GetTitle()+"?", "Drop", "Cancel"
					);
				} else {
					utilSlot.Drop(dropQty);
					newMenu.Close();
				}
			};
			// For slots without reload, a quantity field sits on the drop button's row at x 0.75,
			// width 0.25.
			if (utilSlot.GetReloadDuration() <= 0f) {
				UIMenuItem getAmountBut = menuFrame.CreateMenuItem(0);
				getAmountBut.gridY = menuFrame.GetMaxY();
				getAmountBut.gridX = 0.75f;
				getAmountBut.gridWidth = 0.25f;
				getAmountBut.SetTooltip("Quantity to drop");
				UITextInput inputComp = getAmountBut.gameObject.AddComponent<UITextInput>();
				inputComp.characterMode = 3;
				inputComp.placeholder = "<color=#cc1111>Drop All</color>";
				inputComp.SetText(utilSlot.GetQty().ToString());
				inputComp.callbackInput = delegate(string inc_string) {
					dropQty = MaterialHelper.ParseInt(inc_string);
				};
			}
		}

		UIMenuItem changeKeyButton = newMenu.CreateMenuItem(1);
		string lastKey = string.Empty;
		if (keyNo > 0 && keyNo < MasterSettings.const_max_keys+1) {
			lastKey = " ("+cInput.GetText("Use"+keyNo.ToString())+")";
		}
		changeKeyButton.SetText("Change Button"+lastKey);
		changeKeyButton.callbackPress = delegate(object inc_string) {
			ChangeBindMenu();
		};
		UIMenuItem closeMenuButton = newMenu.CreateMenuItem(1);
		closeMenuButton.SetText("Close Menu");
		closeMenuButton.SetTextColor(new Color(0.62f,0.62f,0.62f,1f));
		closeMenuButton.callbackPress = delegate(object inc_string) {
			newMenu.Close();
		};
	}
	public void ChangeBindMenu() {
		UIMenuFrame newMenu = UIMenuFrame.CreateFrame(gameObject.name+"_changebindmenu", 1);
		menuFrame = newMenu;

		newMenu.gridHeight -= 10;
		newMenu.gridWidth = newMenu.gridWidth;
		UIMenuItem menuHeader = newMenu.CreateMenuItem(0);
		menuHeader.selected = -2;
		menuHeader.createBg = 0;
		Utility gotUtil = MasterUtils.GetUtilFab(utilSlot.GetType()).GetComponent<Utility>();
		menuHeader.gridHeight = 2;
		menuHeader.SetText("Set button for:\n" +gotUtil.GetTitle());
		menuHeader.SetTextColor(standColor);
		newMenu.AddItemBottom(menuHeader);
		int yCount = (int)menuHeader.gridY+2;
		int xCount = 0;
		// Lists keys 1..const_max_keys in columns. The first column is appended below the header;
		// later columns reuse rows from header gridY+2 onward, and a column wraps once the row
		// passes 9.
		for (int i = 1; i <= MasterSettings.const_max_keys; i++) {
			// Copied so each delegate captures its own key number.
			int thisI = i;
			UIMenuItem keyItem = newMenu.CreateMenuItem(0);
			keyItem.gridX = xCount*.5f;
			keyItem.gridWidth = 0.5f;
			if (xCount > 0) {
				keyItem.gridY = yCount;
			} else {
				newMenu.AddItemBottom(keyItem);
			}
			keyItem.SetTextAnchor(TextAnchor.MiddleLeft);
			keyItem.SetText(i+" - "+cInput.GetText("Use"+i.ToString()));
			keyItem.bgColors[1] = standColor;
			// The slot's current key is tinted and preselected.
			if (keyNo == thisI) {
				keyItem.bgColors[0] = Color.Lerp(Color.grey, standColor, .62f);
				keyItem.SetSelected(1);
			}
			keyItem.callbackPress = delegate(object inc_string) {
				utilSlot.ChangeKeyBind(thisI);
				UIMenuFrame.CloseFrames();
			};
			yCount++;
			if (yCount > 9) {
				xCount++;
				yCount = (int)menuHeader.gridY+2;
			}
		}

		// Key -1 clears the slot's binding.
		UIMenuItem clearKeyButton = newMenu.CreateMenuItem(1);
		clearKeyButton.SetText("Clear key preference");
		clearKeyButton.callbackPress = delegate(object inc_string) {
			utilSlot.ChangeKeyBind(-1);
			UIMenuFrame.CloseFrames();
		};

		UIMenuItem cancelButton = newMenu.CreateMenuItem(1);
		cancelButton.SetText("Cancel");
		cancelButton.callbackPress = delegate(object inc_string) {
			newMenu.Close();
		};
		cancelButton.SetTextColor(new Color(0.62f,0.62f,0.62f,1f));

	}

}
