/*
 * Sends a lobby player's arena, colour and hat as three ints after the base data. Deserialise
 * reads them as 32-bit values in the order Serialise wrote them, so the two methods must change
 * together.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class LobbyPlayerMessage : NetMessage
{
   public int arena;
   public int colour;
   public int hat;

   public LobbyPlayerMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      base.Serialise(bw);

      bw.Write(this.arena);
      bw.Write(this.colour);
      bw.Write(this.hat);
   }
   public override void Deserialise(PackedBitReader br)
   {
      base.Deserialise(br);

      this.arena = br.ReadInt(32);
      this.colour = br.ReadInt(32);
      this.hat = br.ReadInt(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new LobbyPlayerMessage();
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
      // Arena starts at -1, while colour and hat start at 0, on every allocation from the pool.
      this.arena = -1;
      this.colour = 0;
      this.hat = 0;

      base.OnMemoryPoolAlloc();
   }
}
