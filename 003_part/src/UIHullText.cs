/*
 * Shows the player unit's hull as a rounded number coloured by the unit's hull colour, with a
 * hover tooltip giving current over maximum hull. A transparent material built in Start follows
 * the same colour and is used by SetObjectText to build 3D text under this object. SetMyHull
 * stores the unit through the instance saved in Start, so it needs Start to have run.
 */
using UnityEngine;

public class UIHullText : MonoBehaviour {
    private UnitHull playerUnitHull;

    private Transform hulltext;
    private TextMesh hulltextmesh;
    private MeshRenderer hulltextmeshRenderer;

    private UITooltipHover tooltipHover;

    private string prevH = string.Empty;

    private Material pieceMat;
    private GameObject charob;

    private static UIHullText thisScript;

    void Start() {
        thisScript = this;
        hulltext = transform;
        hulltextmesh = hulltext.GetComponent<TextMesh>();
        hulltextmeshRenderer = hulltext.GetComponent<MeshRenderer>();

        hulltextmeshRenderer.material = new Material(hulltextmeshRenderer.material);

        tooltipHover = gameObject.GetComponent<UITooltipHover>();
        // Built on hover, e.g. a shown value of 37 with a maximum of 100.9 gives "Hull: 37/100".
        tooltipHover.callbackPointerEnter = delegate(GameObject inc_ob) {
            string tempMax = string.Empty;
            if (playerUnitHull) {
                tempMax = "/" + Mathf.Floor(playerUnitHull.GetMaxHull()).ToString();
            }
            tooltipHover.text = "Hull: " + prevH + tempMax;
        };

        SetupPieceMaterial();
    }

    void LateUpdate() {
        // Clearing prevH here makes the text redraw as soon as a unit is set again, even if the
        // value is the same.
        if (!playerUnitHull) {
            hulltextmesh.text = prevH = string.Empty;
            return;
        }

        float tempHull = playerUnitHull.hull;
        string tempHullString = ((Mathf.Round(tempHull)).ToString());

        if (prevH == tempHullString) {
            return;
        }

        Color hullColor = playerUnitHull.GetHullColor();
        hullColor.a = 0.618f;

        // The piece material takes the new colour too, so text from SetObjectText follows hull
        // changes.
        pieceMat.color = hullColor;

        hulltextmesh.text = tempHullString;
        hulltextmeshRenderer.material.color = hullColor;

        prevH = tempHullString;
    }

    public void SetupPieceMaterial() {
        // These settings are the Standard shader's transparent, premultiplied-alpha setup: the
        // source is added over the destination scaled by one minus source alpha, with no depth
        // writes and the transparent render queue.
        pieceMat = new Material(Shader.Find("Standard"));

        pieceMat.SetFloat("_Mode", 3);
        pieceMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        pieceMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        pieceMat.SetInt("_ZWrite", 0);
        pieceMat.SetFloat("_Glossiness", 0);
        pieceMat.DisableKeyword("_ALPHATEST_ON");
        pieceMat.DisableKeyword("_ALPHABLEND_ON");
        pieceMat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        pieceMat.renderQueue = 3000;
    }

    public void SetObjectText(string inc_text) {
        if (charob != null) {
            // Replaces any earlier text object.
            Destroy(charob);
        }

        MasterUI.FlyingTextDefaults();
        // pieceMat is created in Start, so this needs Start to have run.
        charob = FlyingText.GetObjects(inc_text, pieceMat, pieceMat, 1f, 0.618f);

        charob.transform.parent = this.transform;
        charob.transform.localPosition = Vector3.zero;
        charob.transform.localScale = Vector3.one;
        charob.transform.localRotation = Quaternion.identity;
    }

    public static void SetMyHull(UnitHull inc_hull) {
        thisScript.playerUnitHull = inc_hull;
    }
}
