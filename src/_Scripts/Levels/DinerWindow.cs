/*
 * Breakable window. A ball person fast enough at threshold 60, or any StuntTrigger object, that
 * hits the child collider smashes it. The sound and particles play and the glass is hidden, and
 * the particles pause 5 s later. The ball person keeps 35% of last update's velocity, and a
 * player-controlled one shakes the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class DinerWindow : MonoBehaviour {
    private ParticleSystem ps;
    private GameObject window;
    private ColliderWithDelegates colDels;
    private AudioSource audioSource;
    // Use this for initialization
    void Start() {
        colDels = GetComponentInChildren<ColliderWithDelegates>();
        window = colDels.gameObject;
        ps = GetComponentInChildren<ParticleSystem>();

        // Collisions arrive through the child collider's delegate, not this object's own collider.
        colDels.OnCollisionEnterDelegate += OnCollisionEnter;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update() {

    }

    IEnumerator PlayWindowSmash() {
        SFXController.Play("DINER_WINDOW_SMASH", audioSource);
        ps.Play();
        window.SetActive(false);
        yield return new WaitForSeconds(5);
        ps.Pause();
    }

    void OnCollisionEnter(Collision col) {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

        if ((bp != null && bp.isFastEnoughToKnockOver(60)) || col.gameObject.CompareTag("StuntTrigger")) {
            // Unsubscribing first makes the smash happen once, so later contacts cannot start the
            // coroutine again.
            colDels.OnCollisionEnterDelegate -= OnCollisionEnter;
            StartCoroutine(PlayWindowSmash());
            if (bp != null) {
                bp.rb.velocity = bp.velocityLastUpdate * 0.35f;
                if (bp.playerControlled)
                    CameraManager.instance.ApplyScreenShake(0.7f);
            }
        }

    }
}
