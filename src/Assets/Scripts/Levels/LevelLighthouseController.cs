/*
 * Powers the main bulb once enough balls sit in the battery holes:
 * LightHouseBatteryHole.ballsInCenterCount must stay at or above smallPowersRequired for five
 * seconds under screen shake, and any drop restarts the countdown.
 */
using UnityEngine;

public class LevelLighthouseController : MonoBehaviour {

    private bool mainPowerActivated;
    private float powerActivationCountdown;
    private float countDownTotal = 5;
    public int smallPowersRequired = 4;
    public Transform mainBulb;
    Vector3 tv;
    public float turnSpeed;


    void Start () {		
        mainPowerActivated = false;
        powerActivationCountdown = countDownTotal;
    }
	
	// Update is called once per frame
	void Update () {
        if (!mainPowerActivated)
        {
            if (smallPowersRequired <= LightHouseBatteryHole.ballsInCenterCount)
            {
                CameraManager.instance.ApplyScreenShake(countDownTotal - smallPowersRequired);
                powerActivationCountdown -= Time.deltaTime;
                if (powerActivationCountdown <= 0)
                {
                    ActivateMainPower();
                }
            }
            else
            {
                // Falling short on any frame refills the countdown, so the seconds must be
                // continuous.
                powerActivationCountdown = countDownTotal;
            }
        }
    }
    void ActivateMainPower()
    {
        // Set first so Update stops and MakeHoleHere runs once.
        mainPowerActivated = true;
        TableManager.instance.MakeHoleHere(mainBulb.position, 9);
    }
}
