/*
 * Raises a map tower to match overall game completion. towerEaser holds the shown and target
 * completion fractions, and FixedUpdate moves current toward target in linear, elastic or
 * random-step rumble mode. Each step goes to UpdateTower, which scrubs one of six tier animations
 * and moves the pin and base collider to the top bone. Doors unlock and are saved as completion
 * passes their thresholds. SendingPoints stages the camera, flare, sounds, rumble and rise when
 * level points are spent, and the tower sinks to zero while the white ball is past a z offset.
 */
using Rugs;
using System.Collections;
using UnityEngine;

public class MapTowerManager : MonoBehaviour {

    public SkinnedMeshRenderer[] smr;
    public float animationSpeed = 0.1f;
    public int tierCount = 5;
    float startingLevel;
    float newLevel;
    Vector3 tv;
    bool hide;
    Vector3 startPosition;
    public bool animating;
    float perLevelPercent;
    internal bool disableHide = false;
    public Animator anim;
    public Transform baseColliderContainer;
    public float rumbleAmount = 1f;
    public Collider mainCollider;
    public Collider triggerCollider;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so the most recently awakened tower is the one
    /// reached through it.
    /// </summary>
    public static MapTowerManager instance;
    public MapTowerPin towerPin;
    public Transform topBoneHuhHuh;
    [HideInInspector]
    public float topY = 0f;
    /// <summary>
    /// Countdown in seconds: while it is positive, FixedUpdate shakes the tower and jitters its
    /// pose, and when it reaches zero the position is restored and animating starts.
    /// </summary>
    public float rumbleForXSecondsThenAnimate;

    // mushy or linear
    TowerAnimationModes animationMode = TowerAnimationModes.rumble;
    [SerializeField]
    internal RugsElasticEaserFloat towerEaser = new RugsElasticEaserFloat();

    int currentDoorOpeningIndex;
    /// <summary>
    /// Walked in order from currentDoorOpeningIndex, stopping at the first entry above the given
    /// percentage, so later doors open only if the values ascend.
    /// </summary>
    public float[] towerDoorOpeningPercentages;
    public Collider[] towerDoorTriggers;
    public TowerDoorBlockingScript towerDoorBlocking;
    public float whiteBallHideOffsetZ = 11.72f;

    public AnimationCurve additionalOffset;
    private float additionalOffsetCurrent;

    private float timeSinceChanged;

    private int towerStillCount;

    /// <summary>
    /// Shared by all instances and built once: indices 0 to 4 hold the five level animations and 5
    /// holds "Up".
    /// </summary>
    private static int[] towerTierAnimKeys = null;

    enum TowerAnimationModes
    {
        elastic,
        rumble,
        linear,
    }

    /// <summary>
    /// -1 never matches a real fraction, so the first UpdateTower call always poses the tower.
    /// </summary>
    float lastPercent = -1;

    private void Awake()
    {
        lastPercent = -1;
        instance = this;
        currentDoorOpeningIndex = 0;
        // Replaces the field's rumble default, so the tower moves linearly unless SendingPoints
        // switches the mode.
        animationMode = TowerAnimationModes.linear;
    }

	// Use this for initialization
	void Start () {
        startPosition = transform.position;

        if (smr != null)
        {
            for (int i = 0; i < smr.Length; i++)
            {
                smr[i].sortingOrder = -1;
            }
        }

        animating = false;
       


        if (towerTierAnimKeys == null)
        {
            towerTierAnimKeys = new int[] { Animator.StringToHash("TowerRig|Level_1"), Animator.StringToHash("TowerRig|Level_2"), Animator.StringToHash("TowerRig|Level_3"), Animator.StringToHash("TowerRig|Level_4"), Animator.StringToHash("TowerRig|Level_5"), Animator.StringToHash("TowerRig|Up") };
        }
        
        // Used only to size the rumble jitter, at plus or minus 10% of one level's share.
        perLevelPercent = GameController.Instance.GetPercentOfTowerPerLevel();
        // set towerEaser's current to the correct percentage of the tower first... then set to the correct percentage of the tower..
        towerEaser.target = towerEaser.current = GameController.Instance.GetPercentOfTowerComplete();

        UpdateTower(towerEaser.current);
        UpdateTowerDoors(towerEaser.target);
        if (towerEaser.current <= 0.02f)
        {
            triggerCollider.enabled = false;
        }
        else
        {
            triggerCollider.enabled = true;
        }

        CheckForEnding();


    }

    public void NotifyLevelPercentagesChanged()
    {
        // Retargets to the new completion, opens any doors now reached, and resumes easing toward
        // it.
        towerEaser.target = GameController.Instance.GetPercentOfTowerComplete(); 
        UpdateTowerDoors(towerEaser.target);
        CheckForEnding();
        animating = true;
    }

    public void StartSendingPoints(bool isCentrePin)
    {
        StartCoroutine(SendingPoints(isCentrePin));
    }

    

    /// <summary>
    /// Waits up to 2 seconds for a flare to appear before staging the camera around it.
    /// </summary>
    IEnumerator SendingPoints(bool isCentrePin)
    {
        instance.disableHide = true;
        float count = 0f;
        float delay = 1f;

        while (FlareFromLevelMarkerToCenter.currentFlare == null && count < 2)
        {
            yield return null;
            count = count + Time.deltaTime;
        }

        if (!isCentrePin)
        {
            MapCameraController1.Instance.ZoomIn();
            MapCameraController1.Instance.SetFocalPointTarget(null, -1, -1);
        }
        // Brings the tower back up if it was sunk because the ball was behind it.
        OnCameraShow();
            
        if(FlareFromLevelMarkerToCenter.currentFlare != null)
        {
            
            if (!isCentrePin)
            {
                MapCameraController1.Instance.instantLock = true;               
            }

            MapCameraController1.Instance.SetNewTarget(FlareFromLevelMarkerToCenter.currentFlare.gameObject);
            // Holds the camera on the flare until it arrives or is destroyed.
            while((FlareFromLevelMarkerToCenter.currentFlare != null && !FlareFromLevelMarkerToCenter.currentFlare.arrived ))
            {
                yield return null;
            }

            if (!isCentrePin)
            {
                MapCameraController1.Instance.ZoomOut();
            }
            MapCameraController1.Instance.SetNewTarget(towerPin.transform.gameObject);
            towerPin.FireParticles();

            if (!isCentrePin)
            {
                MapCameraController1.Instance.instantLock = false;
            }

        }else
        {
            // Without a flare, a fixed 1-second pause stands in for the flight.
            while(delay > 0)
            {
                yield return null;
                delay -= Time.deltaTime;
            }
        }

        Rugs.SFXController.Play("PRAYSTATION_HIT",WorldWhiteBallController3D.instance.audioSource);
        // Marks every completed level as spent, matching the pin's display of zero levels left.
        GameController.Instance.saveData.levelCompletePointsUsed = GameController.Instance.saveData.levelCompleteCount;
        towerPin.SetLevelLeftDisplay(0);
        delay = 2.5f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        // The target rises while animating is false; RumbleThenRaise shakes for 1 second, then
        // starts the rise.
        towerEaser.target = GameController.Instance.GetPercentOfTowerComplete();

        if(GameController.Instance.GetLevelsLeftInGame() <= 0 && !GameController.Instance.saveData.IsAchievmentAchieved((int)PoolPanicAchievementManager.PPAchievements.ALL_LEVELS_COMPLETE))
        {
            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.ALL_LEVELS_COMPLETE);
        }

        animating = false;
        RumbleThenRaise(1f);

        delay = 0.5f; // regular 0.5
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        // Switched half a second into the shake, so the rise that follows uses random rumble
        // steps.
        animationMode = TowerAnimationModes.rumble;
        Rugs.SFXController.Play("TOWER_RUMBLE_LOOP", WorldWhiteBallController3D.instance.audioSource2);
        delay = 2;
        // Waits at least 2 seconds and until the tower stops animating, either by reaching the
        // target in rumble mode or by UpdateTower's stillness check.
        while (delay > 0 || animating)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        Rugs.SFXController.Play("TOWER_RUMBLE_END", WorldWhiteBallController3D.instance.audioSource2);

        // now its receieved the points.. so we can open a door.. after a little second of rumbling.
        NotifyLevelPercentagesChanged();

        // Door animations and the pin's outro must finish before the camera is handed back.
        while(towerDoorBlocking.isOpeningDoor || towerPin.playingCueLowerOutro)
        {
            yield return null;
        }


        if (!isCentrePin)
        {
            delay = 3;
            while (delay > 0)
            {
                yield return null;
                delay -= Time.deltaTime;
            }

            animationMode = TowerAnimationModes.linear;

            MapCameraController1.Instance.ZoomIn();
            MapCameraController1.Instance.instantLock = false;
            Rugs.SFXController.Play("PRAYSTATION_RETURN",WorldWhiteBallController3D.instance.audioSource);
        }else
        {
            delay = 0.1f;
            while (delay > 0)
            {
                yield return null;
                delay -= Time.deltaTime;
            }
        }
        MapCameraController1.Instance.SetNewTarget(null);

        // Waits until the white ball's sprite is rendered by some camera again.
        while(!WorldWhiteBallController3D.instance.sr.isVisible)
        {
            yield return null;
        }

        if (!isCentrePin)
        {
            MapCameraController1.Instance.ZoomOut();
        }

        animationMode = TowerAnimationModes.linear;
        instance.disableHide = false;
        PoolPanicSaveManager.NotifyGoodTimeToSave(false);
    }

    void CheckForEnding()
    {
        towerPin.TriggerOutro();
    }

    private bool ShouldWeTriggerAnOutro()
    {
        // Returns true when any door threshold at or below the current completion, from the
        // current index on, is not yet unlocked in the save data.
        float towerCurrentPercentage = GameController.Instance.GetPercentOfTowerComplete();
        int doorIndex = currentDoorOpeningIndex;
        while (doorIndex < towerDoorOpeningPercentages.Length && towerDoorOpeningPercentages[doorIndex] <= towerCurrentPercentage)
        {
            if (!GameController.Instance.saveData.IsTowerRoomActive(doorIndex, PoolPanicSaveData.TowerRoomTypes.Unlocked))
            {
                return true;
            }
            doorIndex++;
        }
        return false;
    }

    void UpdateTowerDoors(float percent)
    {
        // For each threshold at or below percent, a door not yet unlocked is saved as unlocked and
        // animated open, while one already unlocked is set open directly; the index advances
        // either way. For example, thresholds {0.2, 0.5} and percent 0.3 handle door 0 and stop at
        // 0.5.
        if(currentDoorOpeningIndex >= towerDoorOpeningPercentages.Length)
        {
            return;
        }

        while(currentDoorOpeningIndex < towerDoorOpeningPercentages.Length && towerDoorOpeningPercentages[currentDoorOpeningIndex] <= percent)
        {

            if (!GameController.Instance.saveData.IsTowerRoomActive(currentDoorOpeningIndex, PoolPanicSaveData.TowerRoomTypes.Unlocked))
            {
                // BEGIN DOOR OPEN ANIMATION
                GameController.Instance.saveData.RegisterTowerRoomActive(currentDoorOpeningIndex, PoolPanicSaveData.TowerRoomTypes.Unlocked);
                towerDoorBlocking.SwitchDoorState(currentDoorOpeningIndex, false);
            }else
            {
                towerDoorBlocking.SwitchDoorState(currentDoorOpeningIndex, true);
            }

                currentDoorOpeningIndex++;
        }
    }
    

    // expects a percentage of the tower to update it with
    void UpdateTower(float percent)
    {
        
        // More than 10 unchanged calls stop animating and skip posing; each change lowers the
        // count by one, so after a long rise more unchanged calls are needed before it stops.
        if(Rugs.RugsUtilities.FastApproximately(percent,lastPercent, .000001f))
        {
            towerStillCount++;
            if (towerStillCount > 10)
            {
                    timeSinceChanged = 0f;
                    animating = false;
                    return;
            }
        }else
        {
            towerStillCount--;
        }

        timeSinceChanged = 0;
        lastPercent = percent;

        // each animation then is done at a % marker! smooth transitions! probably! make new animations if need be yer!

        float towerPerLevelPercentage = percent * tierCount;
        // Example: percent 0.45 with 5 tiers gives 2.25, so Level_3 plays at 25% through; a
        // percent of 1.0 gives index 5, "Up", at its start.
        float percentOfAnimationComplete = towerPerLevelPercentage % 1;
        int currentAnimation = (int)Mathf.Clamp(Mathf.Floor(towerPerLevelPercentage),0,5);
        anim.Play(towerTierAnimKeys[currentAnimation],0,percentOfAnimationComplete);

        additionalOffsetCurrent = additionalOffset.Evaluate(percent);

        UpdateTheTowerTop();

        // The trigger is gated on the easer's current value, not on the jittered percent passed
        // in, and a ball within 2 units of the pin on XZ is placed onto the top.
        if (towerEaser.current <= 0.02f)
        {
            triggerCollider.enabled = false;
        }else
        {
            // we should also check if we are in range to see whether we should just stand on top of the roof
            if (RugsUtilities.IsWithinRadiusXZ(towerPin.transform.position, WorldWhiteBallController3D.instance.transform.position, 2))
            {
                WorldWhiteBallController3D.instance.PutWhiteBallStraightOnTowerTop();
            }

            triggerCollider.enabled = true;
        }

    }

    void UpdateBaseCollider()
    {
        tv = baseColliderContainer.localScale;
        // The collider's y scale follows the top's height above the tower's origin, capped at 2.
        tv.y = Mathf.Min(2, topY - transform.position.y);
        baseColliderContainer.localScale = tv;
    }

    public void RumbleThenRaise(float seconds = 1)
    {
        rumbleForXSecondsThenAnimate = seconds;
    }

    void Update()
    {
    }

	// Update is called once per frame
	void FixedUpdate () {

        if(rumbleForXSecondsThenAnimate > 0)
        {
            rumbleForXSecondsThenAnimate -= Time.deltaTime;

            if (rumbleForXSecondsThenAnimate <= 0)
            {
                transform.position = startPosition;
                rumbleForXSecondsThenAnimate = 0;
                animating = true;
            }else
            {
                transform.position = startPosition + Random.insideUnitSphere * rumbleAmount;
            }
            // just to way it slightly
            UpdateTower(towerEaser.current + Random.Range(perLevelPercent * -.1f, perLevelPercent * .1f));
        }

        if (animating)
        {
            if(animationMode == TowerAnimationModes.linear)
            {
                // Moves 3 units per second, so a full rise from 0 to 1 takes about a third of a
                // second.
                towerEaser.current = Mathf.MoveTowards(towerEaser.current, towerEaser.target, (Time.deltaTime) * 3);
            }else if(animationMode == TowerAnimationModes.elastic)
            {
                towerEaser.Update(); 
            }else if (animationMode == TowerAnimationModes.rumble)
            {
                float remainingDistance = towerEaser.target - towerEaser.current; // (-0.05 as number , 0.013 as target)
                
                if (!RugsUtilities.FastApproximately(remainingDistance, 0, 0.000001f))
                {
                    // The step is (value - 0.25) * dt * 0.06, so about a quarter of steps move
                    // backwards; with dt 0.02 and value 1 the step is 0.0009. The tower snaps to
                    // target once the remaining gap is no larger than the step.
                    float randomNumber = Random.value - 0.25f;

                    randomNumber = randomNumber * Time.deltaTime * 0.06f;

                    if (Mathf.Abs(remainingDistance) <= randomNumber)
                    {
                        towerEaser.current = towerEaser.target;
                        animating = false;
                    }
                    else
                    {
                        if (remainingDistance > 0)
                        {
                            towerEaser.current += randomNumber;
                        }
                        else
                        {
                            towerEaser.current -= randomNumber;
                        }
                    }
                }
            }
            UpdateTower(towerEaser.current);
        }

        // The hide distance triples while the ball controller is disabled; showing needs the ball
        // one unit nearer than hiding, so a ball at the edge does not flicker the tower.
        float testOffsetZ = (WorldWhiteBallController3D.instance.enabled) ? whiteBallHideOffsetZ : whiteBallHideOffsetZ * 3;
        
        if (WorldWhiteBallController3D.instance.transform.position.z > transform.position.z + testOffsetZ)
        {
            OnCameraHide();
        }
        else if(WorldWhiteBallController3D.instance.transform.position.z < transform.position.z + testOffsetZ - 1)
        {
            OnCameraShow();
        }

    }

    void SetTopBone()
    {
        // a tower's final form must match its topological surroundings!

        // find the "top-most" bone that is a child of the main tower
        Transform towerMainChild = topBoneHuhHuh.parent;
        // Picks the child of the top bone's parent with the largest local z, starting from -200,
        // and uses it as the new top bone.
        float highest = -200;
        Transform highestChild = null;
        int i = towerMainChild.childCount;
        while (--i >= 0)
        {
            var c = towerMainChild.GetChild(i);
            if (c.localPosition.z > highest)
            {
                highest = c.localPosition.z;
                highestChild = c;
            }
        }
        if (highestChild != null)
        {
            topBoneHuhHuh = highestChild;
        }
    }


    public void OnCameraHide()
    {

        // Skipped during SendingPoints or while already hidden; a target of 0 sinks the tower.
        if (disableHide || hide)
        {
            return;
        }
        animating = true;
        towerEaser.target = 0;
        hide = true;
    }

    public void OnCameraShow()
    {

        if (hide)
        {
            towerEaser.target = GameController.Instance.GetPercentOfTowerComplete();
            animating = true;
            hide = false;
        }

    }

    void UpdateTheTowerTop()
    {
        // Runs every LateUpdate, after animation has posed the bone, so the pin and base collider
        // follow the current frame.
        topY = topBoneHuhHuh.position.y + additionalOffsetCurrent;
        towerPin.SetPinY(topY);
        UpdateBaseCollider();
    }

    public void LateUpdate()
    {
        UpdateTheTowerTop();
    }

    public void NotifyWhiteBallOnTower()
    {
        // Turned off so the ball standing on the tower is not blocked by its body collider.
        mainCollider.enabled = false;
    }

    public void NotifyWhiteBallLeftTower()
    {
        mainCollider.enabled = true;
    }

    private void OnDestroy()
    {
        instance = null;
    }

}
