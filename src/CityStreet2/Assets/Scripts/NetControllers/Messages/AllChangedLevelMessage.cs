/*
 * A payload-free message that is marked kGlobal on each pool allocation. msgType is set after the
 * base call, so kGlobal is the value left when allocation finishes.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class AllChangedLevelMessage : NetMessage
{
   public AllChangedLevelMessage()
   {
   }
   public override object MemoryPoolNewItem()
   {
      return new AllChangedLevelMessage();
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
