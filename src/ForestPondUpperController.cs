/*
 * Moves balls that fall fast into this pond's trigger to an offset copy of the pond, and shows a
 * bubble sprite above the table for each ball already there. TransferToPond shifts a ball by
 * pondInner's position, sets its height and spawns splashes. For the player it also swaps cameras,
 * fades a colour overlay and notifies the lower controller. FixedUpdate reverses that shift to
 * place bubbles. The static instance is set in Start and cleared in OnDestroy.
 */
using UnityEngine;

public class ForestPondUpperController : MonoBehaviour {

    public static ForestPondUpperController instance = null;

    public GameObject pondInner;
    public Camera outsideCam;
    public Camera insideCam;
    public VignetteController vignette;

    SpriteRenderer[] bubbleSprites;
    ParticleSystem[] bubbleParticleSystems;

    Vector3 tempV;
    Vector3 pondInnerPosition;

    public GameObject splashResource;
    public SphereCollider focusArea;

    void Start() {
        bubbleSprites = transform.GetComponentsInChildren<SpriteRenderer>();
        tempV = Vector3.zero;
        instance = this;
        pondInnerPosition = pondInner.transform.position;

        // Particle systems are stored at the same index as their sprites, so bubble i pairs sprite
        // i with particle system i.
        bubbleParticleSystems = new ParticleSystem[bubbleSprites.Length];
        for(int i=0;i<bubbleSprites.Length;i++) {
            bubbleParticleSystems[i] = bubbleSprites[i].gameObject.GetComponent<ParticleSystem>();
        }
    }

    private void OnDestroy() {
        instance = null;
    }

    private void FixedUpdate() {
        int nowParticleIndex = 0;
        // Bubbles are capped at the number of sprites. When more balls qualify, those at the end
        // of the list get bubbles first because the scan runs backwards.
        for(int i=BallManager.Instance.ballPersonList.Count-1;i>=0;i--) {
            BallPerson person = BallManager.Instance.ballPersonList[i];
            if(person.positionStore.x > 500) {
                SpriteRenderer t = bubbleSprites[nowParticleIndex];
                // Undoes the offset added in TransferToPond and scales it down: a ball at
                // pondInnerPosition + (10, y, 20) gets a bubble at (6, table height + 2, 12).
                tempV = person.positionStore - pondInnerPosition;
                tempV *= 0.6f;
                tempV.y = TableManager.instance.GetTableY() + 2;
                t.gameObject.transform.position = tempV;
                // Particles start only when a sprite turns on, so a bubble that stays visible is
                // not restarted on each step.
                if(!t.enabled) {
                    bubbleParticleSystems[nowParticleIndex].Play();
                }
                t.enabled = true;
                nowParticleIndex++;

                if(nowParticleIndex >= bubbleSprites.Length) {
                    break;
                }
            }
        }

        // Sprites not used on this step are hidden and their particles stopped.
        for(int i=nowParticleIndex;i<bubbleSprites.Length;i++) {
            SpriteRenderer t = bubbleSprites[i];
            if(t.enabled) {
                bubbleParticleSystems[i].Stop();
                t.enabled = false;
            }
        }
    }

    public void OnTriggerEnter(Collider other) {
        if(other.gameObject.CompareTag("Sphere")) {
            BallPerson p = other.gameObject.GetComponentInParent<BallPerson>();
            // Only a downward speed above 10 counts, so balls that roll in gently are not
            // transferred.
            if(p.rb.velocity.y < -10) {
                TransferToPond(p);
            }
        }
    }

    void TransferToPond(BallPerson ballPerson) {
        ballPerson.ignoreFocus = true;
        ballPerson.CameraFocusEnd(true);
        if(splashResource != null) {
            Instantiate(splashResource, ballPerson.rb.transform.position, Quaternion.identity);
        }
        Vector3 tempPosition = ballPerson.rb.transform.position + pondInner.transform.position;
        tempPosition.y = 40;
        ballPerson.rb.transform.position = tempPosition;

        if(ForestPondLowerController.instance.splashResource != null) {
            GameObject splash = Instantiate(ForestPondLowerController.instance.splashResource, tempPosition, Quaternion.identity);
            AudioSource source = splash.GetComponent<AudioSource>();
            if(source != null) {
                Rugs.SFXController.Play("POND_BALL_ENTER_SPLASH", source);
            }
        }
        if(ballPerson.hat != null) {
            ballPerson.hat.RemoveHat();
        }
        if(ballPerson.CompareTag("Player")) {
            insideCam.enabled = true;
            outsideCam.enabled = false;
            vignette.SetFullScreenOverlayColor(new Color(0.498039231f, 0.745098054f, 1f));
            vignette.TweenToFullScreenOverlayColor(Color.clear, 2.0f, 0);
            CameraManager.instance.RemoveFocusItem(ballPerson.rb.gameObject, true);
            CameraManager.instance.SetSoloTarget(focusArea);
            ForestPondLowerController.instance.WhiteBallEnteredPond();
        }
    }
}
