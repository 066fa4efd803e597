/*
 * Drifts a sky-dive background sprite under a constant force each physics step. During the sky
 * dive it recycles itself below the controller once it rises past the camera; otherwise it is
 * pushed outward horizontally.
 */
using UnityEngine;

public class SkyDivingFlyPast : MonoBehaviour
{
    public Vector3 velocityToAddEachFrame;
    private Rigidbody rb;
    private SpriteRenderer sr;
    public Sprite[] sprites;

    private Vector3 tv;

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        sr = GetComponent<SpriteRenderer>();
        tv = Vector3.zero;
    }

    void FixedUpdate()
    {
        rb.AddForce(velocityToAddEachFrame);
        if (SkyDiveController.IamDoingSomeFuntimeDivings)
        {
            if (rb.transform.position.y >= Camera.main.transform.position.y)
            {
                rb.velocity = Vector3.zero;
                Rugs.RugsUtilities.RandomVectorXYZ(-10, 10, ref tv);
                // Respawns 200 units below the controller, offset by up to 10 on each axis, with a
                // random sprite from sprites.
                transform.position = SkyDiveController.instance.transform.position + Vector3.down * 200 + tv;
                if (sprites != null) { sr.sprite = sprites[Random.Range(0, sprites.Length)]; }
            }
        }
        else
        {
            tv = transform.position;
            tv.y = 0;
            tv.Normalize();
            // The push points horizontally away from the world origin, with a magnitude of 80.
            tv *= 80;
            rb.AddForce(tv);

        }
    }
}
