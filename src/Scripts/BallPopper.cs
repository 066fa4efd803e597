/*
 * Swaps a placeholder ball for a live ball person and sends it walking off, either by flinging it
 * out with a physics push or by putting it on a CheeseRail. Pop and PopOntoRail share the popped
 * flag, so only the first call has any effect. Both reveal the hole and play the dislodge sound,
 * then hand off to a coroutine that ends in RunAway. Until the ball is popped, the placeholder
 * plays random idle animations.
 */
using UnityEngine;
using System.Collections;

public class BallPopper : MonoBehaviour {
	public GameObject FakeBall;
	public BallPerson RealBall;

    public Vector3 PopVector = Vector3.forward;
    public float PopForce = 1000;

    private bool popped;

    public HouseCheeseHole Hole;

    public Transform RunAwayTo;
    public Transform RunAwayTo2;

    public Animator IdleAnimations;
    public float AnimationChance = 0.01f;
    public string[] AnimationNames;
    private AudioSource audioSource;

    void Awake(){
        popped = false;
        audioSource = GetComponent<AudioSource>();
    }

    void Update(){
        if (IdleAnimations != null && !popped){
            // This check runs every frame while the placeholder is in Idle, so AnimationChance is
            // a per-frame probability; at 0.01 that is about one pick per hundred frames.
            if (IdleAnimations.GetCurrentAnimatorStateInfo(0).IsName("Idle") && Random.value < AnimationChance){
                IdleAnimations.Play(AnimationNames[Mathf.FloorToInt(Random.Range(0,AnimationNames.Length))]);
            }
        }
    }

	public void Pop () {

        if (popped) {
            return;
        }

		FakeBall.SetActive(false);
		RealBall.gameObject.SetActive(true);
        StartCoroutine(LaunchBall());
        popped = true;
        Hole.MakeVisible();
        Rugs.SFXController.Play("CHEESE_BALL_DISLODGE", audioSource);
	}

    public void PopOntoRailNow(CheeseRail rail){
        PopOntoRail(rail, 0f);
    }

    /// <summary>
    /// A delay of zero, as PopOntoRailNow passes, skips the push and attaches the ball at once.
    /// </summary>
    public void PopOntoRail(CheeseRail rail, float delay = 0.3f){

        if (popped) {
            return;
        }

        FakeBall.SetActive(false);
        RealBall.gameObject.SetActive(true);

        StartCoroutine(LaunchOntoRail(rail, delay));
        popped = true;
        Hole.MakeVisible();
        Rugs.SFXController.Play("CHEESE_BALL_DISLODGE", audioSource);
    }

    IEnumerator LaunchOntoRail(CheeseRail rail, float delay)
    {

        if (delay > 0){

            yield return new WaitForFixedUpdate();
            RealBall.rb.AddForce(PopVector * PopForce);
            
            yield return new WaitForSeconds(delay);

        }

        // The ball is attached only if this rail isn't already carrying it and it isn't following
        // another active path.
        if (rail.ballFollowing != RealBall && (RealBall.polyFollower == null || !RealBall.polyFollower.active)){
        
            rail.StartFollowing(RealBall);
            
            RunAway(10);
        }


    }

    IEnumerator LaunchBall()
	{

        // The push waits for the next physics step after the real ball is activated.
        yield return new WaitForFixedUpdate();

		RealBall.rb.AddForce(PopVector * PopForce);

        RunAway(5f);
	}

    private void RunAway(float delay){

        if (RunAwayTo != null){

            // Queues a wait, then a walk to RunAwayTo and, if it is set, on to RunAwayTo2.
            RealBall.ballActions.Wait(delay).WalkTo(RealBall, RunAwayTo, 12f, 4f, false, true);
            
            if (RunAwayTo2 != null){
                RealBall.ballActions.WalkTo(RealBall, RunAwayTo2, 12f, 4f, false, false);
            }

            LevelDoor exitDoor = RunAwayTo.GetComponent<LevelDoor>();
            if (exitDoor != null){
                // Declared before it is assigned so the handler can unsubscribe itself; it fires
                // once, when RealBall reaches the door, clearing the ball's queued actions and
                // walk target.
                LevelDoor.DoorActionDeligate ballArrivedDelegate = null;
                ballArrivedDelegate = delegate(BallPerson ball, LevelDoor entry, LevelDoor exit){
                    if (ball == RealBall){
                        ball.ballActions.Clear();
                        ball.ClearWalkTarget();
                        exitDoor.OnDeligateDoorEnterAny -= ballArrivedDelegate;
                    }
                };
                exitDoor.OnDeligateDoorEnterAny += ballArrivedDelegate;
            }

        }
    }
}
