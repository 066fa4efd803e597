/*
 * Drives a festival concert scene by tinting every sprite under the given containers with
 * stage-light colours that drift between random picks, mixing two music sources from speaker
 * counts and the mute setting, and running a one-time crowd clearing. Clearing starts once
 * FestivalSpeaker.SPEAKERS_COMPLETE is set, or through the registered cheat. ActivateClearing
 * starts a timed coroutine that disables colliders and swaps the band objects. After a 4 second
 * countdown, FixedUpdate grows a CrowdSeparator item and pulls every unfrozen ball toward a
 * sinking sphere. FixedUpdate also calls UpdateAudio every step, and Update covers only the paused
 * case.
 */
using UnityEngine;
using System.Collections;
using Rugs;
using System.Collections.Generic;

public class FestivalConcertController : MonoBehaviour
{
    /// <summary>
    /// Filled once in Start from the children of SpriteRendererToColourContainers and recoloured in
    /// every FixedUpdate.
    /// </summary>
    private List<SpriteRenderer> spriteRenderersToColor;
    private List<Rigidbody> rigidBodies;

    private float timeUntilJump = 1f;
    public Transform[] SpriteRendererToColourContainers;

    public Color[] lightColors;
    private Color currentColor;
    private Color targetColor;
    private float timeUntilColourChange;

    int[] currentRigidBodyIndex;
    /// <summary>
    /// Scratch vector reused for position and direction maths in FixedUpdate.
    /// </summary>
    Vector3 tv;

    private float timeUntilClearance = 5f;
    public Transform sphereClearing;
    SphereCollider sphereClearingCollider;

    public CrowdSeparator.CrowdSeparatorItem middleClearingSeparator;
    bool crowdClearing;

    public Transform BandMembers;
    public Transform BandMembersOnstage;

    public AudioSource musicAudioSource;
    public AudioSource musicLoudAudioSource;
    AudioLowPassFilter musicFilterLowPass;
    AudioDistortionFilter musicFilterDistortion;
    AudioReverbFilter musicFilterReverb;

    public float DistortMax;

    /// <summary>
    /// Counts down in FixedUpdate. At zero it removes the white ball's rigidbody from rigidBodies
    /// and restarts at 10 seconds.
    /// </summary>
    private float countDownToHorrificMemoryLeakFix = 10f;

    public Collider[] disableTheseCollidersWhenClearing;

    public float crowdClearingRadius = 50f;

    public float LowPassMin = 692;
    public float LowPassMax = 6092;

    public float DistortMin = 0.7f;

    /// <summary>
    /// Last mute state applied by UpdateAudio, so Update can tell when the setting changed while
    /// paused.
    /// </summary>
    bool mutedValue;

    /// <summary>
    /// Volumes read from the inspector-set sources in Start, so that unmuting restores them after
    /// UpdateAudio has zeroed the sources.
    /// </summary>
    float musicVolume = 1f;
    float musicVolumeLoud = 1f;

    CrowdSeparator crowdSeparator;

    /// <summary>
    /// Requires a CrowdSeparator on this GameObject and at least one entry in lightColors, because
    /// element 0 becomes the first target colour.
    /// </summary>
    void Start()
    {
        crowdSeparator = GetComponent<CrowdSeparator>();
        // The separator item is registered first, then placed at the clearing sphere, and
        // FixedUpdate later widens its radius in place.
        crowdSeparator.AddCrowdSeparatorItem(middleClearingSeparator);
        middleClearingSeparator.position = sphereClearing.position;

        currentColor = Color.white;
        currentColor.a = 1f;

        targetColor = lightColors[0];
        timeUntilColourChange = 1f;

        spriteRenderersToColor = new List<SpriteRenderer>();
        rigidBodies = new List<Rigidbody>();

        // Every SpriteRenderer below each container, at any depth, gets the shared light colour.
        for (int i = 0; i < SpriteRendererToColourContainers.Length; i++)
        {
            spriteRenderersToColor.AddRange(SpriteRendererToColourContainers[i].GetComponentsInChildren<SpriteRenderer>());
        }

        currentRigidBodyIndex = new int[] {
            0,
            (int)(rigidBodies.Count * 0.1f),
            (int)(rigidBodies.Count * 0.2f),
            (int)(rigidBodies.Count * 0.3f),
            (int)(rigidBodies.Count * 0.4f),
            (int)(rigidBodies.Count * 0.5f),
            (int)(rigidBodies.Count * 0.6f),
            (int)(rigidBodies.Count * 0.7f),
            (int)(rigidBodies.Count * 0.8f),
            (int)(rigidBodies.Count * 0.9f),
        };

        crowdClearing = false;

        sphereClearingCollider = sphereClearing.GetComponent<SphereCollider>();

        LevelController.instance.AddCheat("Start Clearing", Cheat);

        musicAudioSource.dopplerLevel = 0.1f;
        musicVolume = musicAudioSource.volume;
        musicVolumeLoud = musicLoudAudioSource.volume;
    }

    IEnumerator AddAudioFilters()
    {
        yield return new WaitForSeconds(0.2f);

        musicFilterLowPass = musicAudioSource.gameObject.AddComponent<AudioLowPassFilter>();
        musicFilterDistortion = musicAudioSource.gameObject.AddComponent<AudioDistortionFilter>();
        musicFilterReverb = musicAudioSource.gameObject.AddComponent<AudioReverbFilter>();
        musicFilterReverb.reverbPreset = AudioReverbPreset.Concerthall;
    }

    /// <summary>
    /// Re-entry is blocked by crowdClearing, so the sound, the coroutine and the countdown run only
    /// once even though FixedUpdate calls this repeatedly while speakers are complete.
    /// </summary>
    public void ActivateClearing()
    {
        if(crowdClearing)
        {
            return;
        }

        SFXController.Play("CONCERT_RUINED", LevelController.instance.audioSource, -1, -1, false);

        StartCoroutine(CrowdClearingSequence());
        // FixedUpdate counts this down and starts pulling the crowd only after it drops below
        // zero.
        timeUntilClearance = 4f;

        crowdClearing = true;
    }

    /// <summary>
    /// Waits are summed from Time.deltaTime frame by frame, so they stall while time is scaled to
    /// zero. The colliders go off after 2 seconds and the band swap comes 6 seconds later, 8
    /// seconds after activation.
    /// </summary>
    IEnumerator CrowdClearingSequence()
    {
        float delay = 2f;
        while(delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        for (int i = 0; i < disableTheseCollidersWhenClearing.Length; i++)
        {
            disableTheseCollidersWhenClearing[i].enabled = false;
        }

        delay = 6f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        // The off-stage band group is shown and the on-stage group is hidden.
        BandMembers.gameObject.SetActive(true);
        BandMembersOnstage.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Forces the completion flag before activating, so FixedUpdate's SPEAKERS_COMPLETE branch
    /// agrees with the clearing state.
    /// </summary>
    void Cheat()
    {
        FestivalSpeaker.SPEAKERS_COMPLETE = true;
        ActivateClearing();
    }

    void Update()
    {
        // FixedUpdate does not run while Time.timeScale is 0, so a mute toggled during a pause is
        // applied here, and only when it differs from the last applied state.
        if (Time.timeScale == 0 && mutedValue != MusicController.Instance.mute)
        {
            UpdateAudio();
        }
    }

    private void UpdateAudio()
    {
        mutedValue = MusicController.Instance.mute;

        if (!mutedValue)
        {
            // Panning works against the side with more speakers, for example right 1 and left 0
            // gives -0.5. Unity clamps panStereo to the range -1 to 1.
            musicLoudAudioSource.panStereo = (FestivalSpeaker.SPEAKER_OVER_RIGHT_COUNT - FestivalSpeaker.SPEAKER_OVER_LEFT_COUNT) * -0.5f;

            // UpdateAudio runs every FixedUpdate, so the loud track decays geometrically once
            // speakers are complete, to about 35% after 10 calls.
            if (FestivalSpeaker.SPEAKERS_COMPLETE)
            {
                musicVolumeLoud *= 0.9f;
            }
            musicLoudAudioSource.volume = musicVolumeLoud;
            musicAudioSource.volume = musicVolume;
        }
        else
        {
            musicLoudAudioSource.volume = 0;
            musicAudioSource.volume = 0;
        }
        musicAudioSource.dopplerLevel = 0;
    }

    void FixedUpdate()
    {
        // Lerping by deltaTime*4 closes a fixed fraction of the gap each step, about 8% with a
        // 0.02 second step, so colours blend instead of snapping.
        currentColor = Color.Lerp(currentColor, targetColor, Time.deltaTime * 4);
        timeUntilColourChange -= Time.deltaTime;
        // The next target comes after a random 0.2 to 1 second, and the same colour can be picked
        // again.
        if(timeUntilColourChange < 0)
        {
            timeUntilColourChange = UnityEngine.Random.Range(0.2f, 1f);
            targetColor = lightColors[UnityEngine.Random.Range(0, lightColors.Length)];
        }
        for (int i = 0; i < spriteRenderersToColor.Count; i++)
        {
            SpriteRenderer it = spriteRenderersToColor[i];
            spriteRenderersToColor[i].color = currentColor;
        }

        if (crowdClearing)
        {
            // Until the countdown set in ActivateClearing passes zero, the crowd is left alone.
            if (timeUntilClearance < 0)
            {
                tv = sphereClearing.position;
                // Each step moves the sphere 0.25% of the way toward y = 0, while the separator
                // radius eases 1% toward crowdClearingRadius and its repel multiplier eases 10%
                // toward 4.
                tv.y = Mathf.Lerp(tv.y, 0, 0.0025f);
                sphereClearing.position = tv;

                middleClearingSeparator.radius = Mathf.Lerp(middleClearingSeparator.radius, crowdClearingRadius, 0.01f);
                middleClearingSeparator.repelForceMultiplier = Mathf.Lerp(middleClearingSeparator.repelForceMultiplier, 4, 0.1f);

                for (int i = 0; i < BallManager.GetBallCount(); i++)
                {
                    BallPerson bp = BallManager.GetBall(i);
                    if (bp.freeze)
                    {
                        continue;
                    }

                    // This is the direction from the ball to the sphere centre, flattened to XZ.
                    tv = sphereClearing.position - bp.GetPosition();
                    tv.y = 0;

                    // Balls already inside the sphere's collider radius get no pull. Outside it,
                    // the pull grows with the distance past the edge, so 30 units away with radius
                    // 10 gives a vector of length 20 * 20 = 400.
                    if (tv.sqrMagnitude > sphereClearingCollider.radius * sphereClearingCollider.radius)
                    {
                        float magnitude = tv.magnitude - sphereClearingCollider.radius;
                        tv.Normalize();
                        tv *= magnitude * 20;

                        // Standing balls are damped, pushed with three times the pull, and set to
                        // walk toward the world origin at speed 28.
                        if (bp.isStanding())
                        {
                            bp.rb.velocity *= 0.8f;
                            bp.rb.AddForce(tv * 3);
                            bp.SetWalkTowards(Vector3.zero, 28);
                        }
                        else if (bp.isOnTable())
                        {
                            bp.rb.AddForce(tv);

                            // The dot product compares the XZ direction of motion with the
                            // direction from the world origin to the ball. Above 0.5 the ball is
                            // heading outward, so its velocity is reflected back, and otherwise it
                            // is damped by 20%.
                            float dot = RugsUtilities.DotXZ(bp.rb.velocity.normalized, bp.GetPosition().normalized);

                            if (dot > 0.5f)
                            {
                                bp.rb.velocity = Vector3.Reflect(bp.rb.velocity, bp.GetPosition().normalized);
                            }
                            else
                            {
                                bp.rb.velocity *= 0.8f;
                            }
                        }
                    }
                }
            }
            else
            {
                timeUntilClearance -= Time.deltaTime;
            }
        }
        else if (FestivalSpeaker.SPEAKERS_COMPLETE)
        {
            // Once the flag is set this is reached only until clearing starts, after which the
            // crowdClearing branch takes over.
            ActivateClearing();
        }

        countDownToHorrificMemoryLeakFix -= Time.deltaTime;
        if (countDownToHorrificMemoryLeakFix <= 0)
        {
            rigidBodies.Remove(BallPerson.WhiteBall1.rb);
            countDownToHorrificMemoryLeakFix = 10f;
        }

        // Applies the pan, volume and mute state every physics step.
        UpdateAudio();
    }
}
