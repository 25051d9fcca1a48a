/*
 * Holds a uiScale value, 1 by default. Its Unity callbacks are empty.
 */
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class UICameraScript : MonoBehaviour
{
    public float uiScale = 1;
    public virtual void Start()
    {
    }
    public virtual void Update()
    {

    }
    public virtual void Main()
    {
    }
}
