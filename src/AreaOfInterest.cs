using System;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class AreaOfInterest : MonoBehaviour
{
    public BallPerson.BallPersonType[] allowedBalls;

    SphereCollider collider;
    const int POOLSIZE = 10;
    /// <summary>
    /// Pool rule: entries below currentPoolIndex are in use and the rest are free, so at most
    /// POOLSIZE balls are tracked at once.
    /// </summary>
    AreaOfInterestCharacter[] areaOfInterestCharacterPool = new AreaOfInterestCharacter[POOLSIZE];
    int currentPoolIndex = 0;

    public List<AreaOfInterestCharacter> activeCharacters;

    /// <summary>
    /// How fast characters get interested (lower is slower)
    /// </summary>
    public float deltaTimeMultiplier = 1;

    /// <summary>
    /// how much distance affects interest (0 = not at all...1 = full distance). Really far out of range is not as interesting.
    /// </summary>
    [Range(0,1)]
    public float distanceEffect = 1;

    //the sqr distance a ball can be from this center and still be considered in range
    float radiusSqr;

    /// <summary>
    /// If a ball leaves the collider, should that ball be deactivated and back to being balls again? (Or only deactivated if that ball is the one that's supposed to run around)
    /// </summary>
    public bool deactivateCharactersThatLeave = true;

    /// <summary>
    /// How many balls can be made active before we stop making them active
    /// </summary>
    public int maxActiveCharacterCount = 2;

    //how many members of activeCharacters are set to activated
    int activeCharacterCount = 0;

    private void Awake()
    {
        activeCharacters = new List<AreaOfInterestCharacter>();
        //prepare list of pre-created objects so we don't pay garbage collection while the game is playing
        for (int i = 0; i < POOLSIZE; i++)
        {
            areaOfInterestCharacterPool[i] = new AreaOfInterestCharacter();
        }
    }

    

    // Start is called before the first frame update
    void Start()
    {
        collider = this.GetComponent<SphereCollider>();
        // Uses the collider's own radius, so the object's scale is not included.
        radiusSqr = collider.radius * collider.radius;
        activeCharacterCount = 0;
    }

    // Update is called once per frame
    void Update()
    {
        //list is in order from earliest inserted (top) to latest inserted (end). It is possible some characters will stop getting updated, and we do not remove them, as we have a hard coded pool
        int i = activeCharacters.Count;
        while(--i >= 0)//while(--i) checks if value is not 0, so uses >= 0, 0 being first element
        {
            // Gain per second is (1 - min(1, d²/r²) * distanceEffect) * uniqueDistanceMultiplier *
            // deltaTimeMultiplier, with d measured in x and z. At half the radius d²/r² is 0.25,
            // so with every factor at 1 interest grows 0.75 a second and reaches 1 from zero in
            // about 1.3 s. At or past the rim it grows only 1 - distanceEffect.
            AreaOfInterestCharacter aoic = activeCharacters[i];
            //if the ballPerson is standing, and also this area of interest character is not yet marked as activated
            //and also if the total of activated characters is less than maxActiveCharacterCount
            if(aoic.ballPerson.isStanding() && !aoic.activated && activeCharacterCount <= maxActiveCharacterCount)
            {
                //make interest grow for that character. This berserk effect should start close to the center and grow...
                aoic.interestLevel += (1f - Mathf.Min(1, PridedexUtils.Vector3XZSqrDistance(this.transform.position, aoic.colliderGameObject.transform.position) / radiusSqr) * distanceEffect) * aoic.uniqueDistanceMultiplier * (Time.deltaTime * deltaTimeMultiplier);
                // Crossing 1 plays the scared animation once and counts the character toward
                // activeCharacterCount.
                if(aoic.interestLevel >= 1)
                {
                    //speccy animation here
                    activeCharacters[i].ballPerson.playAnimation(KEY.Scared);
                    aoic.activated = true;
                    activeCharacterCount++;
                }
            }
            else if(aoic.activated)
            {
                //the character does not count to being active anymore
                aoic.activated = false;
                // A character that drops out of the activated state keeps half its interest, so it
                // comes back sooner than a fresh one.
                aoic.interestLevel = 0.5f;//start at halfway
                activeCharacterCount--;
            }
        }
    }

    /// <summary>
    /// On collider enter will add the ball with its collider to the characters of interest.
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Sphere"))
        {
            // A collider tagged "Sphere" must carry a BallPersonSphere, whose result is used
            // without a check.
            BallPerson aoiBallPerson = other.gameObject.GetComponent<BallPersonSphere>().ballPerson;
            // Once all POOLSIZE entries are in use, further balls that enter are ignored until one
            // leaves.
            if (IsBallAllowed(aoiBallPerson) && currentPoolIndex < POOLSIZE)
            {
                AreaOfInterestCharacter aoic = GetFromPool();
                aoic.Init(aoiBallPerson, other.gameObject);
                activeCharacters.Add(aoic);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        int i = activeCharacters.Count;
        while (--i >= 0)
        {
            // Matched by the collider's object, and only the first match found from the end is
            // handled.
            if (activeCharacters[i].colliderGameObject == other.gameObject)
            {
                //if all balls are not allowed to become deactivated, and if this character is set to activate, do not remove it from list
                if (!deactivateCharactersThatLeave && activeCharacters[i].activated)
                {
                    // With deactivateCharactersThatLeave false, an activated character stays
                    // listed and keeps its pool entry after it leaves.
                    return;
                }                
                if (activeCharacters[i].activated)
                {
                    // Keeps activeCharacterCount equal to the number of activated entries once
                    // this one is gone.
                    activeCharacterCount--;
                }
                ReturnToPool(i);
                return;
            }
        }
    }

    /// <summary>
    /// determines if this are of interest allows or it this ball should be ignored
    /// </summary>
    /// <param name="bp"></param>
    /// <returns>true when allowedBalls is empty or holds the ball's type</returns>
    bool IsBallAllowed(BallPerson bp)
    {
        return bp != null && (allowedBalls.Length == 0 || Array.IndexOf(allowedBalls, bp.ballPersonType) != -1);
    }

    AreaOfInterestCharacter GetFromPool()
    {
        // The caller must check currentPoolIndex < POOLSIZE first, or this reads past the array.
        return areaOfInterestCharacterPool[currentPoolIndex++];
    }

    void ReturnToPool(int index)
    {        
        // Must run before RemoveAt, since index points into activeCharacters.
        ReturnToPool(activeCharacters[index]);
        activeCharacters.RemoveAt(index);
    }

    void ReturnToPool(AreaOfInterestCharacter character)
    {
        // With one entry in use it can only be the one returned, so the pool simply empties.
        if (currentPoolIndex == 1)
        {
            currentPoolIndex = 0;
            return;
        }
        //need to swap around with another so that the object we return gets put in the unused pool correctly
        //move the character to the positon at the end of the active list
        for (int i = 0; i < currentPoolIndex; i++)
        {
            if(areaOfInterestCharacterPool[i] == character)
            {
                //this is the index end in the active list
                if (i == currentPoolIndex - 1)
                {
                    currentPoolIndex--;
                }
                else
                {
                    // Swaps the returned entry with the last in-use one, so in-use entries stay
                    // packed below currentPoolIndex.
                    currentPoolIndex--;
                    AreaOfInterestCharacter swap = areaOfInterestCharacterPool[currentPoolIndex];
                    areaOfInterestCharacterPool[i] = swap;
                    areaOfInterestCharacterPool[currentPoolIndex] = character;
                }
                return;
            }
        }
        
    }
}

/// <summary>
/// Per-ball state for AreaOfInterest. Entries are pooled and reused, so Init must reset every
/// field.
/// </summary>
public class AreaOfInterestCharacter
{
    public BallPerson ballPerson;
    public GameObject colliderGameObject;
    
    /// <summary>
    /// Use to make a character unique as far as speccyness is concerned. Put in a number higher than 1 to make him more prone to becoming interested faster, lower
    /// to become less interested.
    /// </summary>
    public float uniqueDistanceMultiplier = 1;

    public float interestLevel;

    /// <summary>
    /// If this character has been marked as activated (set to true if too curious)
    /// </summary>
    public bool activated;

    /// <summary>
    /// will init the ball usually when we obtaine it from the pool. So its ready to be given interest
    /// </summary>
    /// <param name="_ballPerson">the ball to calculate the interest level on</param>
    /// <param name="_colliderGameObject"></param>
    /// <param name="_uniqueDistanceMultiplier">typicaly ony but can be used to set a unique speccyness level for this ball...higher = more interest</param>
    public void Init(BallPerson _ballPerson, GameObject _colliderGameObject, float _uniqueDistanceMultiplier = 1)
    {
        interestLevel = 0;
        uniqueDistanceMultiplier = _uniqueDistanceMultiplier;
        ballPerson = _ballPerson;
        colliderGameObject = _colliderGameObject;
        activated = false;
    }
}
