/*
 * Sends one synced object's id, then a variable list of typed values, each tagged with its type
 * index so Deserialise can rebuild matching handlers.
 */
namespace Rugs.XNet.Utility
{
	public class NetSyncObjectMessage : NetMessage
	{
        public ushort syncObjId;
        public FieldDataBinding[] fields;

        public NetSyncObjectMessage()
        {
        }

		public void Init(uint maxObjects)
		{
			fields = new FieldDataBinding[maxObjects];
			for (int i = 0; i < fields.Length; ++i)
			{
				fields[i] = new FieldDataBinding();
			}
		}

		public override void Serialise(PackedBitWriter bw)
		{
			bw.Write(syncObjId, 16);
			// The count is cast to one byte, so at most 255 fields round-trip intact.
			bw.Write((byte)fields.Length, 8);
			for (int i = 0; i < fields.Length; ++i)
			{
				fields[i].Serialise(bw);
			}
			
			base.Serialise(bw);
		}
		
		public override void Deserialise(PackedBitReader br)
		{
			syncObjId = br.ReadUShort(16);
			uint numVars = br.ReadByte(8);
			fields = new FieldDataBinding[numVars];
			for (int i = 0; i < fields.Length; ++i)
			{
				fields[i] = new FieldDataBinding();
				fields[i].Deserialise(br);
			}
			
			base.Deserialise(br);
		}
	}
}
