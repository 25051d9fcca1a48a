/*
 * Checks what damage does in a game hosted through the shared HostedGame fixture: hull loss and
 * its on-screen notice, destruction into explosions and debris, kill and damage credit on player
 * and team scores, the low-hull warning, respawning, pickups and tokens. The helpers first make
 * sure the player's own unit exists in the right zone. They then place a foe a fixed distance
 * ahead of it, or spawn one of the player's own stinger utilities far away, which is passed to
 * ApplyDamage as the damage source so that credit goes to the player. Tests that make extra units
 * clear them at the end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Hits, destruction and debris, kill credit, respawning, pickups and tokens, on a game hosted by this process.</summary>
public class DamageTests : IClassFixture<HostedGame>
{
	// My unit in the zone (joined to a team as the Auto Join button does), facing +z.
	static Unit Me(string inc_zone = "atrium")
	{
		// Units are cleared before a zone change so none carry over into the new zone; when the
		// zone is already loaded, the existing unit is reused.
		if (MasterGame.loadedZone.id != inc_zone) { MasterUnits.ClearUnits(); World.Load<SubZone>(inc_zone); }
		if (MasterPlayers.GetMyTeamID() < 1) MasterPlayers.MakeTeamRequestAuto();
		// Spawning may take several frames, so this waits up to 15 seconds of game time for the
		// player's unit.
		Assert.True(World.RunUntil(() => MasterPlayers.GetMyPlayer().unitScript != null, 15f), "no unit spawned");
		World.Run(0.3f);
		return MasterPlayers.GetMyPlayer().unitScript;
	}

	// A unit of the server's (player -1) on the given team, inc_dist ahead of mine.
	static Unit Foe(Unit inc_me, int inc_team, float inc_dist = 7f)
	{
		// The foe is turned 180 degrees so it faces back toward my unit, which faces +z.
		Unit foe = MasterUnits.CreateUnit(inc_team, -1, "runaboat", inc_me.GetPosition() + Vector3.forward * inc_dist, 180f, 1).GetComponent<Unit>();
		World.Run(0.3f);
		return foe;
	}

	/// <summary>
	/// Team 2 maps to 3 and any other team maps to 2.
	/// </summary>
	static int OtherTeam(Unit inc_me) { return inc_me.GetTeamID() == 2 ? 3 : 2; }

	// A utility of mine (far off, so it hits nothing itself), as the damage source the hull rules read.
	static Utility MyShot(Unit inc_me, int inc_team = -2)
	{
		// The default of -2 means the shot takes my own team; any other value sets the team
		// outright, which lets a test fake an enemy's shot.
		return MasterUtils.CreateUtil("sting_3", inc_team == -2 ? inc_me.GetTeamID() : inc_team, inc_me.GetPlayerID(), inc_me.GetID(), new Vector3(0, 10, -900), 0f).GetComponent<Utility>();
	}

	static void Fire() { TextScreen.KeyHold("R", 0.1f); }   // slot 3 (Use3): the battlefish's STINGER 3

	[Fact]
	public void MyShotCostsTheFoeHullShowsTheDamageAndEnoughHitsBreakItIntoAnExplosionAndDebrisThatClear()
	{
		Unit me = Me(), foe = Foe(me, OtherTeam(me));
		string name = foe.gameObject.name;
		float full = foe.hullScript.hull;
		Fire();
		Assert.True(World.RunUntil(() => foe.hullScript.hull < full, 3f), "no hit");
		// The foe is expected to lose exactly 18 hull from the single hit.
		Assert.Equal(full - 18f, foe.hullScript.hull);   // STINGER 3's projDamage
		Assert.NotEmpty(TextScreen.Objects("DamageNotify Un:" + foe.GetID()));
		Assert.Contains("18", World.Screen());
		// With 10 hull left, the next 18 damage hit is lethal.
		foe.hullScript.SetHull(10f);
		World.Run(0.6f);
		Fire();
		Vector3 at = foe.GetPosition();
		Assert.True(World.RunUntil(() => !foe, 3f), "not destroyed");
		Assert.True(World.RunUntil(() => TextScreen.Objects("Debris " + name).Any(), 2f), "no debris");
		// The explosion is expected 0.666 units below where the foe stood when it was hit.
		Assert.Contains("explosion(Clone) " + (at + Vector3.down * 0.666f), TextScreen.Objects("explosion"));
		Assert.NotEmpty(TextScreen.Objects("turtle"));
		// After 27 seconds, the debris and the explosion are both expected to have been removed.
		World.Run(27f);
		Assert.Empty(TextScreen.Objects("Debris " + name));
		Assert.Empty(TextScreen.Objects("explosion(Clone)"));
		MasterUnits.ClearUnits();
	}

	[Fact]
	public void MyUnitSoundsItsHullWarningWhenItsHullDropsLow()
	{
		Unit me = Me();
		// Setting the last-played time one full delay back means the minimum delay has already
		// passed, so a warning is allowed at once.
		me.hullScript.warningAudioLastPlayed = -me.hullScript.warningAudioMinDelay;   // no warning in the last delay
		// This leaves 20 hull, which is not expected to trigger the warning; the next 10 damage
		// leaves 10, which is.
		me.hullScript.ApplyDamage(me.hullScript.hull - 20f, MyShot(me, OtherTeam(me)).gameObject);
		World.Run(0.1f);
		Assert.False(me.hullScript.warningAudioSource);
		me.hullScript.ApplyDamage(10f, MyShot(me, OtherTeam(me)).gameObject);
		World.Run(0.1f);
		Assert.True(me.hullScript.warningAudioSource && me.hullScript.warningAudioSource.isPlaying, "no warning");
		// Restores full hull so my unit is not left near death for the next test.
		me.hullScript.SetHull(me.hullScript.maxHull);
	}

	[Fact]
	public void KillingAGnatUnitCreditsMyPointsInThePlayerListAndMyTeam()
	{
		Unit me = Me("gnat");
		// A team 1 unit 40 units ahead in the gnat zone is the target whose kill earns a point.
		Unit gnat = Foe(me, 1, 40f);
		float points = MasterPlayers.GetMyPlayer().GetScore("point"), teamPoints = me.GetTeam().GetScore("point");
		// One more than the remaining hull makes the hit lethal.
		gnat.hullScript.ApplyDamage(gnat.hullScript.hull + 1f, MyShot(me).gameObject);
		World.Run(0.5f);
		Assert.False(gnat);
		Assert.Equal(points + 1f, MasterPlayers.GetMyPlayer().GetScore("point"));
		Assert.Equal(teamPoints + 1f, me.GetTeam().GetScore("point"));
		// The player list on screen is expected to show my name with the new point total.
		Assert.Contains(MasterPlayers.GetMyPlayer().GetName() + " " + (points + 1f), World.Screen());
		MasterUnits.ClearUnits();
		World.Run(0.2f);
	}

	[Fact]
	public void DamageFromAnotherTeamCountsForTheAttackerAndALethalHitKillsAndCreditsTheKill()
	{
		Unit me = Me(), foe = Foe(me, OtherTeam(me), 40f), friend = Foe(me, me.GetTeamID(), 60f);
		SubPlayer player = MasterPlayers.GetMyPlayer(), server = MasterPlayers.GetPlayer(-1);
		float dam = player.GetScore("dam"), kills = player.GetScore("kill"), deaths = server.GetScore("death"), full = foe.hullScript.hull;
		foe.hullScript.SetResistance("all", 0.25f);
		// With a resistance of 0.25 against everything, 40 damage becomes 30, and ApplyDamage
		// returns the amount actually applied.
		Assert.Equal(30f, foe.hullScript.ApplyDamage(40f, MyShot(me).gameObject));
		Assert.Equal(full - 30f, foe.hullScript.hull);
		Assert.Equal(dam + 30f, player.GetScore("dam"));
		friend.hullScript.ApplyDamage(20f, MyShot(me).gameObject);   // hurts, but earns nothing
		Assert.Equal(friend.hullScript.GetMaxHull() - 20f, friend.hullScript.hull);
		// The "dam" score still shows only the 30 dealt to the foe, because damage to a teammate
		// is not counted.
		Assert.Equal(dam + 30f, player.GetScore("dam"));
		Utility shot = MyShot(me);
		foe.hullScript.ApplyDamage(500f, shot.gameObject);
		// The lethal hit is expected to mark the shot object as the foe's destroyer right away,
		// before the removal frames run.
		Assert.Equal(shot.gameObject, foe.GetDestroyer());
		World.Run(0.5f);
		Assert.False(foe);
		Assert.Equal(kills + 1f, player.GetScore("kill"));
		Assert.Equal(deaths + 1f, server.GetScore("death"));
		Unit npc = MasterUnits.CreateUnit(OtherTeam(me), -1, "runaboat", me.GetPosition() + Vector3.forward * 80f, 0f).GetComponent<Unit>();
		World.Run(0.3f);
		npc.hullScript.ApplyDamage(500f, MyShot(me).gameObject);   // not a primary unit: no death for its player
		World.Run(0.5f);
		Assert.False(npc);
		// The server's death count stays at the single death from the primary foe.
		Assert.Equal(deaths + 1f, server.GetScore("death"));
		MasterUnits.ClearUnits();
		World.Run(0.2f);
	}

	[Fact]
	public void ADestroyedPlayerRespawns()
	{
		Unit me = Me();
		Utility enemyShot = MyShot(me, OtherTeam(me));
		// The shot is given the other team, so the lethal hit counts as an enemy's.
		me.hullScript.ApplyDamage(me.hullScript.hull + 1f, enemyShot.gameObject);
		World.Run(0.5f);
		Assert.False(me);
		// == is used so that a destroyed unit, which the engine treats as null, also passes.
		Assert.True(MasterPlayers.GetMyPlayer().unitScript == null);
		Assert.True(World.RunUntil(() => MasterPlayers.GetMyPlayer().unitScript != null, 10f), "no respawn");
		// The new unit is expected to be on the same team as the one that was destroyed.
		Assert.Equal(me.GetTeamID(), MasterPlayers.GetMyTeamID());
	}

	static bool Holds(Unit inc_unit, string inc_label)
	{
		// Empty slots are skipped, and a unit holds the utility if any filled slot's utility has
		// the given label.
		return inc_unit.slotMan.slotScripts.Any(s => s != null && MasterUtils.GetUtilLabel(s.utilID) == inc_label);
	}

	[Fact]
	public void DrivingOverAPickupPutsItsUtilityInAFreeSlotOnceForAnUnstackableOne()
	{
		Unit me = Me();
		MasterUtils.ClearUtils();   // no other pickups on the way
		// Counts only the filled slots, so one pickup is expected to raise the count by exactly
		// one.
		int slots = me.slotMan.slotScripts.Count(s => s != null);
		Utility pickup = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, me.GetPosition() + Vector3.forward * 5f, 0f, Vector3.zero, "torcan").GetComponent<Utility>();
		World.Run(0.2f);
		Assert.False(Holds(me, "torcan"));
		// Holding forward for a second drives my unit onto the pickup placed 5 units ahead.
		TextScreen.KeyHold("W", 1f);
		Assert.True(World.RunUntil(() => Holds(me, "torcan"), 3f), "not picked up");
		Assert.Equal(slots + 1, me.slotMan.slotScripts.Count(s => s != null));
		World.Run(0.1f);
		Assert.False(pickup);
		// The second pickup is placed right on my unit, so no driving is needed to reach it.
		Utility second = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, me.GetPosition(), 0f, Vector3.zero, "torcan").GetComponent<Utility>();
		World.Run(0.3f);
		Assert.True(second);   // torcan doesn't stack: the second stays
		Assert.Equal(slots + 1, me.slotMan.slotScripts.Count(s => s != null));
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		World.Run(0.2f);
	}

	[Fact]
	public void ATokenOfMineCountsLocallyButAKillAwardsNoneOffAnUnofficialServer()
	{
		Unit me = Me();
		int alpha = MasterLogin.GetMyTokenQty("alpha");
		MasterUtils.CreateUtil("token_alpha", me.GetTeamID(), MasterPlayers.myID, me.GetID(), me.GetPosition(), 0f, Vector3.zero, "{\"qty\":2}");
		World.Run(0.1f);
		Assert.Equal(alpha + 2, MasterLogin.GetMyTokenQty("alpha"));
		MasterLogin.AwardToken(MasterPlayers.myID, "alpha", 1, me.GetPosition());
		// AwardToken is expected to queue nothing here.
		Assert.Empty(MasterLogin.awardedTokens);
		World.Run(0.1f);
		Assert.Equal(alpha + 2, MasterLogin.GetMyTokenQty("alpha"));
	}
}
