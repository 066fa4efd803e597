/*
 * Tracks damage to a car built from SmasherPiece entries, each stepping through its own sprite
 * list as it is hit. Hits come from fast collisions of the non-standing white ball, from furniture
 * (redirected to a random piece), or from the cheat. NotifyColliderHit advances every piece that
 * accepts the hit, kicks the shared elastic shaker, plays effects and sounds, raises OnSmash, and
 * lets averaged pieces catch up. Once every piece with a collider has passed its last sprite,
 * PlayOutro disables colliders, explodes the car and raises OnFullySmashed. FixedUpdate steps the
 * shaker and passes its offset to each piece, which either shakes in place or bounces toward its
 * dead pose.
 */
using System;
using Rugs;
using Rugs.XNet.Unity.UI;
using UnityEngine;

public class GarageCarSmasher : MonoBehaviour
{
    public SmasherPiece[] smasherPieces;
    
    public RugsElasticEaserVector3 carShaker;

    public ParticleSystem particleSystem;

    bool carFullySmashed;

    Animator finalAnim;
    
    public ParticleSystem finalExplosionParticles;

    public GameObject subFrameColliders;

    AudioSource audioSource;

    /// <summary>
    /// Starts at -1, so the first cheat bump is at least 1 s past it and is never blocked by the
    /// 0.5 s limit.
    /// </summary>
    float lastCheatTime = -1f;

    public bool CarFullySmashed
    {
        get
        {
            return carFullySmashed;
        }
    }   

    /// <summary>
    /// Allows one bump per 0.5 s and hits only the first piece, in array order, with an enabled
    /// collider that has not yet passed its last sprite.
    /// </summary>
    public void CheatBump()
    {
        if (Time.timeSinceLevelLoad - lastCheatTime < 0.5f)
        {
            return;
        }

        lastCheatTime = Time.timeSinceLevelLoad;

        for (var i = 0; i < smasherPieces.Length; ++i)
        {
            var p = smasherPieces[i];

            if (p.collider != null && p.collider.enabled && !p.onLastSprite)
            {
                NotifyColliderHit(p.collider);
                break;            
            }
        }
    }

    private void Start()
    {
        carFullySmashed = false;

        audioSource = GetComponent<AudioSource>();

        BallPerson.WhiteBall1.OnDelegateCollisionEnter += NotifyWhiteBallCollisionEnter;
        for (var i = 0; i < smasherPieces.Length; ++i)
        {
            smasherPieces[i].Start(audioSource);
        }

        // Target and current at zero mean no shake until a hit sets the velocity; the shaker then
        // eases back to zero.
        carShaker.target = Vector3.zero;
        carShaker.current = Vector3.zero;

        finalAnim = GetComponent<Animator>();

        LevelController.instance.AddCheat("Bump car", CheatBump);
    }

    private void FixedUpdate()
    {
        // Polled every physics step; the 0.5 s limit in CheatBump keeps a held button from bumping
        // every step.
        if (WhiteBallController.P1.player.Input.GetCheat2())
        {
            CheatBump();
        }

        carShaker.Update();

        for (var i = 0; i < smasherPieces.Length; ++i)
        {
            var sp = smasherPieces[i];

            // All pieces share the same shake offset.
            sp.ApplyOffset(carShaker.current);
        }
    }

    public event Action<UnityEngine.Collider> OnSmash;
    public event Action<Collider> OnFullySmashed;

    public void NotifyColliderHit(UnityEngine.Collider col)
    {
        if (carFullySmashed)
        {
            return;
        }

        var sprite_killed = false;
        var allSmashed = true;
        var bump = false;

        // A furniture hit is moved to a random piece's collider when that collider is enabled, and
        // still plays the Bump animation even if no piece advances.
        if (col.CompareTag("Furniture"))
        {
            var randomPiece = smasherPieces[UnityEngine.Random.Range(0, smasherPieces.Length)];
            if (randomPiece.collider != null && randomPiece.collider.enabled)
            {
                col = randomPiece.collider;
            }

            bump = true;
        }

        for (var i = 0; i < smasherPieces.Length; ++i)
        {
            var piece = smasherPieces[i];
            // A piece accepts its own collider, or any collider while its currentSprite equals
            // anyHitProgressFrame, so one hit can advance several pieces.
            if (piece.ShouldITakeHit(col))
            {
                piece.Next();
                sprite_killed = true;
            }

            // Checked after Next in the same pass; pieces with no collider never block completion.
            if(!piece.onLastSprite && piece.collider != null)
            {
                allSmashed = false;
            }

        }

        if (sprite_killed)
        {
            finalAnim.Play("Bump");
            SFXController.Play("GARAGE_CAR_HIT", audioSource);

            // Random velocity up to 0.7 on each axis kicks the elastic shaker.
            RugsUtilities.RandomVectorXYZ(0f, 0.7f, ref carShaker.velocity);

            particleSystem.transform.position = col.transform.position;                
            particleSystem.Play();

            if (OnSmash != null)
            {
                OnSmash(col);
            }

            //loop through cross dependent sprites and update their count if necessary.
            for (var i = 0; i < smasherPieces.Length; ++i)
            {
                var piece = smasherPieces[i];

                // The average uses the listed pieces' sprite indices clamped to their last index,
                // floored. For example, listed pieces at 2 and 3 give floor(5/2) = 2, so a piece
                // at 1 advances once; each hit advances it at most one step.
                if (piece.useTheAverageHitsFromThese != null)
                {
                    int sum = 0;

                    for (int j = 0; j < piece.useTheAverageHitsFromThese.Length; j++)
                    {
                        var p = smasherPieces[piece.useTheAverageHitsFromThese[j]];

                        sum += Mathf.Min(p.currentSprite, p.spriteList.Length - 1);                            
                    }

                    sum = Mathf.FloorToInt((float)sum / (float)piece.useTheAverageHitsFromThese.Length);

                    if (sum > piece.currentSprite)
                    {
                        piece.Next();
                    }
                }
            }
        }
        else if (bump)
        {
            finalAnim.Play("Bump");                
        }
        
        // allSmashed was computed before the averaging pass, so a piece pushed past its last
        // sprite there only counts on a later hit.
        if (!carFullySmashed && allSmashed)
        {
            PlayOutro();                

            if (OnFullySmashed != null)
            {
                OnFullySmashed(col);
            }
        }
    }

    /// <summary>
    /// Disabling every piece collider and setting carFullySmashed makes later calls to
    /// NotifyColliderHit return at once.
    /// </summary>
    public void PlayOutro()
    {          
        for (var i = 0; i < smasherPieces.Length; ++i)
        {
            var piece = smasherPieces[i];

            if (piece.collider != null && piece.collider.enabled)
            {
                piece.collider.enabled = false;
            }
        }

        carFullySmashed = true;
        SFXController.Play("GARAGE_CAR_END_EXPLOSION", audioSource);

        finalAnim.Play("Explode");
        finalExplosionParticles.Play();

        subFrameColliders.SetActive(false);

        BallPerson.WhiteBall1.KnockOver();
        BallPerson.WhiteBall1.rb.AddExplosionForce(1000, transform.position, 500);

        VignetteController.instance.FlashVignette(Color.white, 0.1f, 0.5f);

        // The garage notification and the table hole happen only when a LevelGarageManager exists.
        if (LevelGarageManager.instance != null)
        {
            LevelGarageManager.instance.NotifyCarSmashed();

            TableManager.instance.MakeHoleHere(transform.position, 10f);
        }
    }

    public void NotifyWhiteBallCollisionEnter(Collision col)
    {
        // 8100 is 90 squared, so the hit counts when the relative speed is at least 90, compared
        // without a square root.
        if (!BallPerson.WhiteBall1.isStanding() && col.relativeVelocity.sqrMagnitude >= 8100f)
        {
            NotifyColliderHit(col.collider);
        }
    }

    [Serializable]
    public class SmasherPiece
    {
        /// <summary>
        /// Sprite index at which the piece dies; the default -1 never matches because currentSprite
        /// starts at 0 and only grows.
        /// </summary>
        public int deadHitNumber = -1;

        public SpriteRenderer sr;

        public Sprite[] spriteList;
        public int currentSprite = 0;
        /// <summary>
        /// Sprite index at which any collider advances this piece; -1 turns that off.
        /// </summary>
        public int anyHitProgressFrame = -1;

        public Collider collider;

        public string hitAudioTrigger;

        /// <summary>
        /// currentPosition is the base that the shake offset is added to while the piece is alive.
        /// </summary>
        Vector3 startPosition, currentPosition;

        public Vector3 deadPosition;
        public Vector3 deadRotation;
        public string deadAudioTrigger;

        [HideInInspector]
        public bool dead = false, onLastSprite = false;

        RugsElasticEaserVector3 pieceEaser;

        public ParticleSystem particleSystem;
        public int particleFrame = -1;

        public string particleAudioTrigger;

        public int[] useTheAverageHitsFromThese;

        public bool disableColliderOnComplete = false;

        [HideInInspector]
        public AudioSource audioSource;

        public bool ShouldITakeHit(UnityEngine.Collider col)
        {
            if (col == collider)
            {
                return true;
            }

            // While the piece sits at anyHitProgressFrame, every collider counts as a hit on it.
            return anyHitProgressFrame == currentSprite;            
        }

        public void Start(AudioSource _audioSource)
        {
            audioSource = _audioSource;

            currentPosition = startPosition = sr.transform.position;

            dead = false;

            pieceEaser = new RugsElasticEaserVector3();
            pieceEaser.dampening = 0.8f;
            pieceEaser.v1 = 0.1f;
        }

        public void Next()
        {
            ++currentSprite;

            if (currentSprite < spriteList.Length)
            {
                // A null entry in the list hides the renderer instead of showing a sprite.
                if (spriteList[currentSprite] == null)
                {
                    sr.enabled = false;
                }
                else
                {
                    sr.sprite = spriteList[currentSprite];
                }

                if (hitAudioTrigger != string.Empty)
                {
                    SFXController.Play(hitAudioTrigger, audioSource);
                }
            }

            // onLastSprite is set one step past the final index. With 3 sprites, hits move
            // currentSprite to 1, 2, then 3, and only the third hit sets it.
            if (currentSprite >= spriteList.Length)
            {
                onLastSprite = true;
            }

            if (particleSystem != null && particleFrame == currentSprite)
            {
                if (particleAudioTrigger != string.Empty)
                {
                    SFXController.Play(particleAudioTrigger, audioSource);
                }

                particleSystem.Play();
            }

            // Starts the death ease from the current position toward deadPosition with an upward
            // kick of 5, and turns off the renderer object's collider and, if configured, the hit
            // collider.
            if (deadHitNumber == currentSprite)
            {
                pieceEaser.current = currentPosition;
                pieceEaser.target = deadPosition;
                pieceEaser.velocity.y = 5;

                dead = true;
                
                var col = sr.GetComponent<Collider>();

                if (col != null)
                {
                    col.enabled = false;
                }

                if (disableColliderOnComplete && collider != null)
                {
                    collider.enabled = false;
                }

                if (deadAudioTrigger != string.Empty)
                {
                    SFXController.Play(deadAudioTrigger, audioSource);
                }
            }
        }

        internal void ApplyOffset(Vector3 offset)
        {
            if (!dead)
            {
                sr.transform.position = currentPosition + offset;
            }
            else
            {
                pieceEaser.Update();

                // Reverses vertical velocity whenever the piece drops below deadPosition.y, giving
                // a bounce.
                if (pieceEaser.current.y < deadPosition.y)
                {
                    pieceEaser.velocity.y *= -1f;
                }

                sr.transform.position = pieceEaser.current; 

                // Called from FixedUpdate, where Time.deltaTime is the fixed step, so the rotation
                // closes a fixed fraction of the gap each physics step.
                sr.transform.rotation = Quaternion.Lerp(sr.transform.rotation, Quaternion.Euler(deadRotation), Time.deltaTime * 10);                
            }
        }
    }
}
