/*
 * Registers one serialized item with a CrowdSeparator on Start so the crowd avoids it, keeps the
 * item's position matched to this transform each frame while it is fixed and track is on, and
 * takes it back out on destroy.
 */
using UnityEngine;

public class CrowdSeparatorAdditionalItem : MonoBehaviour
{
  public CrowdSeparator.CrowdSeparatorItem crowdSeparatorItem;
  public CrowdSeparator crowdSeparator;
  public bool track = true;

  private void OnDestroy()
  {
    // Zeroed so the item exerts no push, even when the removal below does not run because the
    // separator is gone or disabled.
    crowdSeparatorItem.repelForceMultiplier = 0;
    if (crowdSeparator != null && crowdSeparator.isActiveAndEnabled)
    {
      crowdSeparator.RemoveCrowdSeparatorItem(crowdSeparatorItem);
    }
  }

  void Start()
  {
    crowdSeparator.AddCrowdSeparatorItem(crowdSeparatorItem);
    crowdSeparatorItem.position = transform.position;
  }

  void Update()
  {
    if (crowdSeparatorItem.isFixed && track)
    {
      crowdSeparatorItem.position = transform.position;
    }
  }
}
