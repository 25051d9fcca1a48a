using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A game hosted by this process through MasterConnect.LaunchServer, as the Host Server menu does.</summary>
public sealed class HostedGame : IDisposable
{
	public const int port = 27391;

	public HostedGame()
	{
		World.Ensure();
		PlayerPrefs.SetString("set_host_port", port.ToString());
		MasterConnect.LaunchServer();
		Assert.True(World.RunUntil(() => MasterGame.loadedZone != null), "no zone loaded");
	}

	public void Dispose()
	{
		MasterConnect.DisconnectFromServer();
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
			Unit unit = MasterUnits.CreateUnit(2, -1, c.Key, new Vector3(x += 40, 0, -500), 0f, 0).GetComponent<Unit>();
			World.Run(0.05f);
			List<string> want = c.Value.utilDict.OrderBy(u => u.Key).Select(u => MasterUtils.GetUtilLabel(u.Value)).ToList();
			List<string> got = unit.slotMan.slotScripts.Where(s => s != null).Select(s => MasterUtils.GetUtilLabel(s.utilID)).ToList();
			Assert.NotEmpty(got);
			Assert.Equal(want, got);
		}
		MasterUnits.ClearUnits();
		World.Run(0.05f);
	}
}
