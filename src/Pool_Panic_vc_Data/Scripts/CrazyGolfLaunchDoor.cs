/*
 * Launches any ball that enters its trigger. The ball is stopped, moved onto the door child's
 * position and rotation, knocked over and fired along the door's forward axis with fireForce, with
 * an optional sound.
 */
using UnityEngine;

public class CrazyGolfLaunchDoor : MonoBehaviour
{
  private Transform child;
  public float fireForce;
  public string audioTriggerName;

  void Start()
  {
    // Hide editor sprite
    child = transform.GetChild(0);// Child 0 is actually the door
    // GetComponentInChildren also checks this object itself; only the first SpriteRenderer it
    // finds is hidden.
    var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    if (spriteRenderer != null)
    {
      spriteRenderer.enabled = false;
    }
  }

  void Update()
  {
  }

  void OnTriggerEnter(Collider col)
  {
    BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(col);
    if (ball != null)
    {
      // Disable Rb
      ball.rb.velocity = Vector3.zero;
      ball.rb.angularVelocity = Vector3.zero;

      ball.DisableCollisionControlUntilLand();

      ball.rb.position = child.position;
      // The rotation is copied first so that AddRelativeForce below pushes along the door's local
      // z axis.
      ball.rb.rotation = child.rotation;

      ball.KnockOver();
      ball.HoldRollForXSeconds(0.1f);

      ball.rb.AddRelativeForce(0, 0, fireForce);

      if (ball.playerControlled)
      {
        // Only player-controlled balls have their trail cleared after the teleport.
        ball.whiteBallController.ClearTrail();
      }

      if (!string.IsNullOrEmpty(audioTriggerName))
      {
        ball.PlaySound(audioTriggerName, false);
      }
    }
  }
}
