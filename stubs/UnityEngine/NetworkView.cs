// Stand-in for the engine's NetworkView (UnityEngine): a view id, RPCs by method name, state sync of the observed script, scope.
using System.Collections.Generic;

namespace UnityEngine
{
	public class NetworkView : Behaviour
	{
		NetworkViewID id;
		public Component observed;   // script whose OnSerializeNetworkView is synced; unset: every script on the object that has one
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		internal HashSet<int> outOfScope;   // players this view's state is not sent to

		public NetworkViewID viewID { get => id; set => id = value; }

		// Views with no id (those the start puts in the scene, zone objects) get a scene key from their path, the same in every process.
		internal int Key
		{
			get
			{
				if (id.id != 0) return id.id;
				int n = 0;
				foreach (Component c in gameObject.components) { if (c == this) break; if (c is NetworkView) n++; }
				string p = "#" + n;
				for (Transform t = transform; t != null; t = t.parent) p = t.gameObject.name + "/" + p;
				uint h = 2166136261;
				foreach (char c in p) h = (h ^ c) * 16777619;
				return -1 - (int)(h % 1000000000);
			}
		}

		public void RPC(string name, RPCMode mode, params object[] args) => Network.SendRpc(this, name, mode == RPCMode.Server ? 0 : -1, mode == RPCMode.All, args);
		public void RPC(string name, NetworkPlayer target, params object[] args) => Network.SendRpc(this, name, target.index, false, args);

		public bool SetScope(NetworkPlayer player, bool relevancy)
		{
			if (outOfScope == null) outOfScope = new HashSet<int>();
			return relevancy ? outOfScope.Remove(player.index) : outOfScope.Add(player.index);
		}

		public static NetworkView Find(NetworkViewID viewID) => viewID.id == 0 ? null : Network.FindView(viewID.id);
	}
}
