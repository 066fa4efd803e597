/*
 * Drives a timed bomb: Start picks the fuse length (10 s in mine mode, 8.5 s otherwise) and
 * registers it as a camera focus, and Update counts the fuse down, swapping to the primed look
 * under 2 s and calling kill at zero. Collisions can end the fuse early: a Boss hit once primed,
 * or a "Sphere" hit in mine mode. kill strips the physics components so the bomb stays behind as a
 * scorch decal, then flashes the screen, blasts nearby BallPersons and either notifies the boss or
 * digs a hole.
 */
using System;
using UnityEngine;

public class CherryBombController : MonoBehaviour
{
    private Color boomColor;
    private Color megaBoomColor;
    private Animator flameAnim;
    private SpriteRenderer ballSpriteRenderer;
    public Sprite darkSpotSprite;
    public Sprite primedSprite;

    public bool mineMode;

    private float blastRadius = 25.0f;
    private bool nearExplosion;
    private bool exploded;
    private CameraController camControl;
    private float countDownToExplode = 10.0f;
    private Rigidbody rb;
    private AudioSource audioSource;
    public AudioClip[] blastSounds;
    public AudioClip[] collisionSounds;
    private float timeUntilNextSoundCanPlay;

    private void Start()
    {
        // Bomb and flame sounds play through an AudioSource added at runtime rather than one set
        // up on the prefab.
        audioSource = gameObject.AddComponent<AudioSource>();
        flameAnim = transform.Find("bombFlame_0001").gameObject.GetComponent<Animator>();
        ballSpriteRenderer = transform.Find("bomb").GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody>();
        boomColor = Color.yellow;
        boomColor.a = 0.2f;
        megaBoomColor = Color.yellow;
        megaBoomColor.a = 0.5f;

        if (mineMode)
        {
            flameAnim.gameObject.GetComponent<SpriteRenderer>().color = Color.cyan;
            countDownToExplode = 10.0f;
        }
        else
        {
            countDownToExplode = 8.5f;

        }

        CameraManager.instance.AddFocusItem(gameObject);
    }

    private void Update()
    {
        if (!exploded)
        {
            if (timeUntilNextSoundCanPlay > 0)
                timeUntilNextSoundCanPlay -= Time.deltaTime;

            // Resets every child to zero world rotation each frame, so the sprites stay upright
            // while the body rolls.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).eulerAngles = Vector3.zero;
            }

            countDownToExplode -= Time.deltaTime;
            // Because this is an else-if, a frame that first crosses below 2 s skips the zero
            // check; if one long frame jumps from above 2 to at or below 0, kill runs on the next
            // frame.
            if (countDownToExplode < 2 && !nearExplosion)
            {
                nearExplosion = true;
                flameAnim.Play("GoOut");
                ballSpriteRenderer.sprite = primedSprite;
            }
            else if (countDownToExplode <= 0.0f)
            {
                kill();
            }

            if (transform.position.y < -20)
                Destroy(gameObject);
        }
    }

    public void OnDestroy()
    {
        CameraManager.instance.RemoveFocusItem(gameObject);
    }

    public void OnCollisionEnter(Collision col)
    {
        if (timeUntilNextSoundCanPlay <= 0)
        {
            // Compares squared lengths to avoid a square root: a relative speed above 20 (squared
            // 400) plays a sound and blocks further collision sounds for 1 s.
            if (col.relativeVelocity.sqrMagnitude > 20.0f * 20.0f)
            {
                timeUntilNextSoundCanPlay = 1.0f;
                audioSource.PlayOneShot(collisionSounds[UnityEngine.Random.Range(0, collisionSounds.Length)]);
            }
        }

        if (col.gameObject.CompareTag("Boss")&& nearExplosion)
        {
            kill();
        }

        if (mineMode && col.gameObject.CompareTag("Sphere"))
        {
            kill();
        }

        // Keeps only 30% of the vertical velocity on floor contact, damping the bounce.
        if(col.gameObject.CompareTag("Floor"))
        {
            Vector3 vel = rb.velocity;
            vel.y *= 0.3f;
            rb.velocity = vel;
        }
    }


    /// <summary>
    /// exploded stops Update from running the fuse again. Removing the Rigidbody, collider and
    /// aiming components leaves a static decal.
    /// </summary>
    public void kill()
    {
        CameraManager.instance.RemoveFocusItem(gameObject);

        exploded = true;
        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponent<AimableItemController>());
        Destroy(GetComponent<SphereCollider>());
        Destroy(GetComponent<SimpleShadow>());
        transform.eulerAngles = Vector3.zero;

        flameAnim.gameObject.transform.localEulerAngles = Vector3.zero;
        Vector3 ang = Vector3.left * 90.0f;
        ang.y = UnityEngine.Random.Range(0, 360);
        // Tips the ball sprite 90 degrees about x so it lies flat. It then drops 3 units, scales
        // up 3x and draws behind others, acting as the scorch mark.
        ballSpriteRenderer.gameObject.transform.localEulerAngles = Vector3.left * 90.0f;

        flameAnim.Play("Boom");
        ballSpriteRenderer.sprite = darkSpotSprite;
        ballSpriteRenderer.gameObject.transform.localPosition = Vector3.down * 3.0f;
        ballSpriteRenderer.gameObject.transform.localScale = Vector3.one * 3.0f;
        ballSpriteRenderer.sortingOrder = -1;
        VignetteController.instance.SetFullScreenOverlayColor(boomColor);
        audioSource.PlayOneShot(blastSounds[UnityEngine.Random.Range(0, blastSounds.Length)]);

        // Distances are measured in the XZ plane only. A boss within blastRadius (25, squared 625)
        // is notified and gets the stronger flash. A hole is dug only when a boss exists and is
        // out of range.
        if (World1BossController.instance != null)
        {
            if (PridedexUtils.Vector3XZSqrDistance(World1BossController.instance.transform.position, transform.position) < blastRadius * blastRadius)
            {
                World1BossController.instance.NotifyOfBlast();
                VignetteController.instance.SetFullScreenOverlayColor(megaBoomColor);
            }
            else
            {
                Vector3 holePos = transform.position;
                holePos.y = 0;
                TableManager.instance.MakeHoleHere(holePos, 5, mayFall: true, createBerm: true, 60);
            }
        }

        int i = BallManager.Instance.ballPersonList.Count;
        // Walks the list from the last index down to 0.
        while(--i>=0)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];
            float sqrDist = PridedexUtils.Vector3XZSqrDistance(ball.rb.transform.position, transform.position);
            // attemptKnockOver is only tried for balls in range, because && short-circuits. In
            // mine mode a ball 5 units away (25 < 49) gets force 4800; one 10 units away (100,
            // under 625) gets 1800.
            if (sqrDist< blastRadius * blastRadius &&
                ball.attemptKnockOver(1f, true))
            {
                if (mineMode && sqrDist < 7 * 7)
                {
                    ball.rb.AddExplosionForce(4800, transform.position, 720);
                }
                else
                { 
                    ball.rb.AddExplosionForce(1800, transform.position, 720);
                }
                BallPerson.WhiteBall1.playFaceAnimation(KEY.Sad, true);
                VignetteController.instance.SetFullScreenOverlayColor(megaBoomColor);
            }
        }

        // Whatever overlay colour was set above then fades back to clear.
        VignetteController.instance.TweenToFullScreenOverlayColor(Color.clear, 2);
    }
}
