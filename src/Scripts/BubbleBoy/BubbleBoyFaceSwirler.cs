/*
 * Gathers up to five faces into a slowly tumbling cluster and then stages the boss's arrival. Each
 * AddFace activates the next swirl object at the given world position and plays that slot's loop
 * sound. It then recomputes the local target positions, which FixedUpdate eases every active swirl
 * toward while the whole object drifts through random rotations. The fifth face starts
 * ActivateBoss. targetPositions is allocated in Start, so AddFace depends on Start having run, and
 * swirls needs at least five entries.
 */
using UnityEngine;
using System.Collections;
using Rugs;
public class BubbleBoyFaceSwirler : MonoBehaviour
{

    public float internalSpacing = 15.0f;
    private float localSpacingMultiplier = 1.0f;
    public float lerpSpeed = 10.0f;
    Vector3[] targetPositions;
    public GameObject[] swirls;
    /// <summary>
    /// Counts the active faces and also gives the index of the next swirl to activate.
    /// </summary>
    int activeSwirlers;
    Vector3 tv;

    public float rotationChangeSpeed = 10.0f;
    public float rotationSpeed = 3.0f;
    float timeUntilDirectionChange = 3.0f;
    Quaternion randomRotation, currentRotation;

    public ParticleSystem ps;
    public GameObject bossBits;

    AudioSource audioSource;
    // Use this for initialization
    void Start()
    {
        activeSwirlers = 0;
        tv = Vector3.zero;

        targetPositions = new Vector3[5];

        audioSource = gameObject.AddComponent<AudioSource>();
    }

    IEnumerator ActivateBoss()
    {
        // Timeline from the fifth face: a 6 s move starts at 3 s, bossBits appears at 5 s, scaling
        // to zero starts at 8.2 s, particles stop at 10.4 s and the object is disabled at 14.6 s.
        yield return new WaitForSeconds(3.0f);
        iTween.MoveTo(gameObject, bossBits.transform.position + (Vector3.up * 6.0f), 6.0f);
        yield return new WaitForSeconds(2.00f);
        bossBits.SetActive(true);
        yield return new WaitForSeconds(3.2f);
        iTween.ScaleTo(gameObject, Vector3.zero, 2.0f);
        yield return new WaitForSeconds(2.2f);
        ps.Stop();
        yield return new WaitForSeconds(4.2f);
        gameObject.SetActive(false);
    }

    IEnumerator testSequence()
    {
        yield return new WaitForSeconds(2);
        AddFace(new Vector3(-60, 0, -60));
        yield return new WaitForSeconds(2);
        AddFace(new Vector3(-30, 0, -60));
        yield return new WaitForSeconds(2);
        AddFace(new Vector3(-0, 0, -60));
        yield return new WaitForSeconds(2);
        AddFace(new Vector3(30, 0, -60));
        yield return new WaitForSeconds(2);
        AddFace(new Vector3(50, 0, -60));
    }

    void Update()
    {

    }
    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so a new random direction
        // is picked about every 3 seconds.
        timeUntilDirectionChange -= Time.deltaTime;
        if(timeUntilDirectionChange <= 0)
        {
            // A random direction scaled to rotationSpeed is used as Euler angles, giving a small
            // per-step rotation of about 3 degrees by default.
            RugsUtilities.RandomVectorXYZ(-1.0f, 1.0f, ref tv);
            tv.Normalize();
            tv *= rotationSpeed;
            randomRotation = Quaternion.Euler(tv);
            timeUntilDirectionChange = 3.0f;
        }
        // The per-step rotation is eased toward the new random one by at most rotationChangeSpeed
        // degrees per step. Because it is multiplied in every step, it acts as an angular velocity
        // that changes smoothly.
        currentRotation = Quaternion.RotateTowards(currentRotation, randomRotation, rotationChangeSpeed);
        transform.rotation *= currentRotation;
        for(int c = 0; c < activeSwirlers; c++)
        {
            Transform t = swirls[c].transform;
            // Targets are local, so the swirls orbit with the parent's spin while sliding to their
            // slots.
            t.localPosition = Vector3.MoveTowards(t.localPosition, targetPositions[c], lerpSpeed * Time.deltaTime);
            // Resetting the world rotation stops each face from tumbling along with the parent.
            t.rotation = Quaternion.identity;
        }
    }

    public void AddFace(Vector3 position)
    {
        // Faces beyond the fifth are ignored.
        if (activeSwirlers < 5)
        {
            // The sound name takes the slot index, 0 to 4, before the counter is incremented.
            SFXController.Play("BALL_SPIRIT_LOOP_" + activeSwirlers, audioSource, -1, -1, false);
            // The face starts at the release point in world space and then glides to its slot.
            swirls[activeSwirlers].transform.position = position;
            swirls[activeSwirlers].SetActive(true);
            activeSwirlers++;
            UpdateSphericalPositions();

            if (activeSwirlers == 5)
            {

                StartCoroutine(ActivateBoss());

            }
        }

    }

    void LateUpdate()
    {

    }

    void UpdateSphericalPositions()
    {
        if(activeSwirlers == 1)
        {
            ps.Play();
            // A single face sits 0.6 × 15 = 9 units to the left; this is also where the particles
            // start.
            targetPositions[0] = Vector3.left * internalSpacing * localSpacingMultiplier * 0.6f;
        }
        else if(activeSwirlers == 2)
        {
            // Two faces sit symmetrically, 0.76 × 15 = 11.4 units either side.
            targetPositions[0] = Vector3.left * internalSpacing * localSpacingMultiplier * 0.76f;
            targetPositions[1] = Vector3.right * internalSpacing * localSpacingMultiplier * 0.76f;
        }
        else
        { 
            for (int c = 0; c < activeSwirlers; c++)
            {
                // From three faces on, the helper gives slot c's position among activeSwirlers
                // points, and that position is then scaled by the spacing.
                RugsUtilities.DistributeAroundASphere(activeSwirlers, c, ref tv);
                tv *= internalSpacing * localSpacingMultiplier;
                targetPositions[c] = tv;
            }
        }
    }
}
