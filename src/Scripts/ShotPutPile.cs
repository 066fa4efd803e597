/*
 * Keeps a wrestler throwing shot puts from a fixed spot and recycles the shot puts. FixedUpdate
 * either sends a wrestler that has wandered off back to its start, or counts up to the next throw
 * and hands the behaviour a Rigidbody from GetNewShotPut. Shot puts move between an active and an
 * inactive list. Once per second, any that fall below y -15 are parked as inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShotPutPile : MonoBehaviour
{
    List<GameObject> inactiveShotPut;
    List<GameObject> activeShotPut;
    public BallPerson myWrestler;
    BallBehaviourWrestler behaviour;
    Vector3 startPosition;
    public GameObject ShotPutPrefab;

    public float timeBetweenThrows;
    public float currentTimeBetweenThrows;
    float checkTheShotputs;

    // Start is called before the first frame update
    void Start()
    {
        startPosition = myWrestler.GetPosition();

        inactiveShotPut = new List<GameObject>();
        activeShotPut = new List<GameObject>();

        currentTimeBetweenThrows = 0;

        behaviour = myWrestler.GetBehaviourByType<BallBehaviourWrestler>();

        checkTheShotputs = 0;
    }

    void FixedUpdate()
    {
        // Beyond 6 units from the start on the XZ plane, the throw timer keeps restarting, so no
        // throw happens away from the pile. Once timeSinceRoll passes 8, the wrestler is walked
        // back.
        if (Rugs.RugsUtilities.IsWithinRadiusXZ(startPosition, myWrestler.GetPosition(), 6.0f) == false)
        {
            currentTimeBetweenThrows = 0;

            if(myWrestler.timeSinceRoll > 8)
            {
                myWrestler.SetWalkTowards(startPosition, 28.0f, 0.2f, false);
            }
        }
        else
        {

            currentTimeBetweenThrows += Time.deltaTime;

            if (currentTimeBetweenThrows > timeBetweenThrows)
            {
                // A throw also needs the behaviour to be idle and the wrestler to be standing.
                // Until both hold, the timer keeps growing, so the throw fires on the first frame
                // they do.
                if (behaviour.State == BallWrestlerState.Idle)
                {
                    if (myWrestler.isStanding() == true)
                    {
                        currentTimeBetweenThrows = 0;

                        var rb = GetNewShotPut();
                        behaviour.DoSideThrow(rb);
                    }
                }
            }
        }

        checkTheShotputs += Time.deltaTime;
        if (checkTheShotputs > 1f)
        {
            checkTheShotputs = 0;
            
            //remove ones that have gone too low 
            for (int i = activeShotPut.Count - 1; i >= 0; --i)
            {
                // Walking backwards lets entries be removed from activeShotPut without skipping
                // the next one.
                GameObject tGO = activeShotPut[i];
                if(tGO.transform.position.y < -15f)
                {
                    tGO.SetActive(false);
                    activeShotPut.Remove(tGO);
                    inactiveShotPut.Add(tGO);
                }
            }
        }
    }


    Rigidbody GetNewShotPut()
    {
        GameObject shotPut = null;

        // A shot put still within 10 units of the pile is reused as it is. It is already in
        // activeShotPut, so it is not added again.
        for(int i = activeShotPut.Count - 1; i >= 0; --i)
        {
            GameObject tGO = activeShotPut[i];
            if(Rugs.RugsUtilities.IsWithinRadiusXZ(tGO.transform.position, transform.position, 10f))
            {
                shotPut = tGO;
                break;
            }
        }

        //If one doesn't exist, make a new one
        if(shotPut == null)
        {
            // With no nearby active shot put, the last inactive one is taken. Only when the pool
            // is empty is a new instance made.
            if(inactiveShotPut.Count > 0)
            {
                shotPut = inactiveShotPut[inactiveShotPut.Count - 1];
                inactiveShotPut.RemoveAt(inactiveShotPut.Count - 1);

            }
            else
            {
                shotPut = Instantiate(ShotPutPrefab);
            }

            activeShotPut.Add(shotPut);
        }

        shotPut.SetActive(true);

        var rb = shotPut.GetComponent<Rigidbody>();
        rb.transform.position = transform.position;
        return rb;
    }

}
