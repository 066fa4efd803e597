/*
 * Releases the balls in BallPeople one at a time through a timed state machine driven from Update.
 * Each ball is first activated and parked at PreAwakeLocation, then released toward a random point
 * ten units away. Without a spawn animator, each release waits for the previous ball to leave
 * LocalAreaTrigger. With OptionalSpawnAnimator set, release happens instead when
 * PreSpawnAnimationFinished is called.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(RandomDirection))]
public class BallSpawnPoint : MonoBehaviour {

	public float PreAwakeDelay = 1f;
	public float Delay = 10f;
	public float Interval = 5f;

    public Transform PreAwakeLocation;

    public TriggerEvents LocalAreaTrigger;

    /// <summary>
    /// A value of -1 turns the proximity wait off; any other value is the range a white ball must
    /// come within before the Delay timer starts.
    /// </summary>
    public float startOnceWhiteBallIsWithingRange = -1f;
    private bool waitingForStart;

    public Animator OptionalSpawnAnimator;

    BallSpawnState state;
    
    public BallPerson[] BallPeople;
    int ball_i;

    float t;

    RandomDirection randomDirection;

    public Transform AnimationPin;
    public Animator MainCarAnimator;

    BallPerson lastBallOut;
    /// <summary>
    /// True at start so the first ball isn't held back.
    /// </summary>
    bool ballHasLeft;

    // Use this for initialization
    void Start ()
	{
		t = 0f;
		state = BallSpawnState.Starting;
        ball_i = 0;
        lastBallOut = null;
        ballHasLeft = true;

        LocalAreaTrigger.OnTriggerExitEvent += LocalAreaExit;
        randomDirection = GetComponent<RandomDirection>();

        waitingForStart = startOnceWhiteBallIsWithingRange != -1f;

	}

    private void LocalAreaExit(Collider ours, Collider other){
        var bp = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (bp == lastBallOut){
            ballHasLeft = true;
        }
    }
	
	// Update is called once per frame
	void Update ()
	{

		t += Time.deltaTime;

        // While waiting, the timer is held at zero. Once a white ball is in range, t becomes Delay
        // + 1, so with Delay 10 the Starting check below sees 11 > 10 on the same frame.
        if (waitingForStart){
            t = 0f;
            var ball = BallPerson.GetClosestBallIgnoreY(transform.position, startOnceWhiteBallIsWithingRange, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White);
            if (ball != null){
                waitingForStart = false;
                t = Delay + 1f;
            }
        }


		if (state == BallSpawnState.Starting){
			if (t > Delay){
                PreSpawn();
				state = BallSpawnState.PreSpawn;
				t = 0f;
			}
		} else if (state == BallSpawnState.PreSpawn){
			// Without a spawn animator, release needs both the pre-awake delay to pass and the
			// previous ball to be gone from the local area.
			if (t > PreAwakeDelay && ballHasLeft && OptionalSpawnAnimator == null){
				Spawn();
				state = BallSpawnState.Spawning;
				t = 0f;
			}
		} else if (state == BallSpawnState.Spawning){
			if (t > Interval){
                PreSpawn();
				state = BallSpawnState.PreSpawn;
				t = 0f;
			}
		}

	}

    IEnumerator PositionBallForSpawn(BallPerson ball)
    {

        // Placement waits for the next physics step after PreSpawn activated the ball. The ball is
        // then frozen at PreAwakeLocation and pinned to AnimationPin if an animator will carry it
        // out.
        yield return new WaitForFixedUpdate();

        ball.rb.position = PreAwakeLocation.position;
        ball.freeze = true;

        ball.sphere.sphereCollider.enabled = true;

        if (OptionalSpawnAnimator != null){
            ball.SetPinToTransform(AnimationPin, Vector3.zero);
            OptionalSpawnAnimator.SetTrigger("Exit");
        }

        if (MainCarAnimator != null){
            MainCarAnimator.Play("Bump");
        }
            
        
    }

    public void PreSpawnAnimationFinished(){
        // Spawns only while the state is still PreSpawn, so repeat calls don't release extra
        // balls, but each call restarts the interval timer.
        if (state == BallSpawnState.PreSpawn){
            Spawn();
        }
        state = BallSpawnState.Spawning;
        t = 0f;
    }

    private void PreSpawn(){

        if (ball_i >= BallPeople.Length){
            state = BallSpawnState.Finished;
            return;
        }

        var ball = BallPeople[ball_i];
        ball.transform.position = PreAwakeLocation.position;
        ball.gameObject.SetActive(true);

        StartCoroutine(PositionBallForSpawn(ball));
    }

	private void Spawn()
	{

        if (ball_i >= BallPeople.Length){
            state = BallSpawnState.Finished;
            return;
        }

        var ball = BallPeople[ball_i];

        ball.sphere.sphereCollider.enabled = true;

        // Without an animator the ball is moved to the spawn point and unfrozen; with one it is
        // unpinned wherever the animation left it.
        if (OptionalSpawnAnimator == null){
            ball.rb.position = transform.position;
            ball.freeze = false;
        } else {
            ball.RemovePin();
        }

        if (MainCarAnimator != null){
            MainCarAnimator.Play("Bump");
        }

        // The walk target is ten units out along the random direction: from (0,0,0) with direction
        // (1,0,0) it is (10,0,0).
        Vector3 spawn = transform.position + randomDirection.Direction * 10f;
        ball.SetWalkTowards(spawn, 12f, 5f);
        ball.autoAvoidHoles = true;

        lastBallOut = ball;
        ballHasLeft = false;

        // ball_i advances only here, after a release; reaching the end of the array marks the
        // spawner Finished.
        ball_i++;
        if (ball_i >= BallPeople.Length){
            state = BallSpawnState.Finished;
        }

    }
}
