/*
 * Keeps the minimap camera's viewport in the bottom-right corner, sized portPixWidth by
 * portPixHeight pixels scaled by MasterUI.UIScale. It recomputes the viewport only when
 * MasterCamera's pixel size changes and publishes the fractions to MasterUI. setZoomSize sets the
 * orthographic size.
 */
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class MinimapCamera : MonoBehaviour
{
    public Camera minimapCamera;
    public Camera UICamera;
    public float zoomSize = 1;
    public float baseSize = 100;
    public float portPixWidth = 128;
    public float portPixHeight = 128;
    private float lastPixW;
    /// <summary>
    /// Both start at 0, so the first Update computes the viewport unless the screen size reads as
    /// 0.
    /// </summary>
    private float lastPixH;
    public virtual void Start()
    {
        if (!(bool)minimapCamera)
        {
            minimapCamera = (Camera)gameObject.GetComponent(typeof(Camera));
        }
        if (!(bool)UICamera)
        {
            UICamera = MasterUI.UICam;
        }
        setZoomSize(1);
    }
    public virtual void Update()
    {
        if (MasterCamera.pixelsw != lastPixW || MasterCamera.pixelsh != lastPixH)
        {
            // For example, UIScale 1 and 128 pixels on a 1024-pixel-wide screen give a width of
            // 0.125, so the viewport starts at x = 0.875.
            MasterUI.minimapWidth = MasterUI.UIScale * portPixWidth / MasterCamera.pixelsw;
            MasterUI.minimapHeight = MasterUI.UIScale * (portPixHeight / MasterCamera.pixelsh);
            minimapCamera.rect = new Rect(1f - MasterUI.minimapWidth, 0, MasterUI.minimapWidth, MasterUI.minimapHeight);
            lastPixW = (float)MasterCamera.pixelsw;
            lastPixH = (float)MasterCamera.pixelsh;
        }
    }
    public virtual void setZoomSize(float incZoomSize)
    {
        zoomSize = incZoomSize;
        // For example, zoom 2 with baseSize 100 gives an orthographic size of 200.
        minimapCamera.orthographicSize = zoomSize * baseSize;
    }
    public virtual void Main()
    {
    }
}
