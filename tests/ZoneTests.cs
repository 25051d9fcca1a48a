/*
 * Plays each zone's rules on the hosted game from the HostedGame fixture. Zones are loaded with
 * World.Load, and the local player is spawned with Join. Join sets the team through the server
 * call and waits for a unit. Leave returns the player to team 0 and clears all units and
 * utilities; every test that joins ends with it, so the next test finds an empty field. Timed
 * rules are hurried by moving a zone's start or control time back, instead of waiting them out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The zones asteroidea, atrium, bando, airship and dueling ring, each loaded as the Host Server menu does,
/// and the ways the core reaches a zone (the main menu's zone item, an admin's server settings).</summary>
public class ZoneTests : IClassFixture<HostedGame>
{
	/// <summary>
	/// Destroyed units drop out through Unity's bool check before their class id is compared.
	/// </summary>
	static Unit[] Units(string inc_class) { return MasterUnits.GetUnitsAll().Where(u => u && u.GetClassID() == inc_class).ToArray(); }

	static Unit MyUnit() { return MasterPlayers.GetMyPlayer().unitScript; }

	static void Join(int inc_team)
	{
		// The server-side team call spawns the player's unit without a client round trip.
		MasterPlayers.ServerSetPlayerTeam(MasterPlayers.myID, inc_team);
		Assert.True(World.RunUntil(() => MyUnit() != null, 10f), "no unit spawned");
	}

	static void Leave()
	{
		MasterPlayers.ServerSetPlayerTeam(MasterPlayers.myID, 0);
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		World.Run(0.2f);
	}

	[Fact]
	public void TheDuelingRingPlaysRoundsBetweenTheFirstTwoQueuedTeams()
	{
		zone_dueling_ring ring = World.Load<zone_dueling_ring>("dueling_ring");
		// Player 90 is virtual, so it needs no connected client but can still hold a team and a
		// unit.
		SubPlayer bot = MasterPlayers.thisScript.AddPlayer(90, "Bot", Vector3.one, 0, 0);
		bot.isVirtual = 1;
		Join(2);
		Assert.Equal(-16f, MyUnit().GetPosition().z, 1);   // alone: on the challenger's side at once
		MasterPlayers.ServerSetPlayerTeam(90, 3);
		World.Run(0.2f);   // Blue has no unit: Red wins and stays champion, the next round is prepared
		Assert.Equal(1, ring.roundNo);
		// Red, team 2, scored the forfeit round.
		Assert.Equal(1f, MasterPlayers.GetTeam(2).GetScore());
		// The queue now lists Red as champion first, then Blue.
		Assert.Equal("2,3", ring.GetQueueString());
		World.Run(ring.roundPrepDuration + 0.2f);
		Assert.Equal(16f, MyUnit().GetPosition().z, 1);   // the champion north, the challenger south
		Assert.Equal(-16f, bot.unitScript.GetPosition().z, 1);
		// Destroying the bot's unit ends round 2 with Red winning again, which raises its score to
		// 2.
		bot.unitScript.DestroyMe();
		World.Run(0.2f);
		Assert.Equal(2, ring.roundNo);
		Assert.Equal(2f, MasterPlayers.GetTeam(2).GetScore());
		World.Run(ring.roundPrepDuration + 0.2f);
		ring.roundStartTime = MasterTime.gameTime - ring.roundDuration - 1;   // time runs out with both alive
		World.Run(0.2f);
		Assert.Equal(3, ring.roundNo);
		Assert.Equal("3,2", ring.GetQueueString());   // on a timeout the champion goes to the back
		Assert.Equal(2f, MasterPlayers.GetTeam(2).GetScore());
		World.Run(ring.roundPrepDuration + 0.2f);
		// Blue is now champion, so the bot spawns on the north side at z 16.
		Assert.Equal(16f, bot.unitScript.GetPosition().z, 1);
		// the challenger leaves while the next round is prepared: once it is back, a round is prepared again
		ring.roundStartTime = MasterTime.gameTime - ring.roundDuration - 1;
		World.Run(0.2f);
		// Moving the timeout back ended round 3, so round 4 is being prepared when the bot's team
		// empties.
		MasterPlayers.ServerSetPlayerTeam(90, 0);
		World.Run(ring.roundPrepDuration + 0.2f);
		MasterPlayers.ServerSetPlayerTeam(90, 3);
		World.Run(0.2f);
		// Round 4 stops when the bot leaves. Its return prepares another round, so the count
		// reaches 5.
		Assert.Equal(5, ring.roundNo);
		World.Run(ring.roundPrepDuration + 0.2f);
		// The virtual player is removed so it does not stay in the shared game.
		MasterPlayers.thisScript.RemovePlayer(90);
		Leave();
	}

	[Fact]
	public void BandoSpawnsTeamsBeforeTheirGoalAndTheBallScoresInAGoalForItsTeam()
	{
		zone_bando bando = World.Load<zone_bando>("bando");
		// Loading the zone places exactly one ball.
		Assert.Single(Units("bando_bomb"));
		Join(2);
		Vector3 pos = MyUnit().GetPosition();   // halfway to Red's goal (-38.5, 10, 0), give or take a fifth of the court's radius 55
		Assert.InRange(pos.x, -19.25f - 11f, -19.25f + 11f);
		Assert.InRange(pos.z, -11f, 11f);
		Unit ball = Units("bando_bomb")[0];
		Assert.True(World.RunUntil(() => !ball.GetComponent<Rigidbody>().isKinematic && ball.GetComponent<TransTween>().tweening == 0, 10f), "the ball did not rise");   // 5 s on this machine's clock
		// Putting the ball in goal pose 3 scores for team 3, Blue, and leaves Red at 0.
		ball.movementScript.TeleportTo(bando.roundGoalPoses[3]);
		World.Run(0.5f);
		// A scored ball is destroyed.
		Assert.False(ball);
		Assert.Equal(1f, MasterPlayers.GetTeam(3).GetScore());
		Assert.Equal(0f, MasterPlayers.GetTeam(2).GetScore());
		World.Run(bando.roundPrepDuration + 0.2f);
		// After the preparation time, a new ball replaces it.
		Assert.Single(Units("bando_bomb"));
		Leave();
	}

	[Fact]
	public void AUnitDrivenAtTheBandoBallPushesItAlong()
	{
		zone_bando bando = World.Load<zone_bando>("bando");
		Join(2);
		Unit ball = Units("bando_bomb")[0];
		Assert.True(World.RunUntil(() => !ball.GetComponent<Rigidbody>().isKinematic && ball.GetComponent<TransTween>().tweening == 0, 10f), "the ball did not rise");
		ball.movementScript.TeleportTo(Vector3.up * 10);   // at the centre, on the units' plane
		MyUnit().movementScript.TeleportTo(new Vector3(-10, 10, 0));   // Red faces the centre
		// The unit holds its Forward key for 2 s and drives along +x toward the ball.
		TextScreen.KeyHold(cInput.GetText("Forward"), 2f);
		World.Run(2f);
		// The ball must end past x 1, and the unit must stay behind it.
		Assert.True(ball.GetPosition().x > 1f, "the ball did not move: " + ball.GetPosition());
		Assert.True(MyUnit().GetPosition().x < ball.GetPosition().x, "the unit passed through the ball");
		Leave();
	}

	[Fact]
	public void AirshipControlGoesToTheLastTeamAtTheControlRoomAndHoldingItTakesTheShip()
	{
		zone_airship ship = World.Load<zone_airship>("airship");
		Vector3 room = ship.controlOb.transform.position;
		Unit red = MasterUnits.CreateUnit(2, -1, "battlefish", room).GetComponent<Unit>();
		World.Run(0.5f);
		// The team-2 unit standing in the control room takes control.
		Assert.Equal(2, ship.controlTeam);
		red.DestroyMe();
		MasterUnits.CreateUnit(3, -1, "battlefish", room);
		World.Run(0.5f);
		// Red's unit is gone and Blue's has arrived, so control passes to the last team present.
		Assert.Equal(3, ship.controlTeam);
		Join(3);
		Assert.InRange(MyUnit().GetPosition().z, 64f, 128f);   // the holders spawn north, by the control room
		// The control time is set 0.1 s short of winning, so the next 0.3 s completes the hold.
		ship.controlTime = ship.controlTimeToWin - 0.1;
		World.Run(0.3f);
		Assert.Equal(1f, MasterPlayers.GetTeam(3).GetScore());   // Blue held Red's airship: it is blown up
		Assert.True(NetOb.GetNetOb("airship_spawn") == null);
		// The next airship appears after half the control time needed to win, plus a 0.5 s margin.
		World.Run((float)ship.controlTimeToWin / 2f + 0.5f);
		Assert.True(NetOb.GetNetOb("airship_spawn") != null);
		Assert.Equal(3, ship.roundTeamID);   // the next airship is Blue's
		Leave();
	}

	[Fact]
	public void AJoiningClientBuildsTheSameAirshipHideCloudsFromTheSharedSeed()
	{
		World.Load<zone_airship>("airship");
		// Cloud names are sorted so the comparison does not depend on creation order.
		List<string> host = TextScreen.Objects("hide cloud").OrderBy(o => o).ToList();
		Assert.NotEmpty(host);
		var output = new List<string>();
		// The client waits 10 s, prints the objects named hide cloud, then quits.
		var client = World.Client("wait 10\nobjects hide cloud\nquit\n", output);
		Assert.True(World.RunUntil(() => client.HasExited, 60f), "the client did not finish");
		// Identical sorted lists on host and client show both built the same clouds.
		Assert.Equal(host, World.Out(output).Split('\n').Where(l => l.StartsWith("hide cloud")).OrderBy(o => o).ToList());
	}

	[Fact]
	public void AtriumDropsItsPowerupsEveryFifteenSecondsInPlaceOfTheLast()
	{
		World.Load<zone_atrium>("atrium");
		// Clearing units and utilities first means only the zone's own drops are counted.
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		// 15.2 s passes the first 15 s drop.
		World.Run(15.2f);
		List<Utility> first = MasterUtils.util_dict.Values.Where(u => u).ToList();
		Vector3[] drops = { new Vector3(38, 10, -32.5f), new Vector3(-38, 10, -32.5f), new Vector3(0, 10, 6), new Vector3(0, 10, 32) };
		// Both lists are sorted by x + z. The sums are 5.5, -70.5, 6 and 32, all different, so the
		// order is fixed.
		Assert.Equal(drops.OrderBy(v => v.x + v.z), first.Where(u => u.label == "util_pickup").Select(u => u.transform.position).OrderBy(v => v.x + v.z));
		Assert.Equal(4, first.Count(u => u.label == "patch_cube"));
		World.Run(15.2f);
		Assert.All(first, u => Assert.False(u));
		// The second drop destroys the first set and leaves eight live: four pickups and four
		// patch cubes.
		Assert.Equal(8, MasterUtils.util_dict.Values.Count(u => u));
		MasterUtils.ClearUtils();
	}

	[Fact]
	public void AsteroideaSpawnsItsRocksAndCreaturesAndItsMoversTakeSeekerPathsRoundWalls()
	{
		zone_asteroidea ast = World.Load<zone_asteroidea>("asteroidea");
		ast.ServerCreateObstacles(1);   // a fixed pillar layout that leaves the route below open
		// The layout must give 81 spawns of zynasteroid_l.
		Assert.Equal(81, ast.GetComponentsInChildren<MapUnitSpawn>().Count(s => s.unitType == "zynasteroid_l"));
		// 13 s of frames let the spawns create their units.
		World.Run(13f);
		Assert.NotEmpty(Units("zynasteroid_l"));
		Assert.Single(Units("zynasteroid_ml"));
		// The NPC joins the rock team at z -290, behind the wall placed next.
		Unit npc = MasterUnits.CreateUnit(ast.teamRocks.GetID(), -1, "fleming_npc", new Vector3(0, 10, -290)).GetComponent<Unit>();
		UtilUnitMover mover = MasterUtils.CreateUtil("ai_1", npc.GetTeamID(), -1, npc.GetID(), npc.GetPosition(), 0f).GetComponent<UtilUnitMover>();
		GameObject wall = new GameObject("test wall");
		wall.layer = MasterGame.GetLayer("wall");
		wall.transform.position = new Vector3(0, 10, -270);
		// The wall at z -270 spans 10 units across the direct route to z -250.
		wall.transform.localScale = new Vector3(10, 10, 1);
		wall.AddComponent<BoxCollider>();
		wall.AddComponent<Wall>();
		// A fresh path scan makes the new wall part of the routes the Seeker finds.
		MasterGame.PathScan();
		World.Run(0.1f);
		mover.MoveTo(new Vector3(0, 10, -250));
		Assert.Equal(2, mover.traveling);   // a wall in the way: the route comes from the Seeker
		Assert.Equal(new Vector3(0, 10, -250), mover.movePath.vectorPath.Last());
		World.Run(15f);
		// After 15 s, the NPC must be within 4 units of the target, so it has gone round the wall.
		Assert.True((npc.GetPosition() - new Vector3(0, 10, -250)).magnitude < 4f, "the unit did not get round the wall: " + npc.GetPosition());
		Object.Destroy(wall);
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		World.Run(0.1f);
	}

	[Fact]
	public void TheMainMenusZoneItemOpensTheZonesMenuOrElseTheTeamList()
	{
		// Each entry holds a zone id, that zone's main-menu item, and text that only the opened
		// menu shows.
		foreach (string[] zone in new[] { new[] { "atrium", "Zone - Atrium", "Powerups:" }, new[] { "bando", "Zone - Bando Bomb", "Teams:" } })
		{
			World.Load<SubZone>(zone[0]);
			UIMenuFrame.CloseFrames();
			MenuMain.Open();
			World.Run(0.1f);
			// The opened menu's text must be absent before the click, so its later presence comes
			// from the click.
			Assert.DoesNotContain(zone[2], World.Screen());
			World.Click(zone[1]);
			Assert.Contains(zone[2], World.Screen());
		}
		UIMenuFrame.CloseFrames();
	}

	[Fact]
	public void OnlyAnAdminsServerSettingsChangeTheZone()
	{
		World.Load<zone_bando>("bando");
		SubPlayer me = MasterPlayers.GetMyPlayer();
		MenuHost.selectedZone = "dueling_ring";
		// With admin set to 0, the sent settings must leave bando loaded.
		me.SetPermission("admin", 0);
		MasterConnect.SendServerSettings();
		World.Run(0.2f);
		Assert.Equal("bando", MasterGame.loadedZone.id);
		// With admin set to 1, the same settings load the selected dueling ring.
		me.SetPermission("admin", 1);
		MasterConnect.SendServerSettings();
		World.Run(0.2f);
		Assert.Equal("dueling_ring", MasterGame.loadedZone.id);
		Assert.NotNull(MasterGame.zoneObject.GetComponent<zone_dueling_ring>());
	}
}
