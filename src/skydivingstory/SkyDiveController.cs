/*
 * Controls the player's sky-diving ball. Each frame it reads stick input, or a slow sine/cosine
 * drift when idle, and sets the Rigidbody's horizontal velocity, softening it near the edges of
 * the flying area. It also scrubs the SkyDiver animation, whose phase eases toward target poses.
 * In story mode it opens and closes the face's mouth in time with the music from a table of times,
 * and loads audio and the game world in the background. After 17 s, or on a jump, it runs
 * EndSequence, which centres the ball, fades the background and hands over to the game world.
 * Rings reach it through the static instance, and friends read the static diving flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;
using UnityEngine.Serialization;

public class SkyDiveController : MonoBehaviour {

    /// <summary>
    /// Reset to true in Start and cleared in EndSequence; SkyDiveFriend switches from following to
    /// drifting away once it is false.
    /// </summary>
    public static bool IamDoingSomeFuntimeDivings = true;

    bool controlVerticalSpeed;

    public delegate void ReadyForSpit();

    Animator anim;

    float currentAnimTime;

    float easedStickY;
    float rotationY;

    float targetAnimTime;

    float windDrag;
    float rollVelocity;
    float celebrationSpin;

    float currentSpeed;

    float mutedTimer;

    Vector3 velocity;
    Rigidbody rb;

    public GameObject particleObj;

    GameObject platformObj;

    Vector3 particleOffset;


    /// <summary>
    /// Assigned in Start, so the last controller to start is the one FlyRingController reaches.
    /// </summary>
    public static SkyDiveController instance;

    internal bool arrivedInCrashArea;

    internal bool stoppingParticlesForFinalEnd;

    bool hitFloor;

    bool playingOutro;

    float animSpeedMultiplier;


    AudioSource audioSource;
    AudioClip slamSound;

    Sprite mouthOpenImage;
    Sprite mouthClosedImage;
    SpriteRenderer faceSpriteRenderer;

    bool mouthOpen;

    int currentSongMouthIndex;

    float nextSongIndexPos;

    PoolPanicPlayer player;

    ParticleSystem particles;

    public ReadyForSpit OnReadyForSpit;

    public SpriteRenderer backGroundSprite;

    public Color startBGColor;
    public Color descendBGColor;
    public Color finalBGColor;

    bool tuneRecordMode;

    bool isSinging;

    int[] SkyDiveTune1 = new int[] { 1995436, 2080108, 2092339, 2115859, 2122444, 2181715, 2196767, 2208998, 2214643, 2222169, 2229695, 2240044, 2248511, 2283321, 2287084, 2321894, 2339769, 2359526, 2371756, 2442316, 2488415, 2497823, 2502527, 2536396, 2543923, 2551449, 2558035, 2565561, 2573087, 258437, 2590963, 2602252, 2607897, 2615423, 2621068, 2660582, 2667167, 2676575, 2683161, 2687865, 2691628, 2695391, 2699155, 2702918, 2709503, 2722675, 2730201, 2739609, 2746195, 2820518, 2825222, 2831807, 2840275, 2846860, 2854387, 2860031, 2870380, 2960697, 999999999 };

    /// <summary>
    /// Music times, in seconds, at which the mouth toggles. Update walks the table in order, so
    /// entries must stay ascending.
    /// </summary>
    float[] SkyDiveTune2 = new float[] { 0.9170001f, 2.581f, 2.922f, 3.434f, 3.69f, 5.269f, 5.461f, 5.738f, 5.866f, 5.994f, 6.058f, 6.186f, 6.229f, 6.357f, 6.421f, 6.506001f, 6.591f, 7.082f, 7.295001f, 8.255f, 8.597f, 9.13f, 9.322001f, 11.455f, 11.754f, 11.967f, 12.159f, 12.97f, 13.162f, 13.375f, 13.546f, 13.695f, 13.866f, 14.101f, 14.229f, 14.506f, 14.655f, 14.847f, 14.997f, 15.829f, 16.063f, 16.319f, 16.447f, 16.554f, 16.618f, 16.725f, 16.789f, 17.023f, 17.151f, 17.365f, 17.514f, 17.727f, 17.877f, 19.434f, 19.583f, 19.818f, 19.967f, 20.159f, 20.287f, 20.458f, 20.607f, 23.5f, 24f };

    /// <summary>
    /// In record mode, collects music times as text in the same "0.0f ," shape as SkyDiveTune2's
    /// entries; EndSequence logs it.
    /// </summary>
    string singingFrames = "";

    /// <summary>
    /// Spins in whichever direction the roll is already moving. Update decays the spin toward zero
    /// and zeroes the normal roll while the spin exceeds 0.01.
    /// </summary>
    public void TriggerCelebrate()
    {
        if (rollVelocity > 0)
        {
            celebrationSpin = 0.2f;
        }
        else
        {
            celebrationSpin = -0.2f;
        }
    }

    void Start() {

      particles = GetComponentInChildren<ParticleSystem>();


        stoppingParticlesForFinalEnd = false;
        IamDoingSomeFuntimeDivings = true;
        mouthOpen = false;
                currentSongMouthIndex = 0;

        audioSource = GetComponent<AudioSource>();

        // Animation phases are fractions of one loop, kept in [0,1]; 0.70 is the starting pose.
        currentAnimTime = targetAnimTime = 0.70f;

        // Expects a child named SkyFace that has a SpriteRenderer.
        faceSpriteRenderer = transform.Find("SkyFace").GetComponent<SpriteRenderer>();
        faceSpriteRenderer.gameObject.GetComponent<Renderer>().material.SetInt("_StencilVal", 1);
        this.GetComponent<Renderer>().material.SetInt("_StencilVal", 1);


            mouthOpenImage = Resources.Load<Sprite>("_Images/whiteBall_face_sing");
            mouthClosedImage = Resources.Load<Sprite>("_Images/whiteBall_face_idle");

        player = PoolPanicPlayerManager.Instance.GetPlayer(0);

        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        // Captured once, so Update can keep the particle object at the same offset from the ball
        // as it moves.
        particleOffset = particleObj.transform.position - transform.position;

        instance = this;

        hitFloor = false;

        arrivedInCrashArea = false;

        animSpeedMultiplier = 6;
   
        countDownToLook = 4;

            Vector3 dropPos = rb.transform.position;
            dropPos.y -= 1000;

            // platformObj stays null without a bonus round, which turns off both the GetUp
            // shortcut and the arrival check in Update.
            if (BonusRoundController.instance!=null)
            {
                platformObj = BonusRoundController.instance.gameObject;
            }


        if (GameController.Instance.GameMode == GameController.GameModes.Story)
        {
            if (tuneRecordMode)
            {
                // Record mode drops after 23.5 s without singing; otherwise the mouth follows
                // SkyDiveTune2 and the drop comes after 17 s.
                StartCoroutine(AutoDropInXSeconds(23.5f));
            }
            else
            {
                isSinging = true;
                StartCoroutine(AutoDropInXSeconds(17f));
            }
            if (backGroundSprite != null)
            {
                iTween.ColorTo(backGroundSprite.gameObject, this.descendBGColor, 17);
                // Scales the background linearly over 23.5 s, starting after a 3 s delay.
                iTween.ScaleTo(backGroundSprite.gameObject, iTween.Hash("x", 90f, "y", 52f, "z", 12f, "easetype", "linear", "time", 23.5f, "delay", 3f));
                backGroundSprite.material.color = this.startBGColor;
            }
            StartCoroutine(this.StoryModeSequence());
        }
        // Primes the first toggle time. This happens in every game mode.
        nextSongIndexPos = SkyDiveTune2[0];
        mutedTimer = 0;
    }

    /// <summary>
    /// Requests the two sound loads and the map load on separate frames. It then waits until
    /// MusicController sets useThisIfNotNull before starting the asynchronous world load.
    /// </summary>
    private IEnumerator StoryModeSequence()
    {
        yield return null;
        Rugs.SFXController.RequestLoad("SKYDIVE_SPIT");
        yield return null;
        Rugs.SFXController.RequestLoad("MAP_ENTER_FROM_SKYDIVE");
        yield return null;
        MusicController.Instance.BeginAsyncMapLoad();
        while (MusicController.Instance.useThisIfNotNull == null )
        {
            yield return null;
        }
        GameController.LoadGameWorldAsync();
    }

    /// <summary>
    /// Starts the ending only if nothing has set arrivedInCrashArea yet.
    /// </summary>
    private IEnumerator AutoDropInXSeconds( float x)
    {
        yield return new WaitForSeconds(x);

        if (!this.arrivedInCrashArea)
        {
            StartCoroutine(this.EndSequence());
        }
    }

    /// <summary>
    /// Raises OnReadyForSpit only when a handler is attached.
    /// </summary>
    public void AnimationSpitNotification()
    {
        if (OnReadyForSpit != null)
        {
            OnReadyForSpit();
        }
    }

    public void AnimationSpitStartNotification()
    {
        Rugs.SFXController.Play("SKYDIVE_SPIT", this.audioSource );
    }
    public void AnimationSpitBadStartNotification()
    {

    }

    public void TriggerSpit()
    {
        nextSongIndexPos-=.4f; // catch up a bit - better to spit slightly early than slightly late
        anim.SetTrigger("Spit");
    }

    /// <summary>
    /// Sets both triggers, so the animator can take the bad-spit path from a normal spit.
    /// </summary>
    public void TriggerSadSpit()
    {
        anim.SetTrigger("Spit");
        anim.SetTrigger("SpitBad");


    }

    void Update() {

        bool toggle = false;

        try
        {

            if (MusicController.Instance != null && !tuneRecordMode && isSinging)
            {

                // mutedTimer serves as the clock while the music is muted. Otherwise the looper's
                // time plus 0.2 s is used, so the mouth leads the audio slightly.
                mutedTimer += Time.deltaTime;

                float time = mutedTimer;
                if (MusicController.Mute==false)
                {
                    time = MusicController.Instance.musicLooper.currentTime + 0.2f;
                }

                // A loop rather than a single check, so every toggle time passed during one long
                // frame is consumed, each flipping mouthOpen. Example: at time 2.6 with the next
                // time at 2.581, the index moves to 2 and the next time becomes 2.922.
                while (nextSongIndexPos <= time)
                {

                    ++currentSongMouthIndex;
                    mouthOpen = !mouthOpen;

                    if (currentSongMouthIndex < this.SkyDiveTune2.Length)
                    {
                        nextSongIndexPos = this.SkyDiveTune2[currentSongMouthIndex] ;


                    }
                    else
                    {
                        // Past the end of the table the mouth closes and the next check moves 60 s
                        // ahead.
                        nextSongIndexPos += 60;
                        mouthOpen = false;
                    }
                    toggle = true;

                }
            }
        }
        catch (System.Exception e)
        {

        }

        if (tuneRecordMode)
        {
            // Holding jump opens the mouth and releasing it closes it. Each change appends the
            // current music time to singingFrames.
            if (mouthOpen && !player.Input.GetJump())
            {
                mouthOpen = false;
                toggle = true;
                UnityEngine.Debug.Log(MusicController.Instance.musicLooper.currentTime);
                singingFrames += MusicController.Instance.musicLooper.currentTime.ToString() + "f ,";


            }
            else if (!mouthOpen && player.Input.GetJump())
            {
                UnityEngine.Debug.Log(MusicController.Instance.musicLooper.currentTime);
                singingFrames += MusicController.Instance.musicLooper.currentTime.ToString() + "f ,";
                mouthOpen = true;
                toggle = true;
            }
        }

        // The animator is only updated on a change. Each opening picks one of two variants at
        // random.
        if (toggle)
        {
            anim.SetBool("MouthOpen", mouthOpen);


            if (mouthOpen)
            {
                anim.SetBool("Alternate", Random.value > 0.5f);
            }


        }


        // Fetches player 0 again whenever the stored player's input is the blank type.
        if (player.Input is PoolPanicInputBlank)
        {
            player = PoolPanicPlayerManager.Instance.GetPlayer(0);
        }

        float inputX = player.Input.GetWalkX();
        float inputY = player.Input.GetWalkY();


        // Without stick input, slow sine and cosine curves give a gentle drift, up to 0.3 across
        // and 0.5 forward.
        if (!player.Input.IsWalking()) {
            inputX = Mathf.Sin(Time.timeSinceLevelLoad * .9f) * 0.3f;
            inputY = Mathf.Cos(Time.timeSinceLevelLoad * 1.2f) * 0.5f;
                  }

      // rotationY eases toward stick X. The body is laid flat, 90° about X, then banked by up to
      // 45° opposite the stick.
      rotationY = Mathf.Lerp(rotationY, inputX, Time.deltaTime);

      transform.localRotation = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(rotationY * -45f, Vector3.forward);

        easedStickY = Mathf.Lerp(easedStickY, inputY * 0.5f, Time.deltaTime * 0.5f);

        // windDrag swings between 0 and 1 twice per animation loop, peaking at phases 0 and 0.5.
        // The camera offset below drops from 60 to 20 as it peaks.
        windDrag = Mathf.Cos((currentAnimTime % .5f) * 4f * Mathf.PI) * .5f + .5f;

        float wobbleCurve = 1-(Mathf.Cos(currentAnimTime * Mathf.PI * 8f) * 0.5f + 0.5f);

        float wobbleCurveFBK = ((currentAnimTime % .5f < .25f)  ? 1f : -1f);



        CameraControllerSimpleY.instance.camera.fieldOfView = Mathf.Lerp(CameraControllerSimpleY.instance.camera.fieldOfView, 60f, Time.deltaTime * 2f);

        float baseAnimationVelocity = 0;
        float wobbleSpin = 0;
        if (!this.arrivedInCrashArea) {

            CameraControllerSimpleY.instance.targetYOffset = 60-(windDrag*40);
            CameraControllerSimpleY.instance.ApplyScreenShake(0.1f);

            // After the first second, GetUp moves the ball to 25 units above the platform, inside
            // the 125-unit arrival band, so the arrival check fires right away.
            if (player.Input.GetUp())
            {
                if (Time.timeSinceLevelLoad > 1 && platformObj != null )
                {
                    var pos = transform.position;
                    pos.y = platformObj.transform.position.y + 25;
                    transform.position = pos;
                }
            }

            if (platformObj != null)
            {
                // Reaching 125 units above the platform ends player control.
                if (this.transform.position.y <= platformObj.transform.position.y + 125) {

                    NotifyArrivedAtTarget();
                }
            }

            velocity.x = inputX;
            velocity.z = inputY;

            float aimX = player.Input.GetAimX();
            float aimY = player.Input.GetAimY();


            baseAnimationVelocity = velocity.z * 0.1f;
            wobbleSpin = 0;

            // When diving (aim up, soft fire or jump), the target is 0.25 or 0.75, whichever is in
            // the current half of the loop; otherwise the pose settles on 0 or 0.5.
            if (aimY > 0.25f || player.Input.GetFireSoft()  || player.Input.GetJump() ) {
                //faster 
                if (currentSpeed > currentMaxSpeed * 0.99f) {
                    currentSpeed = Mathf.Lerp(currentSpeed, currentMaxSpeed, Time.deltaTime);
                } else {
                    //speed up a little more
                    currentSpeed -= Time.deltaTime * 0.01f;
                }
                if (currentAnimTime < 0.5f) {
                    targetAnimTime = 0.25f;
                } else {
                    targetAnimTime = 0.75f;
                }

            } else {
                //slower
                if (currentSpeed > currentMinSpeed) {
                    currentSpeed = currentMinSpeed;
                } else {
                    currentSpeed += Time.deltaTime * 0.1f;
                }
                if (currentAnimTime < 0.25f || currentAnimTime > 0.75f) {
                    targetAnimTime = 0.0f;
                } else {
                    targetAnimTime = 0.5f;
                }
            }



            // Stick input in [-1,1] becomes a horizontal speed of up to 10.
            velocity *= 10f;

            float area01 = 0;
            // Applies only when moving further outward. From |x| = 29 to 58 the factor cos(π/2 +
            // a·π/2) + 1 falls from 1 to 0. Example: at x = 43.5, area01 = 0.75·2 - 1 = 0.5, so
            // the factor ≈ 0.29.
            if ((velocity.x > 0 && transform.position.x > 0) || (velocity.x < 0 && transform.position.x < 0)) {
                area01 = Mathf.Abs(transform.position.x) / this.flyAreaWidth;
                area01 = Mathf.Clamp(area01 * 2f - 1f, 0f, 1f);
                velocity.x *= Mathf.Cos((Mathf.PI / 2f) + (area01 * (Mathf.PI / 2f))) + 1f;
            }

            if ((velocity.z > 0 && transform.position.z > 0) || (velocity.z < 0 && transform.position.z < 0)) {
                area01 = Mathf.Abs(transform.position.z) / this.flyAreaHeight;
                area01 = Mathf.Clamp(area01 * 2f - 1f, 0f, 1f);
                velocity.z *= Mathf.Cos((Mathf.PI / 2f) + (area01 * (Mathf.PI / 2f))) + 1f;
            }

            // In story mode a jump ends the dive early. EndSequence's guard keeps repeated starts
            // from running it twice.
            if (  !tuneRecordMode && GameController.Instance.GameMode == GameController.GameModes.Story )
            {
                if ( player.Input.GetJump() ) {
   
                    StartCoroutine(EndSequence());
                }



            }

        } else {


            // After arrival, horizontal motion stops and vertical speed is taken from the
            // Rigidbody until hitFloor is set.
            velocity.x = 0;
            velocity.z = 0;
            if (hitFloor) {
                velocity.y = 0;
            } else
                velocity.y = rb.velocity.y;


            animSpeedMultiplier = 20;

            // For countDownToLook seconds (4, from Start) the diving poses are held, then the pose
            // settles on 0 or 0.5.
            if (countDownToLook > 0) {
                countDownToLook -= Time.deltaTime;
                if (currentAnimTime < 0.5f) {
                    targetAnimTime = 0.25f;
                } else {
                    targetAnimTime = 0.75f;
                }

            } else {

                     if (currentAnimTime < 0.25f || currentAnimTime > 0.75f) {
                     targetAnimTime = 0.0f;
                 } else {
                     targetAnimTime = 0.5f;
                     }

            
            }


        }


        // rel is how far the phase still has to go; values above 0.5 are replaced by 1 - rel, e.g.
        // 0.7 becomes 0.3.
        float rel = baseAnimationVelocity + targetAnimTime - currentAnimTime;
        if (rel > 0.5f) {
            rel = 1f - rel;
        }
        rollVelocity = Mathf.Lerp(rollVelocity, rel, Time.deltaTime * 2);

        // Damps the roll each frame, e.g. by 0.95 at 60 fps.
        float mod = 1 - Time.deltaTime * 3f;
        rollVelocity *= mod;

        celebrationSpin = Mathf.Lerp(celebrationSpin, 0, Time.deltaTime);

        if (Mathf.Abs(celebrationSpin) > 0.01f) {
            rollVelocity = 0;
        }

         // LerpAngle works in degrees, so the phase is scaled to 0–360 and back. The lines below
         // wrap it once into [0,1].
         currentAnimTime = Mathf.LerpAngle(currentAnimTime * 360f, (currentAnimTime + rollVelocity + celebrationSpin) * 360f, Time.deltaTime * animSpeedMultiplier) / 360f;


        if (currentAnimTime > 1)
            currentAnimTime--;
        else if (currentAnimTime < 0)
            currentAnimTime++;

        rb.velocity = velocity;

        // Scaled by 0.98, so phase 1 lands at 98% of the clip.
        this.anim.Play("SkyDiver", 0, currentAnimTime * 0.98f);
        particleObj.transform.position = particleOffset + transform.position;

        if (BonusRoundController.instance != null)
        {
            // Sets BonusRoundController.PlayerY to this height; FlyRingController reads it to
            // place its ghost rings.
            BonusRoundController.instance.PlayerY = transform.position.y;

        }
    }


    /// <summary>
    /// The guard lets the rest run only once. It also skips the ending entirely if
    /// NotifyArrivedAtTarget set the flag first. After the guard: wait 2 s; play the sound and
    /// clear the diving flag; start a 2.8 s move to x = z = 0; after 1 s, stop particles and fade
    /// colours over 2 s; after 2 s, ready the world load; after 8 s, load it; after 1 s, ready it
    /// again; after 5 s, LoadGameWorld(0).
    /// </summary>
    public IEnumerator EndSequence()
    {
        if (this.arrivedInCrashArea)
        {
            // we triggered something else already
            yield break;
        }

        if (tuneRecordMode)
        {
            UnityEngine.Debug.Log(singingFrames);
        }
        this.arrivedInCrashArea = true;

        float timer = 2;

        // Each wait yields before counting down, so at least one frame passes.
        while (timer>0)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        Rugs.SFXController.Play("MAP_ENTER_FROM_SKYDIVE", RugsGlobals.Instance.audioSource);

        SkyDiveController.IamDoingSomeFuntimeDivings = false;

        Vector3 centerBallPosition = this.transform.position;
        centerBallPosition.x = centerBallPosition.z = 0;

        iTween.MoveTo(this.gameObject, iTween.Hash("x", 0f,"z",0f, "easetype", "easeInOutQuad", "time", 2.8f));


        timer = 1;

        while (timer > 0)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        this.stoppingParticlesForFinalEnd = true;
        if (this.particles!=null)
        {
            this.particles.Stop();
        }

        Camera.main.GetComponent<CameraBGColorController>().TweenToColor( GlobalStuff.ColorBrightMuscle, 2);
        iTween.ColorTo(this.backGroundSprite.gameObject, this.finalBGColor, 2);
        CameraControllerSimpleY.instance.targetYOffset = 75;

        timer = 2;

        while (timer > 0)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        GameController.LoadGameWorldAsyncReadyForFinalising();

        timer = 8;

        while (timer > 0)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        GameController.LoadGameWorldAsync();

        timer = 1;

        while (timer > 0)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        GameController.LoadGameWorldAsyncReadyForFinalising();

        timer = 5;

        while (timer > 0)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        GameController.LoadGameWorld(0);


    }

    float countDownToMap = 2.7f;

    float countDownToLook=2;


    /// <summary>
    /// Sizes used by the edge slowdown in Update: slowing starts at half of each value and outward
    /// motion reaches zero at the full value.
    /// </summary>
    float flyAreaWidth = 58;
    float flyAreaHeight = 22;

    float currentMaxSpeed =-20;
    float currentMinSpeed = -10;

    /// <summary>
    /// Ends player control and stops the trail particles. Because the flag is now set, a later
    /// EndSequence or AutoDropInXSeconds does nothing.
    /// </summary>
    void NotifyArrivedAtTarget()
    {
        this.arrivedInCrashArea = true;
        particleObj.GetComponent<ParticleSystem>().Stop();
        if (BonusRoundController.instance != null)
        {
            BonusRoundController.instance.NotifyInCrashArea();
        }
    }

    void NotifyHitFloor()
    {
        this.arrivedInCrashArea = true;

        audioSource.Stop();
        audioSource.loop = false;
        audioSource.PlayOneShot(this.slamSound);

        // A much larger shake than the 0.1 applied each frame while flying.
        CameraControllerSimpleY.instance.ApplyScreenShake(6.5f);

        if (BonusRoundController.instance != null)
        {
            BonusRoundController.instance.NotifyHitFloor(this.gameObject);

        }

    }

    /// <summary>
    /// Only objects tagged SkyDiveMat count as the floor.
    /// </summary>
    public void OnCollisionEnter(Collision collision) {

        if (collision.gameObject.CompareTag("SkyDiveMat")) {

            NotifyHitFloor();

        }
    }



}
