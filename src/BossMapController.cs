/*
 * Pans the map camera to this boss marker for nine seconds after its level was just completed,
 * then releases it. Start arms the countdown and sets the target and pin, and Update keeps
 * retargeting until the countdown expires.
 */
using UnityEngine;

public class BossMapController : MonoBehaviour
{
    private MapCameraController cam;

    public int levelIndex;

    private float countDownToTargetEnd;

    private void Start()
    {
        this.cam = Camera.main.gameObject.GetComponent<MapCameraController>();
        if (GameController.WasLevelJustCompleted(this.levelIndex))
        {
            this.cam.SetNewTarget(base.gameObject);
            this.cam.SetNewPin(base.gameObject.transform.position);
            this.countDownToTargetEnd = 9f;
        }
        else
        {
            this.countDownToTargetEnd = 0f;
        }
    }

    private void Update()
    {
        // Zero means inactive, so on maps whose level was not just completed this component never
        // touches the camera.
        if (this.countDownToTargetEnd > 0f)
        {
            this.countDownToTargetEnd -= Time.deltaTime;
            if (this.countDownToTargetEnd <= 0f)
            {
                this.cam.SetNewTarget(null);
                this.cam.SetPinToDefault();
            }
            else
            {
                this.cam.SetNewTarget(base.gameObject);
            }
        }
    }
}
