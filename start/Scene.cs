using System;
using UnityEngine;

/// <summary>
/// The host program's part: the root objects that the game's main scene holds, each with the scripts the
/// code looks up on it, in the order the scene would wake them.
/// </summary>
public static class Scene
{
	public static void Build(string inc_master_url)
	{
		// Without a master address the game runs offline: its master calls go to a port nothing listens on.
		MasterLogin.masterURL = string.IsNullOrEmpty(inc_master_url) ? "http://127.0.0.1:9/" : inc_master_url;
		Root("MasterTime", typeof(MasterTime));
		MasterGame game = Root("MasterGame", typeof(NetworkView), typeof(MasterGame)).GetComponent<MasterGame>();
		game.introOceanFab = Resources.Load<GameObject>("1prefabs/intro/introOcean");
		game.introScapeFab = Resources.Load<GameObject>("1prefabs/intro/introScape");
		Root("MasterUI", typeof(MasterUI));
		Root("MasterCamera", typeof(MasterCamera));
		Root("Viewer", typeof(Viewer));
		Root("MasterSettings", typeof(MasterSettings));
		Root("MasterLogin", typeof(MasterLogin));
		Root("MasterConsole", typeof(NetworkView), typeof(MasterConsole));
		Root("MasterConnect", typeof(NetworkView), typeof(MasterConnect));
		Root("MasterPlayers", typeof(NetworkView), typeof(MasterPlayers));
		Root("MasterUnits", typeof(NetworkView), typeof(MasterUnits));
		Root("MasterUtils", typeof(NetworkView), typeof(MasterUtils));
		Root("MasterAudio", typeof(MasterAudio));
		Root("Data", typeof(DataUnits), typeof(DataUtils), typeof(DataZones));
		Root("AstarPath", typeof(AstarPath));
		// The HUD under the UI root: the player list (top right), the join-a-team button, the player unit's hull and energy,
		// its utility slots.
		Hud("UIPlayerList", typeof(UIPlayerList)).transform.localPosition = new Vector3((MasterUI.GetUIWidth() - 300f) * 0.1f, MasterUI.GetUIHeight() * 0.1f - 6f, 0f);
		Hud("UIJoinHelper", typeof(MeshRenderer), typeof(UITooltipHover), typeof(UIJoinHelper));
		Hud("UIHullText", typeof(TextMesh), typeof(MeshRenderer), typeof(UITooltipHover), typeof(UIHullText));
		Hud("UIEnerText", typeof(TextMesh), typeof(MeshRenderer), typeof(UITooltipHover), typeof(UIEnerText));
		Hud("UIUtilSlotManager", typeof(UIUtilSlotManager));
		Hud("UILatencyText", typeof(TextMesh), typeof(MeshRenderer), typeof(UITooltipHover), typeof(UILatencyText));
		// The minimap: its camera under the viewer looks down on the "map" layer; its coordinates and north mark in the HUD.
		GameObject mapCam = Root("UIMinimapCamera", typeof(Camera), typeof(UIMinimapCamera));
		mapCam.transform.parent = Viewer.viewerTrans;
		mapCam.transform.localPosition = new Vector3(0f, 100f, 0f);
		mapCam.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		mapCam.GetComponent<Camera>().orthographic = true;
		mapCam.GetComponent<Camera>().cullingMask = MasterGame.GetLayerMask("map");
		Transform map = Hud("UIMinimap").transform;
		Hud("UIMinimapLatLong", typeof(TextMesh), typeof(MeshRenderer), typeof(UITooltipHover), typeof(UIMinimapLatLong)).transform.parent = map;
		GameObject north = Hud("UIMinimapNorth", typeof(TextMesh), typeof(MeshRenderer), typeof(UIMinimapNorth));
		north.transform.parent = map;
		north.GetComponent<TextMesh>().text = "N";
	}

	static GameObject Hud(string inc_name, params Type[] inc_scripts)
	{
		GameObject ob = Root(inc_name, inc_scripts);
		ob.layer = MasterGame.GetLayer("ui");
		ob.transform.parent = MasterUI.uiTrans;
		ob.transform.localRotation = Quaternion.identity;
		return ob;
	}

	static GameObject Root(string inc_name, params Type[] inc_scripts)
	{
		GameObject ob = new GameObject(inc_name);
		foreach (Type t in inc_scripts) ob.AddComponent(t);
		return ob;
	}
}
