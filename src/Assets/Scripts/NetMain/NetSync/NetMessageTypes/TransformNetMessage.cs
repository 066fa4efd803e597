/*
 * Captures a GameObject's world position, local Euler rotation and local scale into a pooled
 * network message and applies them back on the receiving side. A flags bitmask chooses which of
 * the three vectors travel. Set fills the flags and the matching fields from a transform.
 * Serialise writes the flags first and then only the flagged vectors; Deserialise reads the flags
 * to learn which floats follow. SetToGameObject writes back only the flagged parts.
 */
using Rugs.XNet.Utility;
using UnityEngine;

/// <summary>
/// Used for syncronizing transform state of an object
/// </summary>
public class TransformNetMessage : NetMessage 
{
    /// <summary>
    /// Bit flags combined in syncFlags; for example, position plus scale gives 1 | 4 = 5, so a
    /// serialised message carries 32 flag bits and six floats.
    /// </summary>
    public const int SYNC_FLAG_POSITION = 1 << 0;
    public const int SYNC_FLAG_ROTATION = 1 << 1;
    public const int SYNC_FLAG_SCALE = 1 << 2;

	public float posx = 0;
	public float posy = 0;
	public float posz = 0;

	public float rotx = 0;
	public float roty = 0;
	public float rotz = 0;
	
	public float scalex = 0;
	public float scaley = 0;
	public float scalez = 0;

    /// <summary>
    /// Defaults to all three parts (value 7), which is the same value the pool reset restores.
    /// </summary>
    public int syncFlags = SYNC_FLAG_POSITION | SYNC_FLAG_ROTATION | SYNC_FLAG_SCALE;

    #region NetMessage Overrides
    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise(bw);

        // Flags must come before the vectors because the reader decides from them how many floats
        // to read; writer and reader must test them in the same position, rotation, scale order.
        bw.Write(syncFlags, 32);

        if (HasPosition())
        {
            bw.Write(posx, 32);
            bw.Write(posy, 32);
            bw.Write(posz, 32);
        }

        if (HasRotation())
        {
            bw.Write(rotx, 32);
            bw.Write(roty, 32);
            bw.Write(rotz, 32);
        }

        if (HasScale())
        {
            bw.Write(scalex, 32);
            bw.Write(scaley, 32);
            bw.Write(scalez, 32);
        }
    }

    public override void Deserialise(PackedBitReader br)
    {
        base.Deserialise(br);

        syncFlags = br.ReadInt(32);

        if (HasPosition())
        {
            posx = br.ReadFloat(32);
            posy = br.ReadFloat(32);
            posz = br.ReadFloat(32);
        }

        if (HasRotation())
        {
            rotx = br.ReadFloat(32);
            roty = br.ReadFloat(32);
            rotz = br.ReadFloat(32);
        }

        if (HasScale())
        {
            scalex = br.ReadFloat(32);
            scaley = br.ReadFloat(32);
            scalez = br.ReadFloat(32);
        }
    }

	public override object MemoryPoolNewItem()
	{
		return new TransformNetMessage();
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
        syncFlags = SYNC_FLAG_POSITION | SYNC_FLAG_ROTATION | SYNC_FLAG_SCALE;
		posx = posy = posz = 0.0f;
		rotx = roty = rotz = 0.0f;
		scalex = scaley = scalez = 0.0f;
		base.OnMemoryPoolAlloc();
	}
    #endregion

    /// <summary>
    /// Rebuilds the flags from scratch, so a part not requested is dropped even if it was set
    /// before; fields for unrequested parts keep their old values but are neither sent nor applied.
    /// </summary>
    public void Set(bool hasPosition, bool hasRotation, bool hasScale, GameObject gameObject)
    {
        syncFlags =  (hasPosition ? SYNC_FLAG_POSITION : 0) |
                     (hasRotation ? SYNC_FLAG_ROTATION : 0) |
                     (hasScale ? SYNC_FLAG_SCALE : 0);

        if (HasPosition())
        {
            Vector3 pos = gameObject.transform.position;
            posx = pos.x;
            posy = pos.y;
            posz = pos.z;
        }

        if (HasRotation())
        {
            // Rotation is taken as local Euler angles while position is in world space;
            // SetToGameObject applies each in the same space it was read from.
            Vector3 rot = gameObject.transform.localEulerAngles;
            rotx = rot.x;
            roty = rot.y;
            rotz = rot.z;
        }

        if (HasScale())
        {
            Vector3 scale = gameObject.transform.localScale;
            scalex = scale.x;
            scaley = scale.y;
            scalez = scale.z;
        }
    }

    public void SetToGameObject(GameObject gameObject)
    {
        if (HasPosition())
        {
            gameObject.transform.position = new Vector3(posx, posy, posz);
        }
        if (HasRotation())
        {
            gameObject.transform.localEulerAngles = new Vector3(rotx, roty, rotz);
        }
        if (HasScale())
        {
            gameObject.transform.localScale = new Vector3(scalex, scaley, scalez);
        }
    }

    public bool HasPosition()
    {
        return (syncFlags & SYNC_FLAG_POSITION) == SYNC_FLAG_POSITION;
    }

    public bool HasRotation()
    {
        return (syncFlags & SYNC_FLAG_ROTATION) == SYNC_FLAG_ROTATION;
    }

    public bool HasScale()
    {
        return (syncFlags & SYNC_FLAG_SCALE) == SYNC_FLAG_SCALE;
    }
}
