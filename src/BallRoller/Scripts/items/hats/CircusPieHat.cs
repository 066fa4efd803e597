/*
 * Keeps a pie on a spring above the hat wearer, picks a nearby ball person, launches the pie at
 * them, splats it on landing and then pulls it back. FixedUpdate runs a small state machine.
 * Before launch, the pie eases toward a point above the hat while targets are chosen or
 * approached. After launch, it eases toward the target's hat container, bounces and splats, then
 * returns. Each step copies the easer position to the sprite and rebends the spring line.
 */
using Rugs;
using UnityEngine;

public class CircusPieHat : MonoBehaviour {
  private BallHat ballHat;
  private SpriteRenderer pieSprite;
  public Vector3 PieOnTransformOffset = new Vector3(0, 6, 1);
  private RugsPolyLine springPolyLine;
  public RugsElasticEaserVector3 pieElasticEaser;
  public GameObject splatResource;
  private Vector3 targetPieOffset;
  private Vector3 defaultAdditionalPieOffset;
  private Vector3 additionalPieOffset;
  private Vector3 tv;
  private Vector3 positionLastUpdate;
  private bool smashed;

  private PieStates _state;
  /// <summary>
  /// Only a real change resets timeInState, so setting the same state again keeps the timer
  /// running.
  /// </summary>
  private PieStates state {
    get {
      return _state;
    }
    set {
      if (_state != value) {
        _state = value;
        timeInState = 0;
      }
    }
  }
  private float timeInState = 0;
  /// <summary>
  /// FixedUpdate tests state &lt; launched, so launched must stay the last value.
  /// </summary>
  private enum PieStates {
    returning,
    onHatEmpty,
    oneHatFull,
    launched
  };

  private Transform targetTransform;
  private BallPerson targetBall;
  private BallPerson ignoreBall;

  void Start() {
    pieSprite = transform.Find("circus_pie").GetComponent<SpriteRenderer>();
    springPolyLine = GetComponentInChildren<RugsPolyLine>();
    ballHat = GetComponent<BallHat>();
    ballHat.NotifyHatOn += NotifyHatOn;
    ballHat.NotifyHatOff += NotifyHatOff;
    
    // Starting the easer at the sprite's position stops a jump on the first step, and
    // targetPieOffset keeps the pie's resting offset from the hat.
    pieElasticEaser.target = pieElasticEaser.current = pieSprite.transform.position;
    targetPieOffset = pieSprite.transform.position - transform.position;
    defaultAdditionalPieOffset = Vector3.up * 3;
    additionalPieOffset = defaultAdditionalPieOffset;
  }
  public void fireAtTarget(BallPerson bp) {
    targetBall = bp;
    targetTransform = bp.hatContainer.transform;
    pieElasticEaser.target = targetTransform.position + PieOnTransformOffset;
    // The upward kick makes the pie arc instead of sliding straight across.
    pieElasticEaser.velocity += Vector3.up * 5;
    iTween.RotateTo(pieSprite.gameObject, Vector3.forward * 180, 0.5f);
    state = PieStates.launched;
    ballHat.wearer.playFaceAnimation(KEY.Happy);
    SFXController.Play("CIRCUS_PIE_HAT_FIRE", ballHat.AudioSource);
  }

  public void returnToHat() {
    targetBall = null;
    targetTransform = null;
    additionalPieOffset = defaultAdditionalPieOffset;
    pieElasticEaser.target = transform.position + targetPieOffset + additionalPieOffset;
    pieElasticEaser.velocity += Vector3.up * 5;
    iTween.RotateTo(pieSprite.gameObject, Vector3.forward * 0, 0.75f);
    ballHat.anim.Play("Fill");
    SFXController.Play("CIRCUS_PIE_HAT_RETREAVE", ballHat.AudioSource);
    smashed = false;
    state = PieStates.returning;
  }

  void FixedUpdate() {
    // The returning, onHatEmpty and oneHatFull states all take this branch.
    if (state < PieStates.launched) {
      pieElasticEaser.target = transform.position + targetPieOffset + additionalPieOffset;
      // If the pie is over 80 units from its target in XZ, it snaps there instead of easing
      // across.
      if (!RugsUtilities.IsWithinRadiusXZ(pieElasticEaser.target, pieElasticEaser.current, 80)) {
        pieElasticEaser.current = pieElasticEaser.target;
      }
      // The extra lift decays by 1% per step, so after a return the pie starts 3 units high and
      // settles.
      additionalPieOffset *= .99f;
      // An ignored ball becomes a candidate again once it stands on the table.
      if (ignoreBall != null && ignoreBall.isStanding() && ignoreBall.isOnTable())
        ignoreBall = null;
      if (ballHat.wearer == null) {
        timeInState = 0;
      } else {
        var closestBall =
          BallPerson.GetClosestBall(transform.position, 60, ignoreSpecific: ballHat.wearer, ignoreSpecific2: ignoreBall);
        // Distances are squared, and 1000000 stands for no candidate.
        var sqrDist = closestBall == null ? 1000000 : RugsUtilities.Vector3SqrDistance(closestBall.positionStore, transform.position);
        if (closestBall != null) {
          // A candidate that is down, off the table, rolled under 3 seconds ago or hatless is
          // skipped and ignored on later searches.
          if (!closestBall.isStanding() || !closestBall.isOnTable() || closestBall.timeSinceRoll < 3f || closestBall.hatContainer == null) {
            ignoreBall = closestBall;
            closestBall = null;
          }
        }
        if (closestBall != null) {
          // 100 and 49 are 10 and 7 units squared. Any wearer fires after 6 seconds within 10
          // units, and a player-controlled one after 2 seconds within 7.
          if ((timeInState > 6 && sqrDist < 100) ||
            (ballHat.wearer.playerControlled && sqrDist < 49 && timeInState > 2)) {
            fireAtTarget(closestBall);
          } else if (!ballHat.wearer.playerControlled &&
              (sqrDist > 100 && Mathf.Sin(timeInState) > .5f)) {
            ballHat.wearer.SetWalkTowards(closestBall.rb.transform, 15 * 1.2f, .1f);
          }
        }
      }
      pieElasticEaser.Update();
    } else {
      if (targetTransform != null) {
        pieElasticEaser.target = targetTransform.position + PieOnTransformOffset;
      }
      pieElasticEaser.Update();
      // Below the target height, the pie is clamped and bounces with 70% of its vertical speed.
      // The smashed flag allows one splat per launch.
      if (pieElasticEaser.current.y < pieElasticEaser.target.y) {
        pieElasticEaser.current.y = pieElasticEaser.target.y;
        pieElasticEaser.velocity.y = Mathf.Abs(pieElasticEaser.velocity.y) * .7f;
        if (!smashed) {
          var pieSplat = Instantiate(splatResource);
          CircusPieSplat cps = pieSplat.GetComponent<CircusPieSplat>();
          cps.ballPerson = targetBall;
          ballHat.anim.Play("Smash");
          SFXController.Play("CIRCUS_PIE_HAT_SPLATTED", ballHat.AudioSource);
          smashed = true;
        }
      }
      // The pie returns after 2.5 seconds, when the target is gone, or when the target is over 20
      // XZ units away.
      if (timeInState > 2.5f || targetTransform == null || !RugsUtilities.IsWithinRadiusXZ(targetTransform.position, transform.position, 20)) {
        returnToHat();
      }
    }
    pieSprite.transform.position = pieElasticEaser.current;
    positionLastUpdate = transform.position;

    UpdateSpring();
    timeInState += Time.deltaTime;
  }

  void LateUpdate() {
    pieSprite.transform.position = pieElasticEaser.current;
    UpdateSpring();
  }

  /// <summary>
  /// Point 2 sits on the pie and point 1 is a bowed midpoint. Example: a pie at local (4,6,0) gives
  /// a midpoint of (2,3,0), then y becomes 5 and z becomes -1.
  /// </summary>
  private void UpdateSpring() {
    tv = springPolyLine.transform.InverseTransformPoint(pieSprite.transform.position);
    springPolyLine.MovePointTo(tv, 2);
    tv *= .5f;
    tv.y += Mathf.Abs(tv.x);
    tv.z--;
    springPolyLine.MovePointTo(tv, 1);
  }

  public void NotifyHatOn() {
  }

  public void NotifyHatOff() {
  }
}
