/*
 * Rolls coloured ball sprites along a rail as balls are potted. Start turns each sprite into a
 * rail ball whose wait point is the sprite's own placed position along the rail, then hides it.
 * Each qualifying pot releases the next ball in sprite order, in the potted ball's colour. Update
 * rolls every active ball from the rail's start to its wait point. ReleaseAllTheBalls later moves
 * every wait point to the rail's end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowdownRailBallController : MonoBehaviour
{
    public RugsPoly rail;

    public SpriteRenderer[] railBallSprites;

    int ballsReleased = 0;

    public BossLevelController bossLevelController;

    public float yOffset = 1;

    Vector3 newPosition = Vector3.zero;

    class ShowDownRailBall
    {
        public SpriteRenderer spriteRenderer;
        public float waitPointPercent;

        public bool active = false;

        internal float currentPercent = 0;
        /// <summary>
        /// This is the fraction of the rail covered per second, so a full rail takes 4 s and a ball
        /// waiting at 0.5 arrives after 2 s.
        /// </summary>
        internal float rollSpeed = 1 / 4f;
    }

    List<ShowDownRailBall> railBalls;

    // Start is called before the first frame update
    void Start()
    {
        newPosition = Vector3.zero;
        railBalls = new List<ShowDownRailBall>();
        for (int i = 0; i < railBallSprites.Length; ++i)
        {
            var railBall = new ShowDownRailBall();
            railBall.spriteRenderer = railBallSprites[i];
            // The sprite's world position is turned into the rail's local space before finding how
            // far along the rail it sits.
            railBall.waitPointPercent = rail.GetTravelPercentFromPosition(rail.transform.InverseTransformPoint(railBall.spriteRenderer.transform.position));
            railBall.spriteRenderer.enabled = false;
            railBalls.Add(railBall);
        }

        LevelController.instance.OnBallEvent += OnLevelControllerBallEvent;
    }

    private void OnLevelControllerBallEvent(BallEventType eventType, BallPerson ballPotted)
    {
        if (eventType == BallEventType.Pot)
        {
            // White and Stone balls are ignored, and every other potted type releases a ball.
            if (ballPotted.ballPersonType != BallPerson.BallPersonType.White)
            {
                if (ballPotted.ballPersonType != BallPerson.BallPersonType.Stone)
                {
                    SetNewBallOff(ballPotted.GetBallColour());
                }
            }
        }
    }

    public void SetNewBallOff(Color color)
    {
        // ballsReleased indexes the next hidden ball, so an unreleased ball must remain when this
        // is called.
        railBalls[ballsReleased].active = true;
        railBalls[ballsReleased].spriteRenderer.color = color;
        railBalls[ballsReleased].spriteRenderer.enabled = true;
        ballsReleased++;
    }

    public void EnterAllTheBalls()
    {
        while (ballsReleased < railBalls.Count)
        {
            SetNewBallOff(Color.red);
        }
    }


    public IEnumerator ReleaseAllTheBalls()
    {
        for(int i = 0; i < railBalls.Count; ++i)
        {
            var newRailBall = railBalls[i];
            newRailBall.active = true;
            // A wait point of 1.0 is the rail's end, so balls that had stopped roll on from where
            // they sat, 0.1 s apart.
            newRailBall.waitPointPercent = 1.0f;
            yield return new WaitForSeconds(0.1f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (rail != null)
        {
            for (int i = 0; i < railBalls.Count; ++i)
            {
                var railBall = railBalls[i];

                if (railBall.active == false) continue;

                railBall.currentPercent += Time.deltaTime * railBall.rollSpeed;
                if (railBall.currentPercent >= railBall.waitPointPercent)
                {
                    railBall.active = false;
                    railBall.currentPercent = railBall.waitPointPercent;
                }

                // The distance is the percentage times the rail's total length. It is sampled from
                // the rail's local points, then moved to world space before the height offset is
                // added.
                RugsPoly.GetPointAtDistanceFromStart(rail.GetTotalLength() * railBall.currentPercent, ref newPosition, ref rail.positions, 0);
                newPosition = rail.transform.TransformPoint( newPosition);

                newPosition.y += yOffset;
                railBall.spriteRenderer.transform.position = newPosition;
            }
        }
    }
}
