using UnityEngine;
/// <summary>
/// Script that pairs with a UtilAreaAffect script to emit from a ParticleSystem on the GameObject that onlyt the server and client see.
/// </summary>
public class UtilAAParticleEmit : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect;   /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    private Utility utilScript;
    
    public ParticleSystem partSys;          /// If assigned it can emit, otherwise no. This can only emit through this script on clients and the server who are within range.
    public int emitQty = 1;                 /// How many particles to emit
    public Vector3 relPosOffset=Vector3.zero;   /// Offset from the UtilAreaAffect of the emissions.

    void Awake()
    {
        if (utilAreaAffect == null)
        {
            utilAreaAffect = this.gameObject.GetComponent<UtilAreaAffect>();
        }
        if (utilScript == null)
        {
            utilScript = this.gameObject.GetComponent<Utility>();
        }
    }
    
    void Start()
    {
        // Without an area affect or a particle system there is nothing to emit from, so the
        // component turns itself off.
        if (utilAreaAffect != null && partSys != null)
        {
            utilAreaAffect.callbacks.Add(new DelegateGameObject((GameObject inc_ob) =>
            {
                AffectOb(inc_ob);
            }));
        }
        else
        {
            this.enabled = false;
        }
    }
    
    public void AffectOb(GameObject inc_ob)
	{
        if (inc_ob == null || partSys == null)
        {
            return;
        }

		ParticleSystem.EmitParams emit_par=new ParticleSystem.EmitParams();
		// The offset turns with this utility, so an offset of (0,0,1) points along this utility's
		// forward and is added to the affected object's position.
		emit_par.position = inc_ob.transform.position + this.transform.rotation * relPosOffset;
		partSys.Emit(emit_par,emitQty);
	}
}
