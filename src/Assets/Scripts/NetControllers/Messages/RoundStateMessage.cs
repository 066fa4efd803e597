/*
 * Sends host and client scores as two 32-bit ints, with no base-class data in the stream.
 * Deserialise must read hostScore before clientScore, exactly as Serialise writes them.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class RoundStateMessage : NetMessage
{
   public int hostScore;
   public int clientScore;

   public RoundStateMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      bw.Write(this.hostScore, 32);
      bw.Write(this.clientScore, 32);
   }
   public override void Deserialise(PackedBitReader br)
   {
      this.hostScore = br.ReadInt(32);
      this.clientScore = br.ReadInt(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new RoundStateMessage();
   }
   public override int MemoryPoolInitial()
   {
      return 1;
   }
   public override int MemoryPoolIncrement()
   {
      return 1;
   }
   public override void OnMemoryPoolAlloc()
   {
      // Both scores reset to 0 whenever the pool hands out this instance.
      this.hostScore = 0;
      this.clientScore = 0;

      base.OnMemoryPoolAlloc();
   }
}
