/*
 * On Start, subscribes to the sibling BallHat's on/off events and registers with CameraManager;
 * enables disableThisCollider on hat-on and disables it on hat-off.
 */
using UnityEngine;

public class HockeyHat : MonoBehaviour {
  private BallHat ballHat;
  public Collider disableThisCollider;

  void Start() {
    ballHat = GetComponent<BallHat>();
    ballHat.NotifyHatOn += NotifyHatOn;
    ballHat.NotifyHatOff += NotifyHatOff;

    CameraManager.instance.AddFocusItem(gameObject);
  }

  void Update() {

  }

  public void NotifyHatOn() {
    disableThisCollider.enabled = true;
  }

  public void NotifyHatOff() {
    disableThisCollider.enabled = false;
  }
}
