/*
 * Reads the local player's key slots, interact key and movement axes each frame, but only on the
 * unit whose id is the local unit id, and sends changed axes to the server by RPC. Each frame the
 * whole input state is copied along the controlledInput chain, so a controlled unit acts on its
 * controller's input. GetRelativeDirection turns a world point into -1, 0 or 1 axis values for
 * cursor movement and InputToward.
 */
using UnityEngine;

public class UnitInput : MonoBehaviour
{
	[HideInInspector]
	public int[] slotInputs = new int[MasterSettings.const_max_keys+1];
	private double debugvar1;

	public UnitInput controlledInput;

	private float lastClientSInput;
	private float lastClientVInput;
	public int lastClientInteract;

	public float serverCurrentInteract;
	public float serverCurrentVInput;
	public float serverCurrentSInput;

	public Transform thisTransform;
	public UnitMovement movementScript;
	Unit unitScript;

	// Use this for initialization
	public void Awake (){
		thisTransform = transform;
		slotInputs = new int[MasterSettings.const_max_keys+1];
		
		for (int i=0;i < slotInputs.Length;i++) 
		{//INTIALIZE MAX KEYS
			slotInputs[i] = 0;
		}

		unitScript = transform.GetComponent<Unit>();
		movementScript = transform.GetComponent<UnitMovement>();
	}

	public void Start (){
		Init();
	}

	public void Init (){
		DisableNotMe();
	}

	public void DisableNotMe(){
		if (unitScript.GetID() != MasterUnits.GetMyUnitID())
		{
			// Only the local player's own unit keeps Update running here; SetupControlledInput
			// enables a unit again while it controls another.
			enabled = false;
		}else{
			enabled = true;
		}

		serverCurrentSInput = 0;
		serverCurrentVInput = 0;
		lastClientSInput = 0;
		lastClientVInput = 0;
		lastClientInteract = 0;
	}

	// Update is called once per frame
	public void Update (){
		if (unitScript.GetID() == MasterUnits.GetMyUnitID()){
			GetPlayerInput();
		}
		ControlledInput();
	}//end update

	public void GetPlayerInput(){
		//get player input
		for (int i=1;i<slotInputs.Length;i++) 
		{
			if (cInput.GetKey("Use" + i) && MasterUI.disableInput == 0){
				slotInputs[i] = 1;
			
			}else{
				slotInputs[i] = 0;
			}
		}

		if (cInput.GetKey("Interact") && MasterUI.disableInput == 0)
		{
			// Interact fires once per press, on the frame the key goes down.
			if (lastClientInteract == 0){
				InteractInput();
			}
			lastClientInteract = 1;
		}else{
			lastClientInteract = 0;
		}

		float SInput = cInput.GetAxisRaw("Strafe");
		float VInput = cInput.GetAxisRaw("Vertical");

		if (cInput.GetKey("Forward"))
		{
			// Forward forces 1 while Backpedal adds -1, so holding both gives 0.
			VInput = 1;
		}

		if (cInput.GetKey("Backpedal"))
		{
			VInput += -1;
		}
		if (MasterUI.disableInput > 0){
			VInput = 0;
			SInput = 0;
		}

		// Cursor movement fills only the axes the keys left at zero.
		if (MasterUI.cursorMove > 0)
		{
			Vector3 tempCursorDir = GetRelativeDirection(MasterUI.cursorMovePos);
			if (SInput == 0){
				SInput = tempCursorDir.x;
			}
			if (VInput == 0){
				VInput = tempCursorDir.z;
			}
		}
		// Sent only on change; on a host the server values are set directly and no RPC goes out.
		if (lastClientSInput != SInput || lastClientVInput != VInput){
			lastClientSInput = SInput;
			lastClientVInput = VInput;
			//input cursor move
			serverCurrentSInput = SInput;
			serverCurrentVInput = VInput;
			if (Network.isClient){
				GetComponent<NetworkView>().RPC("SendMovementInput", RPCMode.Server, SInput, VInput);
			}
		}
	}//end get player input

	public void ControlledInput(){//pass inputs along to linked ship
		if (controlledInput != null)
		{
			controlledInput.serverCurrentSInput = serverCurrentSInput;
			controlledInput.serverCurrentVInput = serverCurrentVInput;
			controlledInput.lastClientSInput = lastClientSInput;
			controlledInput.lastClientVInput = lastClientVInput;
			controlledInput.lastClientInteract = lastClientInteract;
			for (int i=1;i<slotInputs.Length;i++) 
			{
				controlledInput.slotInputs[i] = slotInputs[i];

			}
			// Recursing lets each link in the chain pass the inputs on.
			controlledInput.ControlledInput();
		}
	}

	public void SetupControlledInput(){
		//setup controlled input
		int temControlling = unitScript.GetControlling();

		// -1 means nothing is controlled.
		if (temControlling == -1)
		{
			controlledInput = null;
			DisableNotMe();
		}else{
			GameObject temp = MasterUnits.GetUnitOb(temControlling);
			if (temp != null){
				controlledInput = temp.GetComponent<UnitInput>();
				enabled = true;
			}else{
				Debug.Log("couldnt setcontrolled input");
				controlledInput = null;
				DisableNotMe();
			}
		}
	}

	public Vector3 GetRelativeDirection(Vector3 incVec){
		Vector3 retn = new Vector3();
		Vector3 tempRelative = incVec-thisTransform.position;
		// Points within 0.3 on both x and z give no input.
		if (tempRelative.x < 0.3f && tempRelative.x > -0.3f && tempRelative.z < 0.3f && tempRelative.z > -0.3f)
		{
			return retn;
		}
		Quaternion tempRotation = Quaternion.LookRotation(tempRelative.normalized);
		float tempDelta = Mathf.DeltaAngle(thisTransform.eulerAngles.y ,tempRotation.eulerAngles.y);
		// The delta is the target's yaw relative to the unit's facing, and the ranges overlap for
		// diagonals: 40 gives forward and right, 90 right only, 130 back and right, and 170 back
		// only.
		if ((tempDelta) < 55 && (tempDelta) > -55){
			retn.z = 1;
		}else if ((tempDelta) > 120 || (tempDelta) < -120){
			retn.z = -1;
		}
		if ((tempDelta) < -30 && (tempDelta) > -155){
			retn.x = -1;
		}
		if ((tempDelta) > 30 && (tempDelta) < 155){
			retn.x = 1;
		}
		return retn;
	}

	public void InputToward(Vector3 incVec){
		Vector3 tempInput = GetRelativeDirection(incVec);
		serverCurrentSInput = tempInput.x;
		serverCurrentVInput = tempInput.z;
	}

	public void InteractInput(){
		unitScript.PerformInteract();
	}

	[RPC]
	public void SendMovementInput(float SInput, float VInput, NetworkMessageInfo info)
	{
		// Input is accepted only from the player who owns the unit, compared by parsing the sender
		// to an int.
		if (int.Parse((""+info.sender)) == unitScript.GetPlayerID()){
			serverCurrentSInput = SInput;
			serverCurrentVInput = VInput;
			unitScript.GetPlayer().timeInputPrev = MasterTime.realTime;
		}
	}

	public void pressKey(int incSlotNo, int incInt){
		// Slot numbers outside 0 to const_max_keys throw IndexOutOfRangeException.
		slotInputs[incSlotNo] = incInt;
	}

	public int GetKeyInput(int incKeyNo){
		return slotInputs[incKeyNo];
	}

}
