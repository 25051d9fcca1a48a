/*
 * On each left click, instantiates expPrefab at ray.direction * 7: a point 7 units from the world
 * origin along the mouse ray's direction. The ray's origin is not added.
 */
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class InitExp : MonoBehaviour
{
    public Transform expPrefab;
    public virtual void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Object.Instantiate(expPrefab, ray.direction * 7, Quaternion.identity);
        }
    }
    public virtual void Main()
    {
    }
}
