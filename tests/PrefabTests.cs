/*
 * Checks that each of ten zone ids resolves through DataZones.GetSubZone to a zone with the same
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PrefabTests
{
	public PrefabTests() { World.Ensure(); }

	[Fact]
	public void TheTenZonesLoadByTheirIds()
	{
		string[] ids = { "asteroidea", "atrium", "bando", "airship", "dueling_ring", "eden", "floral_harbor", "gnat", "hyper_threaders", "oragami" };
		foreach (string id in ids) Assert.Equal(id, DataZones.GetSubZone(id).id);
	}
}
