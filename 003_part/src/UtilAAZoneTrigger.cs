using UnityEngine;
/// <summary>
/// Send a message to the zone if the zone exists everytime an object enters the area affect.
/// </summary>
public class UtilAAZoneTrigger : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect;   /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    private Utility thisUtility;            /// this utility's script.
    public string triggerID = string.Empty; /// A label that clearly identifies what this trigger does. Do not submit in instantiate stream as a parameter!
    public int serverOnly = 1;              /// 0 disables, any other value enables.

    void Awake()
    {
        if (utilAreaAffect == null)
        {
            utilAreaAffect = this.gameObject.GetComponent <UtilAreaAffect>();
        }
        if (thisUtility == null)
        {
            thisUtility = this.gameObject.GetComponent <Utility>();
        }
    }

    public void Start()
    {
        // An empty triggerID means no callback is registered.
        if (triggerID == string.Empty)
        {
            return;
        }

        DelegateGameObject method_affect_ob=new DelegateGameObject((GameObject inc_ob)=> 
        {
            if (serverOnly == 1 && !MasterConnect.isServer)
            {
                return;
            }
            MasterGame.ZoneTrigger(triggerID, inc_ob);
        });
        utilAreaAffect.callbacks.Add(method_affect_ob);
    }
}
