using UnityEngine;

public class FlipSpriteWhenUpsideDown : MonoBehaviour
{
    Rigidbody rb;
    SpriteRenderer sr;
    // Use this for initialization
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!rb.IsSleeping())
        {
            sr.flipY = transform.up.y < 0;
        }
    }
}
