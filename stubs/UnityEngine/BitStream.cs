// Stand-in for the engine's BitStream (UnityEngine): the values an observed script's OnSerializeNetworkView writes or reads.
using System.IO;

namespace UnityEngine
{
	public class BitStream
	{
		internal readonly MemoryStream data;
		readonly BinaryWriter w;
		readonly BinaryReader r;
		internal BitStream(byte[] incoming)
		{
			data = incoming == null ? new MemoryStream() : new MemoryStream(incoming);
			if (incoming == null) w = new BinaryWriter(data); else r = new BinaryReader(data);
		}
		public bool isWriting => w != null;
		public void Serialize(ref int v) { if (w != null) w.Write(v); else v = r.ReadInt32(); }
		public void Serialize(ref float v) { if (w != null) w.Write(v); else v = r.ReadSingle(); }
	}
}
