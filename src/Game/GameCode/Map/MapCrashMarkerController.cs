/*
 * Runs a one-time car crash on the map. When a Player-tagged collider enters the delegate trigger,
 * it takes control from the ball, moves the marker beside the player, pans the camera in and plays
 * Crash. TriggerCameraReturnPan undoes this, and only then is the crash stored in the save data,
 * so a crash whose return pan never runs is shown again on the next load.
 */
using UnityEngine;

public class MapCrashMarkerController : MonoBehaviour
{
    public Animator anim;
    public ColliderWithDelegates myTrigger;
    public Transform cameraTrackObject;
    bool crashed;
    AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        crashed = GameController.Instance.saveData.mapCarCrashed;
        if (crashed)
            return;
        anim.enabled = true;
        myTrigger.OnTriggerEnterDelegate += OnDelTriggerEnter;
    }

    public void TriggerCameraPan()
    {
        MapCameraController1.Instance.SetNewTarget(cameraTrackObject.gameObject);
        MapCameraController1.Instance.ZoomIn();
    }

    public void TriggerCameraReturnPan()
    {
        GameController.Instance.saveData.mapCarCrashed = true;
        WorldWhiteBallController3D.instance.disableControl = false;
        MapCameraController1.Instance.SetNewTarget(null);
        MapCameraController1.Instance.ZoomOut();
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDelTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            WorldWhiteBallController3D.instance.disableControl = true;
            transform.position = other.transform.position + Vector3.back * 2;
            // Unsubscribing here makes the crash fire at most once per load.
            myTrigger.OnTriggerEnterDelegate -= OnDelTriggerEnter;
            TriggerCameraPan();
            crashed = true;
            anim.Play("Crash");

            Rugs.SFXController.Play("MAP_CAR_CRASH_HEADER", audioSource, -1, -1, false);
        }
    }
}
