/*
 * Registers a fixed set of prefabs from the Resources folder with MasterUtils. InitData is static,
 * so it runs without any DataUtils instance. It first replaces utilObjects with a fresh empty
 * list, then loads each asset path in turn and hands the result to MasterUtils.AddUtilFab. The
 * prefabs reach AddUtilFab in exactly the order written, and InitData itself adds nothing to
 * utilObjects.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Derives from MonoBehaviour but uses only static members, so InitData works whether or not a
/// DataUtils component exists in the scene.
/// </summary>
public class DataUtils : MonoBehaviour {

	/// <summary>
	/// Static, so every DataUtils instance shares it. It is null until InitData first runs, so
	/// reading it earlier gives null rather than an empty list.
	/// </summary>
	public static List<GameObject> utilObjects;

	/// <summary>
	/// Must run before anything expects these prefabs to be known to MasterUtils. Resources.Load is
	/// synchronous, so every asset below is loaded within this one call. A second call discards the
	/// current utilObjects list and passes all prefabs to AddUtilFab again.
	/// </summary>
	public static void InitData()
	{
		// Assigning a new list rather than clearing the old one means any code still holding the
		// previous list reference keeps its old contents.
		utilObjects = new List<GameObject>();
		// Each path is relative to a Resources folder and written without a file extension. If no
		// asset exists at a path, Resources.Load returns null. If the asset is not a GameObject,
		// the as-cast yields null. In both cases AddUtilFab receives null and nothing is raised
		// here.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/Util Pickup") as GameObject );
		// Each line is independent: a null result for one path does not stop the following paths
		// from loading and being passed on.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/pickup") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/spawn_unit") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/AI1") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/AI2") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/AI TURRET") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/AI HEALER") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ai_trigger") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/patch_cube") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/patch_synth") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/patch_cell") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/patch_cell_aff") as GameObject );
		// Paths containing spaces, like this one, are passed unchanged, spaces included, so the
		// asset name must match exactly.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/PATCH FIELD") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/PATCH RAY") as GameObject );
		// Adding a prefab means adding one more line of this same form with its exact asset path;
		// the path string is the only thing that differs between lines.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/Ener Tri") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/fission_charger") as GameObject );
		// This path names a separate asset from the one above it. It is loaded and registered on
		// its own call, and nothing here links the two.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/fission_charger_aff") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/Zynanthium") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/spare_parts") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/scrap_alloy") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/flesh_chunk") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/TORCAN") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ASSAULT TORCANS") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/PULSE TOR") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/HOLO CAN") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/RIPPER GUN") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SPDDR") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/scav_rifle_2") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/LANCE") as GameObject );
		// The trailing period is part of the path string and is passed to Resources.Load as
		// written.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/PLASMA REP.") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SPAMA") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/Klobber") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/GALVO Cannons") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/corroded") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/FAYZAS") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/rpg_auto") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/STINGER 3") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/STINGER 6") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/MOURNINGSTAR") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/time_grenade") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ENFORCERS") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/pulverizer") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/JAVELIN TORPS") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SPINTRIS") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/TRANSCUS") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/VAMFUSOR") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SPINPLAST") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SHAMBLER") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SHRAP CANNON") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/cluster_flak") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/DEPTH CHARGE") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/SPINTRI MINI") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/REPULSE WAVE") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/pearl") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/sword") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ferro_oxidizer") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/polarity_flip") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/zyna_spear") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/zyna_spray") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/zyna_syringe") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/zyna_shells") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/zyna_spike") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ZYNABOMB") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/star_seed_petal") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/star_seed") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ammo_freeze") as GameObject );
		// Like the other pairs, the base asset and its _aff counterpart are two consecutive but
		// unrelated calls; dropping one leaves the other registered.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/ammo_freeze_aff") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/mexibeam") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/Vortex") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/longbow") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/MINE") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/bfg") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/battle_rocket") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/pickup_trap") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/bar_sph") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/bar_tac") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/TURRETA") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/GNATG Kit") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/gnatm") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/CLOAK") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/alloy_plating") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/aramid_liner") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/THRUSTER") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/BOOSTER") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/PUMP JET") as GameObject );
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/token_alpha") as GameObject );
		// Last registration. A prefab added after this line reaches AddUtilFab after all the
		// others, while inserting one earlier moves every later call one place back in the
		// sequence.
		MasterUtils.AddUtilFab( Resources.Load("1prefabs/utility/objects/token_dem") as GameObject );
	}
}
