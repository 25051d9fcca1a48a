// Stand-in for the engine's legacy networking value types (UnityEngine): NetworkViewID, NetworkPlayer, NetworkMessageInfo, HostData, RPCMode, RPC, enums.
using System;

namespace UnityEngine
{
	// Allocated ids are player*100000+n (the owner is id/100000); scene views use negative keys (see NetworkView.Key).
	public struct NetworkViewID : IEquatable<NetworkViewID>
	{
		internal int id;
		internal NetworkViewID(int i) { id = i; }
		public bool Equals(NetworkViewID o) => id == o.id;
		public override bool Equals(object o) => o is NetworkViewID v && v.id == id;
		public override int GetHashCode() => id;
		public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.id == b.id;
		public static bool operator !=(NetworkViewID a, NetworkViewID b) => a.id != b.id;
		public override string ToString() => id < 0 ? "SceneID: " + (-id) + " Level Prefix: 0" : "AllocatedID: " + id;
	}

	// The server is player 0, clients 1, 2, ...
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		internal int index;
		internal NetworkPlayer(int i) { index = i; }
		public string ipAddress => Network.Address(index).ip;
		public int port => Network.Address(index).port;
		public bool Equals(NetworkPlayer o) => index == o.index;
		public override bool Equals(object o) => o is NetworkPlayer p && p.index == index;
		public override int GetHashCode() => index;
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.index == b.index;
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.index != b.index;
		public override string ToString() => index.ToString();
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender { get; internal set; }
		public double timestamp { get; internal set; }
	}

	public class HostData
	{
		public string[] ip;
		public int port;
		public string guid;
		public bool useNat;
	}

	public enum RPCMode { Server = 0, Others = 1, All = 2 }
	public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2, NATTargetNotConnected = 69 }
	public enum NetworkDisconnection { Disconnected = 19, LostConnection = 20 }
	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }
}

// The code has `using UnityEngine.Networking;` (Utility.cs) and uses nothing in it; a namespace shows to other assemblies only through a public type.
namespace UnityEngine.Networking
{
	public static class NamespaceMarker { }
}
