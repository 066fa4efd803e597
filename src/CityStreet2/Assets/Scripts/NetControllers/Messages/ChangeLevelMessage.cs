/*
 * Carries a level name as one string after the base data. It is marked kGlobal on every pool
 * allocation, after the base reset has run.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class ChangeLevelMessage : NetMessage
{
   public string name;

   public ChangeLevelMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      base.Serialise(bw);

      bw.Write(name);
   }
   public override void Deserialise(PackedBitReader br)
   {
      base.Deserialise(br);

      name = br.ReadString();
   }
   public override object MemoryPoolNewItem()
   {
      return new ChangeLevelMessage();
   }
   public override int MemoryPoolInitial()
   {
      return 15;
   }
   public override int MemoryPoolIncrement()
   {
      return 5;
   }
   public override void OnMemoryPoolAlloc()
   {
      base.OnMemoryPoolAlloc();

      // Setting the name to empty stops a reused instance from sending the previous level name.
      name = string.Empty;

      msgType = NetMessageType.kGlobal;
   }
}
