/*
 * Once at start, pins the BallPerson on the same object to pinToThis with the given offset;
 * without a BallPerson it does nothing.
 */
using UnityEngine;

public class PinBallPersonToThis : MonoBehaviour
{
    public Transform pinToThis;
    // Use this for initialization

    public Vector3 offset;


    void Start()
    {
        var bp = GetComponent<BallPerson>();
        if (bp)
            bp.SetPinToTransform(pinToThis, offset);
    }

    void Update()
    {
    }
}
