using UnityEngine;

/// <summary>
/// Send a message to the zone if the zone exists everytime an object enters the area affect.
/// </summary>
public class UtilAAZoneMessage : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect;   /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    private Utility thisUtility;            /// This utility's script.
    
    public int affectUtil=0;                /// 0 disables, 1 enables.
    public int affectDebr = 0;              /// 0 disables, 1 enables.
    public string functionName = string.Empty;/// The name of the function to send the zone message to. We send the message to the zone through the GameObject.
    public int affectUnit = 1;              /// 0 disables, 1 will affect enemies only, 2 or higher will affect all.
    public int serverOnly = 1;              /// 0 disables, any other value enables.

    void Awake()
    {
        if (utilAreaAffect == null)
        {
            utilAreaAffect = this.gameObject.GetComponent<UtilAreaAffect>();
        }
        if (thisUtility == null)
        {
            thisUtility = this.gameObject.GetComponent <Utility>();
        }
    }

    public void Start()
    {
        // Both checks are made once at Start, so a zone that appears later gets no messages.
        if (MasterGame.zoneObject == null || functionName == string.Empty)
        {
            return;
        }

        DelegateGameObject method_affect_ob=new DelegateGameObject((GameObject inc_ob)=> 
            {
                // With serverOnly 1 clients skip the message; other values let every peer send it.
                if (serverOnly == 1 && !Network.isServer)
                {
                    return;
                }
                // Only objects of a kind that is enabled pass: enemy units with affectUnit 1, any unit with 2 or
                // more, utilities with affectUtil and debris with affectDebr.
                Unit unit_script = inc_ob.GetComponent<Unit>();
                if (!((affectUnit > 0 && unit_script != null && (affectUnit > 1 || unit_script.GetTeamID() != thisUtility.GetTeamID()))
                    || (affectUtil > 0 && inc_ob.GetComponent<Utility>() != null)
                    || (affectDebr > 0 && inc_ob.GetComponent<Debris>() != null)))
                {
                    return;
                }
                MasterGame.GetZoneObject().SendMessage(functionName, inc_ob);
            });
        utilAreaAffect.callbacks.Add(method_affect_ob);
    }
}
