/*
 * Animates the main menu's white ball walking over a globe and switches between that, skydiving
 * and the transition animation. Each frame, while the ball is neither falling nor out skydiving, a
 * downward ray reads a height from earthHeightTexture. The ball's height eases toward that value,
 * a quick jump plays on sharp changes, and water is flagged below seaLevel. StartTransition during
 * skydiving first sends the diver back, and SkyDiverReturned then replays it.
 */
using UnityEngine;

public class MainMenuScene : MonoBehaviour
{
    public Animator whiteBallAnimator;

    private Animator anim;

    public SkyDiverSimple skyDiver;

    private bool falling;

    private bool skyDiverOut;

    private bool autoPlayTransitionOnSkyDiveReturn;

    private AudioSource audioSource;

    private Ray myRay;

    private RaycastHit myRayHit;

    public Texture2D earthHeightTexture;

    private Vector3 startPosition;

    public float heightMapYOffest = 10f;

    public float heightMapYOffestMultiplier = 1f;

    public float seaLevel = 0.2f;

    public Transform worldWalkWhiteBall;

    public MenuBlankBallPerson whiteBallBlankBallPerson;

    private float currentWhiteBallOffset;

    private float targetWhiteBallOffset;

    private float maxTarget;

    /// <summary>
    /// Static, so it outlives this component, and the missed-achievement pickup runs only on the
    /// first Start in the process.
    /// </summary>
    private static bool firstRun = true;

    private float timeSinceLastJump;

    private void Start()
    {
        falling = false;
        audioSource = base.gameObject.AddComponent<AudioSource>();
        anim = GetComponent<Animator>();
        startPosition = worldWalkWhiteBall.position;
        myRay = new Ray(startPosition, Vector3.down);
        // -1 means no height has been read yet.
        targetWhiteBallOffset = (currentWhiteBallOffset = -1f);
        if (firstRun)
        {
            firstRun = false;
            PoolPanicAchievementManager.PickUpMissedAchievements();
        }
    }

    private void Update()
    {
        if (!skyDiverOut && !falling)
        {
            timeSinceLastJump += Time.deltaTime;
            // Only hits tagged Furniture within 20 units are sampled.
            if (Physics.Raycast(myRay, out myRayHit, 20f) && myRayHit.collider.CompareTag("Furniture"))
            {
                // The hit's 0 to 1 texture coordinates are scaled to pixels, and the red channel
                // is used as height. For example, x 0.5 on a 1024-wide texture reads column 512.
                float height = earthHeightTexture.GetPixel(Mathf.FloorToInt(myRayHit.textureCoord.x * (float)earthHeightTexture.width), Mathf.FloorToInt(myRayHit.textureCoord.y * (float)earthHeightTexture.height)).r;
                // On the first hit the current offset snaps to the sample instead of easing up
                // from -1.
                if (targetWhiteBallOffset < -0.9f)
                {
                    currentWhiteBallOffset = (targetWhiteBallOffset = height);
                }
                // A jump plays when the height shifts by more than 0.35 and more than 2 seconds
                // have passed since the last jump.
                if (Mathf.Abs(height - targetWhiteBallOffset) > 0.35f && timeSinceLastJump > 2f)
                {
                    whiteBallAnimator.Play("JumpQuick");
                    timeSinceLastJump = 0f;
                }
                targetWhiteBallOffset = height;
                whiteBallBlankBallPerson.isOverWater = targetWhiteBallOffset < seaLevel;
            }
            // The position is left alone until a positive height has been read.
            if (targetWhiteBallOffset > 0f)
            {
                currentWhiteBallOffset = Mathf.MoveTowards(currentWhiteBallOffset, targetWhiteBallOffset, 1f * Time.deltaTime);
                // For example, offset 0.5 with multiplier 1 and base offset 10 puts the ball 10.5
                // above its start.
                worldWalkWhiteBall.position = startPosition + Vector3.up * (currentWhiteBallOffset * heightMapYOffestMultiplier + heightMapYOffest);
            }
        }
        else
        {
            whiteBallBlankBallPerson.isOverWater = false;
            timeSinceLastJump = 0f;
        }
    }

    public void StartTransition()
    {
        // While skydiving, the transition is deferred. The diver is sent back, and
        // SkyDiverReturned calls this method again.
        if (skyDiverOut)
        {
            autoPlayTransitionOnSkyDiveReturn = true;
            CloseSkyDiving();
            Rugs.SFXController.Play("MAIN_MENU_CHOOSE_NEW_GAME_OR_CONTINUE", audioSource, -1f, -1f);
            return;
        }
        // The story-mode sound is skipped when the call is the deferred replay.
        if (!autoPlayTransitionOnSkyDiveReturn)
        {
            Rugs.SFXController.Play("MAIN_MENU_CHOOSE_STORY_MODE", audioSource, -1f, -1f);
        }
        anim.Play("Transition");
    }

    public void TriggerWhiteBallFall()
    {
        falling = true;
        whiteBallAnimator.SetFloat("Speed", 2f);
        whiteBallAnimator.Play("RollStart");
    }

    public void AnimEnded()
    {
        MainMenuController.Instance.OnTransitionAnimationComplete();
    }

    internal void OpenSkyDiving()
    {
        skyDiverOut = true;
        whiteBallAnimator.Play("Hide");
        skyDiver.JumpOut();
    }

    internal void CloseSkyDiving()
    {
        skyDiver.ReturnToPlanet();
    }

    internal void SkyDiverReturned()
    {
        skyDiverOut = false;
        whiteBallAnimator.Play("WhiteJump", 0, 0.5f);
        if (autoPlayTransitionOnSkyDiveReturn)
        {
            StartTransition();
        }
    }
}
