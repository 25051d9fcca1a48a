/*
 * Shows one on-screen icon per affector, or one per label when affectors stack, and keeps all
 * icons in a shared static list whose order sets each icon's horizontal slot. AddAffector either
 * merges an incoming affector into a matching icon or builds a new icon object. Each icon keeps
 * the affectors it stands for, and Remove drops one and destroys the icon once none are left.
 * After that, RefreshAffectors renumbers the remaining slots. Hovering an icon opens a title
 * tooltip, and pressing it opens a small menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class UIAffector : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {
    /// <summary>
    /// Refresh overwrites this with the affector count only when the current affector's uiStack is
    /// 1; otherwise it keeps whatever SetCountText last set.
    /// </summary>
    public string countString = string.Empty;

    public UtilAffector affector;
    public List<UtilAffector> affectors;

    /// <summary>
    /// Slot index in uiAffectors, assigned by RefreshAffectors; it stays -1 until the first
    /// refresh.
    /// </summary>
    public int position = -1;

    private GameObject iconObject;
    private GameObject iconTain;
    private Transform iconTrans;

    private GameObject clickObject;
    private BoxCollider clickCollider;

    private GameObject countObject;
    private TextMesh countTextMesh;

    private UITooltipFrame tooltipFrame;
    private UIMenuFrame menuFrame;

    /// <summary>
    /// All icons in display order; destroyed entries can linger as null, so lookups call
    /// CleanupUIAffectors before handing out indices.
    /// </summary>
    public static List<UIAffector> uiAffectors = new List<UIAffector>();

    void Awake() {
        affectors = new List<UtilAffector>();
        transform.parent = MasterUI.affectorsTrans;
        gameObject.layer = MasterGame.phys_layers["ui"];

        SetupClickCollider();
    }

    void Start() {
        // For icons built by AddAffector, SetAffector has already run by the time Start does, so
        // affector is set here.
        if (affector.tooltipStart != 0) {
            OpenTooltip();
        }
    }

    public void OnPointerEnter(PointerEventData data) {
        OpenTooltip();
    }

    public void OnPointerExit(PointerEventData data) {
        CloseTooltip();
    }

    public void OnPointerDown(PointerEventData data) {
        MasterUI.OverlayClick(this);

        CloseTooltip();
        MenuOpen();
    }

    public void OnDestroy() {
        // Closes the tooltip so its frame does not outlive the icon.
        CloseTooltip();
    }



    public static void AddAffector(UtilAffector inc_affector) {
        // Index of an existing icon for this affector, matched by reference or, for uiStack 1, by
        // label; -1 if there is none.
        int uiaffID = ContainsAffector(inc_affector);

        if (uiaffID > -1) {
            // Stacks the incoming affector only when the found icon's current affector has uiStack
            // above 0; otherwise the call returns without tracking it.
            if (uiAffectors[uiaffID].affector.uiStack > 0) {
                uiAffectors[uiaffID].SetAffector(inc_affector);
            }
            return;
        }

        GameObject newAffector = new GameObject("uiaff_" + inc_affector.gameObject.name);
        // Awake runs inside AddComponent, so the parent, the UI layer and the collider are all set
        // before SetAffector.
        UIAffector thisAffector = newAffector.AddComponent<UIAffector>();

        uiAffectors.Add(thisAffector);
        thisAffector.SetAffector(inc_affector);

        // Renumbers every icon so the new one takes the last slot, e.g. a fourth icon gets
        // position 3 and x = 9.
        RefreshAffectors();
    }

    public static void RemoveUIAffector(UIAffector inc_ui_aff) {
        uiAffectors.Remove(inc_ui_aff);

        Destroy(inc_ui_aff.gameObject);

        RefreshAffectors();
    }


    /// <summary>
    /// Makes the incoming affector the one this icon shows, links it back to this icon, adds it to
    /// the stack, and rebuilds the icon and the count.
    /// </summary>
    public void SetAffector(UtilAffector inc_affector) {
        affector = inc_affector;
        affector.uiAffector = this;

        affectors.Add(inc_affector);

        SetupIcon();

        Refresh();
    }

    public void Remove(UtilAffector inc_affector) {
        // Removes every occurrence, so an affector that was added twice goes in one call.
        affectors.RemoveAll(item => item == inc_affector);

        if (affector == inc_affector) {
            // The loop keeps overwriting, so the last non-null remaining affector becomes current;
            // if none remain, affector still points at the removed one until the icon is destroyed
            // below.
            foreach (UtilAffector thisAffector in affectors) {
                if (thisAffector != null) {
                    affector = thisAffector;
                }
            }
        }

        Refresh();

        // Refresh has already dropped destroyed entries, so a count of zero means no real affector
        // is left.
        if (affectors.Count == 0) {
            RemoveUIAffector(this);
        }
    }

    public void CleanupAffectors() {
        affectors.RemoveAll(item => item == null);
    }


    public void SetupIcon() {
        if (affector.utilScript != null) {
            // Replaces any earlier icon; if GetIcon returns null, the old icon is still gone and
            // the slot shows no icon.
            if (iconObject) { Destroy(iconObject); }

            iconObject = affector.utilScript.GetIcon();

            if (iconObject == null) { return; }

            iconObject.SetActive(true);
            iconObject.name = "affectorIcon";
            iconObject.transform.parent = this.transform;
            iconObject.transform.localPosition = Vector3.zero;
            iconObject.transform.localRotation = Quaternion.identity;
            iconObject.transform.localScale = new Vector3(2.62f, 2.62f, 2.62f);
            // DontRequireReceiver lets icons without a SetTeam handler skip the call instead of
            // raising an error.
            iconObject.SendMessage("SetTeam", affector.utilScript.GetTeamID(), SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SetupClickCollider() {
        // Stops a second collider from being added if this is called again after Awake.
        if (clickCollider != null) { return; }

        clickCollider = gameObject.AddComponent<BoxCollider>();
        // As a trigger it can be hit by pointer raycasts without any physical contact; it is a
        // 2x2x2 box around the icon centre.
        clickCollider.isTrigger = true;
        clickCollider.size = new Vector3(2f, 2f, 2f);
    }

    public void MenuOpen() {
        // Keeps one menu per icon by closing an open one before building a new one.
        if (menuFrame != null) { menuFrame.Close(); }

        menuFrame = UIMenuFrame.CreateFrame("Menu" + gameObject.name);
        
        UIMenuItem orderFind = menuFrame.CreateMenuItem();
        orderFind.selected = -2;
        orderFind.createBg = 0;
        orderFind.SetText("Affect - " + affector.utilScript.GetTitle());

        UIMenuItem findTarget = menuFrame.CreateMenuItem();
        findTarget.SetText("View Details");

        // The type ID is read now so that View Details can still open the prefab from
        // MasterUtils.util_fabs after the affector is destroyed and compares equal to null.
        int tempUtilID = affector.utilScript.GetTypeID();
        findTarget.callbackPress = delegate (object inc_string) {
            if (affector != null) {
                MenuUtil.Open(affector.gameObject);
            } else if (MasterUtils.util_fabs.ContainsKey(tempUtilID)) {
                MenuUtil.Open(MasterUtils.util_fabs[tempUtilID]);
            }
        };

        UIMenuItem close = menuFrame.CreateMenuItem();
        close.SetText("Close Menu");
        close.SetTextColor(MenuMain.colorClose);
        close.callbackPress = delegate(object inc_string) {
            menuFrame.Close();
        };
    }


    public void Refresh() {
        // Called with no argument, so the slot set by RefreshAffectors is kept.
        SetPosition();

        // Destroyed affectors are dropped before counting, so a stack of three with one destroyed
        // shows 2.
        CleanupAffectors();

        if (affector.uiStack == 1) {
            countString = affectors.Count.ToString();
        }

        SetCountText(countString);

        // Reapplies the UI layer to children, since the icon and count objects are created after
        // Awake set the layer on this object only.
        GameObjectExtension.SetLayerChildren(gameObject, MasterGame.phys_layers["ui"]);
    }

    public void SetCountText(string inc_text) {
        countString = inc_text;

        // The count object is built lazily, only once a non-empty string arrives.
        if (countObject == null) {
            if (countString == string.Empty) { return; }

            countObject = new GameObject("uiaffCount");
            countObject.Localize(this.gameObject);

            countObject.transform.localRotation = Trans.QuatEul(90f, 0f, 0f);
            countObject.transform.localPosition = new Vector3(0.8f, 0f, 1.8f);
            countObject.transform.localScale = Vector3.one / MasterUI.GetFontScaleFactor();

            MeshRenderer tempRenderer = countObject.AddComponent<MeshRenderer>();
            countTextMesh = countObject.AddComponent<TextMesh>();

            countTextMesh.font = MasterUI.GetDefaultFont();
            tempRenderer.material = MasterUI.GetDefaultFontMaterial();

            tempRenderer.material.color = new Color(0.9f, 0.9f, 0.9f, 0.62f);
        }

        // Writes to the mesh only on change, so a Refresh that repeats the same count does not
        // rewrite it.
        if (countString != countTextMesh.text) {
            countTextMesh.text = countString;
        }
    }

    public void OpenTooltip() {
        // Closes every icon's tooltip first, so at most one of these icons has a tooltip open.
        foreach (UIAffector aff in uiAffectors) {
            if (aff != null) {
                aff.CloseTooltip();
            }
        }

        Utility affectUtility = affector.utilScript;
        string temporaryTitle = affectUtility.GetTitle();

        tooltipFrame = UITooltipFrame.CreateFrame(temporaryTitle);

        // Projects a point 3 units toward negative z from the icon through the UI camera to get
        // the frame's screen position.
        tooltipFrame.coord = MasterCamera.uiCamera.WorldToScreenPoint(transform.position + new Vector3(0, 0, -3f));
    }

    public void CloseTooltip() {
        if (tooltipFrame != null) {
            tooltipFrame.Close();
        }
    }

    /// <summary>
    /// -2 is the "keep current" value, since -1 already means an unassigned slot.
    /// </summary>
    public void SetPosition(int inc_pos = -2) {
        if (inc_pos != -2) {
            position = inc_pos;
        }

        // Slots are 3 units apart on x at a fixed y of -2, e.g. position 2 sits at (6, -2, 0).
        transform.localPosition = new Vector3(position * 3f, -2, 0f);
    }

    public void OnScreenResize() {
        SetPosition();
    }


    public static void CleanupUIAffectors() {
        // Unity's overloaded null comparison also matches destroyed icons, so they are dropped
        // here.
        uiAffectors.RemoveAll(item => item == null);
    }

    public static void RefreshAffectors() {
        CleanupUIAffectors();

        int tempPos = 0;

        foreach (UIAffector thisUIAffector in uiAffectors) {
            thisUIAffector.position = tempPos;
            thisUIAffector.Refresh();

            tempPos++;
        }
    }

    public static int ContainsAffectorLabel(string inc_label) {
        // An empty label never matches, even against an affector whose label is empty.
        if (inc_label == string.Empty) {
            return -1;
        }

        // The list is cleaned first so the returned index matches the list as callers then index
        // into it.
        CleanupUIAffectors();

        int tempID = -1;

        foreach (UIAffector thisUIAffector in uiAffectors) {
            tempID++;

            if (thisUIAffector.affector.utilScript.label == inc_label) {
                return tempID;
            }
        }

        return -1;
    }

    public static int ContainsAffector(UtilAffector inc_util_aff) {
        CleanupUIAffectors();

        int tempID = -1;

        foreach (UIAffector thisUIAffector in uiAffectors) {
            tempID++;
            if (thisUIAffector.affector == inc_util_aff) { return tempID; }
        }

        // This second pass runs only for stacking affectors: any icon whose current affector
        // shares the label is reused, so affectors with the same label merge into one icon.
        if (inc_util_aff.uiStack == 1) {
            tempID = -1;

            foreach (UIAffector thisUIAffector in uiAffectors) {
                tempID++;

                if (thisUIAffector.affector.utilScript.label == inc_util_aff.utilScript.label) {
                    return tempID;
                }
            }
        }

        return -1;
    }
}
