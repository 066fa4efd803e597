/*
 * Animates a ball that starts robed (Covered) and sheds the robe (Naked) whenever it is knocked
 * off its feet, glowing and swapping its shadow. It covers up again once it stops rolling and, if
 * standing, walks on in its last direction. While rolling it lays JawaTrailSection segments that
 * start at the turn points along its path. Sections that finish over a hole have collision with
 * this ball ignored until the ball has moved clear of them. In multiplayer, every section is
 * tracked and destroyed when the ball is pocketed.
 */
using Rugs;
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourJawa : BallBehaviour
{
    JawaState state;
    Vector3 prevDirection;
    float prevAngle;

    JawaTrailSection SectionPrefab;
    JawaTrailSection currentTrailSection;

    ParticleSystem robeParticles;
    float robeTime;

    SpriteRenderer ballShadow;
    Sprite whiteShadowSprite;
    Sprite blackShadowSprite;

    ParticleSystem glowParticles;

    Vector3 prevPosition;

    /// <summary>
    /// Only filled in multiplayer, where these sections are destroyed on pocketing.
    /// </summary>
    List<JawaTrailSection> trailSections = new List<JawaTrailSection>();
    /// <summary>
    /// Finalised sections whose collision with this ball's sphere is still ignored; Update restores
    /// collision once the ball no longer overlaps them.
    /// </summary>
    List<JawaTrailSection> ignoredTrailSections = new List<JawaTrailSection>();

    Vector3 direction; // last movement direction

    float overHoleTime;

    /// <summary>
    /// Frame countdown that limits the per-section overlap check to every tenth frame, unless a
    /// removal resets it.
    /// </summary>
    int waitBeforeColliderCheck;

    public BallBehaviourJawa()
    {

    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        SectionPrefab = Resources.Load<JawaTrailSection>("_Prefabs/Utah/JawaTrailSection");
        robeParticles = ballPerson.transform.Find("BallSprites/RobeParticleSystem").GetComponent<ParticleSystem>();
        glowParticles = ballPerson.transform.Find("BallSprites/GlowParticleSystem").GetComponent<ParticleSystem>();
    }

    public override void Start()
    {
        state = JawaState.Covered;
        ballPerson.shadowScale = 6;

        prevDirection = ballPerson.rb.velocity.normalized;

        ballShadow = ballPerson.shadow.GetComponent<SpriteRenderer>();
        whiteShadowSprite = Resources.Load<Sprite>("_Images/shadow_white");
        blackShadowSprite = ballShadow.sprite;
    }

    public override bool Update()
    {


        if (ignoredTrailSections.Count > 0)
        {
            // When nothing on mask 20 is within 1.2 radii, collision with every ignored section
            // still active is restored at once and the list is emptied.
            if (!Physics.CheckSphere(ballPerson.positionStore, ballPerson.ballRadius * 1.2f, 20))
            {
                int i = ignoredTrailSections.Count;
                while (--i >= 0)
                {
                    JawaTrailSection s = ignoredTrailSections[i];

                    if (s != null)
                    {
                        if (s.isActiveAndEnabled)
                        {
                            ignoredTrailSections[i].Unignore(ballPerson.sphere.sphereCollider);
                        }
                    }
                }

                ignoredTrailSections.Clear();
                waitBeforeColliderCheck = 0;
            }
            else
            {
                if (waitBeforeColliderCheck > 0)
                {
                    waitBeforeColliderCheck--;
                }
                else
                {
                    waitBeforeColliderCheck = 10;
                    // Sections not found among the overlapping colliders are unignored and
                    // dropped. Resetting the countdown to 0 makes the check run again next frame.
                    Collider[] colls = Physics.OverlapSphere(ballPerson.positionStore, ballPerson.ballRadius, 20);
                    int i = ignoredTrailSections.Count;
                    while (--i >= 0)
                    {

                        JawaTrailSection s = ignoredTrailSections[i];

                        if (s == null) continue;

                        if (!s.isActiveAndEnabled) continue;


                        int collIndex = System.Array.IndexOf(colls, ignoredTrailSections[i].Collider);

                        if (collIndex == -1)
                        {

                            ignoredTrailSections[i].Unignore(ballPerson.sphere.sphereCollider);
                            ignoredTrailSections.RemoveAt(i);
                            waitBeforeColliderCheck = 0;
                        }
                    }
                }

            }
        }

        if (ballPerson.isOverHole())
        {
            // Records the last time the ball was over a hole; new sections are held back until a
            // full second has passed since then.
            overHoleTime = Time.time;
        }

        if (state == JawaState.Naked)
        {
            if (ballPerson.ballPersonState != BallPerson.BallPersonState.StateRolling)
            {
                Cover();

                if (ballPerson.isStanding())
                {
                    // Once covered and back on its feet, the ball waits a second and then walks 20
                    // units along its last rolling direction.
                    ballPerson.ballActions.Wait(1)
                        .WalkTo(ballPerson, ballPerson.GetPosition() + direction * 20f, 12f, 4f);

                }


            }
            else if (ballPerson.rb.velocity.sqrMagnitude > 5)
            {
                direction = ballPerson.rb.velocity.normalized;

                float angle = Rugs.RugsUtilities.getAngleXZ(direction);

                float angleChange = Rugs.RugsUtilities.shortestDistanceBetweenAngles(angle, prevAngle);

                float distChange = Rugs.RugsUtilities.Vector3XZSqrDistance(ballPerson.positionStore, prevPosition);


                // prevAngle is updated every frame, so the turn must exceed 3° within a single
                // frame. prevPosition only moves when a section starts, so the ball must also have
                // travelled 5 units from the last section start.
                if (Mathf.Abs(angleChange) > 3f && distChange > 5f * 5f && ballPerson.isOnTable() && (Time.time - overHoleTime) > 1f)
                {
                    NewTrailSection();


                    prevPosition = ballPerson.positionStore;

                }


                prevAngle = angle;


                if (currentTrailSection != null)
                {
                    // The open section's end follows the ball every frame until a new section or
                    // Cover closes it.
                    currentTrailSection.SetEnd(ballPerson.positionStore, null);
                }
            }
        }
        else if (state == JawaState.Covered)
        {
            // The robe animation is played by fast-forwarding to robeTime and stepping backward at
            // four times real time. A 2 s robe effect therefore takes 0.5 s.
            if (robeTime > 0)
            {
                robeParticles.Clear();
                robeParticles.Simulate(robeTime);
                robeParticles.Play();
                robeTime -= Time.deltaTime * 4f;
            }
            else
            {
                robeParticles.Stop();
                robeParticles.Clear();
            }

            // Any fall or knock that leaves the ball not standing sheds the robe.
            if (!ballPerson.isStanding())
            {
                Uncover();
            }
        }

        return false;
    }
    #region Notifications
    public override bool notify8BallActive(BallPerson _ballPerson)
    {


        return false;
    }
    public override bool notifyBallHit(BallPerson _me, BallPerson _other)
    {

        if (_me == ballPerson)
        {
            Rugs.SFXController.Play("JAWA_HIT", ballPerson.audioSource, -1f, -1f, false);
        }

        return false;
    }

    void Uncover()
    {

        if (state != JawaState.Naked)
        {
            state = JawaState.Naked;

            robeParticles.Clear();
            // Simulating to time 0 restarts the robe effect from its beginning so it plays forward
            // as the robe comes off.
            robeParticles.Simulate(0);

            robeParticles.Play();

            ballPerson.shadowScale = 30;

            ballShadow.sprite = whiteShadowSprite;

            ballShadow.color = new Color(0, 255, 255, 1);

            glowParticles.Play();

            Rugs.SFXController.Play("JAWA_ROLL_START", ballPerson.audioSource, -1f, -1f, false);

        }


    }

    void Cover()
    {

        if (state != JawaState.Covered)
        {
            state = JawaState.Covered;



            // Starts the reversed robe playback that the Covered branch of Update steps down.
            robeTime = robeParticles.main.duration;


            if (currentTrailSection != null)
            {

                // Finalise reports whether the section lies over a hole. Such sections stay in the
                // ignored list so the ball is not blocked by them until it has moved clear.
                bool sectionIsOverHole = currentTrailSection.Finalise();



                if (sectionIsOverHole)
                {
                    ignoredTrailSections.Add(currentTrailSection);
                }

                currentTrailSection = null;
            }





            ballPerson.shadowScale = 6;

            ballShadow.sprite = blackShadowSprite;

            ballShadow.color = new Color(255, 255, 255, 0.27f);

            glowParticles.Stop();

            Rugs.SFXController.Play("JAWA_ROLL_END", ballPerson.audioSource, -1f, -1f, false);

        }
    }

    void NewTrailSection()
    {
        // The previous section is closed at the turn point, so consecutive sections join end to
        // end.
        if (currentTrailSection != null)
        {
            // close the current section
            currentTrailSection.SetEnd(ballPerson.positionStore, null);


            bool sectionIsOverHole = currentTrailSection.Finalise();



            if (sectionIsOverHole)
            {
                ignoredTrailSections.Add(currentTrailSection);
            }
        }



        currentTrailSection = Object.Instantiate(SectionPrefab);

        currentTrailSection.SetStart(ballPerson.positionStore);
        currentTrailSection.SetEnd(ballPerson.positionStore, null);
        // The ball ignores its own fresh section so that laying it does not make the ball collide
        // with it.
        currentTrailSection.Ignore(ballPerson.sphere.sphereCollider);

        if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
            trailSections.Add(currentTrailSection);
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {

        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {

        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            if (currentTrailSection != null)
            {

                Vector3 closistPocketPosition = ballPerson.GetPosition();


                // The open section is ended at the ball's position, with the pocket nearest to it
                // passed in.
                currentTrailSection.SetEnd(closistPocketPosition, TableManager.instance.GetClosestPocket(closistPocketPosition));
                currentTrailSection.Finalise();


                if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
                {
                    trailSections.Remove(currentTrailSection);
                    currentTrailSection.KillSelf();
                    ignoredTrailSections.Remove(currentTrailSection);
                }
                


                currentTrailSection = null;
            }

            // In multiplayer every remaining trail section is destroyed, including the one just
            // finished; elsewhere finished sections stay in the scene.
            if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
            {
                foreach (JawaTrailSection j in trailSections)
                {

                    if (j != null)
                    {
                        j.KillSelf();
                        ignoredTrailSections.Remove(j);
                    }
                }
                trailSections.Clear();
            }
        }
        return false;
    }
    #endregion
}
