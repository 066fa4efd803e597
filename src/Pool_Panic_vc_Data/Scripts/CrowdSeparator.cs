/*
 * Moves a crowd of simple points so they cluster without overlapping, using its own velocity
 * integration rather than rigidbodies. Mobile items sit in separatorItems and fixed obstacles in
 * separatorItemFixeds. Items come from the children of autoFillFromChildrenOfThis at Start or from
 * AddCrowdSeparatorItem, and leave through RemoveCrowdSeparatorItem. Each FixedUpdate damps every
 * mobile item's velocity, may launch a few into a hop, and applies pull and push from nearby
 * mobile items on their scan step and push from fixed items. It then adds a soft pull back inside
 * the bounds and doubled gravity with a floor clamp, moves the item and optionally its transform.
 * Only x and z take part in spacing.
 */
using UnityEngine;
using System;

public class CrowdSeparator : MonoBehaviour {
  [System.Serializable]
  public class CrowdSeparatorItem
  {
    /// <summary>
    /// Simulation state hidden from the inspector: the item's own velocity and position, and the
    /// step of the skipEvery cycle on which it scans its neighbours.
    /// </summary>
    internal Vector3 velocity;
    internal Vector3 position;
    internal int skipIndex;

    public float radius;
    public bool isFixed;
    public float repelForceMultiplier = 1; // Lower repel force when hitting this
    public bool applyToTransform;
    public Transform transform;
  }

  internal Vector3 distance;
  private Vector3 tv;
  public Vector3 startingForce = Vector3.forward * 10;
  public CrowdProperties props;

  public Transform autoFillFromChildrenOfThis;
  public int skipEvery = 2;
  public int skipEverySub = 4;
  public int jumpFrequency = 4;
  public float jumpForce = 30;

  private float multiplier;

  private Vector3[] targetPositions;
  private bool complete;
  private int count;

  public int MAX_CROWD_SIZE = 2000;
  public int MAX_FIXEDCROWD_SIZE = 200;
  public float defaultRadius = 3f;
  public float maxXBound;
  public float minXBound;
  public float maxZBound;
  public float minZBound;
  public float outerEdgePushBackForce = 0.01f;
  private BallPerson closestBall;

  public float floorPositionY;

  private CrowdSeparatorItem[] separatorItems;
  /// <summary>
  /// Count of live leading slots in separatorItems; the slots past it are unused.
  /// </summary>
  private int separatorItemsCount;
  private CrowdSeparatorItem[] separatorItemFixeds;
  private int separatorItemsFixedCount;

  private static GameObject resource = null;

  private AudioSource audioSource;

  public static void CreateMushroomBlob(Vector3 pos)
  {
  }

  void Awake()
  {
    if (resource == null)
    {
      resource = (GameObject)Resources.Load("_Prefabs/Hills/MushroomBlob");
    }

    if (separatorItems == null)
    {
      separatorItemsCount = 0;
      // Arrays are sized once, so they hold at most MAX_CROWD_SIZE mobile and MAX_FIXEDCROWD_SIZE
      // fixed items.
      separatorItems = new CrowdSeparatorItem[MAX_CROWD_SIZE];
      separatorItemFixeds = new CrowdSeparatorItem[MAX_FIXEDCROWD_SIZE];
      separatorItemsFixedCount = 0;
    }

    targetPositions = new Vector3[9];
    for (int i = 0; i < targetPositions.Length; ++i)
    {
      targetPositions[i] = Vector3.zero;

      if (i > 100)
      {
        break;
      }
    }

    complete = false;
    audioSource = this.gameObject.AddComponent<AudioSource>();
  }

  void OnDestroy()
  {
    separatorItems = null;
    separatorItemFixeds = null;
  }

  void Start () {
    if (autoFillFromChildrenOfThis != null)
    {
      // The count is set up front and slots are filled from the end. Iterating backwards keeps
      // GetChild indices valid while SetParent(null) removes each child from the parent.
      separatorItemsCount = autoFillFromChildrenOfThis.childCount;
      int n = autoFillFromChildrenOfThis.childCount;
      while (--n >= 0)
      {
        Transform child = autoFillFromChildrenOfThis.GetChild(n);
        CrowdSeparatorItem item = new CrowdSeparatorItem();
        item.transform = child;
        item.position = child.position;
        // Overwritten on every pass, so the floor ends up at the y of child 0, the last one
        // handled.
        floorPositionY = item.position.y;
        item.isFixed = false;
        item.velocity = Vector3.zero;
        item.radius = defaultRadius;
        item.applyToTransform = true;
        // Spreads neighbour scans across steps: with skipEvery 2, even children scan on one step
        // and odd children on the next.
        item.skipIndex = n % skipEvery;
        item.transform.SetParent(null);
        separatorItems[n] = item;
      }
    }
    tv = Vector3.zero;
  }

  public void AddCrowdSeparatorItem(CrowdSeparatorItem crowdItem)
  {
    // The item goes into the list matching its isFixed flag at the time it is added.
    if (crowdItem.isFixed)
    {
      separatorItemFixeds[separatorItemsFixedCount] = crowdItem;
      separatorItemsFixedCount++;
    }
    else
    {
      separatorItems[separatorItemsCount] = crowdItem;
      separatorItemsCount++;
    }
  }

  public void RemoveCrowdSeparatorItem(CrowdSeparatorItem crowdItem)
  {
    if (separatorItems != null)
    {
      // Removal is swap-with-last: the final live item moves into the freed slot, so order is not
      // kept. Both lists are searched.
      if (separatorItemsCount == 1 && separatorItems[0] == crowdItem)
      {
        separatorItems[0] = null;
        separatorItemsCount = 0;
      }
      else if (separatorItemsCount > 0)
      {
        // IndexOf scans the whole array, including empty slots; -1 means the item is not in this
        // list, which is then left unchanged.
        var index = System.Array.IndexOf(separatorItems, crowdItem);
        if (index != -1)
        {
          separatorItemsCount--;
          separatorItems[index] = separatorItems[separatorItemsCount];

          //last flag might not be necessary
          separatorItems[separatorItemsCount] = null;
        }
      }
    }

    if (separatorItemFixeds != null)
    {
      if (separatorItemsFixedCount == 1 && separatorItemFixeds[0] == crowdItem)
      {
        separatorItemFixeds[0] = null;
        separatorItemsFixedCount = 0;
      }
      else if (separatorItemsFixedCount > 0)
      {
        var index = System.Array.IndexOf(separatorItemFixeds, crowdItem);
        if (index != -1)
        {
          separatorItemsFixedCount--;
          separatorItemFixeds[index] = separatorItemFixeds[separatorItemsFixedCount];

          //last flag might not be necessary
          separatorItemFixeds[separatorItemsFixedCount] = null;
        }
      }
    }
  }

  void FixedUpdate()
  {

    float sqrMaxDistance = props.maxDistance * props.maxDistance;
    float sqrBallMaxDistance = props.ballMaxDistance * props.ballMaxDistance;
    count++;
    float sqrMagnitude;
    int jumpNumberChecker;
    // jumpNumberChecker is the spacing between jumpers. With 100 items and jumpFrequency 4 it is
    // 25, and each step the four items whose i % 25 equals count % 25 jump. Fewer items than
    // jumpFrequency, or a frequency under 1, turns jumping off through -1.
    if (jumpFrequency < 1 || separatorItemsCount < jumpFrequency)
    {
      jumpNumberChecker = -1;
    }
    else
    {
      jumpNumberChecker = separatorItemsCount / jumpFrequency;
    }
    // With -1 this yields 0, and no jump happens because skipjumpNumberChecker is false.
    int jumpCounter = count % jumpNumberChecker;
    // Only items whose skipIndex matches this value scan their neighbours this step; items added
    // through AddCrowdSeparatorItem keep skipIndex 0.
    int skipCheck = count % skipEvery;
    bool skipjumpNumberChecker = jumpNumberChecker != -1;
    CrowdSeparatorItem itemI = null;
    CrowdSeparatorItem itemJ = null;
    float dist = 0;

    float distanceLimit = 0;
    float f = 0;
    float pushForceScaled;
    float iFactorForceAdjustment;
    for (int i = 0; i < separatorItemsCount; i++)
    {
      itemI = separatorItems[i];

      // Decrease Velocity
      itemI.velocity.x *= props.VelocityDecreaseFactor;
      itemI.velocity.y *= props.VelocityDecreaseFactor;
      itemI.velocity.z *= props.VelocityDecreaseFactor;

      if (skipjumpNumberChecker && i % jumpNumberChecker == jumpCounter)
      {
        itemI.velocity.y = jumpForce;
        // Lifted just above the floor so the floor check below does not zero the new upward speed
        // this step.
        itemI.position.y = floorPositionY + 0.2f;
      }

      if (skipCheck == itemI.skipIndex)
      {
        // for each other object
        int j = separatorItemsCount;
        while (--j >= 0)
        {
          itemJ = separatorItems[j];

          // dont apply to self
          if (itemJ == itemI || itemJ.repelForceMultiplier < 0.02f)
          {
            continue;
          }

          distance.x = itemI.position.x - itemJ.position.x;
          distanceLimit = props.maxDistance + itemI.radius + itemJ.radius;
          distance.z = itemI.position.z - itemJ.position.z;
          distance.y = 0;
          sqrMagnitude = distance.x * distance.x + distance.z * distance.z;
          // A cheap squared test comes first: beyond maxDistance plus both radii, no force
          // applies.
          if (sqrMagnitude > distanceLimit * distanceLimit)
          {
            // too far away dont even bother
            continue;
          }
          else
          {
            dist = Mathf.Sqrt(sqrMagnitude);
            //iFactor multiplier to account for if the radius of i is bigger thus pushing i more instead of others
            if (dist < 0.1f) // we are nearly oo top of each other
            {
              distance = Vector3.left;
              dist = 1;
              itemJ.position.x += 1;
            }

            // get force
            tv = distance;
            distance.x /= dist;
            distance.z /= dist;

            // Joining Force
            f = props.JoiningForce * multiplier;

            // apply joining
            itemI.velocity.x -= distance.x * f;
            itemI.velocity.y -= distance.y * f;
            itemI.velocity.z -= distance.z * f;

            distanceLimit = props.pushAppartDistance + itemI.radius + itemJ.radius;
            if (dist < distanceLimit)
            {
              // The sum of both radii over the push range is passed to the helper, together with
              // the force scaled by j's repel multiplier.
              iFactorForceAdjustment = itemI.radius / distanceLimit + itemJ.radius / distanceLimit;
              // GetPushForceRelativeToDist rewrites tv in place; its result is added only when it
              // returns true, with y cleared so the push stays horizontal.
              if (Rugs.RugsUtilities.GetPushForceRelativeToDist(ref tv, distanceLimit, props.pushAppartForce * multiplier * itemJ.repelForceMultiplier, iFactorForceAdjustment))
              {
                tv.y = 0f;
                itemI.velocity.x += tv.x;
                itemI.velocity.y += tv.y;
                itemI.velocity.z += tv.z;
              }
            }
          }
        }
      }

      // itemI vs. fixeditem
      int fixedIndex = separatorItemsFixedCount;
      while (--fixedIndex >= 0)
      {
        itemJ = separatorItemFixeds[fixedIndex];
        distance.x = itemI.position.x - itemJ.position.x;
        distance.z = itemI.position.z - itemJ.position.z;
        distance.y = 0;
        sqrMagnitude = distance.x * distance.x + distance.z * distance.z;
        distanceLimit = props.maxDistance + itemI.radius + itemJ.radius;
        if (sqrMagnitude > distanceLimit * distanceLimit)
        {
          // too far away dont even bother
          continue;
        }

        // get force
        tv = distance;
        distanceLimit = props.pushAppartDistance + itemI.radius + itemJ.radius;
        iFactorForceAdjustment = itemI.radius / distanceLimit + itemJ.radius / distanceLimit;
        if (Rugs.RugsUtilities.GetPushForceRelativeToDist(ref tv, distanceLimit, props.pushAppartForce * multiplier * itemJ.repelForceMultiplier, iFactorForceAdjustment))
        {
          tv.y = 0f;
          itemI.velocity.x += tv.x;
          itemI.velocity.y += tv.y;
          itemI.velocity.z += tv.z;
        }
      }

      // Stop chaos from happening
      if (multiplier < 1)
      {
        multiplier += Time.deltaTime * 0.5f;
        if (multiplier >= 1)
        {
          multiplier = 1;
        }
      }

      // Bounds check
      if (itemI.position.x > maxXBound - 6)
      {
        itemI.velocity.x -= (itemI.position.x - maxXBound + 6) * outerEdgePushBackForce;
      }
      else if (itemI.position.x < minXBound + 6)
      {
        itemI.velocity.x -= (itemI.position.x - minXBound - 6) * outerEdgePushBackForce;
      }

      if (itemI.position.z > maxZBound - 6)
      {
        itemI.velocity.z -= (itemI.position.z - maxZBound + 6) * outerEdgePushBackForce;
      }
      else if (itemI.position.z < minZBound + 6)
      {
        itemI.velocity.z -= (itemI.position.z - minZBound - 6) * outerEdgePushBackForce;
      }

      // Floor check
      if (itemI.position.y <= floorPositionY)
      {
        itemI.position.y = floorPositionY;
        itemI.velocity.y = 0;
      }
      else
      {
        itemI.velocity.y += Time.deltaTime * Physics.gravity.y * 2;
      }

      // Apply
      itemI.position += itemI.velocity * Time.deltaTime;

      // applyToTransform is set for auto-filled children; items added from outside follow only if
      // they set it themselves.
      if (itemI.applyToTransform)
      {
        itemI.transform.position = itemI.position;
      }
    }
  }
}
