/*
 * Follows the player vertically only: x and z stay at currentPosition, while y tracks the player's
 * height plus an offset easing toward targetYOffset. A decaying random screen shake is added on
 * top.
 */
using UnityEngine;
using TMPro;

public class CameraControllerSimpleY : MonoBehaviour {

    public GameObject player;
    float screenShakeAmount;
    Vector3 screenShakeAddon;
    public Camera camera;
    public float targetYOffset;
    public float currentYOffset;
    public Vector3 currentPosition;
    public static CameraControllerSimpleY instance;

    private void Awake()
    {
        instance = this;
        // A zero currentPosition counts as unset and is taken from the camera's placement.
        if (currentPosition == Vector3.zero) currentPosition = transform.position;
    }
    // Use this for initialization
    void Start () {
        screenShakeAmount = 0;
        camera = GetComponent<Camera>();
        
    }

    // Update is called once per frame
    void Update () {
        // With scaled time, the step also runs once per rendered frame, on top of the physics
        // calls.
        if (Time.timeScale != 1f)
        {
            FixedUpdate();
        }
    }

    private void FixedUpdate()
    {
        if (screenShakeAmount > .01f)
        {
            screenShakeAmount -= screenShakeAmount * Time.fixedDeltaTime * 3;
            if (screenShakeAmount > .01f) {
                screenShakeAddon.x = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
                screenShakeAddon.y = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
                screenShakeAddon.z = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
            }
            else
            {
                screenShakeAddon = Vector3.zero;
            }
        }

        // The factor is the step's deltaTime, so the offset closes that fraction of the gap each
        // call, about 2% at 0.02.
        currentYOffset = Mathf.Lerp(currentYOffset, targetYOffset, Time.deltaTime);
        currentPosition.y = player.transform.position.y + currentYOffset;
        transform.position = currentPosition + screenShakeAddon;
    }

    public void ApplyScreenShake(float amount)
    {
        screenShakeAmount = amount;
    }
}
