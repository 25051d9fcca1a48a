/*
 * Runs game-level scenarios against a server that this process hosts itself. HostedGame is the
 * xUnit class fixture. It stores the host port in prefs, launches the server, waits for a zone,
 * and disconnects when disposed. Tests drive units, zones, team joins and chat through the game's
 * static managers. One test starts a second game process as a client on the same port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A game hosted by this process through MasterConnect.LaunchServer, as the Host Server menu does.</summary>
public sealed class HostedGame : IDisposable
{
	/// <summary>
	/// World.Client connects its client process to this same port.
	/// </summary>
	public const int port = 27391;

	public HostedGame()
	{
		World.Ensure();
		// The pref must be written before LaunchServer so the server opens on this port.
		PlayerPrefs.SetString("set_host_port", port.ToString());
		MasterConnect.LaunchServer();
		// RunUntil steps real-time frames for up to 10 s by default; if no zone has loaded by
		// then, the fixture's construction fails.
		Assert.True(World.RunUntil(() => MasterGame.loadedZone != null), "no zone loaded");
	}

	public void Dispose()
	{
		MasterConnect.DisconnectFromServer();
		// Extra frames let the disconnect finish before the game is used again.
		World.Run(0.2f);
	}
}

public class GameTests : IClassFixture<HostedGame>
{
	[Fact]
	public void EverySelectableClassGetsAUnitWithItsUtilities()
	{
		int x = 0;
		foreach (KeyValuePair<string, UnitClass> c in MasterUnits.classes.Where(c => c.Value.IsSelectable() == 1).ToList()) {
			// Each unit is placed 40 units further along x at z -500, so the units stay apart.
			Unit unit = MasterUnits.CreateUnit(2, -1, c.Key, new Vector3(x += 40, 0, -500), 0f, 0).GetComponent<Unit>();
			World.Run(0.05f);
			// The expected labels follow the class's utility keys in sorted order. The unit's
			// non-null slots must give the same labels in the same order.
			List<string> want = c.Value.utilDict.OrderBy(u => u.Key).Select(u => MasterUtils.GetUtilLabel(u.Value)).ToList();
			List<string> got = unit.slotMan.slotScripts.Where(s => s != null).Select(s => MasterUtils.GetUtilLabel(s.utilID)).ToList();
			Assert.NotEmpty(got);
			Assert.Equal(want, got);
		}
		// Clears the units so the fixture's game is empty for the next test.
		MasterUnits.ClearUnits();
		World.Run(0.05f);
	}

	[Fact]
	public void SettingUpAZoneLoadsItAndTellsItsScriptTheMapLoaded()
	{
		World.Load<SubZone>("bando");
		Assert.Equal("bando", MasterGame.loadedZone.id);
		Assert.NotNull(MasterGame.zoneObject.GetComponent<zone_bando>());
		Assert.NotNull(MasterUnits.GetClass("bando_bomb"));
	}

	[Fact]
	public void APlayerJoinsATeamSpawnsFliesForwardAndSpectates()
	{
		World.Load<SubZone>("atrium");
		MasterPlayers.MakeTeamRequestAuto();
		// Spawning can take longer than the default, so the wait is raised to 15 s.
		Assert.True(World.RunUntil(() => MasterPlayers.GetMyPlayer().unitScript != null, 15f), "no unit spawned");
		Assert.True(MasterPlayers.GetMyTeamID() > 0);
		Unit unit = MasterPlayers.GetMyPlayer().unitScript;
		World.Run(0.5f);
		Vector3 start = unit.GetPosition();
		TextScreen.KeyHold("W", 1f);
		World.Run(1.5f);
		// Holding W for 1 s must move the unit more than 3 units from where it settled.
		Assert.True((unit.GetPosition() - start).magnitude > 3f, "the unit did not move");
		MasterConsole.DraftMessage("/spec");
		World.Run(0.5f);
		Assert.Equal(0, MasterPlayers.GetMyTeamID());
		// The /spec command puts the player on team 0 and removes the unit; Unity's bool
		// conversion is false for a destroyed object.
		Assert.False(unit);
	}

	[Fact]
	public void AClientJoinsChatsAndLeaves()
	{
		int before = MasterPlayers.GetPlayersReal().Count;
		// The client waits 9 s, presses Return, and types the chat line. In C#, \\n keeps a
		// literal backslash-n in the typed text, while the real newline ends the command. The
		// client then waits 2 s and quits.
		Process client = World.Client("wait 9\nkey Return\nwait 0.5\ntype hello host\\n\nwait 2\nquit\n", new List<string>());
		Assert.True(World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before + 1, 20f), "the client did not join");
		Assert.True(World.RunUntil(() => MasterConsole.messagesReceived.Values.Any(m => m.Contains("hello host")), 20f), "the chat did not arrive");
		// The player count returns to its earlier value only after the host drops the client that
		// quit.
		Assert.True(World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before, 20f), "the client was not removed");
		client.WaitForExit();
	}
}
