/*
 * Sends the match state as a single 32-bit value. Serialise and Deserialise handle only this field
 * and call no base method. The pool starts with one instance and grows by one.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class MatchStateMessage : NetMessage
{
   public enum MatchState
   {
      kNone,
      kPodiumHostWin,
      kPodiumClientWin
   }

   public MatchState matchState;

   public MatchStateMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      bw.Write((int)matchState, 32);
   }
   public override void Deserialise(PackedBitReader br)
   {
      // A number outside the named values still casts to MatchState without error and yields an
      // unnamed enum value.
      matchState = (MatchState)br.ReadInt(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new MatchStateMessage();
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
      matchState = MatchState.kNone;

      base.OnMemoryPoolAlloc();
   }
}
