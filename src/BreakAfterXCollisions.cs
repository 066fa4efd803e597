/*
 * Counts collisions from balls, then shows the dead sprite and disables the collider once the
 * count drops below zero, so balls pass through.
 */
using UnityEngine;
using Rugs;
using UnityEngine.UI;

public class BreakAfterXCollisions : MonoBehaviour
{
    int countDown;
    SpriteRenderer spriteRenderer;
    public Sprite deadSprite;
    new Collider collider;

    public float minPower = 20f;

    public int countDownMin = 3;
    public int countDownMax = 4;

    // Use this for initialization
    void Start()
    {
        // The int maximum of Random.Range is exclusive, hence the +1. With 3 and 4 the object
        // breaks on the 4th or 5th ball hit, since breaking needs the count below zero.
        countDown = UnityEngine.Random.Range(countDownMin, countDownMax + 1);
        spriteRenderer = GetComponent<SpriteRenderer>();
        this.collider = GetComponent<Collider>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null)
        {
            countDown--;
            if (countDown < 0)
            {
                spriteRenderer.sprite = deadSprite;
                this.collider.enabled = false;
            }
        }
    }
}
