/*
 * Drives a four-step on-screen tutorial for player one: walk into the cue pickup, aim until
 * lock-on, adjust or break the lock, then fire, and return to aiming once the white ball stands up
 * again after the shot. Assigning the state property applies player one's control flags and writes
 * both prompt lines, choosing stick or mouse wording from the current control type. Update polls
 * the white ball and input to decide when to advance. A coroutine animates the sprite tags in the
 * second line, and FixedUpdate fades each newly flashed prompt back to its normal colour. After
 * the first shot settles the tutorial stops forcing controls, and from the third shot on every
 * prompt is blank.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{

    /// <summary>
    /// Steps run in order 1 to 4, then loop from 4 back to 2; step 1 is only ever visited once.
    /// </summary>
    private enum TutorialStates
    {
        Step1Walk,
        Step2Aim,
        Step3Adjust,
        Step4Fire
    }

    public ColliderWithDelegates cueTrigger;
    public TextMeshProUGUI textLine1;
    public TextMeshProUGUI textLine2;
    /// <summary>
    /// The white ball's standing flag from the last frame. Update compares it with the current one
    /// so Step4Fire reacts only to the ball getting back up, not to it already standing.
    /// </summary>
    private bool whiteBallStandingPrevious = false;
    public Color flashColour;
    public Color textColour;
    private TMP_SpriteAsset spriteAsset;

    private TutorialStates _state;
    /// <summary>
    /// Assigning here, rather than to _state, is what applies control flags and prompt text.
    /// Update's own checks read _state, so polling never triggers these side effects.
    /// </summary>
    private TutorialStates state
    {
        get { return _state; }
        set
        {
            _state = value;
            string line2Symbols = string.Empty;
            switch (_state)
            {
                case TutorialStates.Step1Walk:
                    if (manageControls)
                    {
                        WhiteBallController.P1.disableAim = true;
                        WhiteBallController.P1.disableFire = true;
                        WhiteBallController.P1.canRun = true;
                    }

                    line2Symbols = "<sprite name=\"buttonPrompts_Run_0\">";
                    if(WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD)
                    {
                        line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_LEFTSTICK);
                    }
                    else
                    {
                        line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_WASD);
                    }
                    SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_WALKCOLLECT), line2Symbols);
                    break;
                case TutorialStates.Step2Aim:
                    if (manageControls)
                    {
                        WhiteBallController.P1.disableAim = false;
                        WhiteBallController.P1.disableFire = true;
                        WhiteBallController.P1.canRun = false;
                    }

                    // Controls are already applied above; from the third shot on, the text is
                    // cleared and the prompt is skipped.
                    if (shotCount > 2)
                    {
                        SetText(string.Empty, string.Empty);
                        return;
                    }

                    if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD)
                    {
                        line2Symbols = "<sprite name=\"buttonPrompts_Aim_0\">";
                        line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RIGHTSTICK);
                    }
                    else
                    {
                        line2Symbols = "<sprite name=\"buttonPrompts_Aim_0\">";
                        line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_HOLDLEFTMOUSEANDDRAG);
                    }
                    SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_AIMATBALLANDWAITFORLOCKON), line2Symbols);
                    break;
                case TutorialStates.Step3Adjust:
                    if (manageControls)
                    {
                        WhiteBallController.P1.disableAim = false;
                        WhiteBallController.P1.disableFire = true;
                        WhiteBallController.P1.canRun = true;

                        // While controls are managed the player can walk and aim but not fire, and
                        // Update advances once the aim rests over a hole.
                        if (shotCount > 2)
                        {
                            SetText(string.Empty, string.Empty);
                            return;
                        }

                        if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD)
                        {
                            line2Symbols = "<sprite name=\"buttonPrompts_Run_0\">";
                            line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_LEFTSTICK);
                        }
                        else
                        {
                            line2Symbols = "<sprite name=\"buttonPrompts_Run_0\">";
                            line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_WASD);
                        }

                        if(shotCount == 0)
                        {
                            SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_WALKWITHLOCKONTOMIDDLE), line2Symbols);
                        }
                        else
                        {
                            SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_WALKWITHLOCKON), line2Symbols);
                        }
                        
                    }
                    else
                    {
                        // Once controls are no longer managed, this step instead asks the player
                        // to break the lock-on, which Update detects through GetLockOnCancel.
                        if (shotCount > 2)
                        {
                            SetText(string.Empty, string.Empty);
                        }
                        else
                        {
                            if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD)
                            {
                                line2Symbols = "<sprite name=\"buttonPrompts_LockClear_0\">";
                                line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_PUSHRIGHTSTICK);
                                SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_BREAKOUTOFLOCKON), line2Symbols);
                            }
                            else
                            {
                                line2Symbols = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_PRESSMIDDLEMOUSEBUTTON);
                                SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_BREAKOUTOFLOCKON), line2Symbols);
                            }
                        }
                    }
                    break;
                case TutorialStates.Step4Fire:
                    // Fire is enabled here regardless of manageControls, and shotCount counts
                    // every entry into this step. For example, the first entry makes it 1 and
                    // shows the hard-shot prompt, the second makes it 2 and shows the soft-shot
                    // prompt, and the third makes it 3 and blanks the text.
                    WhiteBallController.P1.disableFire = false;
                    shotCount++;

                    //force it to be quick then slow
                    if(shotCount > 2)
                    {
                        SetText(string.Empty, string.Empty);
                    }
                    else
                    {
                        if (shotCount == 2)
                        {
                            line2Symbols = "<sprite name=\"buttonPrompts_ShotSoft_0\">";
                            if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD)
                            {
                                line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RIGHTBUMPER);
                            }
                            else
                            {
                                line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_PRESSRIGHTMOUSEBUTTON);
                            }
                            SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_SOFTSHOT), line2Symbols);
                        }
                        else
                        {
                            line2Symbols = "<sprite name=\"buttonPrompts_ShotHard_0\">";
                            if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD)
                            {
                                line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RIGHTTRIGGER);
                            }
                            else
                            {
                                line2Symbols += PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RELEASELEFTMOUSE);
                            }
                            SetText(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Tutorial_HARDSHOT), line2Symbols);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// True until the first shot's white ball stands back up. While true, the tutorial forces aim,
    /// fire and run flags and advances on aim-over-hole rather than on lock-on cancel.
    /// </summary>
    private bool manageControls = true;
    /// <summary>
    /// Seconds the aim has stayed over a hole without a break; any frame off a hole resets it.
    /// </summary>
    private float timeAiming = 0f;
    private bool flyInCue = false;
    /// <summary>
    /// Number of times Step4Fire has been entered, used to choose and eventually blank the prompts.
    /// </summary>
    private int shotCount;
    private Quaternion rotateCueTo;

    private void Start()
    {
        shotCount = 0;

        rotateCueTo = Quaternion.Euler(0f, 0f, 90f);
        manageControls = true;
        // The trigger is optional. Without it nothing subscribes, so step 1 never ends and the cue
        // never flies in.
        if (cueTrigger != null)
        {
            cueTrigger.OnTriggerEnterDelegate += OnCueTriggerEnter;
        }
        // The sprite sheet is assigned before the first state is set, so the sprite tags in the
        // first prompt resolve against player one's control scheme.
        textLine2.spriteAsset = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeTMPSheet(0);

        state = TutorialStates.Step1Walk;
        StartCoroutine(animatedSymbolToggler());
    }

    /// <summary>
    /// Every second it swaps the frame suffix in the second line's text, e.g. "buttonPrompts_Run_0"
    /// becomes "buttonPrompts_Run_1" and back again, which makes the prompt sprite animate. It
    /// loops for the component's lifetime.
    /// </summary>
    private IEnumerator animatedSymbolToggler()
    {
        float delayBeforeText = 1.2f;
        while (true)
        {
            delayBeforeText = 1f;
            while (delayBeforeText > 0f)
            {
                yield return null;
                delayBeforeText -= Time.deltaTime;
            }

            string newText = textLine2.text;
            // Every "_0" in the text is replaced at once; "_1" is only handled when no "_0"
            // remains.
            if(newText.IndexOf("_0") != -1 )
            {
                textLine2.text = newText.Replace("_0", "_1");
            }
            else if (newText.IndexOf("_1") != -1)
            {
                textLine2.text = newText.Replace("_1", "_0");
            }
        }
    }

    private void Update()
    {
        switch (_state)
        {
            case TutorialStates.Step1Walk:
                if (manageControls)
                {
                    // These flags are reapplied every frame while walking, so any other change to
                    // them during this step is overwritten until the cue is reached.
                    WhiteBallController.P1.disableAim = true;
                    WhiteBallController.P1.disableFire = true;
                    WhiteBallController.P1.canRun = true;
                }
                break;
            case TutorialStates.Step2Aim:
                if (WhiteBallController.P1.lockOn)
                {
                    state = TutorialStates.Step3Adjust;
                }
                break;
            case TutorialStates.Step3Adjust:
                if (manageControls)
                {
                    if (WhiteBallController.P1.AimDisplay.overHole)
                    {
                        timeAiming += Time.deltaTime;
                        // The aim must stay over a hole for more than 0.4 seconds in a row before
                        // firing is unlocked.
                        if (timeAiming > 0.4f)
                        {
                            state = TutorialStates.Step4Fire;
                        }
                    }
                    else
                    {
                        timeAiming = 0f;
                    }
                }
                else
                {
                    if (WhiteBallController.P1.player.Input.GetLockOnCancel())
                    {
                        state = TutorialStates.Step4Fire;
                    }
                }
                break;
            case TutorialStates.Step4Fire:
                // A rising edge: the ball was not standing last frame but is now, meaning the shot
                // has played out. Leaving managed controls here makes the next Step3Adjust ask for
                // a lock-on break instead.
                if (!whiteBallStandingPrevious && BallPerson.WhiteBall1.isStanding())
                {
                    manageControls = false;
                    state = TutorialStates.Step2Aim;
                }
                break;
        }

        // Recorded after the switch so the next frame's check sees this frame's value.
        whiteBallStandingPrevious = BallPerson.WhiteBall1.isStanding();

        if (flyInCue)
        {
            cueTrigger.transform.position = Vector3.MoveTowards(cueTrigger.transform.position, BallPerson.WhiteBall1.GetPosition(), 70f * Time.deltaTime);
            cueTrigger.transform.rotation = Quaternion.RotateTowards(cueTrigger.transform.rotation, rotateCueTo, 190f * Time.deltaTime);
            // The scale shrinks per frame, not per second. Starting from a scale of 1, it drops
            // below 0.5 after 14 frames (0.95^14 ≈ 0.49), and then the cue is hidden.
            cueTrigger.transform.localScale *= 0.95f;
            if(cueTrigger.transform.localScale.x < 0.5f)
            {
                flyInCue = false;
                cueTrigger.gameObject.SetActive(false);
            }
        }
    }

    private void FixedUpdate()
    {
        // Each fixed step closes 2.5% of the remaining gap to textColour. After 28 steps about
        // half of the flash remains (0.975^28 ≈ 0.49).
        textLine1.color = Color.Lerp(textLine1.color, textColour, 0.025f);
        textLine2.color = Color.Lerp(textLine2.color, textColour, 0.025f);
    }

    private void SetText(string line1, string line2, Sprite line2Sprite = null)
    {
        // Every new prompt starts in flashColour and FixedUpdate fades it back, so each change of
        // text is highlighted.
        textLine1.color = flashColour;
        textLine2.color = flashColour;

        textLine1.text = line1;
        textLine2.text = line2;
    }

    private void OnCueTriggerEnter(Collider col)
    {
        // Only step 1 reacts. The handler then unsubscribes itself, so the cue pickup happens
        // once.
        if (state != TutorialStates.Step1Walk) return;
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if(bp != null)
        {
            cueTrigger.OnTriggerEnterDelegate -= OnCueTriggerEnter;
            flyInCue = true;
            state = TutorialStates.Step2Aim;
        }
    }
}
