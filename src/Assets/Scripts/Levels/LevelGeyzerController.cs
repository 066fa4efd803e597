/*
 * Opens the main geyser once enough balls sit in the small geyser holes: the count must stay at or
 * above smallGeyzersRequired for countDownTotal seconds, with screen shake throughout, and any
 * drop resets the countdown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rugs;
using UnityEngine.UI;


public class LevelGeyzerController : MonoBehaviour
{
    private bool mainGeyzerActivated;
    private float geyzerActivationCountdown;
    public Transform mainGeyzer;
    private float countDownTotal = 5;
    public int smallGeyzersRequired = 4;


    void Start()
   {
        mainGeyzerActivated = false;
        geyzerActivationCountdown = countDownTotal;
    }

    void Update()
    {
        if (!mainGeyzerActivated)
        {
            if(smallGeyzersRequired <= GeyzerHoleSmall.ballsInCenterCount)
            {
                // Shake strength is countDownTotal minus the requirement, 5 - 4 = 1 with the
                // defaults.
                CameraManager.instance.ApplyScreenShake(countDownTotal - smallGeyzersRequired);
                geyzerActivationCountdown -= Time.deltaTime;
                if(geyzerActivationCountdown <= 0)
                {
                    ActivateMainGeyzer();
                }
            }
            else
            {
                geyzerActivationCountdown = countDownTotal;
            }
        }
    }
    void ActivateMainGeyzer()
    {
        // The flag stops Update, so the hole is made once.
        mainGeyzerActivated = true;
        TableManager.instance.MakeHoleHere(mainGeyzer.position , 9);
    }

}
