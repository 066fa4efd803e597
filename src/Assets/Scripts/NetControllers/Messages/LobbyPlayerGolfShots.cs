/*
 * Reports one player's shot count for one hole. Serialise writes hole, player index and shots
 * after the base data, and Deserialise reads them back as 32-bit ints in that same order.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class LobbyPlayerGolfShots : NetMessage
{
   public int hole;
   public int playerIndex;
   public int shotsTaken;

   public LobbyPlayerGolfShots()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      base.Serialise(bw);

      bw.Write(this.hole);
      bw.Write(this.playerIndex);
      bw.Write(this.shotsTaken);
   }
   public override void Deserialise(PackedBitReader br)
   {
      base.Deserialise(br);

      this.hole = br.ReadInt(32);
      this.playerIndex = br.ReadInt(32);
      this.shotsTaken = br.ReadInt(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new LobbyPlayerGolfShots();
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
      // Zeroes every field so that a pooled instance reused for another player starts with no
      // stale counts.
      this.hole = 0;
      this.playerIndex = 0;
      this.shotsTaken = 0;

      base.OnMemoryPoolAlloc();
   }
}
