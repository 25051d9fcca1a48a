/*
 * Offsets and turns the utility by one of a list of poses when MoveToPos is called. The pose is
 * chosen from the slot's remaining shots, so successive shots cycle through the list.
 */
using UnityEngine;
using System;

[System.Serializable]
public class UtilityRandomPoser : MonoBehaviour 
{
	public Utility utilObScript;
	
	public Vector4[] randomPoses;
	public int randomMode = 1;
	
	public void MoveToPos()
	{
		if( !utilObScript ){
			utilObScript = (Utility)GetComponent( typeof( Utility ));
		}
		
		if( utilObScript ){
			
			if( randomMode == 1 && randomPoses.Length > 0 ){
				// For example, 5 shots left and 3 poses picks index 2.
				int poseNo = utilObScript.slotScript.shotsRemain % randomPoses.Length;
				
				//world position
				Vector3 pos = transform.TransformDirection( randomPoses[poseNo] );
				transform.position = transform.position + pos;
				
				//world rotation
				float ang = transform.rotation.eulerAngles.y + randomPoses[poseNo].w;
				Quaternion aQuat = transform.rotation;
				Vector3 rot = aQuat.eulerAngles; 
				rot.y = ang;
				aQuat.eulerAngles = rot;
	
				transform.rotation = aQuat;
				
			}
		}else{
			Debug.Log( "has got no obscript-> MoveToPos" );
		}
		
	}
	
	public void Main(){}
	
};
