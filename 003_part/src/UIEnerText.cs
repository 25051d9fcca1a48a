/*
 * Shows the player unit's energy as a rounded number tinted with the unit's energy colour, and
 * feeds that same number to a hover tooltip. SetMyHull stores the unit through the instance saved
 * in Start, so it needs Start to have run.
 */
using UnityEngine;

public class UIEnerText : MonoBehaviour {
    private UnitEnergy playerUnitEnergy;

    private Transform hulltext;
    private TextMesh hulltextmesh;
    private MeshRenderer hulltextmeshRenderer;

    private UITooltipHover tooltipHover;

    private string prevE = string.Empty;

    private static UIEnerText thisScript;

    void Start() {
        thisScript = this;
        hulltext = transform;
        hulltextmesh = hulltext.GetComponent<TextMesh>();
        hulltextmeshRenderer = hulltext.GetComponent<MeshRenderer>();

        // Gives the renderer its own material copy so tinting this text leaves other renderers
        // untouched.
        hulltextmeshRenderer.material = new Material(hulltextmeshRenderer.material);

        tooltipHover = gameObject.GetComponent<UITooltipHover>();
        tooltipHover.callbackPointerEnter = delegate(GameObject inc_ob) {
            // Uses the last displayed value, read at the moment the pointer enters.
            tooltipHover.text = "Energy: " + prevE;
        };
    }

    void LateUpdate() {
        if (!playerUnitEnergy) {
            hulltextmesh.text = prevE = string.Empty;
            return;
        }

        float tempEnergy = playerUnitEnergy.energy;
        string tempEnergyString = ((Mathf.Round(tempEnergy)).ToString());

        // Redraws only when the rounded value changes, e.g. 41.6 and 42.3 both show 42, so the
        // second one is skipped.
        if (prevE == tempEnergyString) {
            return;
        }

        prevE = tempEnergyString;

        Color eColor = playerUnitEnergy.energy_color;

        eColor.a = 0.618f;

        hulltextmesh.text = tempEnergyString;
        hulltextmeshRenderer.material.color = eColor;
    }

    public static void SetMyHull(UnitEnergy inc_hull) {
        thisScript.playerUnitEnergy = inc_hull;
    }
}
