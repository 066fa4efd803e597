/*
 * Fires its animator's Fire trigger on a fixed interval and pushes any ball entering its trigger
 * upward with upwardForce, independent of the animation timing.
 */
using UnityEngine;

public class CrazyGolfSpurter : MonoBehaviour {
  private Animator anim;
  public float timeBetweenSplurts;
  public float startOffset;
  public float upwardForce = 1000;
  private float currentTime;

	void Start ()
  {
    // Starting part-way through the interval staggers spurters: an interval of 2 with an offset of
    // 0.5 fires after about 1.5 s.
    currentTime = startOffset;
    anim = GetComponent<Animator>();
	}
	
	void Update()
  {
    currentTime += Time.deltaTime;
    if (currentTime > timeBetweenSplurts)
    {
      // Subtracting rather than resetting keeps the overshoot, so the rhythm does not drift.
      currentTime -= timeBetweenSplurts;
      anim.SetTrigger("Fire");
    }
	}

  void OnTriggerEnter(Collider col)
  {
    BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(col);
    if (ball != null)
    {
      ball.rb.AddForce(Vector3.up * upwardForce);
    }
  }
}
