/*
 * Sends one player's index, score, wins and trophies after the base data, and reads them back as
 * four 32-bit ints in the same order. The pool starts with 100 instances and grows by 20.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class LobbyPlayerScore : NetMessage
{
   public int index;
   public int score;
   public int wins;
   public int trophies;

   public LobbyPlayerScore()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      base.Serialise(bw);

      bw.Write(this.index);
      bw.Write(this.score);
      bw.Write(this.wins);
      bw.Write(this.trophies);
   }
   public override void Deserialise(PackedBitReader br)
   {
      base.Deserialise(br);

      this.index = br.ReadInt(32);
      this.score = br.ReadInt(32);
      this.wins = br.ReadInt(32);
      this.trophies = br.ReadInt(32);
   }
   public override object MemoryPoolNewItem()
   {
      return new LobbyPlayerScore();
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
      // Every field is zeroed so that a pooled instance reused for another index does not report
      // the previous player's totals.
      this.index = 0;
      this.score = 0;
      this.wins = 0;
      this.trophies = 0;

      base.OnMemoryPoolAlloc();
   }
}
