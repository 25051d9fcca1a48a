/*
 * Tints the first material of this object's MeshRenderer with a team colour at alpha 0.9. At Start
 * the team comes from the parent Unit. On an OnTeamSet message it comes from MasterPlayers by team
 * number.
 */
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class SetKFGIconColor : MonoBehaviour
{
    public virtual void Start()
    {
        if ((bool)(Unit)transform.parent.GetComponent(typeof(Unit)))
        {
            SubTeam tTeam = ((Unit)transform.parent.GetComponent(typeof(Unit))).GetTeam();
            // If there is no team, the material keeps its current colour.
            if (!(bool)tTeam)
            {
                return;
            }
            // The team colour is stored as a Vector3 whose x, y and z become red, green and blue.
            Color newcol = new Color(tTeam.color.x, tTeam.color.y, tTeam.color.z, 0.9f);
            ((MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer))).materials[0].color = newcol;
        }
    }
    public virtual void OnTeamSet(int inc_team)
    {
        SubTeam tTeam = MasterPlayers.GetTeam(inc_team);
        if (!(bool)tTeam)
        {
            return;
        }
        Color newcol = new Color(tTeam.color.x, tTeam.color.y, tTeam.color.z, 0.9f);
        ((MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer))).materials[0].color = newcol;
    }
    public virtual void Update()
    {

    }
    public virtual void Main()
    {
    }
}
