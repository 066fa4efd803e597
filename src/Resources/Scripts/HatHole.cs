/*
 * Turns a hat into a table pocket that the black ball can reclaim, and later hands the hat back to
 * it. Start sets the BallHat to stay on and return through a roll, and Update clears both flags
 * once the wearer stands on the table. CreateHole freezes the body and asks TableManager for a
 * hole; RemoveHole undoes both. While it is a hole, the black ball must stand for over 3 seconds.
 * It then walks toward the hat until within 20 XZ units, waits 2 seconds to start singing and 4
 * more, and then takes the hat, which closes the hole.
 */
using UnityEngine;
using Rugs;

public class HatHole : MonoBehaviour
{
    float timeBeforeReturn = 4f, timeBeforeSinging = 2f;
    float walkTowardsDistance = 20f;

    TablePoly.TableHole myPocket;
    Rigidbody rb;
    BallHat ballHat;
    bool isHole, singing;
    float countDownToSing, countDownToReturn;
    float timeStanding;
    bool ballPersonLanded;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        ballHat = GetComponent<BallHat>();
        ballHat.keepOnForRoll = true;
        ballHat.returnToBallAfterRoll = true;
        timeStanding = 0;
        ballHat.NotifyHatOn += HatOn;
    }

    void HatOn()
    {
        // Any wearer whose type isn't the enum's default value gets double the height: at
        // lossyScale.x 1 the offset is 6 rather than 3.
        if (ballHat.wearer.ballPersonType != default(BallPerson.BallPersonType))
            ballHat.nonRotationalOffsetPosition.y = 6 * transform.lossyScale.x;
        else
            ballHat.nonRotationalOffsetPosition.y = 3 * transform.lossyScale.x;
    }

    void Update()
    {
        if (!ballPersonLanded)
        {
            if (ballHat.wearer != null && ballHat.wearer.isOnTable() && ballHat.wearer.isStanding() && !ballHat.wearer.freeze)
            {
                ballPersonLanded = true;
                ballHat.keepOnForRoll = false;
                ballHat.returnToBallAfterRoll = false;
            }
        }
        // With no hole or no black ball, an unworn hat gets a force of minus its position, pulling
        // it toward the world origin harder the farther out it is.
        if (!isHole || BallPerson.BlackBall == null)
        {
            if (ballHat.wearer == null)
                ballHat.rb.AddForce(-transform.position);
            return;
        }
        if (BallPerson.BlackBall.isStanding())
        {
            timeStanding += Time.deltaTime;
            if (timeStanding > 3f)
            {
                if ( RugsUtilities.IsWithinRadiusXZ(transform.position,BallPerson.BlackBall.GetPosition(),walkTowardsDistance) )
                {
                    if (singing)
                    {
                        countDownToReturn -= Time.deltaTime;
                        if (countDownToReturn <= 0)
                        {
                            singing = false;
                            ballHat.PutHatOnBall(BallPerson.BlackBall, false);
                            RemoveHole();
                        }
                    }
                    else
                    {
                        // The return countdown is held full while the sing countdown runs, so the
                        // 4-second return wait starts fresh when singing begins.
                        countDownToReturn = timeBeforeReturn;
                        countDownToSing -= Time.deltaTime;
                        if (countDownToSing <= 0)
                            singing = true;
                    }
                }
                else
                {
                    if (singing)
                    {
                        singing = false;
                    }
                    // Leaving range restarts the 2-second sing wait from the beginning.
                    countDownToSing = timeBeforeSinging;
                    BallPerson.BlackBall.SetWalkTowards(transform, 12, 0.5f, false);
                }
            }
            else
            {
                singing = false;
                countDownToReturn = timeBeforeReturn;
                countDownToSing = timeBeforeSinging;
            }
        }
        else
        {
            timeStanding = 0;
            singing = false;
            countDownToReturn = timeBeforeReturn;
            countDownToSing = timeBeforeSinging;
        }
    }
    /// <summary>
    /// Both hole methods do nothing without a LevelController instance, so isHole keeps its old
    /// value.
    /// </summary>
    public void CreateHole()
    {
        if (LevelController.instance == null)
            return;
        ballHat.autoPickup = false;
        // The radius grows at half the rate of the hat's scale: at lossyScale.x 1 it is 8 * (0.5 +
        // 0.5) = 8, and at 2 it is 8 * 1.5 = 12.
        myPocket = TableManager.instance.MakeHoleHere(transform.position, 8 * (0.5f + transform.lossyScale.x*0.5f), false, false);
        myPocket.EjectDistance = 20;
        rb.constraints = RigidbodyConstraints.FreezeAll;
        isHole = true;
    }

    public void RemoveHole()
    {
        if (LevelController.instance == null)
            return;
        if(myPocket!=null)
            myPocket.RemoveMe();
        // Unfreezing position lets the hat move again while it still can't spin.
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        ballHat.autoPickup = true;
        isHole = false;

    }
}
