/*
 * A payload-free message, told apart by its type alone. Each pool allocation runs the base reset
 * first and then marks it kGlobal. The pool starts at 15 instances and grows by 5.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class ChangeLevelDoneMessage : NetMessage
{
   public ChangeLevelDoneMessage()
   {
   }
   public override object MemoryPoolNewItem()
   {
      return new ChangeLevelDoneMessage();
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
