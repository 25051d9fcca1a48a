// Stand-in for Steamworks.NET (namespace Steamworks) and its SteamManager: Steam is never initialised here, so the
// called members only answer "no Steam" (invalid ticket, nil id, empty name) and MasterLogin keeps to its own login.
namespace Steamworks
{
	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);
		public uint m_HAuthTicket;
		public HAuthTicket(uint value) { m_HAuthTicket = value; }
	}

	public struct CSteamID
	{
		public static readonly CSteamID Nil = new CSteamID(0);
		public static readonly CSteamID NonSteamGS = new CSteamID(0x0184000000000000UL); // individual-less game server id
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public static class SteamUser
	{
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return HAuthTicket.Invalid;
		}
		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
		public static void AdvertiseGame(CSteamID steamIDGameServer, uint unIPServer, ushort usPortServer) { }
		public static CSteamID GetSteamID() { return CSteamID.Nil; }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return string.Empty; }
		public static bool SetRichPresence(string pchKey, string pchValue) { return false; }
		public static void ClearRichPresence() { }
		public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
	}
}

public class SteamManager : UnityEngine.MonoBehaviour
{
	public static bool Initialized { get { return false; } }
}
