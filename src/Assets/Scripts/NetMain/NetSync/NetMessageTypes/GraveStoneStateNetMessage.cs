/*
 * Sends a grave state byte and a 16-bit player value as a pooled network message, appended after
 * the base fields. The reader must take 8 bits and then 16 bits, in the same order the writer
 * emits them.
 */
using Rugs.XNet.Utility;

public class GraveStoneStateNetMessage : NetMessage 
{
    #region GraveStoneStateNetMessage Properties
    public byte graveState;
    public ushort playerChanged;
    #endregion

    #region NetMessage Overrides
    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise(bw);
        bw.Write(graveState, 8);
        bw.Write(playerChanged, 16);
    }

    public override void Deserialise(PackedBitReader br)
    {
        base.Deserialise(br);
        graveState = br.ReadByte(8);
        playerChanged = br.ReadUShort(16);
    }

    public override object MemoryPoolNewItem()
    {
        return new GraveStoneStateNetMessage();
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
        graveState = 0;
        base.OnMemoryPoolAlloc();
    }
    #endregion
}
