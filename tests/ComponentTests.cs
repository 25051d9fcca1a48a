/*
 * Builds scenery, effect and utility objects in a game hosted through the shared HostedGame
 * fixture, then checks that their components behave as the game expects: generated meshes, a
 * raycast positioner, the intro ocean, menu tweens and spinners, followers, energy-drawing
 * utilities, the chat sound and hull pieces. Each test moves the game on with World.Load or
 * World.Run and reads the results straight off the components. Where a test opens menus, makes
 * units or creates objects, it closes, clears or destroys them at the end, so the next test starts
 * from a usable game.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The components the scenery and effects are made of, on the objects the game puts them on.</summary>
public class ComponentTests : IClassFixture<HostedGame>
{
	[Fact]
	public void ZoneGeneratorsBuildTheMeshesTheirParametersGive()
	{
		World.Load<SubZone>("bando");
		MeshGenTorus[] tori = GameObject.Find("areas").GetComponentsInChildren<MeshGenTorus>(true);
		Assert.NotEmpty(tori);
		foreach (MeshGenTorus t in tori) {
			// Each band face is expected to carry its own 6 vertices (two triangles sharing none),
			// so for example 4 bands of 8 faces give 192 vertices and 192 triangle indices.
			Assert.Equal(t.bands * t.bandFaces * 6, t.thisMeshFilt.sharedMesh.vertexCount);
			Assert.Equal(t.bands * t.bandFaces * 6, t.thisMeshFilt.sharedMesh.triangles.Length);
		}
		World.Load<SubZone>("atrium");
		MeshGenPlaneHex hex = GameObject.Find("terrain_plane").GetComponent<MeshGenPlaneHex>();
		Mesh mesh = hex.GetComponent<MeshFilter>().sharedMesh;
		// A 10 by 10 grid at 6 unshared vertices per cell gives 600, and the triangle list is
		// expected to be exactly the indices 0 to 599 in order.
		Assert.Equal(10 * 10 * 6, mesh.vertexCount);
		Assert.Equal(Enumerable.Range(0, 600), mesh.triangles);
		// 5 by 20 is the same 100 cells as 10 by 10; the rows are just laid out with a different
		// width.
		hex.widthSegments = 5;   // as many cells, in rows of another width: each triangle still spans one row
		hex.lengthSegments = 20;
		// With no random offset, each triangle's vertices stay inside one row of the grid.
		hex.randomRadius = 0;
		hex.UpdateMesh();
		Vector3[] v = hex.GetComponent<MeshFilter>().sharedMesh.vertices;
		for (int i = 0; i < v.Length; i += 3) {
			float[] z = { v[i].z, v[i + 1].z, v[i + 2].z };
			// One row is length / 20 deep, so with a length of 100 each triangle may span at most
			// 5 units in z, plus 0.01 for float error.
			Assert.InRange(z.Max() - z.Min(), 0f, hex.length / 20f + 0.01f);
		}
	}

	[Fact]
	public void ARaycastPositionerWithNoSetDistanceMovesItsObjectToTheWallAhead()
	{
		GameObject wall = new GameObject("test wall");
		wall.layer = LayerMask.NameToLayer("wall");
		wall.transform.position = new Vector3(900, 0, -280);
		wall.AddComponent<BoxCollider>();
		wall.AddComponent<Wall>();
		TransRaycastPos pos = new GameObject("raycaster").AddComponent<TransRaycastPos>();
		pos.layerName = "wall";
		pos.transform.position = new Vector3(900, 0, -300);
		World.Run(0.1f);
		// The wall's centre is at z -280, and a unit-sized box collider's near face is half a unit
		// closer, at -280.5, which is where the positioner is expected to stop.
		Assert.Equal(new Vector3(900, 0, -280.5f), pos.transform.position);
		Object.Destroy(wall);
		Object.Destroy(pos.gameObject);
	}

	[Fact]
	public void TheIntroOceanMovesItsWavesAndTintsItsWater()
	{
		IntroOcean.Begin();
		World.Run(0.3f);
		MeshGenPlaneWaves waves = IntroOcean.instance.waver;
		Vector3[] before = waves.thisMesh.vertices;
		Color tint = IntroOcean.instance.waterMat.color;
		// 216 vertices is a 6 by 6 grid with 6 unshared vertices per cell.
		Assert.Equal(6 * 6 * 6, before.Length);
		World.Run(1.5f);
		// The largest distance any vertex moved over the 1.5 seconds must be more than 0.1.
		Assert.True(waves.thisMesh.vertices.Zip(before, (a, b) => (a - b).magnitude).Max() > 0.1f, "the water did not move");
		Assert.Contains(waves.waves, w => w != null);
		Assert.NotEqual(tint, IntroOcean.instance.waterMat.color);
		// These steps put the camera back in the state the intro leaves it, so later tests see the
		// usual view.
		IntroOcean.End();   // and the camera back as MasterGame.EndIntro leaves it
		MasterCamera.rotationMode = 0;
		MasterCamera.rotationY = 0f;
		MasterCamera.DisableThirdPerson();
		MasterCamera.SetZoom(MasterCamera.defaultZoom);
		World.Run(0.1f);
	}

	[Fact]
	public void TheTitleLettersEachTweenTheirOwnColour()
	{
		MenuMain.Open();
		World.Run(0.2f);
		MaterialColorTween[] letters = GameObject.Find("MenuMain_title").GetComponentsInChildren<MaterialColorTween>();
		Color first = letters[0].theMaterial.color;
		Assert.NotSame(letters[0].theMaterial, letters[1].theMaterial);
		Assert.Same(letters[0].GetComponent<MeshRenderer>().material, letters[0].theMaterial);
		World.Run(3.5f);
		Assert.NotEqual(first, letters[0].theMaterial.color);
		Assert.NotEqual(letters[0].theMaterial.color, letters[1].theMaterial.color);
		UIMenuFrame.CloseFrames();
	}

	[Fact]
	public void AClassModelSpinsInTheClassMenu()
	{
		MenuClass.OpenClass(MasterUnits.GetClass("battlefish"));
		World.Run(0.2f);
		TransSpinner spinner = MenuClass.menuFrameClassTop.gameObject.GetComponentInChildren<TransSpinner>();
		float y = spinner.transform.localEulerAngles.y;
		World.Run(1f);
		// Mathf.DeltaAngle keeps a turn across 360 degrees from counting as a near-full circle; a
		// range of 28 to 32 degrees over one second means roughly 30 degrees per second.
		Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(y, spinner.transform.localEulerAngles.y)), 28f, 32f);
		UIMenuFrame.CloseFrames();
	}

	[Fact]
	public void FollowersKeepToWhatTheyFollow()
	{
		Unit parent = MasterUnits.CreateUnit(2, -1, "osco_parent", new Vector3(0, 0, -300), 0f, 0).GetComponent<Unit>();
		World.Run(0.3f);
		TransFollower pilot = parent.children.Values.Select(g => g.GetComponent<TransFollower>()).Single(f => f != null);
		parent.transform.rotation = Quaternion.Euler(0, 90, 0);
		World.Run(0.1f);
		// The pilot is expected to take on the parent's 90 degree yaw, checked to one decimal
		// place.
		Assert.Equal(90f, pilot.transform.eulerAngles.y, 1);
		Transform cell = MasterUtils.CreateUtil("patch_cell_aff", 2, -1, parent.GetID(), parent.transform.position, 0f);
		World.Run(0.1f);
		parent.transform.position += new Vector3(5, 0, 0);
		World.Run(0.1f);
		Assert.NotNull(cell.GetComponent<TransformFollower>());
		// The cell is expected to sit exactly on the parent's new position after the 5 unit move.
		Assert.Equal(parent.transform.position, cell.position);
		MasterUnits.ClearUnits();
		World.Run(0.1f);
	}

	[Fact]
	public void BoosterAndCloakDrawTheirEnergyFromTheirUnit()
	{
		Unit unit = MasterUnits.CreateUnit(2, -1, "battlefish", new Vector3(30, 0, -300), 0f, 0).GetComponent<Unit>();
		World.Run(0.3f);
		UnitEnergy energy = unit.GetComponent<UnitEnergy>();
		float e = energy.GetEnergy();
		MasterUtils.CreateUtil("booster", 2, -1, unit.GetID(), unit.transform.position, 0f);
		World.Run(0.02f);
		// After one 0.02 second step, the booster is expected to have taken between 23 and 26
		// energy.
		Assert.InRange(energy.GetEnergy(), e - 26f, e - 23f);
		MasterUtils.CreateUtil("cloak", 2, -1, unit.GetID(), unit.transform.position, 0f);
		World.Run(0.02f);
		// Adding the cloak brings the total drop to between 37 and 41, so the cloak alone costs
		// roughly 14 to 16.
		Assert.InRange(energy.GetEnergy(), e - 41f, e - 37f);
		MasterUnits.ClearUnits();
		World.Run(0.1f);
	}

	[Fact]
	public void AChatMessagePlaysTheChatSound()
	{
		MasterConsole.DraftMessage("hello");
		World.Run(0.2f);
		// Single also checks that exactly one source under the listener is playing the chat clip.
		AudioSource sound = Viewer.listenerTrans.GetComponentsInChildren<AudioSource>().Single(a => a.clip == MasterConsole.audioClips["c"]);
		Assert.True(sound.isPlaying);
		World.Run(0.4f);
		// An engine object tests as false once destroyed, so the source is expected to be gone
		// after the clip's time.
		Assert.False(sound);
	}

	[Fact]
	public void AHitUnitShowsItsHullAsRadialPieces()
	{
		Vector3 seen = Viewer.viewerTrans.position;   // the stat bar shows on screen only
		Unit unit = MasterUnits.CreateUnit(MasterPlayers.myTeam, -1, "battlefish", new Vector3(seen.x, 0, seen.z), 0f, 0).GetComponent<Unit>();
		World.Run(0.3f);
		Transform mine = MasterUtils.CreateUtil("mine", 3, -1, -1, new Vector3(0, 0, -400), 0f);
		World.Run(0.1f);
		unit.GetComponent<UnitHull>().ApplyDamage(30f, mine.gameObject);
		World.Run(0.2f);
		RadialPiece[] pieces = unit.GetComponentsInChildren<RadialPiece>();
		Assert.NotEmpty(pieces);
		Mesh mesh = pieces[0].GetComponent<MeshFilter>().sharedMesh;
		// 24 vertices with 24 indices means 8 triangles with no shared vertices.
		Assert.Equal(24, mesh.vertexCount);
		Assert.Equal(24, mesh.triangles.Length);
		MasterUnits.ClearUnits();
		World.Run(0.1f);
	}
}
