/*
 * Network message carrying one ball's ballet state, recycled through a memory pool. Serialise and
 * Deserialise handle the same fields in the same order after the base fields, and
 * OnMemoryPoolAlloc resets them when a pooled instance is handed out.
 */
using Rugs;
using Rugs.XNet.Utility;
using UnityEngine;

public class BalletBallStateMessage: NetMessage
{
    public enum State
    {
        kOff = 0, 
        kOnBall = 1, 
        kJumpingOn = 2
    }

    public State state;
    public ushort ballId;

    public BalletBallStateMessage()
    {
    }

    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise(bw);
        // Written as a full int, matched by ReadInt(32) when reading.
        bw.Write((int)state);
        bw.Write(ballId, 16);
    }

    public override void Deserialise(PackedBitReader br)
    {
        base.Deserialise(br);
        state = (State)br.ReadInt(32);
        ballId = br.ReadUShort(16);
    }

    public override object MemoryPoolNewItem()
    {
        return new BalletBallStateMessage();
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
        state = State.kOff;
        // Reset to 0xFFFF, the highest 16-bit value, instead of keeping the previous user's id.
        ballId = 0xFFFF;
        base.OnMemoryPoolAlloc();
    }
}
