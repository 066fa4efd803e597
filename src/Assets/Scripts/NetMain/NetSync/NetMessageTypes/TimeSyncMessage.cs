/*
 * Wraps a single float time value in a pooled network message. The value is written as 32 bits
 * after the base fields, read back the same way, and zeroed whenever the pool hands out an
 * instance.
 */
using Rugs.XNet.Utility;

public class TimeSyncNetMessage : NetMessage 
{
    public float time;

    #region NetMessage Overrides
    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise(bw);
        bw.Write(time, 32);
    }

    public override void Deserialise(PackedBitReader br)
    {
        base.Deserialise(br);
        time = br.ReadFloat(32);
    }

    public override object MemoryPoolNewItem()
    {
        return new TimeSyncNetMessage();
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
        time = 0;
        base.OnMemoryPoolAlloc();
    }
    #endregion
}
