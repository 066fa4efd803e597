/*
 * Sends an overlay kind with optional score and win arrays. Serialise writes the base data, then
 * the overlay in 32 bits, then scores and wins, each as a 32-bit count followed by its items.
 * Deserialise must read everything back in exactly that order. Each allocation from the pool
 * clears both arrays, so a reused instance carries none over from an earlier use.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class GUIShowMessage : NetMessage
{
   public enum OverlayType
   {
      kResults,
      kRandomResults
   }

   public OverlayType overlayType;
   public int[] wins;
   public int[] scores;

   public GUIShowMessage()
   {
   }
   public override void Serialise(PackedBitWriter bw)
   {
      base.Serialise(bw);

      bw.Write((int)this.overlayType, 32);

      // A null array goes out as count 0, and the reader then leaves the field null rather than
      // making an empty array.
      bw.Write(this.scores == null ? 0 : this.scores.Length, 32);
      if (this.scores != null)
      {
         for (int i = 0; i < this.scores.Length; i++)
         {
            bw.Write(this.scores[i], 32);
         }
      }

      bw.Write(this.wins == null ? 0 : this.wins.Length, 32);

      if (this.wins != null)
      {
         for (int i = 0; i < this.wins.Length; i++)
         {
            bw.Write(this.wins[i], 32);
         }
      }
   }
   public override void Deserialise(PackedBitReader br)
   {
      base.Deserialise(br);

      this.overlayType = (OverlayType)br.ReadInt(32);

      int maxCount = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();

      int scoreCount = br.ReadInt(32);

      // A count above the player limit ends reading here, so the wins count is never read. For
      // example, with a limit of 4, a score count of 5 leaves both arrays as they were.
      if (scoreCount > maxCount)
      {
         return;
      }

      if (scoreCount > 0)
      {
         this.scores = new int[scoreCount];
         for (int i = 0; i < scoreCount; i++)
         {
            this.scores[i] = br.ReadInt(32);
         }
      }

      int winsCount = br.ReadInt(32);

      if (winsCount > maxCount)
      {
         return;
      }

      if (winsCount > 0)
      {
         this.wins = new int[winsCount];
         for (int i = 0; i < winsCount; i++)
         {
            this.wins[i] = br.ReadInt(32);
         }
      }
   }
   public override object MemoryPoolNewItem()
   {
      return new GUIShowMessage();
   }
   public override int MemoryPoolInitial()
   {
      return 10;
   }
   public override int MemoryPoolIncrement()
   {
      return 5;
   }
   public override void OnMemoryPoolAlloc()
   {
      overlayType = OverlayType.kResults;
      wins = null;
      scores = null;
      base.OnMemoryPoolAlloc();
   }
}
