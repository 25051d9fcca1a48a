/*
 * Each frame, sets the local x scale to Screen.width times percentOfScreenWidth plus baseWidth,
 * and the y scale likewise. An axis whose percentage is 0 is left untouched.
 */
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class UIScaleTransformToScreen : MonoBehaviour
{
    private Transform thisTrany;
    public float percentOfScreenWidth;
    public float percentOfScreenHeight;
    public float baseWidth;
    public float baseHeight;
    public virtual void Start()
    {
        thisTrany = transform;
    }
    public virtual void Update()
    {
        if (percentOfScreenWidth != 0)
        {
            // For example, 1280 * 0.5 + 10 gives a width of 650.
            float newWidth = Screen.width * percentOfScreenWidth + baseWidth;

            var tempScale = thisTrany.localScale;
            tempScale.x = newWidth;
            thisTrany.localScale = tempScale;
        }

        if (percentOfScreenHeight != 0)
        {
            float newHeight = Screen.height * percentOfScreenHeight + baseHeight;

            var tempScale = thisTrany.localScale;
            tempScale.y = newHeight;
            thisTrany.localScale = tempScale;
        }
    }
    public virtual void Main()
    {
    }
}
