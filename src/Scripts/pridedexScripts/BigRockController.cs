/*
 * A rock stays pinned in place until a non-floor collision faster than 40 knocks it loose, then
 * swaps to a popped-out sprite with a shadow. If openHoleWhenMoved is set, it cuts a hole of
 * radius 4.5 where it stood. With sticksInPocket, it can later slide into any hole of size 4.49 or
 * more, show its in-hole sprite and make the pocket close a second later. leftPocketArea stops it
 * sinking into the hole it just opened.
 */
using Rugs;
using UnityEngine;

public class BigRockController : MonoBehaviour
{
    private  bool hit;
    private  bool leftPocketArea;
    public bool sticksInPocket;

    public Sprite poppedOutSprite;
    public Sprite inHoleSprite;

    public bool openHoleWhenMoved = false;

    private Vector3 pocketPosition;
    private Vector3 newPosition;

    private bool fallingIntoPocket;

    Rigidbody rb;
    SphereCollider sc;
    SpriteRenderer sr, ShadowSr;

    AudioSource audioSource;
    public string SoundRelease;
    public string SoundFill; 

    // Start is called before the first frame update
    void Start()
    {
        hit = false;

        sr = GetComponentInChildren<SpriteRenderer>();
        rb = GetComponent<Rigidbody>();
        sc = GetComponent<SphereCollider>();
        // A second, trigger-only sphere 1.25 times the solid radius reports hole contacts before
        // the solid collider reaches them.
        SphereCollider sc2 = gameObject.AddComponent<SphereCollider>();
        sc2.isTrigger = true;
        sc2.radius = sc.radius * 1.25f;

        // Needs a child at big_rock/shadow; Find returns null without it, and this line would
        // throw.
        ShadowSr = transform.Find("big_rock/shadow").gameObject.GetComponent<SpriteRenderer>();
        ShadowSr.enabled = false;

        fallingIntoPocket = false;
        newPosition = transform.position;

        leftPocketArea = false;

        audioSource = gameObject.AddComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (fallingIntoPocket == true)
        {
            // Halves the remaining gap each frame (1.0, 0.5, 0.25...) and stops once the XZ
            // distance is under 0.1 (squared 0.01).
            newPosition = Vector3.Lerp(newPosition, pocketPosition, 0.5f);
            transform.position = newPosition;

            if (PridedexUtils.Vector3XZSqrDistance(newPosition, pocketPosition) < 0.010000001f)
            {
                fallingIntoPocket = false;

                if (inHoleSprite != null)
                {
                    sr.sprite = inHoleSprite;
                    GetComponentInChildren<LookAtCamera>().enabled = false;
                    sr.transform.rotation = Quaternion.Euler(30, 0, 0);

                    ShadowSr.enabled = false;

                    TablePoly.TableHole pocket =  TableManager.instance.GetClosestPocket(transform.position);
                    ParticleSystem ps = pocket.holeShading.GetComponentInChildren<ParticleSystem>();
                    if(ps != null) ps.Play();
                    // Asks the nearest pocket to close itself after one second.
                    pocket.autoCloseInThisManySeconds = 1.0f;
                }
            }
        }

        // Until knocked, each frame zeroes velocity and restores the stored position, so the rock
        // acts as fixed.
        if (hit == false)
        {
            // Stop movement and hold position
            rb.velocity = Vector3.zero;
            transform.position = newPosition;
        }

        // Remove item if it falls through level
        if (transform.position.y < -20)
        {
            Destroy(gameObject);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if(sticksInPocket)
        {
            // Only pockets at least 4.49 in size count, which includes the 4.5-radius holes these
            // rocks open.
            if(other.CompareTag("Hole") && TableManager.instance.GetPocket(other.gameObject).currentSize >= 4.49f)
            {
                // The first contact after a hole opens only arms this, so a rock inside its own
                // new hole does not sink at once; the next entry sinks it.
                if(leftPocketArea)
                {
                    // Grows the collider, freezes the body and disables the pocket's capsule. The
                    // rock then slides toward the pocket at y -0.86, 1.65 units back along z.
                    sc.radius *= 1.3f;

                    rb.constraints = RigidbodyConstraints.FreezeAll;
                    other.GetComponent<CapsuleCollider>().enabled = false;
                    pocketPosition = other.gameObject.transform.position;
                    pocketPosition.y = -0.86f;
                    pocketPosition.z -= 1.65f;
                    fallingIntoPocket = true;
                    newPosition = rb.transform.position;

                    if (!string.IsNullOrEmpty(SoundFill))
                    {
                        SFXController.Play(SoundFill, audioSource);
                    }
                }
                else
                {
                    leftPocketArea = true;
                }
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (sticksInPocket)
        {
            if (other.CompareTag("Hole") && TableManager.instance.GetPocket(other.gameObject).currentSize >= 4.49f)
            {
                leftPocketArea = true;
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Floor contacts never count, and hit makes this a one-time change.
        if (collision.gameObject.CompareTag("Floor") == false && hit == false)
        {
            if (collision.relativeVelocity.magnitude > 40.0f)
            {
                ShadowSr.enabled = true;
                sr.sprite = poppedOutSprite;
                hit = true;

                if (openHoleWhenMoved)
                {
                    if (!string.IsNullOrEmpty(SoundRelease))
                    {
                        SFXController.Play(SoundRelease, audioSource);
                    }

                    // Cleared so the rock first has to leave the hole it is about to open.
                    leftPocketArea = false;
                    newPosition = rb.transform.position;
                    // The hole centre is placed at y 0 under the rock.
                    newPosition.y = 0;
                    TableManager.instance.MakeHoleHere(newPosition, 4.5f, true);
                }
                else
                {
                    // Without a hole of its own, the rock is armed to sink into the first pocket
                    // it enters.
                    leftPocketArea = true;
                }
            }
        }
    }
}
