/*
 * Fires utilities from their slots on a unit of a chosen class, in a game hosted through the
 * shared HostedGame fixture, and checks the outcome: projectiles and their lifetime, switched-on
 * utilities, area effects, spawned turrets, stat mods, cooldowns and energy costs. Mine spawns the
 * player's own unit, and Press finds the slot holding a utility by its label, holds the key bound
 * to that slot and runs the game on. Fired then collects the utilities that unit has spawned. Two
 * tests start a separate client process with a command script and read its answers, to check what
 * reaches a joined client. Dispose clears units after every test, since xUnit disposes the test
 * class instance after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Utilities used from their slot keys on the local player's unit of a selectable class, on a hosted game.</summary>
public class UtilityTests : IClassFixture<HostedGame>, IDisposable
{
	/// <summary>
	/// Each call to Mine moves this 80 units along x, so units made in different tests do not land
	/// on one another.
	/// </summary>
	static float x;

	public void Dispose()
	{
		MasterUnits.ClearUnits();
		World.Run(0.1f);
	}

	// A unit of the class made the player's own (its slots read the Use keys), in Atrium away from its walls.
	static Unit Mine(string inc_class, float inc_z = 300)
	{
		// The zone is only set up when atrium is not already loaded, so most tests reuse the same
		// zone.
		if (MasterGame.loadedZone.id != "atrium") {
			MasterGame.mapID = "atrium";
			MasterGame.ServerSetupZone();
		}
		MasterUnits.ClearUnits();
		World.Run(0.1f);
		x += 80;
		// Only the default z of 300 uses the running x offset; any other z puts the unit at x 0.
		Unit me = MasterUnits.CreateUnit(1, MasterPlayers.myID, inc_class, new Vector3(inc_z == 300 ? x : 0, 0, inc_z), 0f, 1).GetComponent<Unit>();
		World.Run(0.3f);
		return me;
	}

	static Unit Foe(Unit inc_me, float inc_dx, float inc_dz)
	{
		// Foes are on team 3, while my units from Mine are on team 1.
		Unit u = MasterUnits.CreateUnit(3, -1, "runaboat", inc_me.GetPosition() + new Vector3(inc_dx, 0, inc_dz), 0f).GetComponent<Unit>();
		World.Run(0.1f);
		return u;
	}

	// Presses the key bound to the slot carrying the utility, for one frame, as a player would.
	static UtilSlot Press(Unit inc_unit, string inc_label, float inc_after = 0.1f)
	{
		UtilSlot slot = inc_unit.slotMan.GetSlot(inc_unit.slotMan.FindSlotType(inc_label));
		// The slot's key number picks the Use binding, and cInput turns it into the key text the
		// screen driver presses; a hold time of 0 gives a single frame.
		TextScreen.KeyHold(cInput.GetText("Use" + slot.keyNo), 0f);
		World.Run(inc_after);
		return slot;
	}

	static Utility[] Fired(Unit inc_unit, string inc_label)
	{
		// Matches only live utilities with this label whose owner is this unit, so utilities from
		// other units or earlier tests do not count.
		return MasterUtils.util_dict.Values.Where(u => u != null && u.label == inc_label && u.ownerID == inc_unit.GetID()).ToArray();
	}

	[Fact]
	public void AProjectileFromItsKeyTravelsAndEndsAfterItsLifetime()
	{
		Unit me = Mine("battlefish");
		UtilSlot slot = Press(me, "holocan");
		Utility can = Assert.Single(Fired(me, "holocan"));
		// The slot is expected to show 7 after one shot.
		Assert.Equal(7, slot.GetQty());
		float z = can.transform.position.z;
		World.Run(0.5f);
		// More than 15 units of travel in half a second means a speed above 30 units per second.
		Assert.True(can.transform.position.z > z + 15f, "the projectile did not travel");
		World.Run(1f);
		Assert.False(can, "the projectile outlived its lifetime");
	}

	[Fact]
	public void AProjectileFiredOnTheHostShowsOnAJoinedClientAndEndsThere()
	{
		Unit me = Mine("battlefish", -60);
		int before = MasterPlayers.GetPlayersReal().Count;
		var lines = new List<string>();
		Process client = World.Client("", lines);
		try {
			Assert.True(World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before + 1, 20f), "the client did not join");
			// A condition that is never true simply runs the game for the full 3 seconds, giving
			// the client time to settle.
			World.RunUntil(() => false, 3f);
			Press(me, "holocan", 0f);
			// The client is asked to list the HOLO CAN objects twice: once shortly after the shot
			// and once 2 seconds later, after the projectile's lifetime.
			client.StandardInput.Write("wait 0.3\nobjects HOLO CAN\nwait 2\nobjects HOLO CAN\n");
			client.StandardInput.Flush();
			// Two answers put two "--" separators in the output, which splits it into 3 parts.
			Assert.True(World.RunUntil(() => World.Out(lines).Split("--").Length == 3, 10f), "the client did not answer");
			string[] seen = World.Out(lines).Split('\n');
			int first = Array.IndexOf(seen, "--");
			// The lines before the first separator are the first answer, which must list the can;
			// the lines after it must not.
			Assert.Contains(seen.Take(first), l => l.StartsWith("HOLO CAN ("));
			Assert.DoesNotContain(seen.Skip(first), l => l.StartsWith("HOLO CAN ("));
		} finally {
			// The client is told to quit even when an assert fails, and the host then waits for
			// the player count to drop back.
			client.StandardInput.Write("quit\n");
			client.StandardInput.Flush();
			client.WaitForExit(10000);
			World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before, 10f);
		}
	}

	// A joined client's unit is kept full by the server, loses the cost when the client fires from its key, and refills.
	[Fact]
	public void AClientsUnitSpendsAndRegainsEnergyOnTheServer()
	{
		Mine("battlefish", -60);
		int before = MasterPlayers.GetPlayersReal().Count;
		// The script waits for the menu, joins a team, fires with F once the unit has spawned, and
		// quits after 3 seconds.
		Process client = World.Client("wait 10\nclick Auto Join\nwait 5\nkey F\nwait 3\nquit\n", new List<string>());
		try {
			UnitEnergy ener = null;
			// Looks for any real player other than me who has a unit, and waits up to 25 seconds
			// for that unit's energy to be full.
			Assert.True(World.RunUntil(() => (ener = MasterPlayers.GetPlayersReal().Where(p => p.playerID != MasterPlayers.myID && p.unitScript != null).Select(p => p.unitScript.GetComponent<UnitEnergy>()).FirstOrDefault()) != null && ener.energy == 100f, 25f), "the client's unit is not full");
			Assert.True(World.RunUntil(() => ener.energy < 90f, 10f), "the client's shot cost nothing");
			// The shot is expected to cost between 10 and 20 energy.
			Assert.InRange(ener.energy, 80f, 90f);
			Assert.True(World.RunUntil(() => ener.energy == 100f, 5f), "the energy did not refill");
		} finally {
			client.WaitForExit(20000);
			World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before, 10f);
		}
	}

	static float Fly(Unit inc_unit)
	{
		// Two seconds first let the unit settle, so each measurement starts from the same state.
		World.Run(2f);
		Vector3 from = inc_unit.GetPosition();
		TextScreen.KeyHold("W", 1f);
		World.Run(1f);
		return (inc_unit.GetPosition() - from).magnitude;
	}

	[Fact]
	public void AThrusterSwitchedOnByItsKeyPushesTheUnitFurtherUntilSwitchedOff()
	{
		Unit me = Mine("battlefish");
		float plain = Fly(me);
		UtilSlot slot = Press(me, "thruster");
		Assert.Equal(1, slot.activated);
		float pushed = Fly(me);
		// The switched-on thruster must push the unit at least 30 percent further than plain
		// flight.
		Assert.True(pushed > plain * 1.3f, "no push: " + plain + " -> " + pushed);
		// A second press switches the thruster off, which is expected to remove its utility.
		Press(me, "thruster", 0.3f);
		Assert.Equal(0, slot.activated);
		Assert.Empty(Fired(me, "thruster"));
		// With the thruster off, flight distance is expected to be back within half a unit of the
		// plain value.
		Assert.InRange(Fly(me), plain - 0.5f, plain + 0.5f);
	}

	[Fact]
	public void AnAreaAffectPushesAnEnemyInsideItsRadiusOnly()
	{
		Unit me = Mine("battlefish");
		// One foe is 4 units ahead of my unit, and the other is 12 behind it.
		Unit near = Foe(me, 0, 4), far = Foe(me, 0, -12);
		Vector3 nearAt = near.GetPosition(), farAt = far.GetPosition();
		Press(me, "repulse_wave", 0.5f);
		// The near foe is expected to be pushed further along +z, away from my unit, and the far
		// one not to move at all.
		Assert.True(near.GetPosition().z - nearAt.z > 2f, "the unit inside was not pushed away");
		Assert.Equal(farAt, far.GetPosition());
	}

	class ZoneEar : MonoBehaviour
	{
		/// <summary>
		/// Records each object the zone is told about, in order.
		/// </summary>
		public List<GameObject> heard = new List<GameObject>();
		public void AreaEntered(GameObject inc_ob) { heard.Add(inc_ob); }
	}

	[Fact]
	public void AZoneMessageAreaTellsTheZoneOfEnemyUnitsOnlyByDefault()
	{
		Unit me = Mine("battlefish");
		Unit foe = Foe(me, 0, 4);
		ZoneEar ear = MasterGame.zoneObject.AddComponent<ZoneEar>();
		GameObject area = new GameObject("zone message area");
		area.AddComponent<Utility>().teamID = me.GetTeamID();
		UtilAreaAffect affect = area.AddComponent<UtilAreaAffect>();
		affect.affectTeam = 1;   // the area itself lets teammates through
		area.AddComponent<UtilAAZoneMessage>().functionName = "AreaEntered";
		World.Run(0.1f);
		affect.AffectCollider(me.GetComponent<Collider>());
		affect.AffectCollider(foe.GetComponent<Collider>());
		// Only the foe is expected to be reported, even though the area's own team setting lets
		// teammates through.
		Assert.Equal(new[] { foe.gameObject }, ear.heard);
		// The component and the test area are removed so they do not listen in on later tests.
		UnityEngine.Object.Destroy(ear);
		UnityEngine.Object.Destroy(area);
	}

	[Fact]
	public void ASpawnerKeyMakesATurretThatAimsAndFiresAtAnEnemy()
	{
		Unit me = Mine("aegis");
		Press(me, "turreta", 0.3f);
		Unit turret = MasterUnits.unit_dict.Values.Single(u => u != null && u.unitClass.ID == "turreta");
		Assert.Equal(me.GetTeamID(), turret.GetTeamID());
		// The foe is placed 10 units along +x from the turret.
		Foe(turret, 10, 0);
		Assert.True(World.RunUntil(() => Fired(turret, "holocan").Length > 0, 5f), "the turret did not fire");
		// The turret's yaw is expected to be within 30 degrees of 90, which faces +x toward the
		// foe.
		Assert.InRange(Mathf.DeltaAngle(turret.transform.eulerAngles.y, 90f), -30f, 30f);
	}

	[Fact]
	public void HullAndMassModsChangeTheUnitWhileCarriedOrSwitchedOn()
	{
		Unit me = Mine("thelan");
		float mass = me.thisRigid.mass, maxHull = me.hullScript.GetMaxHull();
		Press(me, "spacial_anchor");
		// The switched-on anchor adds 4 mass, compared to three decimal places.
		Assert.Equal(mass + 4f, me.thisRigid.mass, 3);
		Press(me, "spacial_anchor", 0.3f);
		Assert.Equal(mass, me.thisRigid.mass, 3);
		// PickupSlot returns true when the utility found a slot; the alloy plating is expected to
		// raise max hull by 25.
		Assert.True(me.slotMan.PickupSlot(MasterUtils.GetUtilID("alloy_plating"), 1));
		World.Run(0.2f);
		Assert.Equal(maxHull + 25f, me.hullScript.GetMaxHull());
	}

	[Fact]
	public void AnActivatableIsOnFromOnePressToTheNextAndDrainsEnergyOnce()
	{
		Unit me = Mine("e08");
		UtilSlot slot = Press(me, "cloak", 0.02f);
		Assert.Equal(1, slot.activated);
		Utility cloak = Assert.Single(Fired(me, "cloak"));
		// One short frame after switching on, energy is expected to be between 90 and 95, which
		// means a one-time cost.
		Assert.InRange(me.energyScript.GetEnergy(), 90f, 95f);
		World.Run(1f);
		// The utility must still exist a second later, while the slot is on.
		Assert.True(cloak, "the activated utility ended while on");
		Press(me, "cloak", 0.3f);
		Assert.Equal(0, slot.activated);
		Assert.False(cloak, "the utility stayed after switching off");
	}

	[Fact]
	public void AnAiTriggerUsesItsSlotOnceItsAimerHasATargetInRange()
	{
		Unit me = Mine("battlefish");
		// The tail is put 8 units ahead on team 3, turned to face my unit.
		Unit tail = MasterUnits.CreateUnit(3, -1, "dem_serp_tail", me.GetPosition() + new Vector3(0, 0, 8), 180f).GetComponent<Unit>();
		World.Run(0.1f);
		UtilSlot sword = tail.slotMan.GetSlot(tail.slotMan.FindSlotType("sword"));
		Assert.True(World.RunUntil(() => sword.lastFireTime > 0, 10f), "the trigger never used the slot");
		// By the time the sword is used, the tail is expected to have closed to within 3.5 units
		// of my unit.
		Assert.InRange((tail.GetPosition() - me.GetPosition()).magnitude, 0f, 3.5f);
	}

	[Fact]
	public void AClonedUtilityFiresTwoProjectilesSideBySide()
	{
		Unit me = Mine("e08");
		Press(me, "dual_torcan", 0.05f);
		List<string> shots = TextScreen.Objects("|Ut:ASSAULT TORCANS");
		Assert.Equal(2, shots.Count);
		// The text after the last '(' is the object's position, so two different positions mean
		// the shots are side by side.
		Assert.NotEqual(shots[0].Substring(shots[0].LastIndexOf('(')), shots[1].Substring(shots[1].LastIndexOf('(')));
	}

	[Fact]
	public void AnEffectOnMyUnitShowsItsIconInTheHudWhileItLasts()
	{
		Unit me = Mine("battlefish");
		Assert.True(me.slotMan.PickupSlot(MasterUtils.GetUtilID("patch_cell"), 1));
		Press(me, "patch_cell", 0.3f);
		// ContainsAffectorLabel returns -1 when no icon with the label is shown.
		Assert.True(UIAffector.ContainsAffectorLabel("patch_cell_aff") > -1, "no icon");
		World.Run(5f);
		Assert.Equal(-1, UIAffector.ContainsAffectorLabel("patch_cell_aff"));
	}

	[Fact]
	public void ASecondPressInsideTheSlotCooldownDoesNothing()
	{
		Unit me = Mine("battlefish");
		UtilSlot slot = Press(me, "sting_3", 0.2f);
		// The second press comes 0.2 seconds after the first, which is inside the cooldown.
		Press(me, "sting_3", 0.4f);
		Assert.Single(Fired(me, "sting_3"));
		Assert.Equal(2, slot.GetQty());
		Press(me, "sting_3");
		// About 0.6 seconds after the first shot, a third press is expected to fire.
		Assert.Equal(2, Fired(me, "sting_3").Length);
	}

	[Fact]
	public void AGlobalCooldownHoldsBackTheUnitsOtherSlotsThatUseIt()
	{
		Utility can = MasterUtils.GetUtilFab("holocan").GetComponent<Utility>(), sting = MasterUtils.GetUtilFab("sting_3").GetComponent<Utility>();
		try {
			// Changing the prefabs affects every later spawn, so the finally block sets both
			// values back to -1 whether or not the asserts pass.
			can.cdGlobal = 1f;
			sting.usesGlobal = 1;
			Unit me = Mine("battlefish");
			Press(me, "holocan");
			Press(me, "sting_3");
			// The holocan's 1 second global cooldown holds back the stinger, which reads that
			// cooldown.
			Assert.Empty(Fired(me, "sting_3"));
			Assert.NotEmpty(Fired(me, "holocan"));
			World.Run(1f);
			Press(me, "sting_3");
			Assert.Single(Fired(me, "sting_3"));
		} finally {
			can.cdGlobal = -1f;
			sting.usesGlobal = -1;
		}
	}

	[Fact]
	public void AUnitWithoutTheEnergyASlotNeedsCannotFireItAndFiringDrainsIt()
	{
		Unit me = Mine("runaboat");
		// 10 energy is too little for the plasma slot, so the press is expected to fire nothing
		// and use no charge.
		me.energyScript.SetEnergy(10f);
		UtilSlot slot = Press(me, "plasma_rep");
		Assert.Empty(Fired(me, "plasma_rep"));
		Assert.Equal(3, slot.GetQty());
		me.energyScript.SetEnergy(50f);
		Press(me, "plasma_rep");
		Assert.Single(Fired(me, "plasma_rep"));
		// With 50 energy, the shot is expected to drain between 12 and 15.
		Assert.InRange(me.energyScript.GetEnergy(), 35f, 38f);
	}
}
