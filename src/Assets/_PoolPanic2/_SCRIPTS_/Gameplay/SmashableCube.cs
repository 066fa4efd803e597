/*
 * Breaks a cube in stages. Each qualifying collision advances a hit counter, plays a numbered
 * sound and swaps in the next damage texture. One hit past the last texture hides the cube, makes
 * it kinematic, disables its collider and turns the component off.
 */
using UnityEngine;

using Rugs;

public class SmashableCube : MonoBehaviour
{
    public Texture[] hitTextures;
    Collider col;
    Rigidbody rb;
    MeshRenderer meshRenderer;
    Material mat;
    ParticleSystem particles;
    AudioSource audioSource;
    public string soundEvent = "ROCK_SMASH_";

    /// <summary>
    /// Starting at -1 makes the first qualifying hit use texture index 0 and sound suffix 0.
    /// </summary>
    int currentHit = -1;
    float timeLastHit = -100;



    // Start is called before the first frame update
    void Start()
    {
        col = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();
        particles = GetComponentInChildren<ParticleSystem>();
        audioSource = gameObject.AddComponent<AudioSource>();
        meshRenderer = GetComponent<MeshRenderer>();
        mat = meshRenderer.material;
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter (Collision collision)
    { 
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);

        // A ball person passing the knock-over test at 60 counts with no cooldown. Any other
        // contact needs a relative speed above 35 (compared squared, 1225) and more than 2 seconds
        // since the last hit.
        if((bp != null && bp.isFastEnoughToKnockOver(60.0f)) || (collision.relativeVelocity.sqrMagnitude > 35*35 && Time.timeSinceLevelLoad-timeLastHit > 2.0f)) 
        {
            timeLastHit = Time.timeSinceLevelLoad; 
            currentHit++; 

            if (currentHit < hitTextures.Length)
            {
                SFXController.Play(soundEvent + currentHit.ToString(), audioSource);

                mat.mainTexture = hitTextures[currentHit];
                particles.Play();
            }
            else
            {
                meshRenderer.enabled = false;
                rb.isKinematic = true;
                col.enabled = false;
                particles.Play();
                this.enabled = false;
            }
        }
    }
}
