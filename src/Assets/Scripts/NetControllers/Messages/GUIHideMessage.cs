/*
 * A network message with no payload of its own: it only gives the memory pool a factory and its
 * sizes, ten at first and five per growth.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class GUIHideMessage : NetMessage
{
   public GUIHideMessage()
   {
   }
   public override object MemoryPoolNewItem()
   {
      return new GUIHideMessage();
   }
   public override int MemoryPoolInitial()
   {
      return 10;
   }
   public override int MemoryPoolIncrement()
   {
      return 5;
   }
}
