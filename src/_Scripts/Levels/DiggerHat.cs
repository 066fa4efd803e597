/*
 * Drives a child arm from the hat's on and off notices. While worn the arm moves, and for a
 * player-controlled wearer it tracks that wearer's aim object. Taking the hat off clears tracking
 * and stops the arm.
 */
using UnityEngine;

public class DiggerHat : MonoBehaviour
{
    private BallHat hat;
    private ArmController arm;

	void Start () {
        hat = GetComponent<BallHat>();
        hat.NotifyHatOn += HatOn;
        hat.NotifyHatOff += HatOff;
        arm = GetComponentInChildren<ArmController>();
	}

    void HatOn()
    {
        hat.zeroThisRotationTransform = arm.transform;
        arm.moving = true;
        if (hat.wearer != null && hat.wearer.playerControlled)
        {
            arm.trackThisTransform = hat.wearer.whiteBallController.aimObject.transform;
        }
    }
    void HatOff()
    {
        arm.trackThisTransform = null;
        hat.zeroThisRotationTransform = null;
        arm.moving = false;
    }

    // Update is called once per frame
    void Update () {
		
	}
}
