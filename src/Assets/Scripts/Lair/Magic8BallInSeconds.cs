/*
 * Counts timeUntilMagic down each frame and, once it crosses zero, activates the black ball
 * through LevelController one time.
 */
using UnityEngine;

public class Magic8BallInSeconds : MonoBehaviour
{
    public float timeUntilMagic = 4f;

    private void Start()
    {
    }

    private void Update()
    {
        if (timeUntilMagic > 0f)
        {
            timeUntilMagic -= Time.deltaTime;
            if (timeUntilMagic <= 0f)
            {
                LevelController.instance.ActivateBlackBall(true);
            }
        }
    }
}
