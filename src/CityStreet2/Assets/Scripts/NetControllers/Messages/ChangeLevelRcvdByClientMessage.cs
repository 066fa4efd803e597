/*
 * Adds no fields to the stream. Each pool allocation runs the base reset and then sets msgType to
 * kGlobal, with 15 pooled instances at first and 5 added per growth.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class ChangeLevelRcvdByClientMessage : NetMessage
{
   public ChangeLevelRcvdByClientMessage()
   {
   }
   public override object MemoryPoolNewItem()
   {
      return new ChangeLevelRcvdByClientMessage();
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

      msgType = NetMessageType.kGlobal;
   }
}
