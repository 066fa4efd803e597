/*
 * On Start, copies its three Inspector options onto the wrestler behaviour of the BallPerson on
 * the same object; both must exist there, and later edits to these fields are not passed on.
 */
using UnityEngine;

public class ExtraWrestlerOption : MonoBehaviour {

	public int maxNumberOfThrows = -1;

	public bool disableBallStalking;
	public bool throwSidewaysAnyBallsInCloseRange;

	BallBehaviourWrestler behaviour;
	BallPerson ball;

	// Use this for initialization
	void Start () {
		ball = GetComponent<BallPerson>();
		behaviour = ball.GetBehaviourByType<BallBehaviourWrestler>();
		behaviour.disableBallStalking = disableBallStalking;
		behaviour.throwSidewaysAnyBallsInCloseRange = throwSidewaysAnyBallsInCloseRange;
		behaviour.maxNumberOfThrows = maxNumberOfThrows;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
