/*
 * Running against one game hosted by the HostedGame fixture, these tests drive chat, slash
 * commands, the player list, admin permissions, bans, spectating and the time scale through the
 * host's static masters (MasterConsole, MasterPlayers, MasterSettings). They check the outcome on
 * the host and often on a client too. A client is a separate process started by World.Client with
 * a script of steps (wait, key, type, click, screen, quit); its printed output is gathered into a
 * list and read through World.Out. Host-side effects are awaited either with World.Run for a fixed
 * span or with World.RunUntil, which takes a condition and a limit. All tests share the hosted
 * game, so each bot gets its own ID (41 to 45), and most tests undo the teams, commands, scores,
 * frames and time scale they change before ending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Chat, the console's slash commands, the player list and the admin's player actions.</summary>
public class ConsoleTests : IClassFixture<HostedGame>
{
	/// <summary>
	/// Searches every message received so far, not only those since the test began, so the text
	/// looked for must be one that no earlier step produces.
	/// </summary>
	static bool Said(string inc_text) { return MasterConsole.messagesReceived.Values.Any(m => m.Contains(inc_text)); }

	/// <summary>
	/// Waits, with a limit of 20, until exactly one more real player exists than before. It then
	/// takes the last real player whose playerID is above 0 as the client that just joined.
	/// </summary>
	static SubPlayer Joined(int inc_before)
	{
		Assert.True(World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == inc_before + 1, 20f), "the client did not join");
		return MasterPlayers.GetPlayersReal().Last(p => p.playerID > 0);
	}

	/// <summary>
	/// The bot is placed at Vector3.one on the given team and named "Bot" plus its ID. Running the
	/// world for 0.1 lets the addition reach the player list before the caller checks it.
	/// </summary>
	static SubPlayer Bot(int inc_id, int inc_team)
	{
		SubPlayer bot = MasterPlayers.thisScript.AddPlayer(inc_id, "Bot" + inc_id, Vector3.one, inc_team);
		World.Run(0.1f);
		return bot;
	}

	[Fact]
	public void AChatLineReachesEveryoneAndATeamLineOnlyTheTeam()
	{
		MasterPlayers.ServerSetPlayerTeam(MasterPlayers.myID, 2);
		var output = new List<string>();
		// In this C# string "\\n" is a backslash and an n, not a line break, so it stays inside
		// the type step instead of ending that script line.
		Process client = World.Client("wait 9\nkey Return\nwait 0.5\ntype hi con\\n\nwait 6\nscreen\nquit\n", output);
		Assert.True(World.RunUntil(() => Said("hi con"), 20f), "the client's line did not arrive");
		MasterConsole.DraftMessage("hello all");
		// A leading apostrophe makes a team line. The host is on team 2, so it receives the line
		// as "[team]: team only", and the client, which is not put on team 2 here, must not see
		// it.
		MasterConsole.DraftMessage("'team only");
		World.Run(0.2f);
		Assert.True(Said("[team]: team only"), "the team line did not reach the team");
		// Waits until the client's output holds "--", which the test takes as the dump from its
		// screen step; the asserts below read that dump.
		Assert.True(World.RunUntil(() => World.Out(output).Contains("--"), 20f), "no screen from the client");
		Assert.Contains(": hello all", World.Out(output));
		Assert.DoesNotContain("team only", World.Out(output));
		client.WaitForExit(10000);
		// Puts the host back on team 0, because the other tests share the hosted game.
		MasterPlayers.ServerSetPlayerTeam(MasterPlayers.myID, 0);
	}

	[Fact]
	public void EachSlashCommandDoesWhatItIsRegisteredFor()
	{
		string last = null;
		// Sends the line, runs the world for 0.1, and returns the newest received message, which
		// is the entry at recIndex.
		Func<string, string> run = delegate (string inc_line) { MasterConsole.DraftMessage(inc_line); World.Run(0.1f); return last = MasterConsole.messagesReceived[MasterConsole.recIndex]; };
		Assert.Contains("commands,help,keys,spawn,debug,debugoff,connection,spec,introscape,", run("/commands"));
		// /help must print the same command list and add exactly one message: recIndex moves from
		// before to before + 1.
		int before = MasterConsole.recIndex;
		Assert.Contains("commands,help,keys", run("/help"));
		Assert.Equal(before + 1, MasterConsole.recIndex);
		// /keys toggles the keys frame: the first call opens it and the second closes it again.
		run("/keys");
		Assert.NotNull(MenuHelpKeys.menuFrameKeys);
		run("/keys");
		Assert.True(MenuHelpKeys.menuFrameKeys == null);
		// /spawn keeps its argument in MenuSpawn.spawnParam and opens a frame titled Spawn, which
		// is closed so later clicks are not blocked by it.
		run("/spawn holocan");
		Assert.Equal("holocan", MenuSpawn.spawnParam);
		Assert.Contains("Spawn", World.Screen());
		UIMenuFrame.CloseFrames();
		// /debugoff runs before /debug so that the test ends with logging enabled.
		Assert.Contains("Log file disabled", run("/debugoff"));
		Assert.False(UnityEngine.Debug.logger.logEnabled);
		Assert.Contains("Log file enabled", run("/debug"));
		Assert.True(UnityEngine.Debug.logger.logEnabled);
		Assert.Contains("port:" + HostedGame.port, run("/connection"));
		// The unknown command is reported as "nosuch", in lower case, and without its argument.
		Assert.Contains("could not find command: nosuch", run("/NoSuch thing"));
		MasterPlayers.ServerSetPlayerTeam(MasterPlayers.myID, 2);
		run("/spec");
		Assert.Equal(0, MasterPlayers.GetMyTeamID());
		run("/introscape");   // not while connected (IntroScape.Toggle)
		Assert.True(IntroScape.introScape == null);
	}

	[Fact]
	public void ACommandIsTheFirstWordAfterTheSlashInLowerCaseAndGetsTheWholeLine()
	{
		string got = null;
		// Registered under a lower-case key, so that the next line can show that matching ignores
		// case.
		MasterConsole.slashCommandsLocal["probe"] = delegate (string inc_line) { got = inc_line; };
		MasterConsole.DraftMessage("/PROBE one two");
		// The handler receives the whole line as typed, slash, original case and arguments
		// included.
		Assert.Equal("/PROBE one two", got);
		got = null;
		int before = MasterConsole.recIndex;
		MasterConsole.DraftMessage("/ probe");   // a space after the slash: a chat line, no command
		// A bare slash runs no command either; the check below looks only at messages added after
		// before and finds no "could not find" report.
		MasterConsole.DraftMessage("/");
		Assert.Null(got);
		Assert.DoesNotContain(MasterConsole.messagesReceived.Where(m => m.Key > before), m => m.Value.Contains("could not find"));
		// Removed so that the shared command table is as it was for other tests.
		MasterConsole.slashCommandsLocal.Remove("probe");
	}

	[Fact]
	public void ThePlayerListShowsEachPlayerUnderItsTeamWithItsScore()
	{
		SubPlayer bot = Bot(41, 2);
		bot.SetScore("point", 7);
		UIPlayerListItem row = UIPlayerList.players[41];
		// The bot's row sits directly under team 2's header row: its pos is the header's plus 1.
		Assert.Equal(UIPlayerList.teams[2].pos + 1, row.pos);
		Assert.Contains("Bot41 7", World.Screen());
		Assert.Contains(MasterPlayers.GetMyPlayer().GetName(), World.Screen());
		MasterPlayers.thisScript.RemovePlayer(41);
		World.Run(0.1f);
		// Removing the player also removes its row from the screen.
		Assert.DoesNotContain("Bot41 7", World.Screen());
		// a player who joins later is sent everyone's score
		SubPlayer me = MasterPlayers.GetMyPlayer();
		me.SetScore("point", 5);
		var output = new List<string>();
		Process client = World.Client("wait 10\nscreen\nquit\n", output);
		// The client script waits 10 before its screen step, so the limit of 30 covers joining,
		// the dump and quitting.
		Assert.True(World.RunUntil(() => client.HasExited, 30f), "the client did not finish");
		// The score is reset before the assert, so a failure does not leave 5 for the other tests.
		me.SetScore("point", 0);
		// The newlines on both sides make the host's name and score, 5, a whole line of the
		// client's screen.
		Assert.Contains("\n" + me.GetName() + " 5\n", World.Out(output));
	}

	[Fact]
	public void AnAdminGrantsAPermissionThatShowsItsMenuItemsOnTheClientAndKicksIt()
	{
		int before = MasterPlayers.GetPlayersReal().Count;
		var output = new List<string>();
		string host = MasterPlayers.GetMyPlayer().GetName();
		// The client waits for the join, clicks Close Menu twice to shut the frames shown on
		// joining, then clicks the host's name and prints its screen twice, 6 apart, so that the
		// permission's menu items are in the second dump.
		Process client = World.Client("wait 13\nclick Close Menu\nwait 0.3\nclick Close Menu\nwait 0.3\nclick " + host + "\nwait 0.5\nscreen\nwait 6\nscreen\nwait 10\nquit\n", output);
		SubPlayer joined = Joined(before);
		UIMenuFrame.CloseFrames();
		MenuPlayer.OpenPlayer(joined);
		World.Click("Promote Admin");
		World.Click("Promote");
		// Promote Admin followed by the Promote confirmation gives admin level 1, which includes
		// "ban" at level 1.
		Assert.Equal(1, joined.GetPermission("ban"));
		Assert.True(World.RunUntil(() => World.Out(output).Contains("--"), 20f), "no screen from the client");
		Assert.Contains("Your admin permission is set to level: 1", World.Out(output));
		// \r is stripped so that Kick and Ban match as whole lines even when the client prints
		// CRLF line ends.
		Assert.Contains("\nKick\n", World.Out(output).Replace("\r", ""));
		Assert.Contains("\nBan\n", World.Out(output).Replace("\r", ""));
		MenuPlayer.OpenPlayer(joined);
		World.Click("Kick");
		Assert.True(World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before, 10f), "the client was not kicked");
		Assert.True(World.RunUntil(() => World.Out(output).Contains("Disconnected from server"), 15f), "the client was not told");
		// The client is killed because its script would otherwise run out its remaining waits.
		client.Kill();
	}

	[Fact]
	public void ABannedAddressIsRefusedAndStaysBannedAfterARestartUntilUnbanned()
	{
		int before = MasterPlayers.GetPlayersReal().Count;
		var output = new List<string>();
		// The first client waits 30, so it is still running when it is banned and removed.
		Process first = World.Client("wait 30\nquit\n", output);
		SubPlayer joined = Joined(before);
		MasterPlayers.RequestBan(joined.playerID, "test");
		Assert.True(World.RunUntil(() => MasterPlayers.GetPlayersReal().Count == before, 10f), "the banned client stayed");
		Assert.True(MasterSettings.CheckBanIP("127.0.0.1") > 0);
		Process second = World.Client("wait 12\nquit\n", output);
		// The second client from the same loopback address is refused, and the host logs the
		// attempt.
		Assert.True(World.RunUntil(() => Said("Banned connect attempt: 127.0.0.1"), 20f), "the banned address was let in");
		Assert.Equal(before, MasterPlayers.GetPlayersReal().Count);
		// A restart: the settings are read again and the host, an admin, gets the ban list its Edit Ban List shows.
		PlayerPrefs.Save();
		MasterSettings.banlist = null;
		MasterPlayers.ban_dict = new Dictionary<string, object>();
		MasterSettings.LoadBanList();
		// Admin permission lets the host open the ban list, whose entries show as "ip:" plus the
		// address.
		MasterPlayers.GetMyPlayer().ServerSetPermission("admin", 1);
		Assert.True(MasterSettings.CheckBanIP("127.0.0.1") > 0);
		MenuHost.OpenBanList();
		World.Click("ip:127.0.0.1");
		World.Click("Unban");
		// After Unban, CheckBanIP gives 0, and the entry is gone from the screen.
		Assert.Equal(0, MasterSettings.CheckBanIP("127.0.0.1"));
		Assert.DoesNotContain(World.Screen(), t => t.Contains("ip:127.0.0.1"));
		UIMenuFrame.CloseFrames();
		first.Kill();
		second.Kill();
	}

	[Fact]
	public void SpectatingAPlayerFollowsItsUnit()
	{
		MasterGame.mapID = "atrium";
		MasterGame.ServerSetupZone();
		SubPlayer bot = Bot(42, 2);
		// The unit belongs to player 42, the bot, and is placed at (300, 0, 300) in the atrium
		// zone set up above.
		Unit unit = MasterUnits.CreateUnitPrimary(42, new Vector3(300, 0, 300)).GetComponent<Unit>();
		MasterPlayers.MakeTeamRequest(0);
		// Reset to 0 so that the spectate request below is not skipped as already sent.
		Viewer.spectatePlayerSent = 0;
		MasterPlayers.RequestSpectatePlayer(42);
		World.Run(0.2f);
		Assert.Equal(bot, MasterPlayers.GetMyPlayer().spectatingPlayer);
		// Following means the viewer ends within 1 unit of the unit's position.
		Assert.True((Viewer.viewerTrans.position - unit.transform.position).magnitude < 1f, "the view did not follow the unit");
		MasterUnits.ClearUnits();
		MasterPlayers.thisScript.RemovePlayer(42);
		World.Run(0.1f);
	}

	[Fact]
	public void OnlyAnAdminSetsTheTimeScaleForEveryone()
	{
		MasterPlayers.RequestTimeScale(2f);
		World.Run(0.1f);
		Assert.Equal(2f, Time.timeScale);
		Assert.True(Said("has set the time scale to 2"));
		Bot(43, 2);
		// Bot 43 has no admin permission, so its request for 3 is ignored and
		// MasterTime.timeScaleFloat stays at 2.
		MasterPlayers.ActionTimeScale(new Dictionary<string, object> { { "timescale", 3.0 } }, 43);
		Assert.Equal(2f, MasterTime.timeScaleFloat);
		MasterPlayers.RequestTimeScale(1f);
		MasterPlayers.thisScript.RemovePlayer(43);
		World.Run(0.1f);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void OnlyAnAdminGrantsPermissionsAndOnlyABanHolderBansAndAdminHoldsThemAll()
	{
		SubPlayer a = Bot(44, 2), b = Bot(45, 2);
		// Bot 44 holds no permissions, so it can neither grant bot 45 a permission nor ban it; b
		// is still a live object afterwards.
		MasterPlayers.ServerRequestPermission(44, 45, "players", 1);
		Assert.Equal(0, b.GetPermission("players"));
		MasterPlayers.ServerRequestBan(44, 45, "x");
		Assert.True(b);
		MasterPlayers.ServerRequestPermission(MasterPlayers.myID, 44, "ban", 1);
		Assert.Equal(1, a.GetPermission("ban"));
		// The "ban" permission alone does not give "players".
		Assert.Equal(0, a.GetPermission("players"));
		MasterPlayers.ServerRequestPermission(MasterPlayers.myID, 44, "admin", 2);
		// Admin at level 2 gives "players" at level 2 too, as admin holds every permission.
		Assert.Equal(2, a.GetPermission("players"));
		MasterPlayers.ServerRequestBan(44, 44, "self");
		// Even holding "ban", a player cannot ban itself: a is still a live object afterwards.
		Assert.True(a);
		MasterPlayers.thisScript.RemovePlayer(44);
		MasterPlayers.thisScript.RemovePlayer(45);
		World.Run(0.1f);
	}
}
