/*
 * Runs a two-player air hockey match between the BallPersons P1 and P2 and stages a podium ending.
 * Pucks report deaths and goals through the AirHockeyNotifications interface, which Start
 * registers in a static hook and OnDestroy clears. Each goal tips and fades one score marker, and
 * reaching the full marker count starts the ending coroutine. The coroutine freezes both players,
 * raises two podiums and walks the winner and loser onto them. The loser's action chain finally
 * calls TriggerPodiumEndingStage2. FixedUpdate animates the markers and podium easers each physics
 * step, and until the end it mirrors players who stray past z = ±10.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirHockeyController : MonoBehaviour, AirHockeyPuck.AirHockeyNotifications
{
    public static AirHockeyController instance = null;
    public Transform[] p1ScoreMarkers;
    public Transform[] p2ScoreMarkers;
    public SpriteRenderer[] p1ScoreMarkersSR;
    public SpriteRenderer[] p2ScoreMarkersSR;
    private int p1Score;
    private int p2Score;
    public Color deadColorP1;
    public Color deadColorP2;
    public Color aliveColorP1;
    public Color aliveColorP2;
    /// <summary>
    /// Count of markers fully tipped; FixedUpdate only animates markers from this index up to the
    /// current score.
    /// </summary>
    int settledMarkersP1, settledMarkersP2;
    private Vector3 tv;
    public GameObject puckResource;
    public Transform puckReturn;
    public float outOfBoundsX;
    public float outOfBoundsZ;
    public ParticleSystem particleSystem;
    private ParticleSystem.EmitParams emitParams;
    public GameObject podiums;
    public Transform podium1, podium2;
    public RugsElasticEaserVector3 podiumPosition1, podiumPosition2;
    private SpriteRenderer[] podiumBaseSprites;
    public AirHockeyRingTidyUp[] airHockeyRingTidyUps;
    public Transform NetTransform;




    public BallPerson P1, P2;
    private BallPerson winner, loser;
    private bool finished;
    /// <summary>
    /// Stays -1 until a win is decided; the ending uses it to pick the particle colour.
    /// </summary>
    private int winningGoalIndex = -1;
    void Start()
    {
        emitParams = new ParticleSystem.EmitParams();
        instance = this;
        settledMarkersP1 = settledMarkersP2 = 0;
        // The renderer arrays are rebuilt from the marker transforms, so any values set in the
        // Inspector are replaced.
        p1ScoreMarkersSR = new SpriteRenderer[p1ScoreMarkers.Length];
        for(int i = 0; i < p1ScoreMarkers.Length;i++)
        {
            p1ScoreMarkersSR[i] = p1ScoreMarkers[i].GetComponent<SpriteRenderer>();
        }
        p2ScoreMarkersSR = new SpriteRenderer[p2ScoreMarkers.Length];
        for (int i = 0; i < p2ScoreMarkers.Length; i++)
        {
            p2ScoreMarkersSR[i] = p2ScoreMarkers[i].GetComponent<SpriteRenderer>();
        }

        // Both podiums start hidden at y = -6, and current is set equal to target so the easer
        // starts there instead of rising from the scene position.
        podiumPosition1.target = podium1.position;
        podiumPosition1.target.y = -6f;
        podiumPosition1.current = podiumPosition1.target;
        podiumPosition2.target = podium2.position;
        podiumPosition2.target.y = -6f;
        podiumPosition2.current = podiumPosition2.target;

        podiumBaseSprites = podiums.GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer sr in podiumBaseSprites)
        {
            sr.enabled = false;
        }
        finished = false;

        // Static hook, so only the most recently started controller receives puck callbacks.
        AirHockeyPuck.notifications = this;
        LevelController.instance.AddCheat("Player 1 win", CheatPlayer1Win);
        LevelController.instance.AddCheat("Player 2 win", CheatPlayer2Win);
    }

    private void OnDestroy()
    {
        instance = null;
        AirHockeyPuck.notifications = null;
    }
    

    /// <summary>
    /// With no puck given, a new one is made from puckResource; a dead puck passed in is reused in
    /// place.
    /// </summary>
    public void ReleasePuck(AirHockeyPuck puck = null)
    {
        if(puck == null)
            puck = Instantiate(puckResource).GetComponent<AirHockeyPuck>();
        puck.transform.position = puckReturn.transform.position;

        // If a ball is found near the return point, the mirrored x position is tried. If that spot
        // is also occupied, x is flipped back with 55% chance (Random.value > 0.45) and z shifts
        // by +10 or -10, again 55% toward +10.
        if(BallPerson.GetClosestBall(puck.transform.position, 12) != null)
        {
            tv = puck.transform.position;
            tv.x = -tv.x;
            if (BallPerson.GetClosestBall(tv, 12) != null)
            {
                if(Random.value > 0.45f)
                {
                    tv.x = -tv.x;
                }
                if (Random.value > 0.45f)
                {
                    tv.z += 10; 
                }
                else
                {
                    tv.z -= 10;
                }
                puck.transform.position = tv;
            }
            else
            {
                puck.transform.position = tv;
            }

            
            
        }

        // Launch velocity points from the spawn spot toward the world origin and grows with
        // distance; for example, spawning at (5, 0, 3) gives a velocity of (-10, 0, -6).
        puck.rb.velocity = puck.transform.position * -2f;
        puck.dead = false;
    }



    public void AirHockeyPuck_NotifyPuckDead(AirHockeyPuck puck)
    {

        puck.timeSinceServed = 0;
        

        // Only the last remaining puck is re-served, and only before the match ends; extra pucks
        // and any puck after the end are destroyed.
        if (AirHockeyPuck.pucks.Count == 1 && !finished)
        {
            ReleasePuck(puck);
        }
        else
        {
            Destroy(puck.gameObject);
        }
    }

    public void AirHockeyPuck_NotifyScoredStart(int goalIndex)
    {
        

        ParticleSystem.MainModule m = particleSystem.main;

        // Goal 1 uses P2's colour and any other index uses P1's; the ending calls this with
        // winningGoalIndex.
        if (goalIndex == 1)
        {
            m.startColor = aliveColorP2;
        }
        else
        {
            m.startColor = aliveColorP1;
        }

        particleSystem.Play();
    }

    public void AirHockeyPuck_NotifyScored(int goalIndex)
    {
        if (finished) return;
        // Goal 1 credits P1 with the goal sound, and any other index credits P2 with the own-goal
        // sound. A win needs the score to equal exactly that side's marker count.
        if (goalIndex == 1)
        {
            LevelController.PlaySound("AIR_HOCKEY_PUCK_GOAL");
            p1Score += 1;
            if (p1Score == p1ScoreMarkers.Length)
            {
                winningGoalIndex = goalIndex;
                TriggerPodiumEnding();
            }

        }
        else
        {
            LevelController.PlaySound("AIR_HOCKEY_PUCK_OWNGOAL");
            p2Score += 1;
            if (p2Score == p2ScoreMarkers.Length)
            {
                winningGoalIndex = goalIndex;
                TriggerPodiumEnding();
            }
        }
        
    }

    public void CheatPlayer1Win()
    {

        // The other side gets a score of 1 so the score comparison in the coroutine picks the
        // intended winner, as long as there is more than one marker.
        p1Score = p1ScoreMarkers.Length;
        p2Score = 1;
        winningGoalIndex = 1;
        TriggerPodiumEnding();
    }

    public void CheatPlayer2Win()
    {

        p2Score = p1ScoreMarkers.Length;
        p1Score = 1;
        winningGoalIndex = 0;
        TriggerPodiumEnding();
    }

    public void TriggerPodiumEnding()
    {
        StartCoroutine(TriggerPodiumEndingCoRoutine());
    }

    IEnumerator TriggerPodiumEndingCoRoutine()
    {
        // finished is set before the first yield, so it takes effect within the StartCoroutine
        // call and blocks repeat endings and later goals.
        if (finished) yield break;
        finished = true;

        yield return new WaitForSeconds(0.5f);
        LevelController.PlaySound("AIR_HOCKEY_PUCK_WINNER");


        iTween.MoveBy(NetTransform.gameObject, Vector3.down*30f, 2);
        

        // A tie goes to P2.
        if(p1Score > p2Score)
        {
            winner = P1;
            loser = P2;
        }
        else
        {
            winner = P2;
            loser = P1;
        }

        P1.disableBehaviours = true;
        P2.disableBehaviours = true;

        if (P1.playerControlled)
        {
            P1.whiteBallController.disablePlayerControl = true;
        }
        if (P2.playerControlled)
        {
            P2.whiteBallController.disablePlayerControl = true;
        }

        P1.currentWalkSpeed = 0;
        P2.currentWalkSpeed = 0;

        foreach(SpriteRenderer sr in podiumBaseSprites)
        {
            sr.enabled = true;
            iTween.ScaleFrom(sr.gameObject, Vector3.zero, 1f);
        }

        yield return new WaitForSeconds(1f);

        AirHockeyPuck_NotifyScoredStart(winningGoalIndex);
        // The winner's podium1 rises higher than podium2; FixedUpdate eases them toward these
        // targets.
        podiumPosition1.target.y = 8f;
        podiumPosition2.target.y = 6.4f;
        yield return new WaitForSeconds(0.5f);
        
        // Rigidbody constraints are released so the balls can jump onto the podiums.
        winner.rb.constraints = loser.rb.constraints = RigidbodyConstraints.None;

        if(loser == BallPerson.BlackBall)
        {
            LevelController.instance.ActivateBlackBall();
        }

        // Each ball ignores the other's podium collider, so neither is blocked by the wrong podium
        // on its way.
        Physics.IgnoreCollision(winner.sphere.sphereCollider, podium2.GetComponentInChildren<Collider>());
        Physics.IgnoreCollision(loser.sphere.sphereCollider, podium1.GetComponentInChildren<Collider>());

        P1.ballActions.WalkTo(P1, Vector3.back * 20f, 30f, 6, false, true);
        P2.ballActions.WalkTo(P2, Vector3.forward * 20f, 30f, 6, false, true);

        winner.ballActions.WalkTo(winner, podium1, 30f, 14f, false, true).CallFunction(winner, MoveBallToPodiumLayer).JumpTo(winner, podiumPosition1.target, 1.2f, true, true).PlayFaceAnimation(KEY.Happy);

        // The loser starts one second after the winner. Its chain ends by calling
        // TriggerPodiumEndingStage2, which drives the final stage.
        loser.ballActions.Wait(1).WalkTo(loser, podium2, 30f, 14f, false, true).CallFunction(loser, MoveBallToPodiumLayer).JumpTo(loser, podiumPosition2.target, 1.2f, true, true).Wait(1).PlayFaceAnimation(KEY.Scared).Wait(1f).PlayFaceAnimation(KEY.Sad).Wait(1).CallFunction(loser, TriggerPodiumEndingStage2, 0f, true);

        yield return new WaitForSeconds(2f);

        if (airHockeyRingTidyUps != null) {
            for (int i = 0; i < airHockeyRingTidyUps.Length; i++)
            {
                airHockeyRingTidyUps[i].forceIdeal = true;
            }
        }
        

        yield return new WaitForSeconds(2.0f);
        AirHockeyPuck_NotifyScoredStart(winningGoalIndex);
    }

    private void MoveBallToPodiumLayer(BallPerson bp)
    {
        // The ball's current layer is saved here because the next line replaces it.
        bp.OnVelocityDownSetLayerTo = bp.rb.gameObject.layer;
        bp.MoveToLayer(KEY.LAYER_IGNORE_FLOOR_CUSHIONS_BALLS);
    }

    private void TriggerPodiumEndingStage2(BallPerson bp)
    {
        // Makes a hole of size 8 in the table under the loser's podium at floor level (y = 0).
        tv = podiumPosition2.target;
        tv.y = 0;
        TableManager.instance.MakeHoleHere(tv, 8);
        loser.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
        winner.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
        if (winner.playerControlled)
        {
            // The jump target is copied now, before podium2's target is dropped below, so the
            // winner jumps toward the podium's raised height.
            winner.ballActions.Wait(2).MoveToLayer(winner, KEY.LAYER_FLOOR_ONLY).JumpTo(winner, podiumPosition2.target, 1.2f, false, true);
        }
        else
        {
            StoryMode.StoryInstance.infiniteSock = false;
        }
        // Sends podium2 and the loser on it far below the table via the easer.
        podiumPosition2.target.y = -102;
    }


    private void FixedUpdate()
    {
        // Each marker's x angle moves 20% of the way to 90 per step for P1 (10% for P2), for
        // example 0 → 18 → 32.4. It counts as settled once the remaining difference is under 0.1.
        for (int i = settledMarkersP1; i < p1Score; i++)
        {
            tv = p1ScoreMarkers[i].transform.eulerAngles;
            float diff = tv.x - 90f;
            tv.x -= diff * 0.2f;
            p1ScoreMarkers[i].transform.eulerAngles = tv;
            p1ScoreMarkersSR[i].color = Color.Lerp(p1ScoreMarkersSR[i].color, deadColorP1, 0.2f);
            if (Mathf.Abs(diff)<0.1f)
            {
                settledMarkersP1++;
            }
        }

        for (int i = settledMarkersP2; i < p2Score; i++)
        {
            tv = p2ScoreMarkers[i].transform.eulerAngles;
            float diff = tv.x - 90f;
            tv.x -= diff * 0.1f;
            p2ScoreMarkers[i].transform.eulerAngles = tv;
            p2ScoreMarkersSR[i].color = Color.Lerp(p2ScoreMarkersSR[i].color, deadColorP2, 0.2f);
            if (Mathf.Abs(diff) < 0.1f)
            {
                settledMarkersP2++;
            }
        }



        // Every white ball gets a 1.5 walk speed multiplier, reapplied each physics step.
        for (int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson ball = BallManager.GetBall(i);
            if(ball.ballPersonType == BallPerson.BallPersonType.White)
            {
                ball.whiteBallController.walkSpeedMultiplier = 1.5f;
            }
        }

        podiumPosition1.Update();
        podiumPosition2.Update();
        podium1.position = podiumPosition1.current;
        podium2.position = podiumPosition2.current;


        // Before the end, a player crossing the limit is mirrored across z = 0; for example, P1 at
        // z = 12 is moved to z = -12.
        if (!finished)
        {
            if(P1.GetZ() > 10)
            {
                tv = P1.GetPosition();
                tv.z *= -1;
                P1.rb.transform.position = tv;
            }
            if(P2.GetZ() < -10)
            {
                tv = P2.GetPosition();
                tv.z *= -1;
                P2.rb.transform.position = tv;
            }
        }
    }
}
