/*
 * Runs the chalk-cube tutorial as a sequence of stages laid over a live level, with each stage's
 * behaviour held in per-stage tables. Awake fills tables of localised lines, voice clip names,
 * control prompts, white-ball control limits and advance conditions, all indexed by the stage's
 * integer value. SetTutorialStage applies one stage's row: it shows the first line, sets the
 * prompt and control flags, does stage-specific setup and summons a red ball where needed. Update
 * then advances lines by timer or OK button and changes stage on conditions, while OnBallEvent
 * reacts to the red ball being potted. Many stages are chosen by bare integer, so those numbers
 * and the enum order must stay in step.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A new take on the tutorial, structured with chalky as an interactive guide, overlaying the introduction of shot types over the exhibition mode level.
/// Moved from some kind of state machine, as things started to action in apparently random order...
/// </summary>
public class TutorialWithChalkController : MonoBehaviour
{
    #region Tutorial rundown
    //This keeps track of the progress of the tutorial.
    //Each stage gets informed about the flow of things through OnBallEvent and Update.
    //Chalk boy is kept informed by continuing with animations and by timings in coroutines
    //The player gets informed via text in a canvas UI element, with some animation and pose on chalkboy
    private enum TutorialStages
    {
        /// <summary>
        /// Integer values run from 0 here to 27 for TrySoftShotAgain, and Count (28) sizes every
        /// per-stage table. GetNextState adds one to the current value, and many calls pass bare
        /// integers (8 for CallSecondBall, 11 for BadLockOnSecond, 27 for TrySoftShotAgain).
        /// Inserting or reordering members therefore silently changes where those calls land.
        /// </summary>
        CubeStuckOnTheCue,
        CollectTheCue,
        CueCollected,
        CallFirstBall,
        AimAtFirstBall,
        NowFireAtFirstBall,
        FirstBallHit,
        /// <summary>
        /// Reached from FirstBallHit through GetNextState. Its WhiteBallAtSpot condition is checked
        /// by the stage-specific block in Update, not by the condition switch.
        /// </summary>
        ReturnToSpotForSecondBall,
        CallSecondBall,
        AimAtSecondBall,
        /// <summary>
        /// Exits to GoodLockOnSecond once lock-on is held, or to BadLockOnSecond when the white
        /// ball leaves its feet or stops aiming.
        /// </summary>
        WaitForLockOnSecondBall,
        BadLockOnSecond,
        /// <summary>
        /// Reached from WalkedToBallOverPocketReadyToFire when the aim drifts to another hole or
        /// the shot plays out. Aiming back over pocket index 4 returns there.
        /// </summary>
        BadLockOnSecondAfterOverPocket,
        BadLockOnSecondDontFireUntilISay,
        GoodLockOnSecond,
        FollowMeOverHere,
        FollowingGood,
        WalkedToBallOverPocketReadyToFire,
        PottedSecondBall,
        SofterApproachIntro,
        CallThirdBall,
        AimAtThirdBall,
        SoftShotThirdBall,
        ThirdBallPotted,
        CallAllBallsBack,
        EndTutorial,
        FollowEightBallIn,
        /// <summary>
        /// In the code here it is entered only by explicit index 27 from the third-ball checks. It
        /// returns to AimAtThirdBall once its text is done.
        /// </summary>
        TrySoftShotAgain,
        /// <summary>
        /// Not a stage. It is used as the table length and, in SetTutorialStage, as the "no ball to
        /// call" marker for callCherryBall.
        /// </summary>
        Count
    }

    private TutorialStages[] tutorialStageOrder = new TutorialStages[]
    {
        TutorialStages.CubeStuckOnTheCue,
        TutorialStages.CollectTheCue,
        TutorialStages.CueCollected,
        TutorialStages.CallFirstBall,
        TutorialStages.AimAtFirstBall,
        TutorialStages.NowFireAtFirstBall,
        TutorialStages.FirstBallHit,
        TutorialStages.CallSecondBall,
        TutorialStages.AimAtSecondBall,
        TutorialStages.WaitForLockOnSecondBall,
        TutorialStages.BadLockOnSecond,
        TutorialStages.GoodLockOnSecond,
        TutorialStages.FollowMeOverHere,
        TutorialStages.FollowingGood,
        TutorialStages.WalkedToBallOverPocketReadyToFire,
        TutorialStages.PottedSecondBall,
        TutorialStages.SofterApproachIntro,
        TutorialStages.CallThirdBall,
        TutorialStages.AimAtThirdBall,
        TutorialStages.SoftShotThirdBall,
        TutorialStages.ThirdBallPotted,
        TutorialStages.CallAllBallsBack,
        TutorialStages.EndTutorial,
        TutorialStages.FollowEightBallIn,
    };
    /// <summary>
    /// Holds one array of localised line keys per stage. The stage shows them one at a time at
    /// index currentLinesOfText, and the array length becomes currentLinesOfTextCount. Awake
    /// replaces this allocation, and the AimAtSecondBall entry is swapped at runtime depending on
    /// whether player 0 uses manual lock-on.
    /// </summary>
    private PoolPanicLanguage.Words[][] tutorialStageWords = new PoolPanicLanguage.Words[(int)TutorialStages.Count][];
    //Some players prefer keyboard over controller, so controls are dynamicized
    private enum ControlDisplayText
    {
        None,
        Walk,
        Aim,
        ShotHard,
        ShotSoft
    }
    /// <summary>
    /// Gives the prompt kind for each stage. SetControlText turns it into a sprite tag followed by
    /// joypad or keyboard-and-mouse wording, so the same stage shows different instructions
    /// depending on the player's current control type.
    /// </summary>
    private ControlDisplayText[] tutorialStageControlText;
    //Defines the state of the white ball for each tutorial stage, defining how much control is given in the chunk of code
    //PlayerController, such that the player doesn't go too far beyond the tutorial bounds.
    private enum WhiteBallStates
    {
        DisableControl,
        WalkOnly,
        AimOnly,
        AimAndFire,
        AimAndFireLockOnOnly,
        Full
    }
    /// <summary>
    /// Applied by SetPlayerControl on every stage change. Control limits switch the moment a stage
    /// is entered, including when a stage is re-entered after a failed attempt.
    /// </summary>
    private WhiteBallStates[] tutorialWhiteBallStates;
    //between lines of text in tutorial stages 0 to n, what has to happen for the cue to be issued within update
    //to reach the next stage? Mostly when a particular event happens, such as the correct ball being called,
    //I hope these conditions are all fulfilled, lol.
    private enum ConditionsForNextStage
    {
        TextTimed,//Wait for the text to finish being typed out, then advance (0)
        TextSkipped,//Require the user to hit skip to advance
        TextTimedOrSkipped,//Wait for typing or skip, whichever occurs first, to advance (2)
        RedBallPotted,//pick out red ball, stage until potted. start again if it doesn't pot in time?
        RedBallAimedAt,//Wait for aiming
        RedBallArrivedAtSpot,//Wait for it to arrive
        WhiteBallAtSpot,//Wait for the player to walk back to that spot
        Custom//Done in update. (7)
    }
    /// <summary>
    /// Read each frame in Update. RedBallAimedAt, RedBallArrivedAtSpot and TextTimedOrSkipped are
    /// acted on in the condition switch, and TextTimed and TextTimedOrSkipped also advance when the
    /// last line's timer runs out. WhiteBallAtSpot, Custom and RedBallPotted stages move only
    /// through the stage-specific blocks in Update or through OnBallEvent.
    /// </summary>
    private ConditionsForNextStage[] conditionsForNextStage;
    /// <summary>
    /// OK first lets set up the lines for chalkboy and things. Can be simplified later.
    /// </summary> 
    private string[][] tutorialSpeechAudio;
    #endregion

    /// <summary>
    /// Cue prop the player walks into during CollectTheCue. After pickup, Update flies it towards
    /// the white ball, shrinking it until it is deactivated.
    /// </summary>
    public ColliderWithDelegates cueTrigger;

    //UI Chalk Cube Stuff
    public TextMeshProUGUI textLine1;
    /// <summary>
    /// Control prompt line. Its sprite asset is set in Start so the sprite tags written by
    /// SetControlText resolve against the player's control scheme sheet.
    /// </summary>
    public TextMeshProUGUI textLine2;
    public Image uiChalkCube;
    private Image uiChalkCube2;
    private Animator uiChalkCubeAnimator;

    /// <summary>
    /// Text is set to flashColour whenever it changes, and FixedUpdate eases it back to textColour.
    /// This gives a brief flash on each new line or prompt.
    /// </summary>
    public Color flashColour;
    public Color textColour;

    private bool whiteBallStandingPrevious;

    
    private TMP_SpriteAsset spriteAsset;

    /// <summary>
    /// //Chalk boy : The character in the scene
    /// </summary>
    public TutorialChalkBoy chalkBoy;
    
    /// <summary>
    /// Pointer to stuff working on chalk cube.
    /// </summary>
    public ChalkBoyTrackingPoint chalkBoyPuppeteer;

    /// <summary>
    /// Red ball position marks. Shows you where do go.
    /// </summary>
    public Transform[] redBallMarks; //0 middle, 1 right middle

    /// <summary>
    /// Chalk cube waypoints.
    /// </summary>
    public Transform[] chalkCubeWalkTo;

    /// <summary>
    /// At a certain point you're encouraged to walk back to, simple rings.
    /// </summary>
    public Transform whiteBallWalkBackToPoint1;

    /// <summary>
    /// This one for the hole demo.
    /// </summary>
    public Transform whiteBallWalkBackToPoint2;

    /// <summary>
    /// Return the chalk cube to the spot
    /// </summary>
    public Transform chalkCubeWalkBackToStart;

    /// <summary>
    /// The line by the mouth.
    /// </summary>
    public Transform chalkCubeWalkToEdge;

    /// <summary>
    /// All balls, for when you're told you are loose in the arena
    /// </summary>
    public GameObject ballContainer;

    //Text strings
    private string[] textLines1;
    private string[] textLines2;

    //Text response times
    private int textLine1Length;
    private int textLine2Length;

    //State of tutorial. Things move on depending on this. I hope.
    private int currentLinesOfText;
    /// <summary>
    /// currentLinesOfText is the index of the line on screen, and this is the number of lines in
    /// the stage's word array (zero when the stage has none). When the index reaches this count,
    /// the stage's text is finished.
    /// </summary>
    private int currentLinesOfTextCount;
    private float currentStateTime;
    /// <summary>
    /// Assigned only inside SetTutorialStage, which also resets per-stage timers and flags.
    /// Assigning it anywhere else would skip that setup.
    /// </summary>
    private TutorialStages currentTutorialStage;

    //Pooch pointer - can be reused later for tutorials to show you where the pocket is.
    public GameObject pocketPointer;
    /// <summary>
    /// Guards ShowPocketPointer and HidePocketPointer so repeated calls don't restart the scale
    /// tween.
    /// </summary>
    private bool showingPocketPointer = false;

    //Check if red ball missing.
    private BallPerson currentRedBall;
    /// <summary>
    /// Marker the current red ball walks to. It is cleared once the ball arrives within 8 units and
    /// the marker has been shrunk away.
    /// </summary>
    private Transform currentRedBallMark;//Likewise, we want them to stop over marker 
    /// <summary>
    /// Seconds since the stage was entered. SetTutorialStage resets it, and so does each frame in
    /// WalkedToBallOverPocketReadyToFire with the aim over pocket index 4. The 1 and 2 second grace
    /// checks in Update read it.
    /// </summary>
    private float timeInState;
    /// <summary>
    /// Latched true during SoftShotThirdBall when soft fire is pressed, and cleared by hard fire
    /// while the white ball is standing. OnBallEvent only accepts the third pot as a success when
    /// it is true.
    /// </summary>
    private bool softShotPressed;
    /// <summary>
    /// Set by SetupMissingRedCheck for stages that need a red ball on the table. While it is true,
    /// ten seconds without a current red ball sends the player back to that ball's call stage.
    /// </summary>
    private bool resetOnMissingRed;

    /// <summary>
    /// Set on entering CueCollected. While it is true, the end of Update animates the cue towards
    /// the white ball.
    /// </summary>
    private bool flyInCue = false;
    private bool promptForTextContinue = false;
    /// <summary>
    /// Chalkboy does his talk anim, which he will not do if text is yet to come
    /// </summary>
    private float waitForNextTextStream;
    /// <summary>
    /// The wait for text to stream continues if chalk is talking.
    /// </summary>
    private float timeTalking;
    /// <summary>
    /// Accumulates only while resetOnMissingRed is set and there is no current red ball. Any frame
    /// with a red ball, or with the check off, sets it back to zero.
    /// </summary>
    private float timeSinceRedBallMissing;
    /// <summary>
    /// Target rotation for the flying cue, 90 degrees about the z axis, built once in Awake.
    /// </summary>
    private Quaternion rotateCueTo;

    /// <summary>
    /// Builds every per-stage table before Start runs, since Start immediately calls
    /// SetTutorialStage, which indexes them and uses stringBuilder. Each table has Count entries
    /// indexed by the stage's integer value. A stage left out of a table reads as the enum's first
    /// value (DisableControl, None, TextTimed) or as null for the word and audio arrays.
    /// </summary>
    private void Awake()
    {   
        //The conditions are rarely used. Once a text stream starts, we await current stream end. Most coded
        //in update or in state progress code.
        tutorialWhiteBallStates = new WhiteBallStates[(int)TutorialStages.Count];
        tutorialWhiteBallStates[(int)TutorialStages.CubeStuckOnTheCue] = WhiteBallStates.DisableControl;
        tutorialWhiteBallStates[(int)TutorialStages.CollectTheCue] = WhiteBallStates.WalkOnly;
        tutorialWhiteBallStates[(int)TutorialStages.CueCollected] = WhiteBallStates.DisableControl;
        tutorialWhiteBallStates[(int)TutorialStages.CallFirstBall] = WhiteBallStates.DisableControl;
        tutorialWhiteBallStates[(int)TutorialStages.AimAtFirstBall] = WhiteBallStates.AimOnly;
        tutorialWhiteBallStates[(int)TutorialStages.NowFireAtFirstBall] = WhiteBallStates.AimAndFire;
        tutorialWhiteBallStates[(int)TutorialStages.FirstBallHit] = WhiteBallStates.WalkOnly;
        tutorialWhiteBallStates[(int)TutorialStages.ReturnToSpotForSecondBall] = WhiteBallStates.WalkOnly;
        tutorialWhiteBallStates[(int)TutorialStages.CallSecondBall] = WhiteBallStates.DisableControl;
        // The second-ball aiming stages forbid running but allow aim and fire. From
        // BadLockOnSecondAfterOverPocket onward, every stage gives Full control.
        tutorialWhiteBallStates[(int)TutorialStages.AimAtSecondBall] = WhiteBallStates.AimAndFireLockOnOnly;
        tutorialWhiteBallStates[(int)TutorialStages.WaitForLockOnSecondBall] = WhiteBallStates.AimAndFireLockOnOnly;
        tutorialWhiteBallStates[(int)TutorialStages.BadLockOnSecond] = WhiteBallStates.WalkOnly;//Pushed back over the hole
        tutorialWhiteBallStates[(int)TutorialStages.BadLockOnSecondAfterOverPocket] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.BadLockOnSecondDontFireUntilISay] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.GoodLockOnSecond] = WhiteBallStates.AimAndFireLockOnOnly;
        tutorialWhiteBallStates[(int)TutorialStages.FollowMeOverHere] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.FollowingGood] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.WalkedToBallOverPocketReadyToFire] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.PottedSecondBall] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.SofterApproachIntro] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.CallThirdBall] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.AimAtThirdBall] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.SoftShotThirdBall] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.ThirdBallPotted] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.CallAllBallsBack] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.EndTutorial] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.FollowEightBallIn] = WhiteBallStates.Full;
        tutorialWhiteBallStates[(int)TutorialStages.TrySoftShotAgain] = WhiteBallStates.Full;

        // Only entry 0 of each array is shown on entering a stage; later entries come from the
        // line timer or the OK button. CueCollected, FollowMeOverHere, ThirdBallPotted and
        // EndTutorial have more than one line, so their text runs longer.
        tutorialStageWords = new PoolPanicLanguage.Words[(int)TutorialStages.Count][];
        //Set the text for each line of text in that piece of the sequence of events.
        tutorialStageWords[(int)TutorialStages.CubeStuckOnTheCue] = new PoolPanicLanguage.Words[] {PoolPanicLanguage.Words.TUTORIAL_CUBESTUCKONTHECUE};
        tutorialStageWords[(int)TutorialStages.CollectTheCue] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_COLLECTTHECUE };
        tutorialStageWords[(int)TutorialStages.CueCollected] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_CUECOLLECTED, PoolPanicLanguage.Words.TUTORIAL_CUECOLLECTED2, PoolPanicLanguage.Words.TUTORIAL_CUECOLLECTED3 };
        tutorialStageWords[(int)TutorialStages.CallFirstBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_CALLFIRSTBALL };
        tutorialStageWords[(int)TutorialStages.AimAtFirstBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_AIMATFIRSTBALL };
        tutorialStageWords[(int)TutorialStages.NowFireAtFirstBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_NOWFIREATFIRSTBALL };
        tutorialStageWords[(int)TutorialStages.FirstBallHit] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_FIRSTBALLHIT };
        tutorialStageWords[(int)TutorialStages.ReturnToSpotForSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_COMEBACKHERE };
        tutorialStageWords[(int)TutorialStages.CallSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_CALLSECONDBALL };
        tutorialStageWords[(int)TutorialStages.AimAtSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_AIMATSECONDBALL };
        tutorialStageWords[(int)TutorialStages.WaitForLockOnSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_WAITFORLOCKONSECONDBALL };
        tutorialStageWords[(int)TutorialStages.BadLockOnSecond] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_BADLOCKONSECOND };
        tutorialStageWords[(int)TutorialStages.BadLockOnSecondAfterOverPocket] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.Tutorial_WALKWITHLOCKONTOMIDDLE };
        tutorialStageWords[(int)TutorialStages.BadLockOnSecondDontFireUntilISay] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_DONT_FIRE_UNTIL_I_SAY };
        tutorialStageWords[(int)TutorialStages.GoodLockOnSecond] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_GOODLOCKONSECOND };
        tutorialStageWords[(int)TutorialStages.FollowMeOverHere] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_FOLLOWMEOVERHERE, PoolPanicLanguage.Words.TUTORIAL_FOLLOWMEOVERHERE2 };
        tutorialStageWords[(int)TutorialStages.FollowingGood] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_FOLLOWINGGOOD };
        tutorialStageWords[(int)TutorialStages.WalkedToBallOverPocketReadyToFire] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_WALKEDTOBALLOVERPOCKETREADYTOFIRE };
        tutorialStageWords[(int)TutorialStages.PottedSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_POTTEDSECONDBALL };
        tutorialStageWords[(int)TutorialStages.SofterApproachIntro] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_SOFTERAPPROACHINTRO };
        tutorialStageWords[(int)TutorialStages.CallThirdBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_CALLTHIRDBALL };
        tutorialStageWords[(int)TutorialStages.AimAtThirdBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_AIMATTHIRDBALL };
        tutorialStageWords[(int)TutorialStages.SoftShotThirdBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_NOWFIREATFIRSTBALL };
        tutorialStageWords[(int)TutorialStages.ThirdBallPotted] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_THIRDBALLPOTTED, PoolPanicLanguage.Words.TUTORIAL_THIRDBALLPOTTED2 };
        tutorialStageWords[(int)TutorialStages.CallAllBallsBack] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_CALLALLBALLSBACK };
        tutorialStageWords[(int)TutorialStages.EndTutorial] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_ENDTUTORIAL_, PoolPanicLanguage.Words.TUTORIAL_BREAK };
        tutorialStageWords[(int)TutorialStages.FollowEightBallIn] = new PoolPanicLanguage.Words[]{PoolPanicLanguage.Words.TUTORIAL_FOLLOWEIGHTBALLIN};
        tutorialStageWords[(int)TutorialStages.TrySoftShotAgain] = new PoolPanicLanguage.Words[]{PoolPanicLanguage.Words.TUTORIAL_LETS_TRY_THAT_AGAIN};

        tutorialStageControlText = new ControlDisplayText[(int)TutorialStages.Count];
        tutorialStageControlText[(int)TutorialStages.CubeStuckOnTheCue] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.CollectTheCue] = ControlDisplayText.Walk;
        tutorialStageControlText[(int)TutorialStages.CueCollected] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.CallFirstBall] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.AimAtFirstBall] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.NowFireAtFirstBall] = ControlDisplayText.ShotHard;
        tutorialStageControlText[(int)TutorialStages.FirstBallHit] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.ReturnToSpotForSecondBall] = ControlDisplayText.Walk;
        tutorialStageControlText[(int)TutorialStages.CallSecondBall] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.AimAtSecondBall] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.WaitForLockOnSecondBall] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.BadLockOnSecond] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.BadLockOnSecondAfterOverPocket] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.BadLockOnSecondDontFireUntilISay] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.GoodLockOnSecond] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.FollowMeOverHere] = ControlDisplayText.Walk;
        tutorialStageControlText[(int)TutorialStages.FollowingGood] = ControlDisplayText.Walk;
        tutorialStageControlText[(int)TutorialStages.WalkedToBallOverPocketReadyToFire] = ControlDisplayText.ShotHard;
        tutorialStageControlText[(int)TutorialStages.PottedSecondBall] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.SofterApproachIntro] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.CallThirdBall] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.AimAtThirdBall] = ControlDisplayText.Aim;
        tutorialStageControlText[(int)TutorialStages.SoftShotThirdBall] = ControlDisplayText.ShotSoft;
        tutorialStageControlText[(int)TutorialStages.ThirdBallPotted] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.CallAllBallsBack] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.EndTutorial] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.FollowEightBallIn] = ControlDisplayText.None;
        tutorialStageControlText[(int)TutorialStages.TrySoftShotAgain] = ControlDisplayText.None;

        conditionsForNextStage = new ConditionsForNextStage[(int)TutorialStages.Count];
        conditionsForNextStage[(int)TutorialStages.CubeStuckOnTheCue] = ConditionsForNextStage.TextTimedOrSkipped;
        // CollectTheCue leaves only through OnCueTriggerEnter, when a ball touches the cue.
        conditionsForNextStage[(int)TutorialStages.CollectTheCue] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.CueCollected] = ConditionsForNextStage.TextTimed;
        // The three ball-calling stages (3, 8 and 20) use RedBallArrivedAtSpot. That condition
        // also makes SetTutorialStage summon the red ball to its mark.
        conditionsForNextStage[(int)TutorialStages.CallFirstBall] = ConditionsForNextStage.RedBallArrivedAtSpot;
        conditionsForNextStage[(int)TutorialStages.AimAtFirstBall] = ConditionsForNextStage.RedBallAimedAt;
        conditionsForNextStage[(int)TutorialStages.NowFireAtFirstBall] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.FirstBallHit] = ConditionsForNextStage.TextTimed;
        conditionsForNextStage[(int)TutorialStages.ReturnToSpotForSecondBall] = ConditionsForNextStage.WhiteBallAtSpot;
        conditionsForNextStage[(int)TutorialStages.CallSecondBall] = ConditionsForNextStage.RedBallArrivedAtSpot;
        conditionsForNextStage[(int)TutorialStages.AimAtSecondBall] = ConditionsForNextStage.RedBallAimedAt;
        conditionsForNextStage[(int)TutorialStages.WaitForLockOnSecondBall] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.BadLockOnSecond] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.BadLockOnSecondAfterOverPocket] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.BadLockOnSecondDontFireUntilISay] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.GoodLockOnSecond] = ConditionsForNextStage.TextTimed;
        conditionsForNextStage[(int)TutorialStages.FollowMeOverHere] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.FollowingGood] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.WalkedToBallOverPocketReadyToFire] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.PottedSecondBall] = ConditionsForNextStage.TextTimed;
        conditionsForNextStage[(int)TutorialStages.SofterApproachIntro] = ConditionsForNextStage.TextTimedOrSkipped;
        conditionsForNextStage[(int)TutorialStages.CallThirdBall] = ConditionsForNextStage.RedBallArrivedAtSpot;
        conditionsForNextStage[(int)TutorialStages.AimAtThirdBall] = ConditionsForNextStage.Custom;
        // Ended by OnBallEvent when the red ball is potted, or sent back to AimAtThirdBall by the
        // checks in Update.
        conditionsForNextStage[(int)TutorialStages.SoftShotThirdBall] = ConditionsForNextStage.RedBallPotted;
        conditionsForNextStage[(int)TutorialStages.ThirdBallPotted] = ConditionsForNextStage.TextTimedOrSkipped;
        conditionsForNextStage[(int)TutorialStages.CallAllBallsBack] = ConditionsForNextStage.TextTimedOrSkipped;
        // Moves on only when the level reports the black ball potted.
        conditionsForNextStage[(int)TutorialStages.EndTutorial] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.FollowEightBallIn] = ConditionsForNextStage.Custom;
        conditionsForNextStage[(int)TutorialStages.TrySoftShotAgain] = ConditionsForNextStage.Custom;

        #region Audio
        //audio.... Detail the audio.
        tutorialSpeechAudio = new string[(int)TutorialStages.Count][];
        // Clip names line up with tutorialStageWords by index: line i of a stage plays clip i.
        // SetCharacterText skips the clip when the stage has fewer clip names than lines, or an
        // empty name.
        tutorialSpeechAudio[(int)TutorialStages.CubeStuckOnTheCue] = new string []{"INSTRUCTOR_VOX1_JUSTGIVING"};
        tutorialSpeechAudio[(int)TutorialStages.CollectTheCue] = new string[] { "INSTRUCTOR_VOX2_RIGHTCOME" };
        tutorialSpeechAudio[(int)TutorialStages.CueCollected] = new string[] { "INSTRUCTOR_VOX3_WHOAH", "INSTRUCTOR_VOX4_OHTHATS", "INSTRUCTOR_VOX5_GETTINGMY" };
        tutorialSpeechAudio[(int)TutorialStages.CallFirstBall] = new string[] { "INSTRUCTOR_VOX6_REDBALLTO" };
        tutorialSpeechAudio[(int)TutorialStages.AimAtFirstBall] = new string[] { "INSTRUCTOR_VOX7_AIMATTHATREDBALL" };
        tutorialSpeechAudio[(int)TutorialStages.NowFireAtFirstBall] = new string[] { "INSTRUCTOR_VOX8_NOWFIRE" };
        tutorialSpeechAudio[(int)TutorialStages.FirstBallHit] = new string[] { "INSTRUCTOR_VOX9_WEHAVEFIRST" };
        tutorialSpeechAudio[(int)TutorialStages.ReturnToSpotForSecondBall] = new string[] { "INSTRUCTOR_VOX10_OKCOMEBACK" };
        tutorialSpeechAudio[(int)TutorialStages.CallSecondBall] = new string[] { "INSTRUCTOR_VOX11_OIRED" };
        tutorialSpeechAudio[(int)TutorialStages.AimAtSecondBall] = new string[] { "INSTRUCTOR_VOX12_OKAIMIT" };
        tutorialSpeechAudio[(int)TutorialStages.WaitForLockOnSecondBall] = new string[] { "INSTRUCTOR_VOX13_THEREWEGO" };
        tutorialSpeechAudio[(int)TutorialStages.BadLockOnSecond] = new string[] { "INSTRUCTOR_VOX1_JUSTGIVING" };
        tutorialSpeechAudio[(int)TutorialStages.BadLockOnSecondAfterOverPocket] = new string[] { "INSTRUCTOR_VOX1_JUSTGIVING" };
        tutorialSpeechAudio[(int)TutorialStages.BadLockOnSecondDontFireUntilISay] = new string[] { "INSTRUCTOR_VOX1_JUSTGIVING" };
        tutorialSpeechAudio[(int)TutorialStages.GoodLockOnSecond] = new string[] { "INSTRUCTOR_VOX14_LOCKON" };
        tutorialSpeechAudio[(int)TutorialStages.FollowMeOverHere] = new string[] { "INSTRUCTOR_VOX15_WALKINGLOCKED" };
        tutorialSpeechAudio[(int)TutorialStages.FollowingGood] = new string[] { "INSTRUCTOR_VOX16_KEEPITHELD" };
        tutorialSpeechAudio[(int)TutorialStages.WalkedToBallOverPocketReadyToFire] = new string[] { "INSTRUCTOR_VOX17_FIRE" };
        tutorialSpeechAudio[(int)TutorialStages.PottedSecondBall] = new string[] { "INSTRUCTOR_VOX18_BEAUTIFUL" };
        tutorialSpeechAudio[(int)TutorialStages.SofterApproachIntro] = new string[] { "INSTRUCTOR_VOX19_OKSOMESHOTS" };
        tutorialSpeechAudio[(int)TutorialStages.CallThirdBall] = new string[] { "INSTRUCTOR_VOX20_REDBALLBACK" };
        tutorialSpeechAudio[(int)TutorialStages.AimAtThirdBall] = new string[] { "INSTRUCTOR_VOX21_RIGHTAIM" };
        tutorialSpeechAudio[(int)TutorialStages.SoftShotThirdBall] = new string[] { "INSTRUCTOR_VOX17_FIRE" };
        tutorialSpeechAudio[(int)TutorialStages.ThirdBallPotted] = new string[] { "INSTRUCTOR_VOX22_NICEWORK", "INSTRUCTOR_VOX23_ITHINKMY" };
        tutorialSpeechAudio[(int)TutorialStages.TrySoftShotAgain] = new string[] { "INSTRUCTOR_VOX19_OKSOMESHOTS" };
        tutorialSpeechAudio[(int)TutorialStages.CallAllBallsBack] = new string[] { "INSTRUCTOR_VOX24_REDSBACKHERE" };
        tutorialSpeechAudio[(int)TutorialStages.EndTutorial] = new string[] { "INSTRUCTOR_VOX25_OKFREEROAM" };
        tutorialSpeechAudio[(int)TutorialStages.FollowEightBallIn] = new string[] { "INSTRUCTOR_VOX15_WALKINGLOCKED" };
        #endregion

        // Shared by SetControlText, which clears it before building each prompt.
        stringBuilder = new StringBuilder();

        textLines1 = new string[4];
        textLines2 = new string[4];

        textLine1Length = textLine2Length = 0;
        rotateCueTo = Quaternion.Euler(0, 0, 90);
    }

    /// <summary>
    /// The animator and child image must be cached before SetTutorialStage, because that call
    /// reaches SetTextLine1, which uses both. The cue trigger (if assigned) and the level's ball
    /// events are hooked up here. The camera starts following the chalk cube, and the pocket
    /// pointer starts at zero scale so ShowPocketPointer can grow it.
    /// </summary>
    void Start()
    {
        uiChalkCubeAnimator = uiChalkCube.GetComponent<Animator>();
        uiChalkCube2 = uiChalkCube.transform.GetChild(0).GetComponent<Image>();
        //Set up events.
        if (cueTrigger != null)
        {
            cueTrigger.OnTriggerEnterDelegate += OnCueTriggerEnter;
        }

        //Set state
        SetTutorialStage((int)TutorialStages.CubeStuckOnTheCue);

        //Wait for events?
        LevelController.instance.OnBallEvent += OnBallEvent;

        //Update focus
        CameraManager.instance.AddFocusItem(chalkBoy.cubeBody.gameObject);

        // Sprite tags in SetControlText resolve against player 0's control scheme sheet, which is
        // read once here.
        textLine2.spriteAsset = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeTMPSheet(0);

        //hide pocket pointer
        pocketPointer.transform.localScale = Vector3.zero;
    }
    
    /// <summary>
    /// Handles only pots, and only of currentRedBall; other balls and event types fall through. The
    /// ball is forgotten before the stage switch, so a stage that needs a red ball again must
    /// summon a new one. Stage numbers used: 8 CallSecondBall, 6 FirstBallHit, 18 PottedSecondBall,
    /// 11 BadLockOnSecond, 23 ThirdBallPotted, 27 TrySoftShotAgain.
    /// </summary>
    private void OnBallEvent(BallEventType arg1, BallPerson bp)
    {
        if(arg1 == BallEventType.Pot)
        {
            //Pot sounds schmot. We're into the tutorial. Check which hole. Would be nice to have a reusable pocket arrow.
            if (currentRedBall == bp)
            {
                // Stays -1 when the ball has no current pocket. That fails both the index 4 and
                // index 6 checks below, so it counts as the wrong pocket.
                int pocket = -1;
                if (bp.currentPocket != null)
                {
                    // Pocket index from TableManager, compared below against 4 for the second ball
                    // and 6 for the third.
                    pocket = TableManager.instance.GetPocketIndex(bp.currentPocket);
                }
                currentRedBall = null;
                
                switch (currentTutorialStage)
                {
                    case TutorialStages.CallSecondBall:
                    case TutorialStages.AimAtSecondBall:
                        // A pot during CallSecondBall or AimAtSecondBall creates a fresh red ball
                        // straight away. Re-entering CallSecondBall then finds it held and walks
                        // it to its mark.
                        AssignCurrentRedBall();//if there isn't one the red ball will need to be called again.
                        SetTutorialStage(8);
                        break;
                    case TutorialStages.NowFireAtFirstBall:
                        SetTutorialStage(6);
                        break;
                    case TutorialStages.BadLockOnSecondAfterOverPocket:
                    case TutorialStages.WalkedToBallOverPocketReadyToFire:
                        // Pocket index 4 is the hole the pointer marks in FollowMeOverHere. Any
                        // other pocket sends the player back to BadLockOnSecond to walk back and
                        // try again.
                        if (pocket == 4)
                        {
                            SetTutorialStage(18);
                            // Played after SetTutorialStage, so it overrides the Talk animation
                            // that SetTextLine1 has just started.
                            chalkBoy.anim.Play("JoyToTalk");
                        }
                        else
                        {
                            SetTutorialStage(11);
                        }
                        break;
                    case TutorialStages.AimAtThirdBall:
                    case TutorialStages.SoftShotThirdBall:
                        // Success needs both the index 6 pocket and a soft shot. A hard shot or
                        // any other pocket goes to TrySoftShotAgain, which leads back to
                        // AimAtThirdBall and a newly created red ball.
                        if (pocket == 6)
                        {
                            if (softShotPressed)
                            {
                                bp.currentPocket.autoCloseInThisManySeconds = 0.1f;
                                
                                // Shrinks the walk-back ring only while it is still visible, so a
                                // ring already scaled away isn't tweened again.
                                if(whiteBallWalkBackToPoint1.localScale.x > 0.1f)
                                {
                                    iTween.ScaleTo(whiteBallWalkBackToPoint1.gameObject, Vector3.zero, 0.5f);
                                }

                                SetTutorialStage(23);
                            }else
                            {
                                SetTutorialStage(27);
                            }
                        }else
                        {
                            SetTutorialStage(27);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Sends each red-ball stage back to the stage that calls its ball: 3 CallFirstBall, 8
    /// CallSecondBall or 19 SofterApproachIntro. The third ball returns to SofterApproachIntro
    /// rather than CallThirdBall, so that stage's line and its MakeHoleHere setup run again before
    /// GetNextState reaches CallThirdBall.
    /// </summary>
    private void ResetFromMissingRed()
    {
        switch (currentTutorialStage)
        {
            case TutorialStages.CallFirstBall:
            case TutorialStages.AimAtFirstBall:
            case TutorialStages.NowFireAtFirstBall:
                SetTutorialStage(3);
                break;

            case TutorialStages.CallSecondBall:
            case TutorialStages.AimAtSecondBall:
            case TutorialStages.WaitForLockOnSecondBall:
            case TutorialStages.GoodLockOnSecond:
            case TutorialStages.FollowMeOverHere:
            case TutorialStages.FollowingGood:
            case TutorialStages.WalkedToBallOverPocketReadyToFire:
                SetTutorialStage(8);
                break;

            case TutorialStages.CallThirdBall:
            case TutorialStages.AimAtThirdBall:
            case TutorialStages.SoftShotThirdBall:
                SetTutorialStage(19);
                break;
        }

        timeSinceRedBallMissing = 0;
    }

    /// <summary>
    /// Called at the end of every SetTutorialStage. It turns the missing-red watchdog on for
    /// exactly the stages ResetFromMissingRed can rewind, and off for the rest (the bad-lock-on and
    /// text-only stages, for instance), then restarts the watchdog timer.
    /// </summary>
    private void SetupMissingRedCheck()
    {
        switch (currentTutorialStage)
        {
            case TutorialStages.CallFirstBall:
            case TutorialStages.AimAtFirstBall:
            case TutorialStages.NowFireAtFirstBall:
            case TutorialStages.CallSecondBall:
            case TutorialStages.AimAtSecondBall:
            case TutorialStages.WaitForLockOnSecondBall:
            case TutorialStages.GoodLockOnSecond:
            case TutorialStages.FollowMeOverHere:
            case TutorialStages.FollowingGood:
            case TutorialStages.WalkedToBallOverPocketReadyToFire:
            case TutorialStages.CallThirdBall:
            case TutorialStages.AimAtThirdBall:
            case TutorialStages.SoftShotThirdBall:
                resetOnMissingRed = true;
                break;
            default:
                resetOnMissingRed = false;
                break;
        }
        timeSinceRedBallMissing = 0f;
    }

    /// <summary>
    /// Each frame runs, in order: the missing-red watchdog, the stage's advance condition,
    /// stage-specific checks, the talk timer, the line timer and the cue fly-in. condition is read
    /// before any of these can change the stage. The line timer at the end therefore still judges
    /// by the condition of the stage that was active when the frame began.
    /// </summary>
    void Update()
    {
        if (resetOnMissingRed && currentRedBall == null)
        {
            timeSinceRedBallMissing += Time.deltaTime;

            // Example: a red ball potted during CallFirstBall is cleared by OnBallEvent without a
            // stage change, and RedBallArrivedAtSpot can't fire with no ball. After just over 10
            // seconds, this rewinds to CallFirstBall, which creates a new red ball.
            if (timeSinceRedBallMissing > 10f)
            {
                ResetFromMissingRed();
            }
        }else
        {
            timeSinceRedBallMissing = 0;
        }
        ConditionsForNextStage condition = conditionsForNextStage[(int)currentTutorialStage];

        timeInState += Time.deltaTime;
        //during the quartet of lines of text, act on various conditions these as well, after the text is complete, choose the next piece of text as appropriate
        //to the circumstances of each stage, or the interaction with the player.
        switch (condition)
        {
            // Advances as soon as player 1's aim target is the current red ball, even mid-line.
            // Any remaining lines of the stage are not shown.
            case ConditionsForNextStage.RedBallAimedAt:
                //During any of this stream of texts, aiming only, then we exit the text and flow to a new stage.//skip condition
                if (currentRedBall != null && WhiteBallController.P1.aimingAtThisBallPerson == currentRedBall)
                {
                    GetNextState();
                }
                break;
            case ConditionsForNextStage.RedBallArrivedAtSpot:
                // Compares squared XZ distance against 64, so the ball counts as arrived within 8
                // units. For example, offsets of 6 and 5 give 36 + 25 = 61 and pass, while 6 and 6
                // give 72 and do not.
                if (currentRedBall != null && Rugs.RugsUtilities.Vector3XZSqrDistance(currentRedBall.positionStore, currentRedBallMark.position) < 64f)//Arrived within 8 units
                {
                    iTween.ScaleTo(currentRedBallMark.gameObject, Vector3.zero, 0.5f);
                    currentRedBallMark = null;
                    GetNextState();
                }
                break;
            // An OK press after the stage's first second shows the next line, and the press on the
            // last line advances the stage. timeInState isn't reset per line, so later presses are
            // not delayed again.
            case ConditionsForNextStage.TextTimedOrSkipped:
                //If player presses OK, skip to next text
                if (WhiteBallController.P1.player.Input.GetOKButton() && timeInState > 1f)
                {
                    currentLinesOfText++;
                    if (currentLinesOfText < currentLinesOfTextCount)
                    {
                        SetCharacterText(currentTutorialStage, currentLinesOfText);
                    }
                    else
                    {
                        GetNextState();
                    }
                }
                    break;
            case ConditionsForNextStage.Custom:
                break;
        }

        //stage specific checks, run whatever the condition
        if (currentTutorialStage == TutorialStages.NowFireAtFirstBall)
        {
            //If you haven't aimed at the red ball
            if (timeInState > 2f && BallPerson.WhiteBall1.isStanding() && BallPerson.WhiteBall1.whiteBallController.aimingAtThisBallPerson != currentRedBall)
            {
                // After a 2 second grace, a standing white ball aimed at anything other than the
                // red ball drops back to AimAtFirstBall (4). This test comes first, so it wins
                // over the hit check below in the same frame.
                SetTutorialStage(4);
            }
            else if (currentRedBall != null && !currentRedBall.isStanding())
            {
                //Otherwise if the red ball got hit
                SetTutorialStage(6);
            }
        }
        else if (currentTutorialStage == TutorialStages.SoftShotThirdBall)
        {
            //red ball doesn't come back until we have
            if (timeInState > 1 && WhiteBallController.P1.aiming && !WhiteBallController.P1.AimDisplay.overHole && WhiteBallController.P1.aimingAtThisBallPerson == currentRedBall)
            {
                //Repeat the red ball being aimed at stage
                SetTutorialStage(21);
            }
            else if (redBallWasRolling && currentRedBall != null && currentRedBall.isStanding() && !currentRedBall.ballActions.active)//Red ball rolled and stopped, so that means it missed.
            {
                SetTutorialStage(27);
            }
            else if ( timeInState > 1 && BallPerson.WhiteBall1.isStanding() && !WhiteBallController.P1.aiming && currentRedBall != null && currentRedBall.isStanding())//Red ball had an incident with the hole
            {
                // After a second, a standing white ball that isn't aiming while the red ball
                // stands returns to AimAtThirdBall (21). That stage needs the aim over pocket
                // index 6 again before SoftShotThirdBall is re-entered.
                SetTutorialStage(21);
            }

            // softShotPressed latches: once soft fire is seen it stays true, and only a hard fire
            // press while the white ball is standing clears it. A hard press while the white ball
            // is still rolling leaves it set.
            softShotPressed = softShotPressed || WhiteBallController.P1.player.Input.GetFireSoft();
            if (BallPerson.WhiteBall1.isStanding())
            {
                softShotPressed = softShotPressed && !WhiteBallController.P1.player.Input.GetFireHard();
            }
        }
        else if (currentTutorialStage == TutorialStages.ReturnToSpotForSecondBall)
        {

            //When you reach the target spot exit ths stage
            if (BallPerson.WhiteBall1.isStanding() && Rugs.RugsUtilities.IsWithinRadiusXZ(BallPerson.WhiteBall1.positionStore, whiteBallWalkBackToPoint1.position, 8f))//Arrived within 8 units
            {
                iTween.ScaleTo(whiteBallWalkBackToPoint1.gameObject, Vector3.zero, 0.5f);
                // This is the ring shown on entering ReturnToSpotForSecondBall. Standing within 8
                // units of it in XZ advances to CallSecondBall.
                GetNextState();
            }
        }
        else if (currentTutorialStage == TutorialStages.SofterApproachIntro)
        {
            //When you reach the target spot exit ths stage
            if (BallPerson.WhiteBall1.isStanding() && Rugs.RugsUtilities.IsWithinRadiusXZ(BallPerson.WhiteBall1.positionStore, whiteBallWalkBackToPoint1.position, 8f))//Arrived within 8 units
            {
                iTween.ScaleTo(whiteBallWalkBackToPoint1.gameObject, Vector3.zero, 0.5f);
                // SofterApproachIntro also has TextTimedOrSkipped, so it advances to CallThirdBall
                // on whichever comes first: reaching the ring, or the text finishing or being
                // skipped.
                GetNextState();
            }
        }
        else if (currentTutorialStage == TutorialStages.WaitForLockOnSecondBall)
        {
            //If white ball aiming, stop; exit
            if(WhiteBallController.P1.lockOn)
            {
                //move on? Guide them to the hole? Fast forward to next stage functionality? Since this was unexpectedly quick.
                SetTutorialStage(14);
            }else if(!BallPerson.WhiteBall1.isStanding() || !WhiteBallController.P1.aiming)
            {
                //repeat?
                SetTutorialStage(11);
            }
        }
        else if (currentTutorialStage == TutorialStages.BadLockOnSecond)
        {
            //exit on return to white ball spot.
            if(BallPerson.WhiteBall1.isStanding() && Rugs.RugsUtilities.IsWithinRadiusXZ(BallPerson.WhiteBall1.positionStore, whiteBallWalkBackToPoint1.position, 8f))//Arrived within 8 units
            {
                //Exit this and go back to aim at second ball.
                iTween.ScaleTo(whiteBallWalkBackToPoint1.gameObject, Vector3.zero, 0.5f);
                // Reaching the ring while standing leads to the don't-fire line (13). That stage
                // returns to CallSecondBall (8) when its text is finished or skipped.
                SetTutorialStage((int)TutorialStages.BadLockOnSecondDontFireUntilISay);
            }
        }
        else if (currentTutorialStage == TutorialStages.BadLockOnSecondDontFireUntilISay)
        {
            // HasTextFinishedOrSkipped advances lines on OK, and the line timer at the end of
            // Update advances them too. This stage therefore also leaves once its last line's
            // timer expires, even without a press.
            if(HasTextFinishedOrSkipped())
            {
                SetTutorialStage((int)TutorialStages.CallSecondBall);
            }
        }
        else if (currentTutorialStage == TutorialStages.BadLockOnSecondAfterOverPocket)
        {
            // redBallWasRolling holds last frame's "no ball or ball not standing" state. The walk
            // is ordered on the first frame the ball is standing again and idle, so a knocked-over
            // red ball is sent back to redBallMarks[0].
            if(redBallWasRolling && currentRedBall != null && currentRedBall.isStanding() && !currentRedBall.ballActions.active)
            {
                currentRedBallMark = redBallMarks[0];
                currentRedBall.CameraFocusStart();
                currentRedBall.autoAvoidHoles = true;
                currentRedBall.ballActions.WalkTo(currentRedBall, currentRedBallMark, 20, 2);
            }
            redBallWasRolling = currentRedBall == null || !currentRedBall.isStanding();

            // Aiming over pocket index 4 returns to WalkedToBallOverPocketReadyToFire (17) and
            // shrinks the second ring.
            if (WhiteBallController.P1.AimDisplay.overHole)
            {
                TablePoly.TableHole pcall = TableManager.instance.GetPocket(WhiteBallController.P1.AimDisplay.collisionNonBall.gameObject);

                if (pcall != null)
                {
                    if (TableManager.instance.GetPocketIndex(pcall) == 4)
                    {
                        SetTutorialStage(17);
                        iTween.ScaleTo(whiteBallWalkBackToPoint2.gameObject, Vector3.zero, 0.5f);
                    }
                }
            }
        }
        else if(currentTutorialStage == TutorialStages.GoodLockOnSecond)
        {
            // Losing aim, or aiming at anything but the current red ball, counts as a broken
            // lock-on and sends the player to BadLockOnSecond (11).
            if (!WhiteBallController.P1.aiming || WhiteBallController.P1.aimingAtThisBallPerson != currentRedBall)
            {
                SetTutorialStage(11);
            }
        }
        else if (currentTutorialStage == TutorialStages.FollowMeOverHere)
        {
            //Exit?
            if (!WhiteBallController.P1.aiming)
            {
                // Dropping the aim while following breaks the lock-on, so the player is sent to
                // BadLockOnSecond.
                SetTutorialStage(11);
            }else if(WhiteBallController.P1.AimDisplay.overHole)
            {
                TablePoly.TableHole pcall = TableManager.instance.GetPocket(WhiteBallController.P1.AimDisplay.collisionNonBall.gameObject);

                if (pcall != null)
                {
                    // Only pocket index 4, the one the pointer marks, ends the walk by moving to
                    // WalkedToBallOverPocketReadyToFire (17).
                    if (TableManager.instance.GetPocketIndex(pcall) == 4)
                    {
                        SetTutorialStage(17);
                        iTween.ScaleTo(whiteBallWalkBackToPoint2.gameObject, Vector3.zero, 0.5f);
                    }
                }
            }
        }
        else if (currentTutorialStage == TutorialStages.FollowingGood)
        {
            // Same exits as FollowMeOverHere: no aim goes to 11, and aim over pocket index 4 goes
            // to 17.
            if (!WhiteBallController.P1.aiming)
            {
                SetTutorialStage(11);
            }
            else if (WhiteBallController.P1.AimDisplay.overHole)
            {
                TablePoly.TableHole pcall = TableManager.instance.GetPocket(WhiteBallController.P1.AimDisplay.collisionNonBall.gameObject);

                if (pcall != null)
                {
                    if (TableManager.instance.GetPocketIndex(pcall) == 4)
                    {
                        SetTutorialStage(17);
                        iTween.ScaleTo(whiteBallWalkBackToPoint2.gameObject, Vector3.zero, 0.5f);
                    }
                }
            }
        }
        else if(currentTutorialStage == TutorialStages.AimAtThirdBall)
        {
            // Same recovery as in BadLockOnSecondAfterOverPocket, but towards redBallMarks[1], the
            // third ball's mark.
            if (redBallWasRolling && currentRedBall != null && currentRedBall.isStanding() && !currentRedBall.ballActions.active)
            {
                currentRedBallMark = redBallMarks[1];
                currentRedBall.CameraFocusStart();
                currentRedBall.autoAvoidHoles = true;
                currentRedBall.ballActions.WalkTo(currentRedBall, currentRedBallMark, 20, 2);
            }
            redBallWasRolling = currentRedBall == null || !currentRedBall.isStanding();

            //once aiming over the new hole, move on to the soft shot
            if (WhiteBallController.P1.AimDisplay.overHole)
            {
                TablePoly.TableHole pcall = TableManager.instance.GetPocket(WhiteBallController.P1.AimDisplay.collisionNonBall.gameObject);

                if (pcall != null)
                {
                    // Pocket index 6 is the one required here and in OnBallEvent's third-ball
                    // check. Aiming over it enters SoftShotThirdBall (22).
                    if (TableManager.instance.GetPocketIndex(pcall) == 6)
                    {
                        SetTutorialStage(22);
                    }
                }
            }
        }else if(currentTutorialStage == TutorialStages.TrySoftShotAgain)
        {
            if(HasTextFinishedOrSkipped())
            {
                // Re-entering AimAtThirdBall walks the current red ball to redBallMarks[1], or a
                // new one if the last was potted.
                SetTutorialStage((int)TutorialStages.AimAtThirdBall);
            }
        }
        else if (currentTutorialStage == TutorialStages.WalkedToBallOverPocketReadyToFire)
        {
            //if white ball is no longer overhole, or, if it is, then it is firing
            if (WhiteBallController.P1.AimDisplay.overHole && WhiteBallController.P1.aiming)
            {
                TablePoly.TableHole pcall = TableManager.instance.GetPocket(WhiteBallController.P1.AimDisplay.collisionNonBall.gameObject);

                if (pcall != null && TableManager.instance.GetPocketIndex(pcall) == 4)
                {
                    // Holding the aim over pocket index 4 keeps restarting the 1 second grace, so
                    // neither exit below can fire while the player lines up.
                    timeInState = 0;
                }
                else if(timeInState > 1)
                {
                    // Aiming over a different hole for more than a second drops to
                    // BadLockOnSecondAfterOverPocket (12).
                    SetTutorialStage(12);
                }
            }
            else if (timeInState > 1f)
            {
                //out of hand, exit
                if (BallPerson.WhiteBall1.isStanding())
                {
                    // Once the aim has been off for over a second, the stage gives up only when
                    // the white ball is standing and the red ball is standing or gone. A red ball
                    // still rolling is left to OnBallEvent.
                    if ((currentRedBall != null && currentRedBall.isStanding()) || currentRedBall == null)
                    {
                        SetTutorialStage(12);
                    }
                }
            }
        }
        else if (currentTutorialStage == TutorialStages.EndTutorial)
        {
            // The black-ball pot is polled from LevelController each frame rather than taken from
            // OnBallEvent.
            if (LevelController.instance.isBlackBallPotted)
            {
                SetTutorialStage((int)TutorialStages.FollowEightBallIn);
            }
        }

        //If chalkboy is talking, there's a reason to not advance the text. Eg, he's only started talking one thing it's good to finish in stage 0
        //though it does occur sometimes in other stages due to the underlying time taken for text to stream.
        if(timeTalking > 0)
        {
            // Example: a 30 character line sets timeTalking to 3 seconds. Idle plays about 3
            // seconds in, while the line timer still has 3 seconds left.
            timeTalking -= Time.deltaTime;

            if(timeTalking <= 0f)
            {
                chalkBoy.anim.Play("Idle");
            }
        }

        //since chalkboy can talk for more than one text bubble's time (1 bubble = one audio file),
        //we have a general wait for next text bubble, which counts down until expired, and then we know it's not
        //overly long to move to the next text state.
        if (waitForNextTextStream > 0)
        {
            waitForNextTextStream -= Time.deltaTime;

            if (waitForNextTextStream <= 0)
            {

                // Moves to the next line of the same stage. After the last line, only TextTimed
                // and TextTimedOrSkipped stages advance; others stay on their last line until
                // their own checks move them. For example, CueCollected has three lines, so its
                // third timer expiry calls GetNextState into CallFirstBall.
                currentLinesOfText++;
                if (currentLinesOfText < currentLinesOfTextCount)
                {
                    SetCharacterText(currentTutorialStage, currentLinesOfText);
                }else if(condition == ConditionsForNextStage.TextTimed || condition == ConditionsForNextStage.TextTimedOrSkipped)
                {
                    //note, red ball stages handle their own progress
                    GetNextState();
                }
            }
        }

        //pseudo bouncing cube
        if(flyInCue)
        {
            // Flies the cue at 70 units per second towards the white ball and turns it at 190
            // degrees per second towards rotateCueTo.
            cueTrigger.transform.position = Vector3.MoveTowards(cueTrigger.transform.position, BallPerson.WhiteBall1.positionStore, 70 * Time.deltaTime);
            cueTrigger.transform.rotation = Quaternion.RotateTowards(cueTrigger.transform.rotation, rotateCueTo, (180 + 10) * Time.deltaTime);
            // Scale shrinks by 5% per frame, so the flight lasts a fixed number of frames rather
            // than seconds. From a scale of 1, it drops below 0.5 on the 14th frame (0.95^14 ≈
            // 0.49), when the cue is hidden and the animation stops.
            cueTrigger.transform.localScale = cueTrigger.transform.localScale * 0.95f;
            if(cueTrigger.transform.localScale.x < 0.5f)
            {
                flyInCue = false;
                cueTrigger.gameObject.SetActive(false);
            }
        }
    }

    private bool HasTextFinished()
    {
        return currentLinesOfText >= currentLinesOfTextCount;
    }

    /// <summary>
    /// Returns true once every line has been shown. Otherwise, an OK press after the stage's first
    /// second shows the next line, and returns true only if that press went past the last line.
    /// </summary>
    private bool HasTextFinishedOrSkipped()
    {
        if (currentLinesOfText >= currentLinesOfTextCount)
        {
            return true;
        }
        else if (WhiteBallController.P1.player.Input.GetOKButton() && timeInState > 1f)
        {
            currentLinesOfText++;
            if (currentLinesOfText < currentLinesOfTextCount)
            {
                SetCharacterText(currentTutorialStage, currentLinesOfText);
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Moves to the stage whose integer value is one higher, so progression follows the enum
    /// declaration order; FirstBallHit (6) goes to ReturnToSpotForSecondBall (7), for example.
    /// </summary>
    private void GetNextState()
    {
        //Basically this cannot be called unless the character controller has said its final piece of speech, meaning we're all good to change state
        SetTutorialStage((int)currentTutorialStage + 1);
        
    }

    /// <summary>
    /// Eases both text colours back towards textColour by 2.5% of the remaining gap each physics
    /// step. The gap left after n steps is 0.975^n of the flash, about half after 28 steps.
    /// </summary>
    void FixedUpdate()
    {
        textLine1.color = Color.Lerp(textLine1.color, textColour, 0.025f);
        textLine2.color = Color.Lerp(textLine2.color, textColour, 0.025f);
    }


    private void SetTutorialStage(int stageIndex)
    {
        currentTutorialStage = (TutorialStages)stageIndex;

        SetCharacterText(currentTutorialStage, 0);
        SetControlText(currentTutorialStage);
        SetPlayerControl(tutorialWhiteBallStates[stageIndex]);

        timeInState = 0;
        redBallWasRolling = false;

        //Stage setup and calls that are not handled within the update loop.
        TutorialStages callCherryBall = TutorialStages.Count;
        switch (currentTutorialStage)
        {
            case TutorialStages.CueCollected:
                // Releases the chalk cube and starts the cue fly-in run at the end of Update.
                chalkBoyPuppeteer.StartReleaseFromCube();
                flyInCue = true;
                break;
            case TutorialStages.FollowMeOverHere:
                chalkBoyPuppeteer.moveToThisTransform = chalkCubeWalkTo[0];
                whiteBallWalkBackToPoint2.gameObject.SetActive(true);
                // Set to full size first, because ScaleFrom grows from zero back to whatever scale
                // is current.
                whiteBallWalkBackToPoint2.localScale = Vector3.one * 14;//set to full size
                iTween.ScaleFrom(whiteBallWalkBackToPoint2.gameObject, Vector3.zero, 0.5f);

                //Show the hole marker
                ShowPocketPointer(TableManager.instance.GetPocket(4).holeMarker.transform.position);
                break;
            case TutorialStages.BadLockOnSecond:
                whiteBallWalkBackToPoint1.gameObject.SetActive(true);
                iTween.ScaleTo(whiteBallWalkBackToPoint1.gameObject, Vector3.one * 14f, 0.5f);
                iTween.ScaleTo(whiteBallWalkBackToPoint2.gameObject, Vector3.zero, 0.5f);

                chalkBoyPuppeteer.moveToThisTransform = chalkCubeWalkBackToStart;
                break;
            case TutorialStages.ReturnToSpotForSecondBall:
                whiteBallWalkBackToPoint1.gameObject.SetActive(true);
                // ScaleFrom grows the ring from zero back to its current scale.
                iTween.ScaleFrom(whiteBallWalkBackToPoint1.gameObject, Vector3.zero, 0.5f);
                break;
            case TutorialStages.AimAtSecondBall:
                //if lockon manual? 
                if(PoolPanicPlayerManager.Instance.GetPlayer(0).manualLockOn)
                {
                    // The wording depends on player 0's manual lock-on setting. The entry is
                    // replaced on every visit, so each visit follows the current setting.
                    tutorialStageWords[(int)TutorialStages.AimAtSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_AIMATSECONDBALL_MANUAL };
                        
                }else
                {
                    tutorialStageWords[(int)TutorialStages.AimAtSecondBall] = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.TUTORIAL_AIMATSECONDBALL };
                }
                // Shown again because the call at the top of this method used the entry before it
                // was replaced. The line count is read after this switch, so it matches too.
                SetCharacterText(currentTutorialStage, 0);
                break;
            case TutorialStages.PottedSecondBall:
                whiteBallWalkBackToPoint1.gameObject.SetActive(true);
                // Forced to scale 14 first because ReturnToSpotForSecondBall and BadLockOnSecond
                // shrink this ring to zero, and ScaleFrom grows back to the current scale.
                whiteBallWalkBackToPoint1.localScale = Vector3.one * 14;
                iTween.ScaleFrom(whiteBallWalkBackToPoint1.gameObject, Vector3.zero, 0.5f);
                
                chalkBoyPuppeteer.moveToThisTransform = chalkCubeWalkBackToStart;
                HidePocketPointer();
                break;
            case TutorialStages.SofterApproachIntro:
                // Calls MakeHoleHere at (15, 0, 0). Re-entering this stage, as ResetFromMissingRed
                // can, calls it again.
                TableManager.instance.MakeHoleHere(Vector3.right * 15, 4.5f, false, false);
                break;
            case TutorialStages.AimAtThirdBall:
                callCherryBall = TutorialStages.CallThirdBall;
                // Places the pointer 6.5 units below x = 15. ShowPocketPointer ignores this call
                // if the pointer is already showing; it was hidden when PottedSecondBall began.
                ShowPocketPointer(Vector3.right * 15 + Vector3.down * 6.5f);
                break;
            case TutorialStages.ThirdBallPotted:
                HidePocketPointer();
                break;
            case TutorialStages.CallAllBallsBack:
                chalkBoyPuppeteer.moveToThisTransform = chalkCubeWalkToEdge;
                chalkBoyPuppeteer.onArrivalTrackWhiteBall = true;
                // Activates ballContainer, which holds the level's other balls, and grants the
                // tutorial achievement on entering this stage.
                ballContainer.SetActive(true);
                PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.Tutorial_Done);
                break;
            case TutorialStages.GoodLockOnSecond:
                // Shortens this stage's line timer to 68% of the value SetCharacterText just set.
                // For a 40 character line, 8 seconds becomes 5.44, while timeTalking keeps its 4
                // seconds.
                waitForNextTextStream *= 0.68f;
                break;
        }

        //update texts count
        PoolPanicLanguage.Words[] tutorialStageWordsArray = tutorialStageWords[stageIndex];
        // A stage with no words gets a count of zero, so HasTextFinishedOrSkipped reports it
        // finished at once.
        if(tutorialStageWordsArray != null)
        {
            currentLinesOfTextCount = tutorialStageWordsArray.Length;
                }else
        {
            currentLinesOfTextCount = 0;
        }
        currentLinesOfText = 0;
        currentStateTime = 0f;

        
        //if the red ball needs introducing at this stage
        if (conditionsForNextStage[stageIndex] == ConditionsForNextStage.RedBallArrivedAtSpot || callCherryBall != TutorialStages.Count)
        {
            
            //if it needs calling, then we need to know if it has a marker when created
            bool callRedBallPresent = callCherryBall != TutorialStages.Count;

            // Creates a red ball only if none is held, so an existing ball is reused and walked to
            // the new mark.
            AssignCurrentRedBall();

            if (currentRedBall != null)
            {
                if(callCherryBall == TutorialStages.Count)
                {
                    // Call stages use themselves to pick the mark: CallFirstBall and the
                    // third-ball stages use redBallMarks[1], and CallSecondBall uses
                    // redBallMarks[0].
                    callCherryBall = currentTutorialStage;
                }
                if (callCherryBall == TutorialStages.CallThirdBall || callCherryBall == TutorialStages.CallFirstBall)
                {
                    currentRedBallMark = redBallMarks[1];
                }
                else
                {
                    currentRedBallMark = redBallMarks[0];
                }

                //if coming from off stage, show the red ball mark
                if(!callRedBallPresent)
                {
                    // Only the call stages reveal the mark, growing it from zero to scale 5.
                    // AimAtThirdBall sends the ball to its mark and leaves the mark as it is.
                    currentRedBallMark.gameObject.SetActive(true);
                    currentRedBallMark.localScale = Vector3.zero;
                    iTween.ScaleTo(currentRedBallMark.gameObject, Vector3.one * 5f, 0.5f);
                }

                currentRedBall.CameraFocusStart();
                currentRedBall.autoAvoidHoles = true;
                // Focuses the camera on the red ball and walks it to the chosen mark with hole
                // avoidance on. RedBallArrivedAtSpot in Update watches for its arrival.
                currentRedBall.ballActions.WalkTo(currentRedBall, currentRedBallMark, 20, 2);
            }
        }

        SetupMissingRedCheck();
    }

    /// <summary>
    /// Maps a control state to four flags on player 1's WhiteBallController. Every case leaves
    /// disablePlayerControl false, so the limits come from the aim, fire and run flags alone.
    /// AimAndFire and AimAndFireLockOnOnly set identical values.
    /// </summary>
    private void SetPlayerControl(WhiteBallStates whiteBallState)
    {
        switch(whiteBallState)
        {
            case WhiteBallStates.Full:
                WhiteBallController.P1.disableAim = false;
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.disableFire = false;
                WhiteBallController.P1.canRun = true;
                break;
            case WhiteBallStates.DisableControl://Full lockdown
                WhiteBallController.P1.disableAim = true;
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.disableFire = true;
                WhiteBallController.P1.canRun = false;
                break;
            case WhiteBallStates.AimOnly://Just aiming shot
                WhiteBallController.P1.disableAim = false;
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.disableFire = true;
                WhiteBallController.P1.canRun = false;
                break;
            case WhiteBallStates.AimAndFire://locked walking
                WhiteBallController.P1.disableAim = false;
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.disableFire = false;
                WhiteBallController.P1.canRun = false;
                break;
            case WhiteBallStates.AimAndFireLockOnOnly:
                WhiteBallController.P1.disableAim = false;
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.disableFire = false;
                WhiteBallController.P1.canRun = false;
                break;
            case WhiteBallStates.WalkOnly://Can move, but not aim or fire
                WhiteBallController.P1.disableAim = true;
                WhiteBallController.P1.disablePlayerControl = false;
                WhiteBallController.P1.disableFire = true;
                WhiteBallController.P1.canRun = true;
                break;
        }
    }
    private void SetTextLinesFromStage(TutorialStages stage)
    {
    }

    private void SetCharacterText(TutorialStages stage, int index)
    {
        PoolPanicLanguage.Words[] pp = tutorialStageWords[(int)stage];
        if (pp != null && index < pp.Length)
        {
            SetTextLine1(PoolPanicLanguage.GetText(pp[index]));

            if(tutorialSpeechAudio.Length > (int)stage && tutorialSpeechAudio[(int)stage].Length > index && !string.IsNullOrEmpty(tutorialSpeechAudio[(int)stage][index]))
            {
                chalkBoy.PlaySound(tutorialSpeechAudio[(int)stage][index]);
            }
        }
        else
        {
            SetTextLine1(string.Empty);
        }
    }

    private StringBuilder stringBuilder;
    /// <summary>
    /// Builds the second line as a TextMeshPro sprite tag followed by a localised instruction. It
    /// uses joypad wording when player 1's control type is JOYPAD and keyboard-and-mouse wording
    /// otherwise. None produces an empty string, which clears the prompt.
    /// </summary>
    private void SetControlText(TutorialStages stage)
    {
        //Check if prefers controller, or console doesn't offer choice (GetControlType 0 will force controller insructions :))
        bool forceController = false;

        stringBuilder.Length = 0;
        switch(tutorialStageControlText[(int)stage])
        {
            case ControlDisplayText.None:
                break;
            case ControlDisplayText.Aim:
                stringBuilder.Append("<sprite name=\"buttonPrompts_Aim_0\">");
                if(WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD || forceController)
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RIGHTSTICK));
                }else
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_HOLDLEFTMOUSEANDDRAG));
                }
                break;
            case ControlDisplayText.ShotHard:
                stringBuilder.Append("<sprite name=\"buttonPrompts_ShotHard_0\">");
                if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD || forceController)
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RIGHTTRIGGER));
                }else
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RELEASELEFTMOUSE));
                }
                break;
            case ControlDisplayText.ShotSoft:
                stringBuilder.Append("<sprite name=\"buttonPrompts_ShotSoft_0\">");
                if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD || forceController)
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_RIGHTBUMPER));
                }else
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_PRESSRIGHTMOUSEBUTTON));
                }
                break;
            case ControlDisplayText.Walk:
                stringBuilder.Append("<sprite name=\"buttonPrompts_Run_0\">");
                if (WhiteBallController.P1.player.Input.GetControlType() == ControlTypes.JOYPAD || forceController)
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_LEFTSTICK));
                }else
                {
                    stringBuilder.Append(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Controller_WASD));
                }
                break;
            }
        SetTextControlOnly(stringBuilder.ToString());
    }

    private void SetText(string line1, string line2, Sprite line2Sprite = null)
    {
        textLine1.color = flashColour;
        textLine2.color = flashColour;

        textLine1.text = line1;
        textLine2.text = line2;
    }

    /// <summary>
    /// Flashes and replaces the prompt only when it differs, so a run of stages with the same
    /// prompt, such as the Aim stages, doesn't flash it again.
    /// </summary>
    private void SetTextControlOnly(string line2)
    {
        if(!line2.Equals(textLine2.text))
        {
            textLine2.color = flashColour;
            textLine2.text = line2;
        }
    }

    /// <summary>
    /// Each character buys 0.2 seconds before the next line, and chalk boy talks for half that. An
    /// empty line gives zero for both, hides the UI cube and keeps the line timer from firing.
    /// </summary>
    private void SetTextLine1(string line1)
    {
        waitForNextTextStream = line1.Length * 0.2f;
        timeTalking = waitForNextTextStream * 0.5f;

        //Update chalk cube ui element
        if(!string.IsNullOrEmpty(line1))
        {
            chalkBoy.anim.Play("Talk");
            uiChalkCube.enabled = true;
            uiChalkCube2.enabled = true;

            // Restarts the UI cube's Talk state from time 0 so each new line replays it.
            uiChalkCubeAnimator.Play("Talk", 0, 0);
        }else
        {
            uiChalkCube.enabled = false;
            uiChalkCube2.enabled = false;
        }
        
        textLine1.color = flashColour;
        textLine1.text = line1;

        //Assuming text is single line and centre aligned.
        textLine1.ForceMeshUpdate();
        Vector3 chalkCubeTargetPosition = uiChalkCube.rectTransform.anchoredPosition;
        // Places the UI cube 4 units left of the text's left edge. The ForceMeshUpdate call above
        // makes bounds reflect the new text in this frame rather than the previous text.
        chalkCubeTargetPosition.x = textLine1.bounds.min.x - 4f;
        uiChalkCube.rectTransform.anchoredPosition = chalkCubeTargetPosition;
    }

    /// <summary>
    /// Moves the pointer and grows it to scale 1 with an elastic ease over 1.5 seconds. A second
    /// call while showing is ignored, new position included, until HidePocketPointer runs.
    /// </summary>
    private void ShowPocketPointer(Vector3 pocketPosition)
    {
        if (showingPocketPointer)
        {
            return;
        }

        showingPocketPointer = true;
        pocketPointer.transform.position = pocketPosition;
        iTween.ScaleTo(pocketPointer, iTween.Hash("scale", Vector3.one, "time", 1.5f, "easeType", iTween.EaseType.easeOutElastic));
    }

    /// <summary>
    /// Shrinks the pointer to zero with an elastic ease, leaving it in place for the next
    /// ShowPocketPointer.
    /// </summary>
    private void HidePocketPointer()
    {
        if (!showingPocketPointer)
        {
            return;
        }

        showingPocketPointer = false;
        iTween.ScaleTo(pocketPointer, iTween.Hash("scale", Vector3.zero, "time", 1.5f, "easeType", iTween.EaseType.easeInElastic));
    }

    public void CallARedBallToSpot(Vector3 position)
    {
    }



    /// <summary>
    /// Accepts a touch only during CollectTheCue and only from a collider that maps to a
    /// BallPerson. The handler unsubscribes itself before changing stage, so the pickup happens
    /// once; CueCollected then starts the cube release and cue fly-in.
    /// </summary>
    private void OnCueTriggerEnter(Collider col)
    {
        if(currentTutorialStage != TutorialStages.CollectTheCue)
        {
            return;
        }

        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);
        if(ballPerson != null)
        {
            cueTrigger.OnTriggerEnterDelegate -= OnCueTriggerEnter;
            SetTutorialStage((int)TutorialStages.CueCollected);
        }
    }

    /// <summary>
    /// True when the previous frame had no red ball or a red ball not standing. It is updated only
    /// in BadLockOnSecondAfterOverPocket and AimAtThirdBall, and cleared by every SetTutorialStage.
    /// </summary>
    private bool redBallWasRolling;

    /// <summary>
    /// Creates a red ball at (70, 0, 0) when none is held and excludes it from the level's pot
    /// count. With one already held it does nothing, so callers can call it on every entry.
    /// </summary>
    private void AssignCurrentRedBall()
    {
        if (currentRedBall == null)
        {
            currentRedBall = LevelController.instance.CreateBallSimple(Vector3.right * 70, BallPerson.BallPersonType.Red, -1, false);
            currentRedBall.includeInPotCount = false;
        }
    }

    private class ChalkCubeAction
    {
        public enum States
        {
            ChalkingCue,
            JumpDownFromCue,
            WalkTo,
            Dance,
            Trip
        }

        public TutorialWithChalkController.ChalkCubeAction.States state;
        public Vector3 targetPosition;
        internal bool done;

        public ChalkCubeAction()
        {
            //New action ready!
        }

        public void Update()
        {
        }
    }
}
