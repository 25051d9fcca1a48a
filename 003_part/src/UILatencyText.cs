/*
 * Shows network state in a small text with a matching tooltip: latency in whole milliseconds on a
 * client, "s" once connected as server, and "d" otherwise.
 */
using UnityEngine;

public class UILatencyText : MonoBehaviour {
    private TextMesh tmesh;

    private UITooltipHover tooltipHover;

    public static UILatencyText thisScript;

    void Start() {
        thisScript = this;
        tmesh = gameObject.GetComponent<TextMesh>();

        tooltipHover = gameObject.GetComponent<UITooltipHover>();
    }

    void Update() {
        if (Network.isClient) {
            // Latency is scaled from seconds and floored, e.g. 0.0437 gives "43".
            tmesh.text = Mathf.Floor(MasterConnect.clientLatency * 1000).ToString();
            tooltipHover.text = "Latency: " + tmesh.text + "ms";
        } else if (MasterConnect.isConnected) {
            tmesh.text = "s";
            tooltipHover.text = "Server";
            // Disables itself, so the server text is no longer updated each frame.
            enabled = false;
        } else {
            tmesh.text = "d";
            tooltipHover.text = "disconnected";
        }
    }
}
