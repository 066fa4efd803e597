/*
 * Gives one ball character its sounds. Start attaches five AudioSources to the ball's Rigidbody
 * object, sets their 3D falloff, asks SFXController to load named sounds, loads clip lists from
 * Resources and builds per-type sound hashes from the ball's type name. PlaySound then routes each
 * gameplay event to SFXController or to one of those sources. Update crossfades the two looping
 * roll sources by ball speed while the rolling flag is set, and EndLoopingSounds silences the
 * loops. Start must run before Update or PlaySound, because every AudioSource field stays null
 * until then.
 */
using System.Collections.Generic;
using Rugs;
using UnityEngine;

[System.Serializable]
public class BallAudioManager
{
    /// <summary>
    /// Events that PlaySound handles; BallDrop, CushionHitSound and BallDodge fall through without
    /// playing anything.
    /// </summary>
    public enum AudioEventType
    {
        StepSound,
        CushionHitSound,
        BallDrop,
        BallRoll,
        CueOpen,
        CueHit,
        BallCollisionHard,
        BallCollisionSoft,
        BallCollisionCushion,
        StartSkid,
        EndSkid,
        BallExcited,
        BallKnockedOffFeet,
        BallPotted,
        BallPottedBad,
        BallDodge,
        Angry,
        Slam,
        Tense,
        Roar
    }

    private AudioSource audioSourceWalk;
    private AudioSource audioSourceRollSlow;
    private AudioSource audioSourceRollFast;
    private AudioSource audioSourceBreaking;
    /// <summary>
    /// Short-range source: Start gives it linear falloff between 25 and 50 units, unlike the other
    /// sources.
    /// </summary>
    internal AudioSource audioLowRange;

    float rollVol;
    float rollVolSpeed;
    /// <summary>
    /// Set by the BallRoll event and cleared when the ball stands or EndLoopingSounds runs; Update
    /// only touches the roll volumes while it is true.
    /// </summary>
    bool rolling;

    private AudioSource audioSourceBumps;

    //Step SFX
    List<AudioClip> stepSounds;
    AudioClip soundCueOpen;
    AudioClip soundCueHit;

    //Roll SFX
    AudioClip soundRollSlow;
    AudioClip soundRollFast;
    /// <summary>
    /// Speed thresholds for the roll crossfade: below SpeedSlow only the slow loop sounds, and at
    /// SpeedFast or above only the fast loop does.
    /// </summary>
    float SpeedFast = 125f;
    float SpeedSlow = 60f;

    //Brake SFX
    AudioClip soundBreakStart;
    AudioClip soundBreakLoop;
    AudioClip soundBreakEnd;

    //Knock Off Feet SFX
    List<AudioClip> soundKnockedOffFeet;
    /// <summary>
    /// Stays -1 until Start hashes "BALL_KNOCKED_" plus the upper-case type name.
    /// </summary>
    int ballKnockHash = -1;

    //Aggro SFX
    List<AudioClip> soundRoar;
    AudioClip soundExcited;
    int ballHitHash = -1;
    int ballExcitedHash = -1;
    AudioClip soundAngry;
    AudioClip soundSlam;

    //Impact SFX
    List<AudioClip> soundCollisionHard;
    List<AudioClip> soundCollisionSoft;
    List<AudioClip> soundCollisionCushion;

    //StringBuilder
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(64);
    BallPerson ballPerson;
    /// <summary>
    /// Static, so the hash is computed once and shared by every ball; -1 marks it as not yet
    /// computed.
    /// </summary>
    public static int BALL_STEP = -1;
    string uppercaseTypeName;
    string typeName;

    public BallAudioManager()
    {
    }

    /// <summary>
    /// Must be called once, before Update or PlaySound, since it creates every AudioSource this
    /// class uses.
    /// </summary>
    public void Start(BallPerson _ballPerson)
    {
        rolling = false;
        ballPerson = _ballPerson;


        this.audioSourceWalk = ballPerson.rb.gameObject.AddComponent<AudioSource>();
        this.audioSourceRollSlow = ballPerson.rb.gameObject.AddComponent<AudioSource>();
        this.audioSourceRollFast = ballPerson.rb.gameObject.AddComponent<AudioSource>();
        this.audioSourceBreaking = ballPerson.rb.gameObject.AddComponent<AudioSource>();
        this.audioLowRange = ballPerson.rb.gameObject.AddComponent<AudioSource>();
        audioLowRange.maxDistance = 10f;

        // A spatialBlend of 1 makes these sources fully 3D, so volume depends on distance from the
        // listener.
        audioSourceWalk.spatialBlend = audioLowRange.spatialBlend = audioSourceBreaking.spatialBlend = audioSourceRollFast.spatialBlend = audioSourceRollSlow.spatialBlend = 1;
        audioSourceWalk.rolloffMode = audioLowRange.rolloffMode = audioSourceBreaking.rolloffMode = audioSourceRollFast.rolloffMode = audioSourceRollSlow.rolloffMode = AudioRolloffMode.Logarithmic;
        audioSourceWalk.maxDistance = audioSourceBreaking.maxDistance = audioSourceRollFast.maxDistance = audioSourceRollSlow.maxDistance = 180;

        // With logarithmic rolloff, these sources stay at full volume up to 60 units and fade out
        // by 180.
        audioSourceWalk.minDistance = audioSourceBreaking.minDistance = audioSourceRollFast.minDistance = audioSourceRollSlow.minDistance = 60;

        // The min and max set here replace the earlier maxDistance of 10, giving this source a
        // linear fade from 25 to 50 units.
        audioLowRange.minDistance = 25;
        audioLowRange.maxDistance = 50;
        audioLowRange.rolloffMode = AudioRolloffMode.Linear;

        // Doppler is off, so a fast-moving ball does not change the pitch of its sounds.
        audioLowRange.dopplerLevel = audioSourceWalk.dopplerLevel = audioSourceBreaking.dopplerLevel = audioSourceRollFast.dopplerLevel = audioSourceRollSlow.dopplerLevel = 0;

        audioSourceRollSlow.loop = true;
        audioSourceRollFast.loop = true;
        audioSourceBreaking.loop = true;

        // Only the two roll loops go through the shared mixer group; the other sources play
        // without one.
        audioSourceRollSlow.outputAudioMixerGroup = SFXController.Instance.mixerGroup;
        audioSourceRollFast.outputAudioMixerGroup = SFXController.Instance.mixerGroup;

        audioSourceBreaking.playOnAwake = false;

        SFXController.RequestLoad("BALL_ROLL_SLOW");
        SFXController.RequestLoad("BALL_ROLL_FAST");

        // Lazy one-time hash; later instances reuse the stored value.
        if (BALL_STEP == -1)
        {
            BALL_STEP = Animator.StringToHash("BALL_STEP");
        }
        SFXController.RequestLoad(BALL_STEP);

        this.stepSounds = new List<AudioClip>();
        for (int i = 1; i <= 8; i++)
        {
            // Resetting Length reuses the one builder's buffer for each path instead of allocating
            // a new builder.
            this.stringBuilder.Length = 0;
            this.stringBuilder.Append("_Audio/_SFX/Step").Append(i.ToString());
            this.stepSounds.Add(Resources.Load<AudioClip>(this.stringBuilder.ToString()));
        }

        SFXController.RequestLoad("CUE_AIM_OPEN");
        SFXController.RequestLoad("CUE_AIM_HIT");

        this.soundCollisionSoft = new List<AudioClip>();
        this.soundCollisionHard = new List<AudioClip>();
        for (int i = 1; i <= 4; i++)
        {
            this.stringBuilder.Length = 0;
            this.stringBuilder.Append("_Audio/_SFX/SoftBallCollision").Append(i.ToString());
            this.soundCollisionSoft.Add(Resources.Load<AudioClip>(this.stringBuilder.ToString()));
            this.stringBuilder.Length = 0;
            this.stringBuilder.Append("_Audio/_SFX/HardBallCollision").Append(i.ToString());
            this.soundCollisionHard.Add(Resources.Load<AudioClip>(this.stringBuilder.ToString()));
        }

        this.soundCollisionCushion = new List<AudioClip>();
        for (int i = 1; i <= 8; i++)
        {
            this.stringBuilder.Length = 0;
            this.stringBuilder.Append("_Audio/_SFX/SideCollision").Append(i.ToString());
            this.soundCollisionCushion.Add(Resources.Load<AudioClip>(this.stringBuilder.ToString()));
        }

        this.soundBreakStart = Resources.Load<AudioClip>("_Audio/_SFX/SkidInitiate");
        this.soundBreakLoop = Resources.Load<AudioClip>("_Audio/_SFX/Skid");
        // The skid loop clip is assigned in advance and stopped, so the breaking source stays
        // silent until a StartSkid event.
        this.audioSourceBreaking.clip = soundBreakLoop;
        this.audioSourceBreaking.Stop();
        this.soundBreakEnd = Resources.Load<AudioClip>("_Audio/_SFX/SkidEnd");

        // The type name indexes a name table by the enum's integer value, and a non-empty
        // alternateTypeName overrides it. The result names the excited clip and forms the hashed
        // keys: for a name "X", the keys are "BALL_EXCITED_X" and "BALL_KNOCKED_X".
        typeName = BallPerson.BallPersonTypeNames[(int)ballPerson.ballPersonType];
        if (!string.IsNullOrEmpty(ballPerson.alternateTypeName))
        {
            typeName = ballPerson.alternateTypeName;
        }
        this.stringBuilder.Length = 0;
        this.stringBuilder.Append("_Audio/_SFX/").Append(typeName).Append("Entry");
        soundExcited = Resources.Load<AudioClip>(this.stringBuilder.ToString());
        
        uppercaseTypeName = typeName.ToUpper();

        this.stringBuilder.Length = 0;
        this.stringBuilder.Append("BALL_EXCITED_").Append(uppercaseTypeName);
        ballExcitedHash = Animator.StringToHash(this.stringBuilder.ToString());
        this.stringBuilder.Length = 0;
        this.stringBuilder.Append("BALL_KNOCKED_").Append(uppercaseTypeName);
        ballKnockHash = Animator.StringToHash(this.stringBuilder.ToString());

        soundRoar = new List<AudioClip>();

        // Only the Grizzley type gets roar clips, so for every other type the list stays empty and
        // Roar plays nothing.
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Grizzley)
        {
            for (int i = 1; i <= 4; i++)
            {
                this.stringBuilder.Length = 0;
                this.stringBuilder.Append("_Audio/_SFX/REPLACE/grizzlyroar-").Append(i.ToString());
                this.soundRoar.Add(Resources.Load<AudioClip>(this.stringBuilder.ToString()));
            }
        }
    }

    public void Update()
    {
        if (this.rolling)
        {
            // The roll clips are fetched lazily: while rolling and still unset, GetClip is retried
            // every frame, and once the slow clip arrives both loops get their clips and start.
            if (this.soundRollSlow == null)
            {
                this.soundRollSlow = SFXController.GetClip("BALL_ROLL_SLOW", true);
                this.soundRollFast = SFXController.GetClip("BALL_ROLL_FAST", true);
                if (this.soundRollSlow != null)
                {
                    this.audioSourceRollSlow.clip = this.soundRollSlow;
                    this.audioSourceRollFast.clip = this.soundRollFast;
                    this.audioSourceRollSlow.Play();
                    this.audioSourceRollFast.Play();
                }
            }

            // Standing ends the roll by zeroing and stopping both loops; clearing rolling makes
            // later frames skip this block.
            if (ballPerson.isStanding())
            {
                this.rolling = false;
                this.audioSourceRollSlow.volume = 0f;
                this.audioSourceRollFast.volume = 0f;
                this.audioSourceRollSlow.Stop();
                this.audioSourceRollFast.Stop();
            }
            else if (ballPerson.speed < SpeedSlow)
            {
                this.audioSourceRollFast.volume = 0;
                this.audioSourceRollSlow.volume = ballPerson.speed / (SpeedSlow);
            }
            else
            {
                // Fast volume rises from 0 at speed 60 to 1 at speed 125, and the slow loop takes
                // the rest. At 92.5 both are 0.5; at 200 the ratio is about 2.15, clamped to 1,
                // which leaves the slow loop at 0.
                this.audioSourceRollFast.volume = Mathf.Min((ballPerson.speed - SpeedSlow) / (SpeedFast - SpeedSlow),1);
                this.audioSourceRollSlow.volume = 1 - this.audioSourceRollFast.volume;
            }
        }
    }

    public void EndLoopingSounds()
    {
        // The null checks let this run safely before Start has created the sources.
        if (this.rolling && this.audioSourceRollFast != null && this.audioSourceRollSlow != null)
        {
            this.rolling = false;
            this.audioSourceRollSlow.volume = 0f;
            this.audioSourceRollFast.volume = 0f;
            this.audioSourceRollSlow.Stop();
            this.audioSourceRollFast.Stop();
        }

        if (this.audioSourceBreaking != null)
        {
            if(this.audioSourceBreaking.isPlaying)
                this.audioSourceBreaking.Stop();
        }
    }

    /// <summary>
    /// A stepVol of -1 means "pick a random volume from 0.5 to 1". Only the Angry case uses stepVol
    /// and the random pitch.
    /// </summary>
    public void PlaySound(AudioEventType type, float stepVol = -1f)
    {
        if (stepVol == -1f)
        {
            stepVol = UnityEngine.Random.Range(0.5f, 1f);
        }
        float stepPitch = UnityEngine.Random.Range(0.95f, 1.05f);

        switch (type)
        {
            case AudioEventType.BallDrop:
                break;
            // Both loops start at zero volume; Update sets their volumes from speed on the
            // following frames.
            case AudioEventType.BallRoll:
                this.audioSourceRollSlow.volume = 0;
                this.audioSourceRollFast.volume = 0;
                this.audioSourceRollSlow.Play(0);
                this.audioSourceRollFast.Play(0);
                this.rolling = true;
                break;

            case AudioEventType.CueHit:
                SFXController.Play("CUE_AIM_HIT", audioSourceWalk);
                break;

            case AudioEventType.CueOpen:
                SFXController.Play("CUE_AIM_OPEN", audioSourceWalk);
                break;

            case AudioEventType.CushionHitSound:
                break;
            case AudioEventType.StepSound:
                SFXController.Play(BALL_STEP, audioSourceWalk);
                break;

            case AudioEventType.BallCollisionSoft:
                SFXController.Play("BALL_SOFT_COLLISION", audioSourceWalk);
                break;
            case AudioEventType.BallCollisionHard:
                SFXController.Play("BALL_HARD_COLLISION", audioSourceWalk);
                break;
            case AudioEventType.BallCollisionCushion:
                SFXController.Play("BALL_CUSHION_COLLISION", audioSourceWalk);
                break;

            // The skid start plays once on the walk source, while the loop plays on the separate
            // breaking source so that EndSkid can stop it alone.
            case AudioEventType.StartSkid:
                SFXController.Play("BALL_SKID_START", audioSourceWalk);
                SFXController.Play("BALL_SKID_LOOP", audioSourceBreaking);
                break;
            case AudioEventType.EndSkid:
                // The end sound only plays if the skid loop is running, so repeated EndSkid events
                // do nothing.
                if (this.audioSourceBreaking.isPlaying)
                {
                    SFXController.Play("BALL_SKID_END", audioSourceWalk);
                    this.audioSourceBreaking.Stop();
                }
                break;
            case AudioEventType.BallExcited:
                SFXController.Play(ballExcitedHash, audioSourceWalk);
                break;
            case AudioEventType.Tense:
                SFXController.Play("BALL_EXCITED_MUSCLE", audioSourceWalk);
                break;
            case AudioEventType.BallKnockedOffFeet:
                SFXController.Play(ballKnockHash, audioSourceWalk);
                break;

            case AudioEventType.BallDodge:

                break;

            case AudioEventType.BallPotted:
                // Plays on the level's shared non-looping source rather than the ball's own
                // sources. The key is built per call from the type name, for example
                // "BALL_POTTED_" plus the upper-case name.
                SFXController.Play("BALL_POTTED_" + uppercaseTypeName, LevelController.instance.audioSourceNoneLooping);
                break;

            case AudioEventType.BallPottedBad:
                SFXController.Play("BALL_POTTED_BAD", LevelController.instance.audioSourceNoneLooping);
                break;

            case AudioEventType.Angry:
                // The pitch stays on the walk source after this call and also affects sounds
                // played later on it.
                this.audioSourceWalk.pitch = stepPitch;
                this.audioSourceWalk.PlayOneShot(soundAngry, stepVol);
                break;
            case AudioEventType.Slam:
                SFXController.Play("SLAM", audioSourceWalk);
                break;

            case AudioEventType.Roar:
                // The guard keeps non-Grizzley balls, whose roar list is empty, from indexing into
                // it. The integer Random.Range excludes its maximum, so the index always falls
                // between 0 and Count - 1.
                if (this.soundRoar.Count > 0)
                    this.audioSourceWalk.PlayOneShot(this.soundRoar[UnityEngine.Random.Range(0, this.soundRoar.Count)], 0.45f);
                break;
        }
    }

    public void PlayStep()
    {
        float stepVol = Random.Range(0.5f, 1f);
    }
}
