/*
 * Loads five zones through World the way the Host Server menu does, drives the game with World.Run
 * and RunUntil, and asserts on units, titles, scores and spawned objects. The tests share static
 * game state through the HostedGame fixture, so each one clears its units and puts back any team
 * or login values it changed. Two tests start a second game process with Client, either to compare
 * its printed objects with the host's or to watch for its unit to appear.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The zones eden, floral harbor, gnat, hyper threaders and oragami, each loaded as the Host Server menu does.</summary>
public class ZoneTestsB : IClassFixture<HostedGame>
{
	// A second process of the game joining this one, its commands on its input; returns what it printed.
	static List<string> Client(string inc_commands, System.Func<bool> inc_seen = null)
	{
		// With no predicate, seen starts true and the final check always passes.
		bool seen = inc_seen == null;
		var lines = new List<string>();
		Process p = World.Client(inc_commands, lines);
		// The predicate is called only until it first returns true, and the result then stays
		// latched. The loop stops once the process exits or 60 seconds pass.
		Assert.True(World.RunUntil(() => { seen |= !seen && inc_seen(); return p.HasExited; }, 60f), "the client did not finish");
		// This is reached only after HasExited is true. For redirected asynchronous output, the
		// parameterless WaitForExit also waits until that output has been delivered.
		p.WaitForExit();
		Assert.True(seen, "not seen while the client was in the game");
		return lines;
	}

	/// <summary>
	/// The `u &amp;&amp;` test uses Unity's object-to-bool conversion, which drops destroyed units
	/// before their class ID is compared.
	/// </summary>
	static Unit[] Units(string inc_class) { return MasterUnits.GetUnitsAll().Where(u => u && u.GetClassID() == inc_class).ToArray(); }

	[Fact]
	public void EdenBuildsItsSeededPillarsAndSendsItsSerpentAlongItsPath()
	{
		zone_eden eden = World.Load<zone_eden>("eden");
		// Pillars are counted by the name prefix of child transforms.
		Assert.Equal(30, eden.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("wall pillar")));
		Assert.Equal(25, eden.GetComponentsInChildren<MapUnitSpawn>().Length);
		Assert.True(World.RunUntil(() => Units("dem_serp").Length == 1, 15f), "no serpent");
		Unit serp = Units("dem_serp")[0];
		// For example, with one real player the tail has 6 + 3 = 9 units.
		Assert.Equal(6 + 3 * MasterPlayers.GetPlayersReal().Count, Units("dem_serp_tail").Length);   // its tail grows with the players
		// Over the two seconds that follow, the distance to the first waypoint must drop by more
		// than 3 units.
		float before = (serp.GetPosition() - eden.serpMoveToList[0]).magnitude;
		World.Run(2f);
		Assert.True((serp.GetPosition() - eden.serpMoveToList[0]).magnitude < before - 3f, "the serpent did not move to its first waypoint");
		MasterUnits.ClearUnits();
	}

	[Fact]
	public void ASerpentDrivesPastTheEmptyCornerOfARoundPillarsBox()
	{
		World.Load<SubZone>("dueling_ring");
		GameObject pillar = new GameObject("test pillar");
		pillar.layer = MasterGame.GetLayer("wall");
		pillar.transform.position = new Vector3(191f, 10f, -42.5f);
		// The sphere covers x from 175 to 207 and z from -58.5 to -26.5, so a straight run at x
		// 208 passes 1 unit from its surface.
		pillar.AddComponent<SphereCollider>().radius = 16f;
		pillar.AddComponent<Wall>();
		Unit serp = MasterUnits.CreateUnit(1, -1, "dem_serp", new Vector3(208f, 10f, -15f), 180f).GetComponent<Unit>();
		// The new unit runs briefly before its ai_2 mover is given a target.
		World.Run(0.1f);
		serp.GetUtil("ai_2").GetComponent<UtilUnitMover>().MoveTo(new Vector3(208f, 10f, -80f));
		World.Run(10f);
		// The serpent must end within 4 units of its target after 10 seconds.
		Assert.True((serp.GetPosition() - new Vector3(208f, 10f, -80f)).magnitude < 4f, "held beside the pillar: " + serp.GetPosition());
		Object.Destroy(pillar);
		MasterUnits.ClearUnits();
		// Unity carries out Object.Destroy at the end of the frame, so the run lets the pillar
		// actually go.
		World.Run(0.1f);
	}

	[Fact]
	public void GnatSpawnsAtItsStartPlacerAndItsVendorTradesTwoScrapForAPatchCube()
	{
		World.Load<zone_gnat>("gnat");
		Assert.True(UIPlayerList.teams[1].pos < UIPlayerList.teams[2].pos, "the GNAT team's row is not above Red's");
		MasterPlayers.MakeTeamRequestAuto();
		Assert.True(World.RunUntil(() => MasterPlayers.GetMyPlayer().unitScript != null, 10f), "no unit spawned");
		Unit unit = MasterPlayers.GetMyPlayer().unitScript;
		Assert.Equal(new Vector3(-62f, 10f, -62f), unit.GetPosition());
		Assert.Equal(60, MasterGame.zoneObject.GetComponentsInChildren<map_otopia_unit_spawner>().Length);
		Utility vendor = NetOb.GetNetOb("0_2").GetComponent<Utility>();   // wall 0's vendor 2: a patch cube for 2 scrap alloy
		Assert.EndsWith("scrap_alloy 0/2", vendor.GetTitle());
		// the player's unit picks up two scrap alloy beside the vendor and uses the slot: each is let out into the vendor's area
		unit.GetComponent<UnitMovement>().TeleportTo(vendor.transform.position + new Vector3(3f, 0f, 0f));
		MasterUtils.CreateUtil("util_pickup", -1, -1, -1, unit.GetPosition(), 0f, Vector3.zero, "{\"PickType\":\"scrap_alloy\",\"Qty\":2}");
		World.Run(0.1f);
		UtilSlot salvage = unit.slotMan.GetSlot(unit.slotMan.FindSlotType("scrap_alloy"));
		// The counter wraps when a trade completes. After the first use 1 % 2 gives "1/2", and
		// after the second it reads "0/2" again.
		for (int i = 1; i <= 2; i++) {
			salvage.Use();
			World.Run(0.1f);
			Assert.EndsWith("scrap_alloy " + (i % 2) + "/2", vendor.GetTitle());
		}
		// FindSlotType returns -1 when the unit has no slot of that type.
		Assert.True(unit.slotMan.FindSlotType("patch_cube") > -1, "the vendor's patch cube did not reach the player");   // its pickup appears at the unit
		// The player goes back to team 0, as the other tests here do before clearing units.
		MasterPlayers.MakeTeamRequest(0);
		MasterUnits.ClearUnits();
		World.Run(0.2f);
	}

	[Fact]
	public void FloralHarborEndsTheRoundWhenACarrierFallsAndStartsTheNext()
	{
		zone_floral_harbor harbor = World.Load<zone_floral_harbor>("floral_harbor");
		World.Run(0.5f);
		// The first round's start time is saved so that a later, larger value shows a new round
		// has begun.
		double firstRound = harbor.roundStartTime;
		Assert.Equal(0, harbor.roundPreparing);
		Assert.Equal("2,3", harbor.GetRemainCarriers());
		// The shot belongs to team 2, so destroying team 3's carriers should give team 2 one
		// point.
		GameObject shot = MasterUtils.CreateUtil("torcan", 2, -1, -1, Vector3.zero, 0f).gameObject;
		foreach (Unit gen in Units("gen_carrier").Where(u => u.GetTeamID() == 3)) gen.hullScript.ApplyDamage(1000f, shot, string.Empty);
		World.Run(1f);
		Assert.Equal("2", harbor.GetRemainCarriers());
		Assert.Equal(1f, MasterPlayers.GetTeam(2).GetScore("point"));
		Assert.True(World.RunUntil(() => harbor.roundStartTime > firstRound, 30f), "no new round");
		World.Run(0.5f);
		Assert.Equal("2,3", harbor.GetRemainCarriers());
		MasterUnits.ClearUnits();
	}

	[Fact]
	public void HyperThreadersBuildsTheSameTrackOnAJoiningClientFromTheSharedSeed()
	{
		World.Load<zone_hyper_threaders>("hyper_threaders");
		// Both object lists are sorted so the comparison does not depend on creation order.
		List<string> host = TextScreen.Objects("pillar").OrderBy(o => o).ToList();
		Assert.NotEmpty(host);
		List<string> client = Client("wait 10\nobjects pillar\nquit\n");
		// Only the client's lines before the "--" separator that contain "pillar" are compared.
		Assert.Equal(host, client.TakeWhile(l => l != "--").Where(l => l.Contains("pillar")).OrderBy(o => o).ToList());
	}

	[Fact]
	public void OragamiSpawnsAJoiningPlayerBesideATeammate()
	{
		World.Load<zone_titleport>("oragami");
		MasterPlayers.MakeTeamRequest(2);
		Assert.True(World.RunUntil(() => MasterPlayers.GetMyPlayer().unitScript != null, 10f), "no unit spawned");
		Vector3 mine = MasterPlayers.GetMyPlayer().unitScript.GetPosition();
		Random.seed = 7;   // fixed offsets for the join: an offset that lands by a unit is kept and another added to it
		// The client steps through the menus to join Red. It passes once another player's primary
		// unit comes within 12 units of the host's unit.
		Client("wait 9\nkey Escape\nwait 0.3\nkey Escape\nwait 0.3\nclick Teams\nwait 0.5\nclick Red : 1\nwait 0.5\nclick Join Team\nwait 8\nquit\n",
			() => MasterUnits.GetUnitsPrimary().Any(u => u && u.GetPlayerID() != MasterPlayers.myID && (u.GetPosition() - mine).magnitude < 12f));
		MasterPlayers.MakeTeamRequest(0);
		MasterUnits.ClearUnits();
		World.Run(0.2f);
	}

	[Fact]
	public void EdenAwardsATokenForASerpentKillOnlyInOfficialMode()
	{
		zone_eden eden = World.Load<zone_eden>("eden");
		SubPlayer me = MasterPlayers.GetMyPlayer();
		// The local player is marked as authenticated and logged in, so that only the official
		// flag decides whether a token is awarded.
		me.authenticated = 1;
		me.userID = "u1";
		MasterLogin.loggedIn = 1;
		GameObject shot = MasterUtils.CreateUtil("torcan", 2, MasterPlayers.myID, -1, Vector3.zero, 0f).gameObject;
		// The first pass runs in unofficial mode and must award nothing. The second runs in
		// official mode and must record the user.
		for (int official = 0; official < 2; official++) {
			MasterConnect.connectOfficial = official;
			Unit serp = MasterUnits.CreateUnit(eden.teamDemgons.GetID(), -1, "dem_serp", new Vector3(0f, 10f, 100f)).GetComponent<Unit>();
			World.Run(0.05f);
			serp.hullScript.ApplyDamage(10000f, shot, string.Empty);
			World.Run(0.1f);
			Assert.Equal(official == 1, MasterLogin.awardedTokens.ContainsKey("u1"));
		}
		// A "dem" count of 1 shows the single official kill was counted exactly once.
		Assert.Equal(1, ((Dictionary<string, object>)MasterLogin.awardedTokens["u1"])["dem"]);
		// The connection, login and player fields are restored so later tests run unofficial and
		// unauthenticated.
		MasterConnect.connectOfficial = 0;
		MasterLogin.loggedIn = -1;
		MasterLogin.awardedTokens.Clear();
		me.authenticated = -1;
		me.userID = string.Empty;
		World.Run(10f);   // the zone's first serpent, still pending, comes here and not in a later eden test
		MasterUnits.ClearUnits();
	}

	[Fact]
	public void HyperThreadersCountsALapOnlyAfterBothCheckpoints()
	{
		zone_hyper_threaders threaders = World.Load<zone_hyper_threaders>("hyper_threaders");
		MasterPlayers.MakeTeamRequest(2);
		Assert.True(World.RunUntil(() => MasterPlayers.GetMyPlayer().unitScript != null, 10f), "no unit spawned");
		UnitMovement unit = MasterPlayers.GetMyPlayer().unitScript.GetComponent<UnitMovement>();
		Vector3[] checks = threaders.GetComponentsInChildren<CollisionDelegator>().Where(c => c.name.StartsWith("checkpoint")).Select(c => c.transform.position).ToArray();
		Assert.Equal(2, checks.Length);
		foreach (int c in new[] { 0, 0, 1, 0 }) {   // the first checkpoint twice counts nothing; then the other one, and back
			// Moving away before each checkpoint makes every visit a fresh entry into its trigger.
			unit.TeleportTo(new Vector3(0f, 10f, 200f));
			World.Run(0.1f);
			unit.TeleportTo(checks[c]);
			World.Run(0.1f);
		}
		// The sequence 0, 0, 1, 0 yields exactly one lap, which is team 2's only point and puts it
		// in the lead.
		Assert.Equal(1f, MasterPlayers.GetTeam(2).GetScore("point"));
		Assert.Equal(2, threaders.roundLeadingTeam);
		MasterPlayers.MakeTeamRequest(0);
		MasterUnits.ClearUnits();
		World.Run(0.2f);
	}
}
