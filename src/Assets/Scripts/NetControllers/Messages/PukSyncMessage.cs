/*
 * Syncs a position and a velocity in the X–Z plane as four 32-bit floats, written and read in the
 * order posX, posZ, velX, velZ. No base-class data is written or read.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class PukSyncMessage : NetMessage
{
   public float posX;
   public float posZ;
   public float velX;
   public float velZ;

   public PukSyncMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      bw.Write(this.posX, 32);
      bw.Write(this.posZ, 32);
      bw.Write(this.velX, 32);
      bw.Write(this.velZ, 32);
   }
   public override void Deserialise(PackedBitReader br)
   {
      this.posX = br.ReadFloat(32);
      this.posZ = br.ReadFloat(32);
      this.velX = br.ReadFloat(32);
      this.velZ = br.ReadFloat(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new PukSyncMessage();
   }
   public override int MemoryPoolInitial()
   {
      return 10;
   }
   public override int MemoryPoolIncrement()
   {
      return 2;
   }
   public override void OnMemoryPoolAlloc()
   {
      // Zeroing on allocation stops a reused instance from sending a previous position or
      // velocity.
      this.posX = 0;
      this.posZ = 0;
      this.velX = 0;
      this.velZ = 0;

      base.OnMemoryPoolAlloc();
   }
}
