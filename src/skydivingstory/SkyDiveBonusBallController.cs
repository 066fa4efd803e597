/*
 * Drives a bonus ball in the sky-dive scene. After a player smash, it is pushed outward at a fixed
 * horizontal speed until it crosses a horizontal radius of 32 from the world origin. At that
 * moment DiveTargetController decides the outcome. An accepted ball plays its explode animation
 * and sound, then rises faster every frame. A rejected ball is made heavy and forced downward
 * every frame from then on.
 */
using UnityEngine;

public class SkyDiveBonusBallController : MonoBehaviour {

    float escapeRadius = 32;

    private bool inCatchmentArea;

    private bool touchdown;

    float startY;

    float escapeRadiusSq;

    private bool deadFool;

    Vector3 vel;

    Rigidbody rb;

    Animator anim;
    AudioSource audioSource;

    void Start() {

        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();

        inCatchmentArea = false;

        startY = transform.position.y;
        escapeRadiusSq = escapeRadius * escapeRadius;

        this.anim = GetComponent<Animator>();
    }

    public void NotifyPlayerSmash( GameObject player )
    {
        // Pushes the ball away from the player. touchdown then makes Update hold the ball's
        // horizontal speed at 17 while it is inside the radius.
        this.rb.AddExplosionForce( 200f, player.transform.position, 1000f );
        this.touchdown = true;
    }

    // Update is called once per frame
    void Update() {

        if (deadFool) {
            rb.AddForce(Vector3.down*20000, ForceMode.Force);
            return;
        }

        if (!inCatchmentArea) {


            // Squared XZ distance is compared with 32² = 1024. inCatchmentArea latches true, so
            // this crossing is handled once.
            if (PridedexUtils.Vector3XZSqrDistance(Vector3.zero, transform.position) >= escapeRadiusSq) {
                inCatchmentArea = true;

                if (DiveTargetController.instance.NotifyBallLeftArea(this.gameObject)) 
                {

                        anim.Play("SkyDivingBallsExplode");
                        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                        audioSource.Play();
                        vel = rb.velocity;
                        vel.x = 0;
                        vel.z = 0;
                        vel.y = 1;
                        rb.velocity = vel;

                }
                else  {
                            deadFool = true;
                            rb.mass = 100;
                            rb.AddForce(Vector3.down * 20000, ForceMode.Force);
                        }


            } else if (this.touchdown) {
                vel = rb.velocity;
                vel.y = 0f;
                // Flattens the velocity, then normalises it so only the direction is kept before
                // the fixed speed is applied.
                vel.Normalize();
          
                    vel *= 17f;

                rb.velocity = vel;
            }
        
        } else {
            vel = rb.velocity;
            vel.x = 0;
            vel.z = 0;
            // Adds 1 to the upward speed each frame, starting from the 1 set at the crossing.
            vel.y++;
            rb.velocity = vel;
        }

    }
}
