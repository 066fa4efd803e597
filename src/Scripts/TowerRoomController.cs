/*
 * Runs the tower room. The white ball walks in, and whenever it passes plus or minus fullRotation
 * in x, the room is scrolled back under it. Each scroll turns a screw animation and the bubble
 * character's gaze, so the room acts like an endless turning cylinder. Saved activation picks the
 * music in Awake. Start either lights the room at once or waits for the bank button, whose
 * completion plays the activation sequence and saves it. Until then the symbols flash random hues,
 * while FixedUpdate eases wall, floor and symbol colours toward targets that LightEmUp steps
 * through.
 */
using UnityEngine;
using System.Collections;
using Rugs;
using Rugs.XNet.Unity.UI;

public class TowerRoomController : SceneMusicAudioClip
{
    public float startRotation = 20f;
    public float fullRotation = 30f;
    /// <summary>
    /// Overwritten in Start with fullRotation minus startRotation.
    /// </summary>
    public float distanceBetweenStartAndFull = 30f;

    public float centralColumnRotationMultiplier = 0.2f;
    public float screwSpeedMultiplier = 0.4f;

    public Transform roomPan;
    public Transform roomDoorA;
    public Transform roomDoorB;
    public Transform centralColumn;

    Vector3 tv;

    float percentOfLock;

    public BankButton bankButton;

    public Transform enterFromHereIfNotUsedDoor;

    Animator anim;

    public Animator bubbleBoyAnimator;

    float walkInTimer;

    /// <summary>
    /// Room movement summed by MoveRoom since the last FixedUpdate, which reads it for the gaze and
    /// then resets it.
    /// </summary>
    float movementSinceFixedUpdate;

    float faceHPosition;
    /// <summary>
    /// Normalized screw animation time that MoveRoom keeps wrapped into 0 to 1.
    /// </summary>
    float screwThreadTime;

    int KEY_SCREW_ROTATE;

    public SpriteRenderer SpriteRsWall;
    public SpriteRenderer SpriteRsSymbols;
    public SpriteRenderer SpriteRsFloor;

    public Color colourWallMid;
    public Color colourWallFinal;

    public Color colourSymbolsMid;
    public Color colourSymbolsFinal;

    public Color colourFloorMid;
    public Color colourFloorFinal;

    Color colourWallTarget;
    Color colourFloorTarget;
    Color colourSymbolsTarget;

    public int DoorIndex;

    /// <summary>
    /// Share of the colour gap closed each FixedUpdate; LightEmUp lowers it to 0.02 for the mid
    /// phase.
    /// </summary>
    float mainColourTweenSpeed = 0.1f;

    bool flashSymbols = false;
    float timeUntilNextFlash = 1;

    public ParticleSystem smokeParticles;

    /// <summary>
    /// Hue, saturation, value and alpha of the symbols' starting colour, so flashing changes only
    /// the hue.
    /// </summary>
    float h, s, v, a;

    AudioSource audioSource;
    AudioSource audioSourceLoops;

    public AudioClip onMusic;
    public AudioClip offMusic;

    public GameObject[] enableTheseWhenRoomActive;

    public override void Awake()
    {
        base.Awake();

        // update music clip
        if (GameController.Instance.saveData.IsTowerRoomActive(DoorIndex, PoolPanicSaveData.TowerRoomTypes.Activated))
        {
            SceneMusicAudioClip.Instance.music = onMusic;
        }
        else
        {
            SceneMusicAudioClip.Instance.music = offMusic;
        }
    }

    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();

        Destroy(BallPerson.WhiteBall1.rb.GetComponent<AudioListener>());

        KEY_SCREW_ROTATE = Animator.StringToHash("ScrewRotate");

        anim = GetComponent<Animator>();

        distanceBetweenStartAndFull = fullRotation - startRotation;

        WhiteBallController.P1.disableAim = true;

        Color col = PocketFlareFlyToBlackBall.defaultColor;
        col.a = 0.1f;

        movementSinceFixedUpdate = 0;

        walkInTimer = 1.5f;

        if (enterFromHereIfNotUsedDoor != null && !GameController.Instance.towerRoomEnteredThroughDoor)
        {
            // Shifts roomPan left by the x gap between the alternate entrance and door A; entrance
            // x 12 and door x 2 move it 10 units left.
            roomPan.position -= Vector3.right * (enterFromHereIfNotUsedDoor.position.x - roomDoorA.position.x);

            // The ball is hidden, then after one second rolls out with a push backward.
            StartCoroutine(StartBallRollingOut());
        }

        flashSymbols = true;

        Rugs.SFXController.Play("TOWER_ROOM_ENTER_" + DoorIndex, audioSource);

        bubbleBoyAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        if (GameController.Instance.saveData.IsTowerRoomActive(DoorIndex, PoolPanicSaveData.TowerRoomTypes.Activated))
        {
            ActivateRoomInstant();
            Rugs.SFXController.Play("TOWER_ROOM_ACTIVE", audioSource);
            // In the active branch the button is finished at once instead of subscribed, so
            // activation cannot run a second time.
            bankButton.InstantFinish();
        }
        else
        {
            Rugs.SFXController.Play("TOWER_ROOM_INACTIVE", audioSource);
            bankButton.OnBankButtonComplete += NotifyBankButtonPressed;
            if (enableTheseWhenRoomActive != null)
            {
                for (int i = 0; i < enableTheseWhenRoomActive.Length; i++)
                {
                    enableTheseWhenRoomActive[i].SetActive(false);
                }
            }
        }

        if (SpriteRsFloor != null)
        {
            colourFloorTarget = SpriteRsFloor.color;
            colourWallTarget = SpriteRsWall.color;
            colourSymbolsTarget = SpriteRsSymbols.color;

            a = colourSymbolsTarget.a;

            // Saves the symbols' hue, saturation and value so flashing can turn the hue and
            // rebuild the colour.
            Color.RGBToHSV(colourSymbolsTarget, out h, out s, out v);
        }
    }

    IEnumerator StartBallRollingOut()
    {
        BallPerson.WhiteBall1.animator.Play("Hide");

        yield return new WaitForSeconds(1);

        BallPerson.WhiteBall1.animator.Play("Roll");
        BallPerson.WhiteBall1.KnockOver();

        // Lifts the ball 0.3 units before pushing it with a force of 600 backward.
        BallPerson.WhiteBall1.rb.transform.position += Vector3.up * 0.3f;
        BallPerson.WhiteBall1.rb.AddForce(Vector3.back * 600);
    }

    public void Close()
    {
        anim.SetTrigger("Close");
    }

    void NotifyBankButtonPressed(BankButton bankButton)
    {
        ActivateRoom();
    }

    public void RequestSmokeyWalls()
    {
        if (smokeParticles != null)
        {
            smokeParticles.Play();
        }
    }

    void ActivateRoomInstant()
    {
        flashSymbols = false;

        // A normalized time of 1 jumps straight to the end of LightUp.
        anim.Play("LightUp", 0, 1);

        bubbleBoyAnimator.Play("bubble_boy_idle");

        if (SpriteRsFloor != null)
        {
            SpriteRsWall.color = colourWallFinal;
            SpriteRsSymbols.color = colourSymbolsFinal;
            SpriteRsFloor.color = colourFloorFinal;
        }

        if (enableTheseWhenRoomActive != null)
        {
            for (int i = 0; i < enableTheseWhenRoomActive.Length; i++)
            {
                enableTheseWhenRoomActive[i].SetActive(true);
            }
        }
    }

    void ActivateRoom()
    {
        Rugs.SFXController.Play("TOWER_ROOM_ACTIVATE", audioSource);

        anim.Play("LightUp");

        bubbleBoyAnimator.Play("Birth");

        // Saved so that the next load takes the instant path in Start.
        GameController.Instance.saveData.RegisterTowerRoomActive(DoorIndex, PoolPanicSaveData.TowerRoomTypes.Activated);

        if (SpriteRsFloor != null)
        {
            StartCoroutine(LightEmUp());
        }
    }

    /// <summary>
    /// Flashing stops at once. After 1.2 s the colours ease slowly toward the mid colours, the on
    /// music plays and the listed objects turn on. After 2.2 s more they ease toward the final
    /// colours at the normal rate.
    /// </summary>
    IEnumerator LightEmUp()
    {
        flashSymbols = false;

        yield return new WaitForSeconds(1.2f);

        colourWallTarget = colourWallMid;
        colourFloorTarget = colourFloorMid;
        colourSymbolsTarget = colourSymbolsMid;
        mainColourTweenSpeed = 0.02f;

        MusicController.Instance.PlayClip(onMusic);

        if (enableTheseWhenRoomActive != null)
        {
            for (int i = 0; i < enableTheseWhenRoomActive.Length; i++)
            {
                enableTheseWhenRoomActive[i].SetActive(true);
            }
        }
        
        yield return new WaitForSeconds(2.2f);

        colourWallTarget = colourWallFinal;
        colourFloorTarget = colourFloorFinal;
        colourSymbolsTarget = colourSymbolsFinal;
        mainColourTweenSpeed = 0.1f;
    }

    void Update()
    {
        // For 1.5 s the ball keeps walking toward a point 4 right and 1 back of where it is. When
        // it came in by the alternate entrance, the timer is zeroed and the subtraction below ends
        // the walk-in at once.
        if (walkInTimer >= 0)
        {
            if (enterFromHereIfNotUsedDoor == null || GameController.Instance.towerRoomEnteredThroughDoor)
            {
                BallPerson.WhiteBall1.SetWalkTowards(BallPerson.WhiteBall1.GetPosition() + Vector3.right * 4 + Vector3.back * 1, 5, 0.1f);
            }
            else
            {
                walkInTimer = 0;
            }
            walkInTimer -= Time.deltaTime;
        }

        tv = BallPerson.WhiteBall1.GetPosition();

        float posX = tv.x;

        // With fullRotation 30 and the ball at x 32, MoveRoom(2) moves both ball and room 2 units
        // left, putting the ball back at 30.
        if (posX > fullRotation)
        {
            posX -= fullRotation;
            MoveRoom(posX);
        }
        else if (posX < -fullRotation)
        {
            posX += fullRotation;
            MoveRoom(posX);
        }

        // When door A is past x 7, roomPan shifts left by door B's offset from 7; the next check
        // does the same with door A when B is left of 7.
        if (roomDoorA.position.x > 7)
        {
            roomPan.position += Vector3.left * (roomDoorB.position.x - 7);
        }

        if (roomDoorB.position.x < 7)
        {
            roomPan.position += Vector3.left * (roomDoorA.position.x - 7);
        }
    }

    void FixedUpdate()
    {
        // The gaze target is minus four times the movement, clamped to plus or minus 1; movement
        // 0.1 gives -0.4. It eases at 0.1 while moving at least 0.1, otherwise it drifts back at
        // 0.01.
        faceHPosition = Mathf.Lerp(faceHPosition, Mathf.Clamp(-movementSinceFixedUpdate * 4, -1, 1), Mathf.Abs(movementSinceFixedUpdate) < 0.1f ? 0.01f : 0.1f);
        if (bubbleBoyAnimator != null)
        {
            bubbleBoyAnimator.SetFloat("LookingHPercent", faceHPosition);
        }
        movementSinceFixedUpdate = 0;

        if (flashSymbols)
        {
            timeUntilNextFlash -= Time.deltaTime;

            if (timeUntilNextFlash <= 0)
            {
                // Next flash in 0.15 to 0.75 s; the hue steps 0.05 to 0.5 forward, wrapping at 1,
                // and the alpha stays faint at 0.01 to 0.1.
                timeUntilNextFlash = Random.Range(0.15f, 0.75f);

                h = (h + Random.Range(0.05f, 0.5f)) % 1;
                colourSymbolsTarget = Color.HSVToRGB(h, s, v);
                colourSymbolsTarget.a = Random.Range(0.01f, 0.1f);
            }
        }

        // The floor renderer check stands for all three renderers, as in Start and
        // ActivateRoomInstant.
        if (SpriteRsFloor != null)
        {
            SpriteRsFloor.color = Color.Lerp(SpriteRsFloor.color, colourFloorTarget, mainColourTweenSpeed);
            SpriteRsWall.color = Color.Lerp(SpriteRsWall.color, colourWallTarget, mainColourTweenSpeed);
            SpriteRsSymbols.color = Color.Lerp(SpriteRsSymbols.color, colourSymbolsTarget, mainColourTweenSpeed);
        }
    }

    void MoveRoom(float movement)
    {
        // With movement 2 and multiplier 0.4, time 0.3 becomes -0.5 and then wraps to 0.5.
        screwThreadTime -= movement * screwSpeedMultiplier;

        if (screwThreadTime < 0)
        {
            screwThreadTime += 1;
        }
        else if (screwThreadTime > 1)
        {
            screwThreadTime -= 1;
        }

        bubbleBoyAnimator.Play(KEY_SCREW_ROTATE, 3, screwThreadTime);

        movementSinceFixedUpdate += movement;

        // The ball is moved with the room as a platform move, so it keeps its place on the floor.
        BallPerson.WhiteBall1.PlatformMoveBy(Vector3.left * movement);
        roomPan.position += Vector3.left * movement;
    }
}
