/*
 * Turns a basket into a breakable prop: each of the first three qualifying hits by a rolling
 * sphere throws out a batch of food items. The first hit also flings the lid, and the third splits
 * the basket into pieces and disables its collider. Collisions only start animations by setting
 * lidTime or basketPiecesTime to zero; Update then advances each timer over one second and parks
 * it at -2, so each animation plays once.
 */
using UnityEngine;

public class PicnicBasket : MonoBehaviour
{
    public SpriteRenderer lidSpriteRenderer;
    public SpriteRenderer basketSpriteRenderer;
    public Sprite lidlessSprite;
    public GameObject[] contents;
    public SpriteRenderer[] basketPieces;
    private Vector3[] piecesOffsets;
    public GameObject lidObject;
    private Vector3 tv;
    private int smashCount;
    public int itemsPerSpray = 3;
    private int currentPiece;
    private float lidTime = -1;
    private float basketPiecesTime = -1;
    private BoxCollider collider;
    // Start is called before the first frame update
    void Start()
    {



        tv = Vector3.zero;
        lidSpriteRenderer.enabled = false;
        foreach (SpriteRenderer piece in basketPieces)
        {
            piece.enabled = false;
        }
        basketSpriteRenderer.enabled = true;
        // Launch targets for the pieces, matched to basketPieces by index: x is the final sideways
        // shift, y the arc height and z the peak tilt in degrees.
        piecesOffsets = new Vector3[]
        {
            new Vector3(-5.4f, 4.77f, 35f),
            new Vector3(7.4f, 5.77f, 25f),
            new Vector3(-5.4f, 6f, -35f),
            new Vector3(-3.4f, 7f, -20f)
        };
        smashCount = 0;
        currentPiece = 0;
        collider = GetComponent<BoxCollider>();
    }

    // Update is called once per frame
    private void Update()
    {
        // A negative lidTime means idle (-1) or finished (-2). At t = 0.5 the lid is at x 2.7, y 5
        // + 1.885 = 6.885, tilted 35 degrees; at t = 1 it lands at x 5.4, y 0, untilted.
        if (lidTime >= 0f)
        {
            lidTime += Time.deltaTime;
            if (lidTime <= 1f)
            {
                tv.y = Mathf.Sin(lidTime * Mathf.PI) * 5f + (1f - lidTime) * 3.77f;
                tv.x = 5.4f * lidTime;
                lidObject.transform.localPosition = tv;
                tv = Vector3.zero;
                tv.z = Mathf.Sin(lidTime * Mathf.PI) * 35f;
                lidObject.transform.localEulerAngles = tv;
            }
            else
            {
                lidTime = -2f;
            }
        }
        if (basketPiecesTime >= 0f)
        {
            basketPiecesTime += Time.deltaTime;
            if (basketPiecesTime <= 1f)
            {
                for (int j = 0; j < basketPieces.Length; j++)
                {
                    Transform transform = basketPieces[j].transform;
                    Vector3 offset = piecesOffsets[j];
                    // Reading the current position keeps each piece's z, so only x and y follow
                    // the arc; y starts one unit up and falls to 0 as t reaches 1.
                    tv = transform.localPosition;
                    tv.y = Mathf.Sin(basketPiecesTime * Mathf.PI) * offset.y + (1f - basketPiecesTime);
                    tv.x = offset.x * basketPiecesTime;
                    transform.localPosition = tv;
                    tv = Vector3.zero;
                    tv.z = Mathf.Sin(basketPiecesTime * Mathf.PI) * offset.z;
                    transform.localEulerAngles = tv;
                }
            }
            else
            {
                basketPiecesTime = -2f;
            }
        }
    }

    private void SprayContents()
    {
        for (int i = 0; i < itemsPerSpray; i++)
        {
            // The index advances before use, so with three contents the first spray yields items
            // 1, 2, 0, and later sprays continue from there.
            currentPiece++;
            if (currentPiece >= contents.Length) currentPiece = 0;
            GameObject gameObject = Object.Instantiate<GameObject>(contents[currentPiece]);
            gameObject.transform.position = base.transform.position;
            Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();
            // Each item gets an upward push of 100 to 200 with random sideways and depth parts,
            // plus a random spin about z.
            rigidbody.AddForce(Random.Range(-100f, 100f), Random.Range(100f, 200f), Random.Range(-50f, 50f));
            rigidbody.AddTorque(0f, 0f, Random.Range(-50f, 50f));
            BallBehaviourCritter.RegisterFoodWithCritter(gameObject);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.other.CompareTag("Sphere") && smashCount < 3)
        {
            BallPerson ballPerson = collision.transform.gameObject.GetComponent<BallPersonSphere>().ballPerson;
            // Only a sphere that has been knocked over and is moving faster than 10 counts as a
            // smash; smashCount limits the effect to three hits.
            if (!ballPerson.isStanding() && ballPerson.speed > 10f)
            {
                if (smashCount == 0)
                {
                    lidTime = 0f;
                    lidSpriteRenderer.enabled = true;
                    basketSpriteRenderer.sprite = lidlessSprite;
                }
                else if (smashCount == 2)
                {
                    // On the third hit the batch doubles (3 to 6 with the default) before
                    // SprayContents runs, and disabling the collider stops any further hits.
                    itemsPerSpray *= 2;
                    basketPiecesTime = 0f;
                    basketSpriteRenderer.enabled = false;
                    for (int i = 0; i < basketPieces.Length; i++)
                    {
                        basketPieces[i].enabled = true;
                    }
                    collider.enabled = false;
                } 
                SprayContents();
                smashCount++;
                
            }

        }
    }

}
