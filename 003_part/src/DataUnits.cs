/*
 * Builds the unit catalogue at startup. It first registers prefab models under string keys, then
 * creates each unit class through MasterUnits with its name, model key, collider shape, stats,
 * utilities and, for the barriers, spawn behaviour. Awake stores the component in a static field.
 * The static InitData uses that field to clear both registries, load the models and then load the
 * classes, so an Awake must have run before InitData is called. Classes are keyed by string, and
 * the int-based helpers turn an ID into its decimal text before any lookup. Many stats are scaled
 * or offset from the values a freshly created class already holds, so changing those starting
 * values shifts every such result.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class manages the master resource collection. 
/// </summary>
public class DataUnits : MonoBehaviour{
	
	// Loads all master game models and unit classes.

	// Objects
	public static Transform typesTrans;

	// Scripts References
	public static DataUnits thisScript;

	/// <summary>
	/// Empty constructor; setup is done in Awake and InitData instead.
	/// </summary>
	public DataUnits(){
	}
	
	/////////////////////////////////////
	// Models
	/////////////////////////////////////
	public static List<GameObject> models = new List<GameObject>();

	/// <summary>
	/// Stores this instance in the static thisScript so that static InitData can reach the instance
	/// loaders. If a second DataUnits component wakes later, it replaces the first, so the last one
	/// awakened is the one used.
	/// </summary>
	public void Awake(){
		// Set the singleton
		thisScript = this;
	}
	
	// Blank Object
	public UnitClass CreateUnitClass(int incID, string incName, string incModel){
		// The int ID becomes its decimal string as the class key, so 42 is registered as "42".
		// GetType, AddUtilToType and SetTypePlayerUnit build the same form of key.
		UnitClass newUnit = MasterUnits.CreateUnitClass( incID.ToString() );
		// typeName is assigned directly here, while LoadUnitClasss names its classes through
		// SetName.
		newUnit.typeName = incName;

		// Set up its model
		newUnit.SetModelID( incModel );

		return newUnit;
	}
	/// <summary>
	/// Builds the same string key as CreateUnitClass and checks ContainsKey first, so an ID that
	/// was never registered returns null instead of reaching the indexer. For example, GetType(7)
	/// looks up "7".
	/// </summary>
	public static UnitClass GetType(int incID){
		string stIDKey = incID.ToString();
		if( MasterUnits.classes.ContainsKey(stIDKey) ){
			return MasterUnits.classes[stIDKey];
		}
		return null;
	}
	/// <summary>
	/// Unlike GetType, this reads the indexer without a ContainsKey check, so the type ID must
	/// already be registered before the call.
	/// </summary>
	public void AddUtilToType(int incUtilID, int incTypeID){
		string stIDKey = incTypeID.ToString();
		UnitClass up = MasterUnits.classes[stIDKey];
		// Uses the int overload of AddUtil; LoadUnitClasss passes utility names as strings
		// instead.
		up.AddUtil(incUtilID);
	}
	/// <summary>
	/// Same precondition as AddUtilToType: the type must exist before its flag can be set.
	/// </summary>
	public void SetTypePlayerUnit(int incTypeID){
		string stIDKey = incTypeID.ToString();
		UnitClass up = MasterUnits.classes[stIDKey];
		// The flag is an int set to 1, not a bool.
		up.isPlayerUnit=1;
	}

	/////////////////////////////////////
	// Core Load sequence for data
	/////////////////////////////////////
	public static void InitData(){
		// Clear any previously initialized data
		MasterUnits.ClearClasses();
		// Both registries are emptied first, so a second InitData rebuilds from nothing instead of
		// adding on top of earlier entries. Models load before classes, so each model key that
		// LoadUnitClasss passes to SetModelID has already been registered. thisScript must be set
		// by Awake beforehand, or the two instance calls below hit a null reference.
		MasterUnits.ClearModels();

		// Load the game data
		thisScript.LoadModels();

		// For each type
		thisScript.LoadUnitClasss();
	}	
	public void InitGame(){// This is called when the game actually starts
	}

	/// <summary>
	/// Each line registers one prefab under a lookup key. SetModelID later uses that key, not the
	/// asset file name, and several keys differ from their asset names. Resources.Load returns null
	/// for a path it cannot find, and casting null to GameObject passes it through, so a missing
	/// asset is registered as null here rather than failing. An asset that is not a GameObject
	/// throws on the cast.
	/// </summary>
	public void LoadModels(){
		MasterUnits.AddModel("aleph", (GameObject)Resources.Load("1prefabs/unit/models/mALEPH"));
		MasterUnits.AddModel("enforcer", (GameObject)Resources.Load("1prefabs/unit/models/mENFORCER"));
		// Numeric text key; the battlefish class asks for model "1".
		MasterUnits.AddModel("1", (GameObject)Resources.Load("1prefabs/unit/models/mBFISH"));
		MasterUnits.AddModel("beadal", (GameObject)Resources.Load("1prefabs/unit/models/mBEATLE"));
		MasterUnits.AddModel("lancer", (GameObject)Resources.Load("1prefabs/unit/models/mLANCER"));
		MasterUnits.AddModel("aegis", (GameObject)Resources.Load("1prefabs/unit/models/mTRITON"));
		MasterUnits.AddModel("turreta", (GameObject)Resources.Load("1prefabs/unit/models/mTURRET1"));
		MasterUnits.AddModel("mturret_4", (GameObject)Resources.Load("1prefabs/unit/models/mturret4"));
		MasterUnits.AddModel("sub_trident", (GameObject)Resources.Load("1prefabs/unit/models/sub_trident"));
		// Keys "7" and "8" are used by the thelan and e08 classes.
		MasterUnits.AddModel("7", (GameObject)Resources.Load("1prefabs/unit/models/mTHELAN"));
		MasterUnits.AddModel("8", (GameObject)Resources.Load("1prefabs/unit/models/mEO8"));
		MasterUnits.AddModel("tiber", (GameObject)Resources.Load("1prefabs/unit/models/mTIBER"));
		MasterUnits.AddModel("gnata", (GameObject)Resources.Load("1prefabs/unit/models/gnata"));
		MasterUnits.AddModel("gnatr", (GameObject)Resources.Load("1prefabs/unit/models/gnatr"));
		MasterUnits.AddModel("celt", (GameObject)Resources.Load("1prefabs/unit/models/mCELT"));
		// The three osco entries supply the Oscorb parent class and its pilot and gun child
		// classes.
		MasterUnits.AddModel("osco_parent", (GameObject)Resources.Load("1prefabs/unit/models/osco_parent"));
		MasterUnits.AddModel("osco_gun", (GameObject)Resources.Load("1prefabs/unit/models/osco_gun"));
		MasterUnits.AddModel("osco_pilot", (GameObject)Resources.Load("1prefabs/unit/models/osco_pilot"));
		// Barrier models for the bar_sph and bar_tac classes, which add grow-in tweens when they
		// spawn.
		MasterUnits.AddModel("bar_sph", (GameObject)Resources.Load("1prefabs/unit/models/bar_sph"));
		MasterUnits.AddModel("bar_tac", (GameObject)Resources.Load("1prefabs/unit/models/bar_tac"));
		MasterUnits.AddModel("zynasteroid_l", (GameObject)Resources.Load("1prefabs/unit/models/zynasteroid_l"));
		MasterUnits.AddModel("zynasteroid_m", (GameObject)Resources.Load("1prefabs/unit/models/zynasteroid_m"));
		MasterUnits.AddModel("zynasteroid_s", (GameObject)Resources.Load("1prefabs/unit/models/zynasteroid_s"));
		MasterUnits.AddModel("zynasteroid_g", (GameObject)Resources.Load("1prefabs/unit/models/zynasteroid_g"));
		MasterUnits.AddModel("zynasteroid_ml", (GameObject)Resources.Load("1prefabs/unit/models/zynasteroid_ml"));
		MasterUnits.AddModel("clam_1", (GameObject)Resources.Load("1prefabs/unit/models/clam_1"));
		MasterUnits.AddModel("clamo", (GameObject)Resources.Load("1prefabs/unit/models/clamo"));
		// The key star_quad is registered with the star_octo asset; the star_quad class asks for
		// the key, so it gets that asset.
		MasterUnits.AddModel("star_quad", (GameObject)Resources.Load("1prefabs/unit/models/star_octo"));
		MasterUnits.AddModel("star_penta", (GameObject)Resources.Load("1prefabs/unit/models/star_penta"));
		MasterUnits.AddModel("cube", (GameObject)Resources.Load("1prefabs/unit/models/cube"));
		MasterUnits.AddModel("marline", (GameObject)Resources.Load("1prefabs/unit/models/marline"));
		MasterUnits.AddModel("galaforce", (GameObject)Resources.Load("1prefabs/unit/models/galaforce"));
		MasterUnits.AddModel("gen_carrier", (GameObject)Resources.Load("1prefabs/unit/models/gen_carrier"));
		MasterUnits.AddModel("bando_ball", (GameObject)Resources.Load("1prefabs/unit/models/bando_ball"));
		MasterUnits.AddModel("werrier", (GameObject)Resources.Load("1prefabs/unit/models/werrier"));
		MasterUnits.AddModel("gnatm", (GameObject)Resources.Load("1prefabs/unit/models/gnatm"));
		MasterUnits.AddModel("gnatg", (GameObject)Resources.Load("1prefabs/unit/models/gnatg"));
		MasterUnits.AddModel("gnatt", (GameObject)Resources.Load("1prefabs/unit/models/gnatt"));
		MasterUnits.AddModel("gnatv", (GameObject)Resources.Load("1prefabs/unit/models/gnatv"));
		MasterUnits.AddModel("cannoneer", (GameObject)Resources.Load("1prefabs/unit/models/cannoneer"));
		MasterUnits.AddModel("grenadier", (GameObject)Resources.Load("1prefabs/unit/models/grenadier"));
		MasterUnits.AddModel("sub_jackill", (GameObject)Resources.Load("1prefabs/unit/models/sub_jackill"));
		MasterUnits.AddModel("sub_yamati", (GameObject)Resources.Load("1prefabs/unit/models/sub_yamati"));
		MasterUnits.AddModel("sub_protoa", (GameObject)Resources.Load("1prefabs/unit/models/sub_protoa"));
		MasterUnits.AddModel("sub_protod", (GameObject)Resources.Load("1prefabs/unit/models/sub_protod"));
		MasterUnits.AddModel("dem_crymzyn", (GameObject)Resources.Load("1prefabs/unit/models/dem_crymzyn"));
		MasterUnits.AddModel("dem_fleming", (GameObject)Resources.Load("1prefabs/unit/models/dem_fleming"));
		MasterUnits.AddModel("dem_demolith", (GameObject)Resources.Load("1prefabs/unit/models/dem_demolith"));
		// The key stays dem_waspring, which is what the waspring class passes, while the asset
		// path reads dem_waspling.
		MasterUnits.AddModel("dem_waspring", (GameObject)Resources.Load("1prefabs/unit/models/dem_waspling"));
		MasterUnits.AddModel("dem_vagyr", (GameObject)Resources.Load("1prefabs/unit/models/dem_vagyr"));
		MasterUnits.AddModel("dem_serp", (GameObject)Resources.Load("1prefabs/unit/models/dem_serp"));
		MasterUnits.AddModel("dem_serp_tail", (GameObject)Resources.Load("1prefabs/unit/models/dem_serp_tail"));
		MasterUnits.AddModel("dem_heap", (GameObject)Resources.Load("1prefabs/unit/models/dem_heap"));
		MasterUnits.AddModel("dem_tumor", (GameObject)Resources.Load("1prefabs/unit/models/dem_tumor"));
		MasterUnits.AddModel("dem_mound", (GameObject)Resources.Load("1prefabs/unit/models/dem_mound"));
		MasterUnits.AddModel("cache_1", (GameObject)Resources.Load("1prefabs/unit/models/cache_1"));
		MasterUnits.AddModel("sub_severus", (GameObject)Resources.Load("1prefabs/unit/models/sub_severus"));
		MasterUnits.AddModel("sub_galea", (GameObject)Resources.Load("1prefabs/unit/models/sub_galea"));
		MasterUnits.AddModel("sub_salvolus", (GameObject)Resources.Load("1prefabs/unit/models/sub_salvolus"));
		MasterUnits.AddModel("sub_felix", (GameObject)Resources.Load("1prefabs/unit/models/sub_felix"));
	}
	/// <summary>
	/// Reads the static models list by position. inc_id must lie in 0..Count-1, because the List
	/// indexer throws ArgumentOutOfRangeException otherwise. An element that is null comes back as
	/// null.
	/// </summary>
	public static GameObject GetModel(int inc_id){
		GameObject gob = models[inc_id];
		if( gob!=null ){
			return models[inc_id];
		}
		return null;
	}	
	/// <summary>
	/// Returns the same object as GetModel for that index; no separate icon is looked up.
	/// </summary>
	public static GameObject GetModelIcon(int inc_id){
		return GetModel(inc_id);
	}
	/// <summary>
	/// Creates every unit class in one pass. Each block registers a class under a string key and
	/// then sets its name, model key, selectable flag, collider, utilities and stats. Lines using
	/// +=, -= or *= work from whatever value the new class starts with. Lines using = replace that
	/// value, so only the relative lines move if the starting values change.
	/// </summary>
	public void LoadUnitClasss(){
		// Unit class default
		UnitClass tmpPrefab = MasterUnits.CreateUnitClass( string.Empty );
		// The default class is built first and kept in tmpPrefab, because fleming and proto_a
		// later derive their collider sizes from its fields.
		tmpPrefab.SetName ("Default Class");
		tmpPrefab.SetSelectable( 0 );
		// Uses the "cube" model registered in LoadModels.
		tmpPrefab.SetModelID ("cube");

		///////////////////////////////////////
		// Base 11 Units
		///////////////////////////////////////
		UnitClass battlefish = MasterUnits.CreateUnitClass("battlefish");
		// Player vessels in this section call SetSelectable(1). Turrets, GNATs and objects further
		// down do not call it and keep the starting value.
		battlefish.SetName( "Battlefish" );
		battlefish.description = "Common fighter vessel of the Red Republic.";
		battlefish.SetModelID("1");
		battlefish.SetSelectable( 1 );
		// Most vessels move the collider centre 0.1 forward on z; gnata and gnatr set it to zero
		// instead.
		battlefish.colliderCenter=new Vector3(0,0,.1f);
		battlefish.AddUtil("holocan");
		battlefish.AddUtil("thruster");
		battlefish.AddUtil("sting_3");
		battlefish.AddUtil("plasma_rep");
		battlefish.AddUtil("repulse_wave");

		UnitClass yamati = MasterUnits.CreateUnitClass("yamati");
		yamati.description = "Support vessel of the Red Republic.";
		yamati.SetName( "Yamati" );
		yamati.SetModelID("sub_yamati");
		yamati.SetSelectable( 1 );
		yamati.colliderCenter=new Vector3(0,0,.1f);
		yamati.AddUtil("holocan");
		yamati.AddUtil("thruster");
		yamati.AddUtil("polarity_flip");
		yamati.AddUtil("spama");
		yamati.AddUtil("patch_burst");
		// Absolute values replace the starting stats outright. battlefish sets none of them, so it
		// keeps every starting value.
		yamati.mass=1.004f;
		yamati.maxHull=94f;
		yamati.maxEnergy=104f;

		UnitClass marline = MasterUnits.CreateUnitClass("marline");
		marline.SetName("Marline");
		marline.description = "Originally engineered as a racing boat, now rigged with weapons and armor.";
		marline.SetSelectable( 1 );
		marline.SetModelID("marline");
		marline.colliderCenter=new Vector3(0,0,.1f);
		marline.AddUtil("torcan");
		marline.AddUtil("pump_jet");
		marline.AddUtil("sting_6");
		marline.AddUtil("shrap_cannon");
		marline.AddUtil("sword");
		marline.mass=0.999f;
		marline.maxHull=99f;
		marline.maxEnergy=99f;

		UnitClass galant = MasterUnits.CreateUnitClass("galant");
		galant.SetName("Galant");
		galant.description = "Lightweight fighter chassis engineered for maneuverability.";
		galant.SetSelectable( 1 );
		galant.SetModelID("galaforce");
		galant.colliderCenter=new Vector3(0,0,.1f);
		galant.AddUtil("dual_torcan");
		galant.AddUtil("pump_jet");
		galant.AddUtil("sting_3");
		galant.AddUtil("globber");
		galant.AddUtil("sword");
		galant.mass=0.988f;
		galant.maxHull=98f;
		galant.maxEnergy=98f;

		UnitClass lancast = MasterUnits.CreateUnitClass("lancast");
		// The key is "lancast" while the display name set here is "LANcast"; lookups use the key.
		lancast.SetName("LANcast");
		lancast.SetModelID("lancer");
		lancast.SetSelectable( 1 );
		lancast.colliderCenter=new Vector3(0,0,.1f);
		lancast.AddUtil("dual_torcan");
		lancast.AddUtil("booster");
		lancast.AddUtil("depth_charge");
		lancast.AddUtil("lance");
		lancast.AddUtil("repulse_wave");
		lancast.maxHull=98f;
		lancast.maxEnergy=98f;
		lancast.mass=1.002f;
		// The description is assigned last here, while other blocks assign it earlier; each field
		// is set on its own.
		lancast.description="Long-range fighter class commissioned by the Blue Navy.";

		// The key "e08" asks for the model registered as "8".
		UnitClass e08 = MasterUnits.CreateUnitClass("e08");
		e08.SetName("E08");
		e08.SetModelID("8");
		e08.SetSelectable( 1 );
		e08.colliderCenter=new Vector3(0,0,.1f);
		e08.AddUtil("dual_torcan");
		e08.AddUtil("booster");
		e08.AddUtil("shambler");
		e08.AddUtil("pulse_torcan");
		e08.AddUtil("cloak");
		e08.maxHull=98f;
		e08.maxEnergy=108f;
		e08.mass=1.008f;
		e08.description = "Stealth-ops assault class commissioned by the Blue Navy.";

		UnitClass trident = MasterUnits.CreateUnitClass("trident");
		trident.SetName("Trident");
		trident.SetSelectable( 1 );
		trident.SetModelID("sub_trident");
		trident.colliderCenter=new Vector3(0,0,.1f);
		trident.AddUtil("rip_gun");
		trident.AddUtil("thruster");
		trident.AddUtil("cluster_flak");
		trident.AddUtil("shrap_cannon");
		trident.AddUtil("repulse_wave");
		trident.mass=.999f;
		trident.maxEnergy=99f;
		trident.maxHull=99f;

		UnitClass aegis = MasterUnits.CreateUnitClass("aegis");
		aegis.SetName("Aegis");
		aegis.SetSelectable( 1 );
		aegis.SetModelID("aegis");
		aegis.colliderCenter=new Vector3(0,0,.1f);
		aegis.AddUtil("holocan");
		aegis.AddUtil("thruster");
		aegis.AddUtil("turreta");
		aegis.AddUtil("shrap_cannon");
		aegis.AddUtil("repulse_wave");
		aegis.maxHull=106f;
		aegis.maxEnergy=106f;
		aegis.mass=1.06f;
		// Relative growth of the starting collider. For example, a starting radius of 0.5 would
		// become 0.52, and the height grows by the same 0.02.
		aegis.colliderRadius+=.02f;
		aegis.colliderHeight+=.02f;

		// turreta sets its hull through SetMaxHull and gives the collider absolute sizes, so
		// changes to the starting collider values don't reach it.
		UnitClass turreta =  MasterUnits.CreateUnitClass("turreta");
		turreta.SetName("Turreta");
		turreta.SetModelID("turreta");
		turreta.SetMaxHull( 42f );
		turreta.colliderRadius=.81f;
		turreta.colliderHeight=1.62f;
		turreta.mass=1.38f;
		turreta.AddUtil("holocan");
		turreta.AddUtil("ai_turret");

		// The variable is vehicle_1, but the registered key is "runaboat", which is the name other
		// code must use.
		UnitClass vehicle_1 = MasterUnits.CreateUnitClass("runaboat");
		vehicle_1.SetName("Runaboat");
		vehicle_1.SetSelectable( 1 );
		vehicle_1.SetModelID("aleph");
		vehicle_1.colliderCenter=new Vector3(0,0,.1f);
		vehicle_1.AddUtil("spddr");
		vehicle_1.AddUtil("thruster");
		vehicle_1.AddUtil("pulverizer");
		vehicle_1.AddUtil("plasma_rep");
		vehicle_1.AddUtil("patch_burst");
		vehicle_1.maxHull=91f;
		vehicle_1.maxEnergy=101f;
		vehicle_1.mass=1.001f;
		// Adding -.02 shrinks the starting radius by 0.02; aegis uses the same form with a
		// positive value.
		vehicle_1.colliderRadius+=-.02f;

		// Likewise, vehicle_2 is registered as "enforcer" and uses the model under that same key.
		UnitClass vehicle_2 = MasterUnits.CreateUnitClass("enforcer");
		vehicle_2.SetName("Enforcer");
		vehicle_2.SetSelectable( 1 );
		vehicle_2.SetModelID("enforcer");
		vehicle_2.colliderCenter=new Vector3(0,0,.1f);
		vehicle_2.AddUtil("spddr");
		vehicle_2.AddUtil("thruster");
		vehicle_2.AddUtil("punisher");
		vehicle_2.AddUtil("spama");
		vehicle_2.AddUtil("repulse_wave");
		vehicle_2.maxHull=103f;
		vehicle_2.maxEnergy=101f;
		vehicle_2.mass=1.003f;

		UnitClass thelan = MasterUnits.CreateUnitClass("thelan");
		thelan.SetName("Thelan");
		thelan.description = "Powered by a Quad-Tesla turbine engine.";
		thelan.SetSelectable( 1 );
		thelan.SetModelID("7");
		thelan.colliderCenter=new Vector3(0,0,.1f);
		thelan.AddUtil("discus_4");
		thelan.AddUtil("thruster");
		thelan.AddUtil("implast");
		thelan.AddUtil("infrared_blasters");
		thelan.AddUtil("spacial_anchor");
		thelan.mass=1.1f;
		thelan.maxHull=110f;
		thelan.maxEnergy=110f;
		// Equivalent to += .04: the radius grows 0.04 over its starting value.
		thelan.colliderRadius=thelan.colliderRadius+.04f;

		UnitClass tiber = MasterUnits.CreateUnitClass("tiber");
		tiber.SetName("Tiber");
		tiber.description = "Counter rotational Twin-Tesla engine.";
		tiber.SetSelectable( 1 );
		tiber.SetModelID("tiber");
		tiber.colliderCenter=new Vector3(0,0,.1f);
		tiber.AddUtil("spintri_mini");
		tiber.AddUtil("thruster");
		tiber.AddUtil("spintris");
		tiber.AddUtil("infrared_blasters");
		tiber.AddUtil("spacial_anchor");
		tiber.maxHull=96f;
		tiber.maxEnergy=106f;
		tiber.mass=.996f;
		tiber.colliderRadius=tiber.colliderRadius+.05f;
		// tiber widens its collider by 0.05 and lowers its height by 0.2, both relative to the
		// starting values.
		tiber.colliderHeight=tiber.colliderHeight-.2f;
		
		UnitClass grenadier = MasterUnits.CreateUnitClass("grenadier");
		grenadier.SetName("Grenadier");
		grenadier.SetSelectable( 1 );
		grenadier.SetModelID("grenadier");
		grenadier.colliderCenter=new Vector3(0,0,.1f);
		grenadier.AddUtil("pulse_torcan");
		grenadier.AddUtil("thruster");
		grenadier.AddUtil("timed_grenade");
		grenadier.AddUtil("shrap_cannon");
		grenadier.AddUtil("sword");
		grenadier.maxHull=108f;
		grenadier.maxEnergy=98f;
		grenadier.mass=1.018f;

		// The class key is "wherrier" while its model key is "werrier"; the two are looked up in
		// separate registries.
		UnitClass wherrier = MasterUnits.CreateUnitClass("wherrier");
		wherrier.SetName("Wherrier");
		wherrier.SetSelectable( 1 );
		wherrier.SetModelID("werrier");
		wherrier.colliderCenter=new Vector3(0,0,.1f);
		wherrier.AddUtil("pulse_torcan");
		wherrier.AddUtil("thruster");
		wherrier.AddUtil("sting_3");
		wherrier.AddUtil("galvos");
		wherrier.AddUtil("cloak");
		wherrier.maxHull=97f;
		wherrier.maxEnergy=107f;
		wherrier.mass=.997f;

		UnitClass cannoneer = MasterUnits.CreateUnitClass("cannoneer");
		cannoneer.SetName("Cannoneer");
		cannoneer.SetSelectable( 1 );
		cannoneer.SetModelID("cannoneer");
		cannoneer.colliderCenter=new Vector3(0,0,.1f);
		cannoneer.AddUtil("rpg_auto");
		cannoneer.AddUtil("thruster");
		cannoneer.AddUtil("mourning_star");
		cannoneer.AddUtil("shrap_cannon");
		cannoneer.AddUtil("repulse_wave");
		cannoneer.mass=1.021f;
		// cannoneer sets no maxEnergy and keeps the starting value, as do demolith and several
		// GNATs.
		cannoneer.maxHull=102f;
		
		UnitClass jackill = MasterUnits.CreateUnitClass("jackill");
		jackill.SetName("Jackill");
		jackill.SetModelID("sub_jackill");
		jackill.SetSelectable( 1 );
		jackill.colliderCenter=new Vector3(0,0,.1f);
		jackill.AddUtil("scav_rifle_2");
		jackill.AddUtil("thruster");
		jackill.AddUtil("mourning_star");
		jackill.AddUtil("galvos");
		jackill.AddUtil("sword");
		jackill.mass=.996f;
		// Fractional hull and energy values are fine here because the fields hold floats.
		jackill.maxHull=96.3f;
		jackill.maxEnergy=96.3f;
		// -= .033 narrows jackill's collider relative to its starting radius.
		jackill.colliderRadius-=.033f;

		UnitClass salvolus = MasterUnits.CreateUnitClass("salvolus");
		salvolus.SetName("Salvolus");
		salvolus.SetModelID("sub_salvolus");
		salvolus.SetSelectable( 1 );
		salvolus.colliderCenter=new Vector3(0,0,.1f);
		salvolus.AddUtil("scav_rifle_2");
		salvolus.AddUtil("pump_jet");
		salvolus.AddUtil("timed_grenade");
		salvolus.AddUtil("globber");
		salvolus.AddUtil("repulse_wave");
		salvolus.mass=.991f;
		salvolus.maxHull=91f;
		salvolus.maxEnergy=91f;

		UnitClass felix = MasterUnits.CreateUnitClass("felix");
		felix.SetName("Felix");
		felix.SetModelID("sub_felix");
		felix.SetSelectable( 1 );
		felix.colliderCenter=new Vector3(0,0,.1f);
		felix.AddUtil("javelin_5");
		felix.AddUtil("thruster");
		felix.AddUtil("sting_6");
		felix.AddUtil("galvos");
		felix.AddUtil("cloak");
		felix.mass=.997f;
		felix.maxHull=97f;
		felix.maxEnergy=117f;

		UnitClass galea = MasterUnits.CreateUnitClass("galea");
		galea.SetName("Galea");
		galea.SetModelID("sub_galea");
		galea.SetSelectable( 1 );
		galea.colliderCenter=new Vector3(0,0,.1f);
		galea.AddUtil("spintri_mini");
		galea.AddUtil("pump_jet");
		galea.AddUtil("javelin_5");
		galea.AddUtil("shrap_cannon");
		galea.AddUtil("sword");
		galea.mass=1.009f;
		galea.maxHull=101f;
		galea.maxEnergy=99f;

		UnitClass severus = MasterUnits.CreateUnitClass("severus");
		severus.SetName("Severus");
		severus.SetModelID("sub_severus");
		severus.SetSelectable( 1 );
		severus.colliderCenter=new Vector3(0,0,.1f);
		severus.AddUtil("discus_4");
		severus.AddUtil("thruster");
		severus.AddUtil("javelin_5");
		severus.AddUtil("globber");
		severus.AddUtil("sword");
		severus.mass=.993f;
		severus.maxHull=93f;
		severus.maxEnergy=93f;

		///////////////////////////////////////
		// Demgon
		///////////////////////////////////////
		UnitClass crymzyn =  MasterUnits.CreateUnitClass("crymzyn");
		// The Demgon vessels follow the same pattern of utilities and stats; each is selectable.
		crymzyn.SetName("Crymzyn");
		crymzyn.SetModelID("dem_crymzyn");
		crymzyn.SetSelectable( 1 );
		crymzyn.colliderCenter=new Vector3(0,0,.1f);
		crymzyn.AddUtil("zyna_spear");
		crymzyn.AddUtil("booster");
		crymzyn.AddUtil("ferro_oxidizer");
		crymzyn.AddUtil("infrared_blasters");
		crymzyn.AddUtil("sword");
		crymzyn.maxHull=105f;
		crymzyn.maxEnergy=105f;
		crymzyn.mass=.995f;
		// Only crymzyn raises its collider height, by 0.05 over the starting value.
		crymzyn.colliderHeight+=.05f;
		crymzyn.description="Common worker strain of the Demgon beings. The most abundantly nurtured strain in a Demgon colony.";

		UnitClass waspring =  MasterUnits.CreateUnitClass("waspring");
		waspring.SetName("Waspring");
		waspring.SetModelID("dem_waspring");
		waspring.SetSelectable( 1 );
		waspring.colliderCenter=new Vector3(0,0,.1f);
		waspring.AddUtil("zyna_spear");
		waspring.AddUtil("booster");
		waspring.AddUtil("zyna_spray");
		waspring.AddUtil("zyna_syringe");
		waspring.AddUtil("cloak");
		waspring.maxHull=90f;
		waspring.maxEnergy=105f;
		waspring.mass=.99f;
		waspring.description="Lightweight scouting strain of the Demgon beings.";

		UnitClass demolith =  MasterUnits.CreateUnitClass("demolith");
		demolith.SetName("Demolith");
		demolith.SetModelID("dem_demolith");
		demolith.SetSelectable( 1 );
		demolith.colliderCenter=new Vector3(0,0,.1f);
		demolith.AddUtil("zyna_shells");
		demolith.AddUtil("booster");
		demolith.AddUtil("zyna_spike");
		demolith.AddUtil("infrared_blasters");
		demolith.AddUtil("repulse_wave");
		demolith.maxHull=100f;
		demolith.mass=1.005f;
		demolith.description="A soldier strain of the Demgon beings.";

		UnitClass vagyr =  MasterUnits.CreateUnitClass("vagyr");
		vagyr.SetName("Vagyr");
		vagyr.SetModelID("dem_vagyr");
		vagyr.SetSelectable( 1 );
		vagyr.colliderCenter=new Vector3(0,0,.1f);
		vagyr.AddUtil("zyna_shells");
		vagyr.AddUtil("booster");
		vagyr.AddUtil("zyna_spray");
		vagyr.AddUtil("zyna_syringe");
		vagyr.AddUtil("patch_rib");
		vagyr.maxHull=95f;
		vagyr.maxEnergy=95f;
		vagyr.mass=.995f;
		vagyr.description="The nursing strain of the Demgon beings.";

		UnitClass fleming =  MasterUnits.CreateUnitClass("fleming");
		fleming.SetName("Fleming");
		fleming.SetSelectable( 1 );
		// fleming sets no colliderCenter offset, unlike the other vessels in this group.
		fleming.SetModelID("dem_fleming");
		fleming.AddUtil("zyna_syringe");
		fleming.AddUtil("booster");
		fleming.AddUtil("sword");
		fleming.AddUtil("infrared_blasters");
		// Friction is nudged by +0.05 rather than replaced.
		fleming.friction += .05f;
		fleming.maxHull=55f;
		fleming.maxEnergy=105f;
		fleming.mass=.955f;
		fleming.description="Demgon brood youngling. Its colony role is still undetermined at this age.";
		// The sizes are taken from tmpPrefab, not from fleming itself, so they sit 0.15 and 0.2
		// below the default class. Nothing set on fleming earlier affects them. For example, a
		// default radius of 0.5 would give 0.35.
		fleming.colliderRadius=tmpPrefab.colliderRadius-.15f;
		fleming.colliderHeight=tmpPrefab.colliderHeight-.2f;

		///////////////////////////////////////
		// Salvonians
		///////////////////////////////////////
		UnitClass beadal = MasterUnits.CreateUnitClass("beadal");
		// The key is "beadal" while the display name is "Beadle".
		beadal.SetName("Beadle");
		beadal.SetModelID("beadal");
		beadal.SetSelectable( 1 );
		beadal.colliderCenter=new Vector3(0,0,.1f);
		beadal.AddUtil("scav_rifle_2");
		beadal.AddUtil("pump_jet");
		beadal.AddUtil("sting_6");
		beadal.AddUtil("galvos");
		// beadal sets no hull, energy or mass, so it keeps all starting stats.
		beadal.AddUtil("repulse_wave");

		UnitClass proto_a =  MasterUnits.CreateUnitClass("proto_a");
		proto_a.SetName("Proto A");
		proto_a.SetSelectable( 1 );
		proto_a.SetModelID("sub_protoa");
		proto_a.colliderCenter=new Vector3(0,0,.1f);
		proto_a.AddUtil("torcan");
		proto_a.AddUtil("pump_jet");
		proto_a.AddUtil("pulverizer");
		proto_a.AddUtil("ferro_oxidizer");
		proto_a.AddUtil("sword");
		proto_a.maxHull=79f;
		proto_a.maxEnergy=97f;
		proto_a.mass=.979f;
		// proto_a's height is 0.1 below the default class in tmpPrefab, the same baseline that
		// fleming uses.
		proto_a.colliderHeight=tmpPrefab.colliderHeight-.1f;

		UnitClass proto_d =  MasterUnits.CreateUnitClass("proto_d");
		proto_d.SetName("Proto D");
		proto_d.SetSelectable( 1 );
		proto_d.SetModelID("sub_protod");
		proto_d.colliderCenter=new Vector3(0,0,.1f);
		proto_d.AddUtil("dual_torcan");
		proto_d.AddUtil("pump_jet");
		proto_d.AddUtil("punisher");
		proto_d.AddUtil("shambler");
		proto_d.AddUtil("polarity_flip");
		proto_d.maxHull=95f;
		proto_d.maxEnergy=95f;
		proto_d.mass=.995f;

		///////////////////////////////////////
		// Blue Eye
		///////////////////////////////////////
		UnitClass gnata =  MasterUnits.CreateUnitClass("gnata");
		// None of the GNAT classes call SetSelectable. Most of them shrink the collider height by
		// twice the radius reduction, for example -.22 and -.44 here.
		gnata.SetName("GNAT Assault");
		gnata.SetModelID("gnata");
		gnata.colliderRadius= gnata.colliderRadius - .22f;
		gnata.colliderHeight=gnata.colliderHeight - .44f;
		// Sets the collider centre to zero instead of the forward offset used by the vessels.
		gnata.colliderCenter=Vector3.zero;
		// Multiplies the starting thrust. A starting thrustRating of 10 would become 5 here, 4.5
		// for gnatr and 1 for gnatt.
		gnata.thrustRating=gnata.thrustRating*.5f;
		gnata.maxHull=45f;
		gnata.maxEnergy=55f;
		// Mass is scaled to 80% of its starting value rather than assigned.
		gnata.mass=gnata.mass*.8f;
		gnata.AddUtil("dual_torcan");
		gnata.AddUtil("booster");
		gnata.AddUtil("ai_1");

		UnitClass gnatg =  MasterUnits.CreateUnitClass("gnatg");
		gnatg.SetName("GNAT Gunner");
		gnatg.SetModelID("gnatg");
		gnatg.colliderRadius=gnatg.colliderRadius - .2f;
		gnatg.colliderHeight=gnatg.colliderHeight - .4f;
		// gnatg leaves the collider centre and mass at their starting values.
		gnatg.thrustRating=gnatg.thrustRating*.5f;
		gnatg.maxHull=35f;
		gnatg.maxEnergy=85f;
		gnatg.AddUtil("spddr");
		gnatg.AddUtil("galvos");
		gnatg.AddUtil("ai_2");

		UnitClass gnatr =  MasterUnits.CreateUnitClass("gnatr");
		gnatr.SetName("GNAT Rocketeer");
		gnatr.SetModelID("gnatr");
		gnatr.colliderRadius=gnatr.colliderRadius - .2f;
		gnatr.colliderHeight=gnatr.colliderHeight - .4f;
		gnatr.colliderCenter=Vector3.zero;
		gnatr.thrustRating=gnatr.thrustRating*.45f;
		gnatr.maxHull=65f;
		gnatr.maxEnergy=80f;
		gnatr.AddUtil("rpg_auto");
		gnatr.AddUtil("sting_6");
		gnatr.AddUtil("ai_1");

		UnitClass gnatm =  MasterUnits.CreateUnitClass("gnatm");
		gnatm.SetName("GNAT Medic");
		gnatm.SetModelID("gnatm");
		gnatm.AddUtil("patch_rib");
		gnatm.AddUtil("patch_burst");
		gnatm.AddUtil("ai_healer");
		gnatm.colliderRadius=gnatm.colliderRadius - .2f;
		gnatm.colliderHeight=gnatm.colliderHeight - .4f;
		gnatm.maxHull=55f;
		gnatm.maxEnergy=75f;
		// Thrust is scaled after the utilities are added; each of these lines writes only its own
		// field.
		gnatm.thrustRating=gnatm.thrustRating*.75f;

		UnitClass gnatt =  MasterUnits.CreateUnitClass("gnatt");
		gnatt.SetName("GNAT Turret");
		gnatt.SetModelID("gnatt");
		gnatt.AddUtil("dual_torcan");
		gnatt.AddUtil("javelin_5");
		gnatt.AddUtil("ai_turret");
		gnatt.colliderRadius=gnatt.colliderRadius - .2f;
		// gnatt lowers its height by only 0.3, not 0.4 like the other GNATs.
		gnatt.colliderHeight=gnatt.colliderHeight - .3f;
		gnatt.maxHull=115f;
		// Together these make gnatt heavy and slow: thrust at 10%, friction tripled and mass
		// quadrupled from their starting values.
		gnatt.thrustRating=gnatt.thrustRating*.1f;
		gnatt.friction=gnatt.friction*3f;
		gnatt.mass=gnatt.mass*4f;

		UnitClass gnatv =  MasterUnits.CreateUnitClass("gnatv");
		gnatv.SetName("GNAT Vampire");
		gnatv.SetModelID("gnatv");
		gnatv.colliderRadius=gnatv.colliderRadius - .2f;
		gnatv.colliderHeight=gnatv.colliderHeight - .4f;
		gnatv.thrustRating=gnatv.thrustRating*.8f;
		gnatv.maxHull=65f;
		gnatv.AddUtil("pulse_torcan");
		gnatv.AddUtil("ferro_oxidizer");
		gnatv.AddUtil("ai_2");

		// celt changes no stats and adds two utilities; its display name says GNAT while its model
		// key is "celt".
		UnitClass celt =  MasterUnits.CreateUnitClass("celt");
		celt.SetName("GNAT Celt");
		celt.SetModelID("celt");
		celt.colliderCenter=new Vector3(0,0,.1f);
		celt.AddUtil("spddr");
		celt.AddUtil("sting_3");

		///////////////////////////////////////
		// Base 11 Objects
		///////////////////////////////////////		
		UnitClass art_1 = MasterUnits.CreateUnitClass("cache_1");
		// The variable art_1 is registered under the key "cache_1", which is also the model key.
		art_1.SetName("Salvo Cache");
		art_1.SetModelID("cache_1");
		art_1.colliderRadius=1.1f;
		art_1.colliderHeight=2.7f;
		art_1.mass=2.62f;
		// Collider, mass and hull are absolute, but friction is scaled from its starting value.
		art_1.friction=art_1.friction*1.62f;
		art_1.maxHull=262f;
		// Thrust and rotation ratings are set outright rather than scaled.
		art_1.thrustRating=1f;
		art_1.rotationRating=1f;
		// Both wall flags are 1 here and on most fixed objects, while bar_tac uses 2.
		art_1.wallUnit=1;
		art_1.wallUtil=1;
		art_1.maxEnergy=-2f;
		art_1.description="Reinforced arms chest containing various weaponry.";

		UnitClass zynastroid = MasterUnits.CreateUnitClass("zynasteroid_l");
		zynastroid.SetName("Zynanthium Boulder");
		zynastroid.SetModelID("zynasteroid_l");
		zynastroid.colliderRadius=3.1f;
		zynastroid.colliderHeight=6.2f;
		zynastroid.mass=2.6f;
		zynastroid.friction=zynastroid.friction*.75f;
		zynastroid.maxHull=240;
		zynastroid.thrustRating=3f;
		zynastroid.rotationRating=3f;
		zynastroid.wallUnit=1;
		zynastroid.wallUtil=1;
		zynastroid.maxEnergy=-2f;
		zynastroid.description="Large sediment containing zynanthium minerals.";

		UnitClass zynastroid_cs = MasterUnits.CreateUnitClass("zynasteroid_m");
		zynastroid_cs.SetName("Zynanthium Ore");
		zynastroid_cs.SetModelID("zynasteroid_m");
		zynastroid_cs.colliderRadius=1.7f;
		zynastroid_cs.colliderHeight=3.4f;
		zynastroid_cs.mass=2f;
		zynastroid_cs.friction=zynastroid_cs.friction*.62f;
		zynastroid_cs.maxHull=120;
		zynastroid_cs.thrustRating=1f;
		zynastroid_cs.rotationRating=3f;
		zynastroid_cs.wallUnit=1;
		zynastroid_cs.wallUtil=1;
		zynastroid_cs.maxEnergy=-2f;
		zynastroid_cs.description="Sediment containing Zynanthium mineral and various treasures.";

		// zynastroid_sb sets no wall flags and no thrust or rotation ratings, so unlike its larger
		// siblings it keeps the starting values.
		UnitClass zynastroid_sb = MasterUnits.CreateUnitClass("zynasteroid_s");
		zynastroid_sb.SetName("Zynanthium Rubble");
		zynastroid_sb.SetModelID("zynasteroid_s");
		zynastroid_sb.colliderRadius=1f;
		zynastroid_sb.colliderHeight=2f;
		zynastroid_sb.mass=1.388f;
		zynastroid_sb.friction=zynastroid_sb.friction*.75f;
		zynastroid_sb.maxHull=60f;
		zynastroid_sb.maxEnergy=-2f;
		zynastroid_sb.description="Small sediment containing zynanthium mineral.";

		// zynastroid_tn sets wall flags but leaves friction, thrust and rotation at their starting
		// values.
		UnitClass zynastroid_tn = MasterUnits.CreateUnitClass("zynasteroid_g");
		zynastroid_tn.SetName("Zynanthium Geode");
		zynastroid_tn.SetModelID("zynasteroid_g");
		zynastroid_tn.colliderRadius=1f;
		zynastroid_tn.colliderHeight=2f;
		zynastroid_tn.mass=1.382f;
		zynastroid_tn.maxHull=185;
		zynastroid_tn.maxEnergy=-2f;
		zynastroid_tn.wallUnit=1;
		zynastroid_tn.wallUtil=1;
		zynastroid_tn.description="Small bouyant zynanthium vein. Rich with zynanthium minerals and possibly treasure.";

		UnitClass zynastroidml = MasterUnits.CreateUnitClass("zynasteroid_ml");
		zynastroidml.SetName("Zynanthium Mother Lode");
		zynastroidml.SetModelID("zynasteroid_ml");
		zynastroidml.colliderRadius=3.1f;
		zynastroidml.colliderHeight=6.2f;
		zynastroidml.mass=3.6f;
		zynastroidml.friction=zynastroidml.friction*.52f;
		zynastroidml.maxHull=555;
		zynastroidml.thrustRating=3f;
		zynastroidml.rotationRating=3f;
		zynastroidml.wallUnit=1;
		zynastroidml.wallUtil=1;
		zynastroidml.maxEnergy=-2f;
		zynastroidml.description="Large and bouyant zynanthium vein. Rich with zynanthium minerals and possible treasures.";

		// The model key star_quad was registered with the star_octo asset in LoadModels.
		UnitClass star_quad = MasterUnits.CreateUnitClass("star_quad");
		star_quad.SetName("Quadrastroid");
		star_quad.SetModelID("star_quad");
		// The two-argument AddUtil overload passes a JSON text parameter; after unescaping, the
		// string reads {"Qty":55555}.
		star_quad.AddUtil ("vortex", "{\"Qty\":55555}");
		// Compound multiplications scale the starting values: thrust ×1.5, rotation ×0.25, charge
		// rate ×1.618 and friction ×0.5.
		star_quad.thrustRating*=1.5f;
		star_quad.rotationRating*=.25f;
		star_quad.chargeRate*=1.618f;
		star_quad.friction*=0.5f;
		star_quad.colliderRadius=3.37f;
		star_quad.mass=1.618f;
		star_quad.maxHull=888f;
		// canPickupUtils is indexed by the numeric ID that MasterUtils returns for the name
		// "zynanthium" at the moment this line runs.
		star_quad.canPickupUtils [MasterUtils.GetUtilID ("zynanthium")] = 1;
		star_quad.resistances ["zyna"] = -2;

		UnitClass star_penta = MasterUnits.CreateUnitClass("star_penta");
		star_penta.SetName("Pentastar Patriarch");
		star_penta.SetModelID("star_penta");
		star_penta.thrustRating*=1.618f;
		star_penta.rotationRating*=.2f;
		star_penta.chargeRate*=4f;
		star_penta.friction*=.332f;
		star_penta.colliderRadius=5f;
		// The status bar radius is set separately from, and larger than, the collider radius of 5.
		star_penta.statbarRadius=11f;
		star_penta.mass=3f;
		star_penta.maxHull=5555f;
		star_penta.canPickupUtils [MasterUtils.GetUtilID ("zynanthium")] = 1;
		star_penta.resistances ["zyna"] = -3;
		// star_seed_petal is added with no parameter, while the next three utilities each get a
		// Qty parameter.
		star_penta.AddUtil ("star_seed_petal");
		star_penta.AddUtil ("vortex", "{\"Qty\":55555}");
		star_penta.AddUtil ("star_seed", "{\"Qty\":55555}");
		star_penta.AddUtil ("mexibeam", "{\"Qty\":55555}");

		// The variable is laika, the key is "clama" and the model is "clam_1"; lookups use the
		// key.
		UnitClass laika = MasterUnits.CreateUnitClass("clama");
		laika.SetName("Clama");
		laika.SetModelID("clam_1");
		laika.thrustRating*=.618f;
		laika.colliderRadius = 0.718f;
		laika.colliderHeight = 1.9f;
		laika.maxHull = 45f;
		laika.AddUtil ("pearl");
		laika.canPickupUtils [MasterUtils.GetUtilID ("zynanthium")] = 1;
		// The clams set small positive "zyna" resistance entries, while the two star classes above
		// use negative ones.
		laika.resistances ["zyna"] = 0.4f;

		UnitClass clamo = MasterUnits.CreateUnitClass("clamo");
		clamo.SetName("Clamo");
		clamo.SetModelID("clamo");
		clamo.thrustRating*=.618f;
		clamo.colliderRadius = 1.25f;
		clamo.colliderHeight = 2.5f;
		clamo.maxHull = 85f;
		clamo.AddUtil ("pearl");
		clamo.AddUtil ("zyna_spike");
		clamo.AddUtil ("sword");
		// The trigger's SlotTrigLabel "sword" names the utility added on the previous line, with
		// range 2.62. If that utility is renamed or removed, the label no longer matches anything
		// on this class.
		clamo.AddUtil ("ai_trigger", "{\"ParamTrig\":{\"SlotTrigLabel\":\"sword\",\"SlotTrigRange\":2.62}}");
		clamo.canPickupUtils [MasterUtils.GetUtilID ("zynanthium")] = 1;
		clamo.resistances ["zyna"] = 0.2f;

		///////////////////////////////////////
		// Demgon objects
		///////////////////////////////////////
		UnitClass serp =  MasterUnits.CreateUnitClass("dem_serp");
		serp.SetName("Demgon Serpentine");
		serp.SetModelID("dem_serp");
		serp.colliderCenter=new Vector3(0,0,.1f);
		serp.AddUtil("zyna_spear");
		serp.AddUtil("booster");
		serp.AddUtil("ferro_oxidizer");
		serp.AddUtil("sword");
		// The ai_2 parameter also triggers on "sword" at 2.62 and adds AimerRadius 45.0 and
		// AimerWall 1 to its ParamTrig object.
		serp.AddUtil("ai_2","{\"ParamTrig\":{\"SlotTrigLabel\":\"sword\",\"SlotTrigRange\":2.62,\"AimerRadius\":45.0,\"AimerWall\":1}}");
		// A second trigger points at ferro_oxidizer, added above, with a longer range of 4.0 than
		// the sword trigger.
		serp.AddUtil("ai_trigger", "{\"ParamTrig\":{\"SlotTrigLabel\":\"ferro_oxidizer\",\"SlotTrigRange\":4.0}}");
		serp.colliderRadius=serp.colliderRadius+.35f;
		serp.colliderHeight=serp.colliderHeight+.55f;
		// Mass becomes 1.5 times its starting value; the collider also grows by 0.35 in radius and
		// 0.55 in height.
		serp.mass=1.5f*serp.mass;
		serp.friction*=.8f;
		serp.thrustRating*=1.25f;	
		serp.maxHull=125f;

		UnitClass serp_tail =  MasterUnits.CreateUnitClass("dem_serp_tail");
		// The description is set before the name; the fields are independent.
		serp_tail.description="If a following tail is attached when this vertabrae is destroyed, that tail transforms into a new leading serpentine head.";
		serp_tail.SetName("Serpentine Tail");
		// displayName is set to 0 here and on the Oscorb parent; other classes leave it untouched.
		serp_tail.displayName=0;
		serp_tail.SetModelID("dem_serp_tail");
		serp_tail.AddUtil("zyna_syringe");
		serp_tail.AddUtil("zyna_spray");
		serp_tail.AddUtil("sword");
		// The ai_1 parameter targets zyna_spray, added two lines above, and the ai_trigger below
		// targets sword, so both labels match utilities on this class.
		serp_tail.AddUtil("ai_1","{\"ParamTrig\":{\"SlotTrigLabel\":\"zyna_spray\",\"AimerRadius\":10.0,\"SlotTrigFreqRand\":-.02}}");
		serp_tail.AddUtil("ai_trigger", "{\"ParamTrig\":{\"SlotTrigLabel\":\"sword\",\"SlotTrigRange\":3.0}}");
		serp_tail.colliderRadius=serp_tail.colliderRadius+.1f;
		serp_tail.colliderHeight=serp_tail.colliderHeight+.2f;
		serp_tail.friction*=1.5f;
		serp_tail.thrustRating*=2f;	
		serp_tail.chargeRate*=.62f;
		serp_tail.maxHull=65f;
		serp_tail.maxEnergy=45f;
		// Both link-hull fields are set to 0 on the tail class only.
		serp_tail.parentLinkHull = 0;
		serp_tail.childrenLinkHull = 0;

		UnitClass barwal = MasterUnits.CreateUnitClass("bar_sph");
		barwal.SetName("Spherical Barrier");
		barwal.SetModelID("bar_sph");
		barwal.colliderRadius=3.1f;
		barwal.colliderHeight=6.2f;
		// The barrier's mass and hull are absolute, and kinematic is set below, unlike the
		// relative tweaks on vessels.
		barwal.mass=166.61f;
		barwal.friction*=3.65f;
		barwal.maxHull=999;
		barwal.thrustRating=.5f;
		barwal.rotationRating=.5f;
		barwal.wallUnit=1;
		barwal.wallUtil=1;
		barwal.maxEnergy=-2f;
		barwal.kinematic = 1;
		barwal.description="An Impenetrable barrier wall that blocks vessels and projectiles.";
		// The callback runs with the spawned GameObject as incOb and captures it for the delayed
		// actions below.
		barwal.callbackSpawn = (incOb)=>{
			// A new TransTween is added on each spawn and configured through its fields.
			TransTween atg = incOb.AddComponent<TransTween>();
			atg.tweenDuration = 1.5f;
			atg.scaleAdditive = 1;
			atg.autoplay = 0;
			atg.synced = 0;
			atg.tweenStartAfter = 0f;
			// Five scale keys rise from -0.99 to 0 on each axis, with scaleAdditive set to 1 and a
			// tween duration of 1.5.
			atg.scales = new Vector3[]{
				new Vector3(-.99f, -.99f, -.99f),
				new Vector3(-.6f, -.6f, -.6f),
				new Vector3(-.4f, -.4f, -.4f),
				new Vector3(-.2f, -.2f, -.2f),
				new Vector3(0, 0, 0),
			};
			// This runs at 1.55, just after the 1.5 tween ends, and forces localScale to exactly
			// one whatever the tween left. The null check, using Unity's overloaded ==, skips
			// objects destroyed in the meantime.
			ObjectDelegator.DelegateDelay((inc_gob)=>{
				if(incOb==null){ return; }
				incOb.transform.localScale = Vector3.one;
			}, 1.55f);
			// Only the server schedules the removal; clients set no destroy timer here.
			if(MasterConnect.isServer){
				ObjectDelegator.DelegateDelay((inc_gob)=>{
					if(incOb==null){ return; }
					Unit vp = incOb.GetComponent<Unit>();
					// The spawned object must carry a Unit component, because GetComponent returns
					// null otherwise.
					vp.DestroyMe();
				}, 1555f);
			}
		};

		// The tactical barrier is smaller and lighter, sets both wall flags to 2, and uses the
		// same spawn-callback pattern.
		UnitClass barwal_tac = MasterUnits.CreateUnitClass("bar_tac");
		barwal_tac.SetName("Tactical Barrier");
		barwal_tac.SetModelID("bar_tac");
		barwal_tac.colliderRadius=1.51f;
		barwal_tac.colliderHeight=3f;
		barwal_tac.mass=66.61f;
		barwal_tac.friction*=3.65f;
		barwal_tac.maxHull=180;
		barwal_tac.thrustRating=.5f;
		barwal_tac.rotationRating=.5f;
		barwal_tac.wallUnit=2;
		barwal_tac.wallUtil=2;
		barwal_tac.maxEnergy=-2f;
		barwal_tac.description="Selectively permeable barrier that blocks entry to enemy units and projectiles.";
		// Same structure as the spherical barrier, with a shorter tween of 1.1.
		barwal_tac.callbackSpawn = (incOb)=>{
			TransTween atg = incOb.AddComponent<TransTween>();
			atg.tweenDuration = 1.1f;
			atg.scaleAdditive = 1;
			atg.autoplay = 0;
			atg.synced = 0;
			atg.tweenStartAfter = 0f;
			atg.scales = new Vector3[]{
				new Vector3(-.99f, -.99f, -.99f),
				new Vector3(-.6f, -.6f, -.6f),
				new Vector3(-.4f, -.4f, -.4f),
				new Vector3(-.2f, -.2f, -.2f),
				new Vector3(0, 0, 0),
			};
			// The scale is reset at 1.2, 0.1 after the 1.1 tween ends.
			ObjectDelegator.DelegateDelay((inc_gob)=>{incOb.transform.localScale = Vector3.one;}, 1.2f);
			// As with bar_sph, only the server schedules the delayed DestroyMe, after 1555.
			if(MasterConnect.isServer){
				ObjectDelegator.DelegateDelay((inc_gob)=>{
					if(incOb==null){ return; }
					Unit vp = incOb.GetComponent<Unit>();
					vp.DestroyMe();
				}, 1555f);
			}
		};

		/////////////////////////////////////
		// Powerups
		/////////////////////////////////////
		UnitClass osco_top = MasterUnits.CreateUnitClass("osco_pilot");
		// The pilot and gun classes are created before the Oscorb parent, which refers to them by
		// key.
		osco_top.SetName("Oscorb Pilot");
		osco_top.SetModelID("osco_pilot");
		osco_top.SetMaxHull(400f);
		osco_top.colliderHeight=2f;
		// Both child classes call SetEnterable(1); the parent does not.
		osco_top.SetEnterable(1);
		osco_top.mass = 0.333f;
		// The "aa" resistance entry differs across the three Oscorb classes: 0.25, 0.3 and 0.98.
		osco_top.resistances ["aa"] = 0.25f;

		UnitClass osco_guns = MasterUnits.CreateUnitClass("osco_gun");
		osco_guns.SetName("Oscorb Star Throw");
		osco_guns.SetModelID("osco_gun");
		osco_guns.SetMaxHull(350f);
		osco_guns.colliderHeight=2f;
		osco_guns.mass = 0.333f;
		osco_guns.SetEnterable(1);
		osco_guns.resistances ["aa"] = 0.3f;
		osco_guns.AddUtil("mourning_star");
		osco_guns.AddUtil("repulse_wave");
		osco_guns.AddUtil("polarity_flip");
		osco_guns.AddUtil("plasma_rep");
		osco_guns.AddUtil("patch_rib");

		// The variable om_zero is registered under the key "osco_parent", the same key as its
		// model.
		UnitClass om_zero = MasterUnits.CreateUnitClass("osco_parent");
		om_zero.SetName("Oscorb");
		om_zero.SetModelID("osco_parent");
		om_zero.SetMaxHull(990f);
		om_zero.colliderHeight=2.9f;
		om_zero.colliderRadius=1.4f;
		// The status bar radius of 3.15 is set beyond the collider radius of 1.4.
		om_zero.statbarRadius=3.15f;
		om_zero.displayName=0;
		om_zero.AddUtil("mourning_star");
		om_zero.AddUtil("thruster");
		om_zero.AddUtil("polarity_flip");
		om_zero.AddUtil("spama");
		om_zero.AddUtil("patch_burst");
		om_zero.thrustRating*=1.38f;
		// Rotation is set outright to 79 while thrust is scaled ×1.38 from its starting value.
		om_zero.rotationRating=79f;
		om_zero.resistances ["aa"] = 0.98f;

		// Each UnitClassChild names a class key and an offset from the parent. This one points at
		// the pilot, 1.9 ahead on z.
		UnitClassChild child_1 = new UnitClassChild();
		child_1.relativePosition = new Vector3( 0f, 0f, 1.9f );
		child_1.className = "osco_pilot";
		// Only the pilot child sets parentLockRot and controlParent to 1; the gun children keep
		// their starting values.
		child_1.parentLockRot = 1;
		child_1.controlParent = 1;
		om_zero.AddChildClass (child_1);

		UnitClassChild child_2 = new UnitClassChild();
		// Both gun children use the same class, mirrored on x at ±1.618 and placed 1.1 behind on
		// z, so the parent gets two separate gun children.
		child_2.relativePosition = new Vector3( -1.618f, 0f, -1.1f );
		child_2.className = "osco_gun";
		om_zero.AddChildClass (child_2);

		UnitClassChild child_3 = new UnitClassChild();
		child_3.relativePosition = new Vector3( 1.618f, 0f, -1.1f );
		child_3.className = "osco_gun";
		// With this call om_zero has three AddChildClass entries: one pilot and two guns.
		om_zero.AddChildClass (child_3);
	}
}
