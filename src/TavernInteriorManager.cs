using Rugs;
using UnityEngine;
using UnityEngine.SceneManagement;

/************************************************
 Tavern:
        TavernInteriorManager.cs:
            TavernInteriorManager script class is on the tavern interior scene and is responsible for swapping cameras, swapping level loaders and also more minor player stuff
        TavernInteriorScene.cs:
            TavernInteriorScene script class is on the tavern interior scene and is controlling NPC interactions, level markers and the chalkboard
*************************************************/
public class TavernInteriorManager : MonoBehaviour
{
    public BallPerson bigPlayer;
    public WhiteBallController bigPlayerWhiteBall;
    public WorldWhiteBallController3D mapPlayer;
    public Transform cameraTransform;
    public Camera exteriorCam;
    public Camera interiorCam;
    Vector3 cameraStartPosition;
    Vector3 cameraStartRotation;
    public Transform barTransform;
    public string MiniMapScene;

    Animator anim;
    bool enteredTavern;
    bool playingOutro;
    float waitForCameraToSettle = 1; // this is a guess for when the level loader wipe materia/shader effects are at the middle, which is when the camera swapping should happen

    public string sceneName;

    AudioSource audioSource;
    bool onTable;

    private void Awake()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        enteredTavern = false;
        onTable = false;
    }

    private void Start()
    {
        anim = GetComponent<Animator>();

        GameController.Instance.CurrentScene = GameController.SceneTypes.Tavern;

        enteredTavern = false;

        bigPlayerWhiteBall = bigPlayer.GetComponent<WhiteBallController>();
        mapPlayer.trackThis = bigPlayer.spriteContainer.transform;
        // Tracks a point 0.35 units below the white ball's sprite container.
        mapPlayer.trackThisOffset = Vector3.up * -0.35f;

        bigPlayer.OnDelegateTriggerEnter += WhiteBallTriggerEnterDelegate;
        bigPlayer.OnDelegateTriggerExit += WhiteBallTriggerExitDelegate;

        bigPlayer.OnDelegateAnimationEvent += BigBallAnimationEvents;

        cameraStartPosition = cameraTransform.position;
        cameraStartRotation = cameraTransform.eulerAngles;

        // Control stays off until NotifySwitchToScene swaps the cameras.
        bigPlayerWhiteBall.disablePlayerControl = true;

        waitForCameraToSettle = 1;
    }

    public void WhiteBallTriggerEnterDelegate(Collider col)
    {
        if (col.gameObject.CompareTag("TavernTable"))
        {
            onTable = true;

            // On the table the white ball cannot jump and walks at 30% speed; animation event 24
            // restores the speed after leaving.
            bigPlayerWhiteBall.canJump = false;
            bigPlayer.SetExtraSpriteContainerOffset(Vector3.up * 0.25f);
            bigPlayerWhiteBall.walkSpeedMultiplier = 0.3f;
            bigPlayer.playAnimation("JumpIntoMapBall");
            bigPlayer.PlaySound("TAVERN_WHITE_BALL_TO_MINI_BALL");
        }

        // Exit only starts the outro once the tavern has been entered.
        if (col.gameObject.CompareTag("Exit") && enteredTavern)
        {
            // FixedUpdate then blends the camera and calls NotifySwitchToExit when
            // waitForCameraToSettle runs out.
            playingOutro = true;
            bigPlayerWhiteBall.disablePlayerControl = true;
        }
    }

    public void WhiteBallTriggerExitDelegate(Collider col)
    {
        if (col.gameObject.CompareTag("TavernTable"))
        {
            onTable = false;

            bigPlayer.PlaySound("TAVERN_MINI_BALL_TO_WHITE_BALL");
            bigPlayer.playAnimation("JumpFromMapBall");
            // Hidden again here; animation event 23 shows it only while on the table.
            mapPlayer.sr.enabled = false;
        }
    }

    /// <summary>
    /// Link the this function to the level loader exit orb collider
    /// Starts the level loader for the last completed mini map level
    /// </summary>
    public void TriggerLeaveTavern()
    {
        // Ignored until NotifySwitchToScene has run.
        if (enteredTavern)
        {
            RugsGlobals.StartCoroutine(RugsLoadManager.Instance.LoadSceneAsync(MiniMapScene, true)); // This is used to re-open the last used mini map level not the level that spawned the player into this scene
        }
    }

    public void PositionWhiteBall()
    {


        if (enteredTavern)
        {
            // After entering, the ball jumps 3 units right and drops any queued walk or action.
            bigPlayer.rb.transform.position = bigPlayer.GetPosition() + Vector3.right * 3;
            bigPlayer.ballActions.Clear();
            bigPlayer.ClearWalkTarget();

        }
        else
        {
            // Before entering, it is set 0.8 units left, the same distance NotifySwitchToScene's
            // walk then covers to the right.
            bigPlayer.rb.transform.position = bigPlayer.GetPosition() - Vector3.right * 0.8f;
        }
    }

    public void NotifySwitchToScene()
    {
        // One-shot: repeated notifications are ignored.
        if (enteredTavern)
        {
            return;
        }

        enteredTavern = true;

        interiorCam.transform.position = exteriorCam.transform.position; // this start position is what ever the external tavern camera is at, with no if the interior ones has an offset
        interiorCam.transform.rotation = exteriorCam.transform.rotation;

        // The interior camera starts from the exterior's pose so the cut does not jump.
        interiorCam.enabled = true;
        exteriorCam.enabled = false;
        bigPlayerWhiteBall.disablePlayerControl = false;

        // the 'bigPlayer' ball is used to interact with the NPCs
        bigPlayer.ballActions.WalkTo(bigPlayer, bigPlayer.GetPosition() + (Vector3.right * 0.8f), 1.5f, 0.1f, false, true);
    }

    public void NotifySwitchToExit()
    {
        if (enteredTavern == false)
        {
            return;
        }

        // Matches the interior camera to the exterior one before switching back.
        interiorCam.transform.position = exteriorCam.transform.position;
        interiorCam.transform.rotation = exteriorCam.transform.rotation;

        interiorCam.enabled = false;
        exteriorCam.enabled = true;

        anim.Play("Exit");

        for (int i = 0; i < LevelMarker.LevelMarkers.Count; i++)
        {
            // Sinks every level marker 30 units over 2 seconds as part of the exit.
            iTween.MoveBy(LevelMarker.LevelMarkers[i].gameObject, Vector3.down * 30, 2);
        }
    }

    /// <summary>
    /// This isn't a unity helper method
    /// Which is why the amount of params aren't flaming me alive
    /// </summary>
    /// <param name="bp"></param>
    /// <param name="index"></param>
    public void BigBallAnimationEvents(BallPerson bp, int index)
    {
        // Event 23 only counts while on the table and event 24 only once off it, so events
        // arriving on the wrong side are ignored.
        if (index == 23 && onTable)
        {
            // WhiteBall hits the mini map ball
            mapPlayer.sr.enabled = true;
            mapPlayer.disableControl = false;
        }

        if (index == 24 && !onTable)
        {
            // Mini map ball jumps into WhiteBall
            bigPlayer.SetExtraSpriteContainerOffset(Vector3.zero);
            bigPlayerWhiteBall.walkSpeedMultiplier = 1;
        }
    }

    private void FixedUpdate()
    {
        if (playingOutro)
        {
            // Time.deltaTime here is the fixed step; NotifySwitchToExit runs once, on the step the
            // timer crosses zero, and the branch is idle afterwards.
            if (waitForCameraToSettle > 0)
            {
                waitForCameraToSettle -= Time.deltaTime;
                cameraTransform.position = Vector3.Lerp(cameraTransform.position, exteriorCam.transform.position, Time.deltaTime * 2);
                cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, exteriorCam.transform.rotation, Time.deltaTime * 2);

                if (waitForCameraToSettle <= 0)
                {
                    NotifySwitchToExit();
                }
            }
        }
        else
        {
            // Yaw turns 1 degree and the camera slides 0.2 units for each unit the ball is from
            // the start x.
            float x = cameraStartPosition.x - bigPlayer.GetX();
            float pan = bigPlayer.GetZ() - barTransform.position.z;

            // Cosine easing on depth from the bar: offset 0 gives 0 degrees of pitch, 1.635 gives
            // 2, 3.27 gives 4, repeating every 6.54 units.
            pan = pan / (3.27f) * Mathf.PI;
            pan = (1 - (Mathf.Cos(pan) * 0.5f)) * 4 - 2;

            cameraTransform.eulerAngles = cameraStartRotation - (Vector3.up * x * 1) + (Vector3.right * pan);
            // Lifts 0.1 units per degree of pitch; the position eases in but the rotation is set
            // directly.
            cameraTransform.position = Vector3.Lerp(cameraTransform.position, cameraStartPosition + (Vector3.right * x * 0.2f) + (Vector3.up * pan * 0.1f), Time.deltaTime);
        }
    }
}
