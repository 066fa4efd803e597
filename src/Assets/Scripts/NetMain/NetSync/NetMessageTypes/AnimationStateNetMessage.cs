/*
 * Packs an animation hash and playback time into a pooled network message: each value follows the
 * base message fields as 32 bits and is read back in the same order it is written.
 */
using Rugs.XNet.Utility;

// A network message containing synchronising information for an animation
public class AnimationStateNetMessage : NetMessage 
{
	public int animHash;
	public float playbackTime;

	#region NetMessage Overrides
    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise(bw);
		bw.Write(animHash, 32);
		bw.Write(playbackTime, 32);
    }

    public override void Deserialise(PackedBitReader br)
    {
		base.Deserialise(br);
		animHash = br.ReadInt(32);
		playbackTime = br.ReadFloat(32);
    }

	public override object MemoryPoolNewItem()
	{
		return new AnimationStateNetMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 15;
	}

	public override int MemoryPoolIncrement()
	{
		return 5;
	}

	/// <summary>
	/// Pooled instances are reused, so both fields are cleared here before the base allocation hook
	/// runs.
	/// </summary>
	public override void OnMemoryPoolAlloc()
	{
		animHash = -1;
		playbackTime = 0.0f;
		base.OnMemoryPoolAlloc();
	}
	#endregion 
}
