/*
 * Runs a race on this object's RugsPoly. Awake freezes every BallPerson with a runner behaviour.
 * Start queues the black ball's countdown of pistol hat, camera focus, shot and race start, with
 * player control locked until then. After 5 s Update checks whether a runner has reached the
 * finish point. The white ball wins by entering whiteBallTriggerOrder in order and then
 * re-entering the first trigger. DoWin acts only while running, ends the race, and plays the
 * trophy sequence.
 */
using Rugs;
using System.Collections.Generic;
using Rugs.XNet.Unity.UI;
using UnityEngine;

public class RaceTrack : MonoBehaviour
{
    /// <summary>
    /// Cleared in OnDestroy only when it still points to this object.
    /// </summary>
    public static RaceTrack instance;

    public RugsPoly Poly;

    List<int> positionsPassed;

    List<BallPerson> Runners;

    public float MinDistanceToPassPoint = 10f;

    public BallPerson Marshall;

    public BallHat Trophy;
    public BallHat Pistol;

    float raceTimer;

    public int FinishLineIndex;

    RaceState State;

    AudioSource audioSource;

    private void Awake()
    {
        instance = this;

        Poly = GetComponent<RugsPoly>();
        audioSource = GetComponent<AudioSource>();
        positionsPassed = new List<int>();

        State = RaceState.Starting;

        Runners = new List<BallPerson>();

        for (var i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            var b = BallManager.Instance.ballPersonList[i];
            var bb = b.GetBehaviourByType<BallBehaviourRunner>();
            if (bb != null)
            {
                Runners.Add(b);

                // Runners stay frozen until StartRace.
                b.freeze = true;
            }
        }

        raceTimer = 0;
    }

    public SphereCollider[] whiteBallTriggerOrder;
    /// <summary>
    /// -1 means no trigger reached yet; it only advances to the next index in order.
    /// </summary>
    private int currentWhiteBallIndex = -1;
    private bool whiteBallFailed = false;

    private void Start()
    {
        Marshall = BallPerson.BlackBall;
        Marshall.ballActions
            .PutOnHat(Marshall, Pistol)
            .Wait(3f)
            .CallFunction(Marshall, (_) => { Marshall.disableAutoFocusControl = true; Marshall.CameraFocusStart(); })
            .Wait(2f)
            .CallFunction(Marshall, FireGun)
            .Wait(0.5f)
            .CallFunction(Marshall, StartRace);

        // Player input stays off during the countdown and is restored in StartRace.
        WhiteBallController.P1.disablePlayerControl = true;
        BallPerson.WhiteBall1.OnDelegateTriggerEnter += OnWhiteBallTriggerEnter;
    }

    void FireGun(BallPerson ball)
    {
        // Fires only if the marshal is still wearing the pistol hat.
        if (Marshall.hat.HatType == BallHat.HatTypes.PISTOL)
        {
            Marshall.hat.anim.Play("Shoot");
            SFXController.Play("RACE_PISTOL_SHOT", Pistol.AudioSource);
        }
    }

    void StartRace(BallPerson ball)
    {
        State = RaceState.Running;

        LetterBoxController.RemoveLetterBox();

        for (var i = 0; i < Runners.Count; i++)
        {
            var b = Runners[i];

            b.freeze = false;

            var runner = b.GetBehaviourByType<BallBehaviourRunner>();
            runner.StartRace();
        }

        raceTimer = 0;

        Marshall.ballActions
            .Wait(2f)
            .CallFunction(Marshall, (_) => { Marshall.disableAutoFocusControl = false; Marshall.CameraFocusEnd(); });

        WhiteBallController.P1.disablePlayerControl = false;

        WhiteBallController.P1.Vibrate(0.4f, 0.5f, 0.4f, 0.98f);
    }

    private void Update()
    {
        if (State == RaceState.Running)
        {
            // Squared, to compare with sqrMagnitude; the default 10 gives 100.
            var minDist = MinDistanceToPassPoint * MinDistanceToPassPoint;

            raceTimer += Time.deltaTime;

            if (raceTimer > 5)
            {
                //only check winner after 5 seconds.
                //allows for runners to still be jostling near start line for a second or two.
                for (var i = 0; i < Runners.Count; i++)
                {
                    var bp = Runners[i];
                    // A runner wins when within the pass distance of the finish point while its
                    // follower's currentIndex is 0.
                    if ((Poly.positions[FinishLineIndex] - bp.GetPosition()).sqrMagnitude < minDist && bp.polyFollower.currentIndex == 0)
                    {
                        //winner winner!
                        DoWin(bp);

                        var bb = bp.GetBehaviourByType<BallBehaviourRunner>();
                        bb.StopRace();

                        bp.ballActions
                            .WalkTo(bp, Marshall.GetPosition(), 12f, 18f, true, true);

                        // At most one winner per frame; DoWin sets State to Over, so later frames
                        // stop checking.
                        break;
                    }
                }
            }
        }
    }

    void DoWin(BallPerson ball)
    {
        // Both the runner path and the white-ball path call this, so only the first winner counts.
        if (State != RaceState.Running)
        {
            return;
        }

        BallPerson.WhiteBall1.OnDelegateTriggerEnter -= OnWhiteBallTriggerEnter;

        State = RaceState.Over;

        SFXController.Play("RACE_FINISH_LINE_CROSS", audioSource);

        Marshall.disableAutoFocusControl = true;
        Marshall.CameraFocusStart();

        // Marshal drops the pistol, fetches and frees the trophy, wears it, walks to the winner,
        // hands it over, the winner smiles, and the trophy is set to auto pickup.
        Marshall.ballActions
            .TakeOffHat(Marshall, Pistol)
            .WalkTo(Marshall, Trophy.transform, 12f, 12f, false, true)
            .CallFunction(Marshall, bp => { Trophy.rb.constraints &= ~RigidbodyConstraints.FreezePosition; })
            .PutOnHat(Marshall, Trophy)
            .WalkTo(Marshall, ball.rb.transform, 12f, 12f, false, true)
            .PutOnHat(ball, Trophy)
            .PlayFaceAnimation(ball, KEY.Happy)
            .CallFunction(Marshall, bp => { Trophy.autoPickup = true; Marshall.disableAutoFocusControl = false; Marshall.CameraFocusEnd(); });
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void OnWhiteBallTriggerEnter(UnityEngine.Collider other)
    {
        //check if the collider is a valid trigger
        int index = System.Array.IndexOf(whiteBallTriggerOrder, other);
        if (index != -1)
        {
            // With 3 triggers, entering 0, 1 and 2 in order sets the index to 2, and entering 0
            // again wins. A skipped trigger leaves the index where it was.
            if (index == 0 && currentWhiteBallIndex == (whiteBallTriggerOrder.Length - 1))
            {
                //win condition.
                DoWin(BallPerson.WhiteBall1);

                PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.RACE_WINNER);

                return;
            }

            if (index == (currentWhiteBallIndex + 1))
            {
                currentWhiteBallIndex = index;
            }
        }
    }
}
