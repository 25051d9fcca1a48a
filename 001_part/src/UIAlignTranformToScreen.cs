/*
 * Places this transform at a screen position. The position is xpixels and ypixels scaled by
 * UIScale, offset by a fraction of the UI camera's pixel width and height, then converted to world
 * space. The result sets world x and world z. Registering with MasterUI lets the UIScaleSet and
 * OnScreenResize messages trigger recomputation, and OnEnable recomputes as well.
 */
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class UIAlignTranformToScreen : MonoBehaviour
{
    public Camera UICamera;
    public float horizontalAlignment;
    public float verticalAlignment;
    public float xpixels;
    public float ypixels;
    public float curx;
    public float cury;
    public virtual void Start()
    {
        MasterUI.AddUIListener(gameObject);
        SetPosition();
    }
    public virtual void SetPosition()
    {
        if (!(bool)UICamera)
        {
            UICamera = MasterCamera.uiCamera;
        }
        curx = xpixels * MasterUI.UIScale;
        cury = ypixels * MasterUI.UIScale;
        // For example, horizontalAlignment 1, xpixels -50 and UIScale 2 on an 800-pixel-wide
        // camera give screen x 700.
        float tempx = UICamera.ScreenToWorldPoint(new Vector3(curx + UICamera.pixelWidth * horizontalAlignment, 0)).x;
        var tempVec3 = transform.position;
        tempVec3.x = tempx;
        transform.position = tempVec3;
        // The vertical screen position is converted to world z, not y.
        tempx = UICamera.ScreenToWorldPoint(new Vector3(0, cury + UICamera.pixelHeight * verticalAlignment)).z;
        tempVec3 = transform.position;
        tempVec3.z = tempx;
        transform.position = tempVec3;
    }
    public virtual void UIScaleSet(float inc_set)
    {
        SetPosition();
    }
    public virtual void OnEnable()
    {
        SetPosition();
    }
    public virtual void OnScreenResize(float inc_float)
    {
        SetPosition();
    }
    public virtual void Main()
    {
    }
}
