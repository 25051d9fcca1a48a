using UnityEngine;

[System.Serializable]
public class UtilDestroyWithUnit : MonoBehaviour {
	

	// Use this for initialization
	public virtual void Start () {
		
	}
	
	/// <summary>
	/// Called when the owner unit is destroyed, and removes the Utility on this object along with
	/// it.
	/// </summary>
	public virtual void OnUnitDestroy()
	{
		//find utility
		((Utility)this.gameObject.GetComponent(typeof(Utility))).DestroyMe("fiz");
	}
}
