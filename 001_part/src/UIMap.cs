/*
 * Each frame, centres a window of world X/Z bounds on the local player's unit, with half-extents
 * mapWidth and mapHeight times zoomed. GameToMapCords turns a world X/Z into fractions of that
 * window.
 */
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class UIMap : MonoBehaviour
{
    private Transform playerTrans;
    public float zoomed = 1;
    public float gameXMin;
    public float gameZMin;
    public float gameXMax;
    public float gameZMax;
    public float mapWidth;
    public float mapHeight;
    public virtual void Start()
    {
        if (!(bool)playerTrans)
        {
            // The player's unit is looked up only once, at Start.
            playerTrans = MasterUnits.GetMyUnit().transform;
        }
    }
    public virtual void Update()
    {
        CalcBounds(playerTrans);
    }
    public virtual void CalcBounds(Transform incTrans)
    {
        gameXMin = incTrans.position.x - mapWidth * zoomed;
        gameZMin = incTrans.position.z - mapHeight * zoomed;

        gameXMax = incTrans.position.x + mapWidth * zoomed;
        gameZMax = incTrans.position.z + mapHeight * zoomed;
    }
    public virtual Vector2 GameToMapCords(float incX, float incZ)
    {
        // For example, with the player at x 100, mapWidth 50 and zoomed 1, the window is 50 to
        // 150, and x 125 maps to 0.75. Points outside the window give values outside 0 to 1.
        float mapxpercent = (incX - gameXMin) / (gameXMax - gameXMin);
        float mapzpercent = (incZ - gameZMin) / (gameZMax - gameZMin);
        return new Vector2(mapxpercent, mapzpercent);
    }
    public virtual void Main()
    {
    }
}
