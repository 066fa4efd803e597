/*
 * Sends a player index and that player's ballsPotted count as unsigned ints after the base data,
 * and reads them back as 32 bits each in the same order. The pool holds 100 instances at first and
 * grows by 20.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class VsModeMessage : NetMessage
{
   public uint playerIndex;
   public uint ballsPotted;

   public VsModeMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      base.Serialise(bw);

      bw.Write(this.playerIndex);
      bw.Write(this.ballsPotted);
   }
   public override void Deserialise(PackedBitReader br)
   {
      base.Deserialise(br);

      this.playerIndex = br.ReadUInt(32);
      this.ballsPotted = br.ReadUInt(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new VsModeMessage();
   }
   public override int MemoryPoolInitial()
   {
      return 100;
   }
   public override int MemoryPoolIncrement()
   {
      return 20;
   }
   public override void OnMemoryPoolAlloc()
   {
      // Both values reset to 0 on each reuse, so nothing from a previous send remains.
      this.playerIndex = 0;
      this.ballsPotted = 0;

      base.OnMemoryPoolAlloc();
   }
}
