/*
 * DirectionRange turns a range of degrees into random yaw angles, rotations about world up, and
 * forward directions; the RandomDirection component exposes the same values. Each property read
 * draws a new value with Random.Range.
 */
using Rugs;
using UnityEngine;

[System.Serializable]
public class DirectionRange
{
    public float Min;
    public float Max = 360;

    public DirectionRange()
    { }

    public DirectionRange(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Mid
    {
        // For example, Min 30 and Max 90 give 60.
        get { return (Min + Max) * 0.5f; }
    }


    const float DrawRange = 20f;

    public Quaternion RandomRotation
    {
        get
        {
            return Quaternion.AngleAxis(RandomAngle, Vector3.up);
        }
    }

    public Vector3 RandomDirection
    {
        get
        {
            return RandomRotation * Vector3.forward;
        }
    }

    public float RandomAngle
    {
        get
        {
            return Random.Range(Min, Max);
        }
    }

    public bool IsInitialized()
    {
        // False when Min is about 0 and Max is about 360 or about 0, within 0.01, so the default
        // range reads as not set.
        return !(System.Math.Abs(Min) < 0.01f && (System.Math.Abs(Max - 360) < 0.01f || System.Math.Abs(Max) < 0.01f));
    }
}

public class RandomDirection : MonoBehaviour
{
    public DirectionRange DirectionRange;

    public Vector3 Direction
    {
        get { return DirectionRange.RandomDirection; }
    }

    public Quaternion Rotation
    {
        get { return DirectionRange.RandomRotation; }
    }

    public float Angle
    {
        get { return DirectionRange.RandomAngle; }
    }
}
