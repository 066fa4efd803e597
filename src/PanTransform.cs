/*
 * Moves the object along local x at PanSpeed per second and wraps it back to startX once it passes
 * maxX.
 */
using UnityEngine;

public class PanTransform : MonoBehaviour
{
    public float PanSpeed = 1.0f;
    public float maxX = 400f;
    public float startX = 0f;
    private Vector3 localPos;

    // Use this for initialization
    void Start()
    {
        localPos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        localPos.x += PanSpeed * Time.deltaTime;
        if (localPos.x > maxX)
        {
            // The overshoot is kept: with maxX 400 and startX 0, an x of 402 becomes 2.
            localPos.x = startX + localPos.x - maxX;
        }
        transform.localPosition = localPos;
    }
}
