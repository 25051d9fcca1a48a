/*
 * Tracks a unit's energy. The server or the controlling client regenerates it each frame, and the
 * value is clamped to 0..maxEnergy. The server periodically sends the value to the controlling
 * player, who adds the charge gained during network delay.
 */
using UnityEngine;

public class UnitEnergy : MonoBehaviour 
{
	public float maxEnergy = -1f;
	public float energy = -1f;
	public float energy_prev = -1f;
	public Color energy_color = Color.cyan;
	public float chargeRate = 15f;
	public float chargeRateMod = 0f;
	public float chargeRateModPerc = 0f;
	public static double sendClientRate = 0.666;
	public double sendClientPrev = 0f;
	public float debugvar = 0;

	public Unit unitScript;
	private NetworkView thisNetView = null;

	// Use this for initialization
	public void Awake () 
	{
		if(!unitScript)
		{
			unitScript = transform.GetComponent<Unit>();
		}
		if(thisNetView==null)
		{
			thisNetView = transform.GetComponent<NetworkView>();
		}
	}
	
	// Use this for initialization
	public void Start () 
	{
		// The maximum defaults to 100; only the server fills energy to the maximum at start.
		if(maxEnergy==-1f)
		{
			maxEnergy = 100f;
		}
		if(MasterConnect.IsServer())
		{
			if(energy ==-1f)
			{
				energy = maxEnergy;
			}
		}
	}
	
	// Update is called once per frame
	public void Update () 
	{
		if(energy<maxEnergy)
		{
			if(Network.isServer||unitScript.IsControlledByMe()>0)
			{
				energy+=Time.deltaTime*GetChargeRate();
			}
		}

		if(energy>maxEnergy)
		{
			energy = maxEnergy;
		}

		if(energy<0f)
		{
			energy = 0f;
		}


		if(energy!=energy_prev)
		{
			gen_energy_color();
		}

		//send sync stuff
		if(Network.isServer && (MasterTime.updates+unitScript.birthFrame)%69==0)
		{
			SubPlayer unitPlayer = unitScript.GetControllerPlayer();
			if(unitPlayer!=null && unitPlayer.IsConnected())
			{
				thisNetView.RPC("UpdateClientEnergy", unitPlayer.netPlayer, energy);
			}
		}
	}

	[RPC]
	public void UpdateClientEnergy(float inc_ener, NetworkMessageInfo info)
	{
		energy = inc_ener;
		if(energy<maxEnergy)
		{
			//interpolate energy gain based on interval...
			energy+=GetChargeRate()*Mathf.Min((float)(Network.time-info.timestamp),0.15f);
		}
	}

	//get, set on energy
	public float GetEnergy()
	{
		return energy;
	}
	public void SetEnergy(float inc_energy)
	{
		energy = inc_energy;
	}
	public void SetMaxEnergy(float inc_max)
	{
		maxEnergy = inc_max;
	}
	public float GetMaxEnergy()
	{
		return maxEnergy;
	}

	//get, set on charge rate.
	public void SetChargeRate(float inc_rate)
	{
		chargeRate = inc_rate;
	}
	public float GetChargeRate()
	{
		// The percentage applies to the boosted rate; for example, 15 + 5 with 0.25 gives 20 + 5 =
		// 25.
		float realVal = chargeRate + chargeRateMod;
		realVal +=chargeRateModPerc*realVal;
		return realVal;
	}

	public void gen_energy_color()
	{
		float perc = energy/maxEnergy;
		energy_color.r = 0f;
		// Green falls from 0.4 at empty energy to 0.018 at full energy.
		energy_color.g = 0.4f-perc*.382f;
		energy_color.b = 1f;
	}

	//other
	public void ApplyCharge(float inccharge)
	{
		// Only the upper bound is enforced here; Update clamps negative results to 0.
		if(Network.isServer||unitScript.IsControlledByMe()>0)
		{
			energy+=inccharge;
	
			if(energy>maxEnergy)
			{
				energy = maxEnergy;
			}
		}
	}
}
