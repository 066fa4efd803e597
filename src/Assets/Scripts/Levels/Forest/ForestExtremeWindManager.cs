using UnityEngine;
using System.Collections.Generic;
using Rugs;

public class ForestExtremeWindManager : MonoBehaviour
{
    float defaultWindStrength = 100f;

    float windSpeed;
    float windDirection = 1f;
    float targetWindSpeed = 100f;

    float countDownToWindEnd = 2f;
    float countDownToWindStart = 2f;
    float countDownToWindWarning = 2f;

    float defaultWaitForWindToStop = 9f;
    float defaultWaitForWindToStart = 4f;
    float defaultWaitForWindWarning = 10f;

    float timeToStartTreeShake = 5f;
    float maxTreeShake = 100f;

    RugsElasticEaserFloat windElastic;

    public TentController[] tents;

    public TallTree[] tallTrees;

    Vector3 tv;

    float treeShake;

    public ParticleSystem particlesLeft;
    public ParticleSystem particlesRight;

    List<BallPerson> tentDwellers;

    AudioSource audioSource;
    bool triggeredParticles;

    // Called once when the scene starts up.
    //
    void Awake()
    {
        tentDwellers = new List<BallPerson>();
        triggeredParticles = false;
        windElastic = new RugsElasticEaserFloat();
        windElastic.current = 0;
        windElastic.target = 0;
        windElastic.v1 = 0.0025f;
        windElastic.dampening = 0.975f;

        audioSource = GetComponent<AudioSource>();
    }

    // Called at the start.  Currently only used to trigger the wind.
    //
    void Start()
    {
        countDownToWindEnd = 0f;
        windSpeed = 0f;
        countDownToWindStart = defaultWaitForWindToStart;
        countDownToWindWarning = defaultWaitForWindWarning;
        windElastic.current = 0;
        windElastic.target = 0;
    }

    // A physics update.  Which happens in fixed time intervals.
    //
    void FixedUpdate()
    {
        if (countDownToWindEnd > 0) // Handle the wind while it's blowing.
        {
            CameraManager.instance.ApplyScreenShake(0.1f);
            if (countDownToWindEnd > 2) // Full wind.
            {
                windSpeed = Mathf.Lerp(windSpeed, targetWindSpeed * windDirection, Time.deltaTime * 10f);
            }
            else // Wind is ending, wind down to 0 speed.
            {
                windSpeed = Mathf.Lerp(windSpeed, 0, Time.deltaTime * 5f);
                treeShake = Mathf.Lerp(treeShake, 1f, Time.deltaTime * 2f);
            }

            countDownToWindEnd -= Time.deltaTime;

            // The wind has ended.
            if (countDownToWindEnd <= 0)
            {
                countDownToWindStart = defaultWaitForWindToStart;
                countDownToWindWarning = defaultWaitForWindWarning;

                windElastic.target = 0;

                countDownToWindEnd = 0f;
                treeShake = 1;
                triggeredParticles = false;
                windDirection *= -1f;

                LeaveTents();
            }
        }
        else if (countDownToWindWarning > 0) // Warn the player when the wind will go off.
        {
            countDownToWindWarning -= Time.deltaTime;
            // Wind is at 0 while it's warning.
            windSpeed = Mathf.Lerp(windSpeed, 0, Time.deltaTime * 10f);
            treeShake = Mathf.Lerp(treeShake, 1f, Time.deltaTime * 2f);

            if (countDownToWindWarning <= 0)
            {
                countDownToWindWarning = 0;
                SFXController.Play("EXTREMECAMPERS_GUSTOFWIND", audioSource, -1f, -1f, false);
                if (windDirection == 1f)
                {
                    particlesLeft.Play();
                }
                else
                {
                    particlesRight.Play();
                }

                ClosestBallsRunToTents();
            }
        }
        else if (countDownToWindStart > 0) // Wind is shaking tree's just before the wind warning and starts.
        {
            countDownToWindStart -= Time.deltaTime;
            // Wind is at 0 while it's shaking.
            windSpeed = Mathf.Lerp(windSpeed, 0, Time.deltaTime * 10f);
            treeShake = Mathf.Lerp(treeShake, maxTreeShake * 0.5f, Time.deltaTime);
            CameraManager.instance.ApplyScreenShake(0.05f);
            if (countDownToWindStart <= 0)
            {
                countDownToWindEnd = defaultWaitForWindToStop;
                windElastic.target = targetWindSpeed * windDirection;

                BallPerson randomBall = BallManager.GetRandomBall(BallPerson.BallPersonType.Red);
                if (randomBall != null)
                {
                    randomBall.ballActions.PlayAnimation(randomBall, KEY.Scared, 0).Wait(3).DropToFloor(randomBall);
                }
            }
        }

        windElastic.Update();

        for (int b = 0; b < tallTrees.Length; b++)
        {
            TallTree tree = tallTrees[b];
            tree.sway.x = 3f;
            tree.swaySpeed = treeShake;
            tree.topPosition.x = windElastic.current * 0.4f;
            tree.topPosition.y = 60 - Mathf.Abs(windElastic.current * 0.3f);
        }

        // Apply the wind effect to the balls.
        if (Mathf.Abs(windSpeed) > 5f)
        {
            // Go through each ball.
            for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
            {
                BallPerson bp = BallManager.Instance.ballPersonList[i];

                if (bp.freeze) continue;

                // If the ball is not standing on it's feet then adjust it's velocity.
                if (bp.isStanding() == false)
                {
                    // If the rolling ball is rolling in the opposite direction of the wind, slow it down.
                    if (bp.isOnTable())
                    {
                        if (Mathf.Sign(bp.rb.velocity.x) != Mathf.Sign(windSpeed))
                        {
                            tv = bp.rb.velocity;
                            tv.x *= 0.95f;
                            bp.rb.velocity = tv;
                        }

                        bp.rb.AddForce(Vector3.right * windSpeed * 0.5f);
                    }

                    //Only hold the roll if the wind is strong	
                    bp.HoldRoll = Mathf.Abs(windSpeed) > 10;

                }
                else if (bp.ballPersonType == BallPerson.BallPersonType.Survivor && bp.hat != null) // Survivors with hats are not blown.
                {
                }
                else // Apply the wind to the standing ball people.
                {
                    // If the ball is inside a tent then skip it.
                    if (tentDwellers.Contains(bp)) {
                        continue;
                    }

                    bp.rb.AddForce(Vector3.right * windSpeed);
                }
            }
        }
    }

    // Make the ball people closest to the tents run back to the tent.
    void ClosestBallsRunToTents()
    {
        for (int i = 0; i < tents.Length; i++)
        {
            TentController tent = tents[i];

            BallPerson closestBall = BallPerson.GetClosestBall(tent.transform.position, 40f, BallPerson.BallPersonType.Survivor);

            if (closestBall != null)
            {
                BallReturnToTent(closestBall, tent);
            }
        }
    }

    // Make the ball people that are inside the tents run out to their resting spot.
    void LeaveTents()
    {
        tentDwellers.Clear();

        for (int i = 0; i < tents.Length; i++)
        {
            TentController tent = tents[i];

            BallPerson closestBall = BallPerson.GetClosestBall(tent.transform.position, 5f, BallPerson.BallPersonType.Survivor);

            if (closestBall != null)
            {
                BallLeaveTentAndGoTo(closestBall, RugsUtilities.GetRandomPointAtRange(closestBall.GetPosition(), 20), tent);
            }
        }
    }

    /// <summary>
    /// Adds the ball to the list of balls that are inside tents.  The ball people in the tent list do not have wind applied to them
    /// because the ball action to move them pushes them around the edge of the tent.
    /// </summary>
    /// <param name="bp">Ball person to add to the tent list.</param>
    public void AddToTentList(BallPerson bp)
    {
        tentDwellers.Add(bp);
    }

    /// <summary>
    /// Sets a ball person to run out to tent.
    /// </summary>
    /// <param name="bp">Ball person to run out of tent.</param>
    /// <param name="pos">Position the ball will end up at.</param>
    /// <param name="tent">Tent the ball currently is in.</param>
    public void BallLeaveTentAndGoTo(BallPerson bp, Vector3 pos, TentController tent)
    {
        bp.freeze = false;
        bp.MoveToLayer(KEY.LAYER_BALL);

        // Toggle the tent open
        tent.SetOpen(true);

        // Find which side of the entrance is closer to the ball, the front or the back.
        Transform exitSide = RugsUtilities.GetClosestTransformIgnoreY(tent.frontMarker, tent.backMarker, bp.rb.transform);

        // Move the ball out of the tent, add a callback and set its position.
        bp.ballActions
        .Clear(false)
        .WalkTo(bp, exitSide, 24f, 4f, false, true)
        .CallFunction(bp, AddToTentList, 0)
        .WalkTo(bp, pos, 24f, 18f, false, true)
        .CallFunction(bp, AddToTentList, 0);


    }

    /// <summary>
    /// Sets a ball person to run back to a tent.
    /// </summary>
    /// <param name="bp">Ball person that will run back to the tent.</param>
    /// <param name="tent">Tent the ball will run to.</param>
    public void BallReturnToTent(BallPerson bp, TentController tent)
    {
        // Find which side of the entrance is closer to the ball, the front or the back.
        Transform enterSide = RugsUtilities.GetClosestTransformIgnoreY(tent.frontMarker, tent.backMarker, bp.rb.transform);

        // Move the ball around to the entrance side and then into the tent.
        bp.ballActions.Clear(false).WalkTo(bp, enterSide.position + (enterSide.position - tent.transform.position), 24f, 2f, false, true)
        .WalkTo(bp, enterSide, 24f, 2f, false, true)
        .WalkTo(bp, tent.transform, 10f, 2f, false, true);

       
    }
}
