/*
 * Runs a motorbike stunt on the map once its level is complete. The first Player-tagged entry
 * plays the stunt sound and BikeBridgeJump, moves the camera to the bike and hides the white ball.
 * LandedJumpReturnWhiteBall then releases the camera, puts the ball at the bike's position and
 * shows it again.
 */
using UnityEngine;

public class MotorBikeJumpController : MonoBehaviour
{
    Animator anim;
    bool triggered;
    public LevelMarker levelMarker;
    AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        // just hide
        if (!GameController.Instance.saveData.IsLevelComplete(levelMarker.areaIndex, levelMarker.levelIndex))
        {
            // Inactive objects get no trigger callbacks, so the stunt can't start before the level
            // is complete, and anim is never fetched.
            gameObject.SetActive(false);
        }
        else
        {
            anim = GetComponent<Animator>();
            triggered = false;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void LandedJumpReturnWhiteBall()
    {
        MapCameraController1.Instance.SetNewTarget(null);
        WorldWhiteBallController3D.instance.setPosition(transform.position);
        WorldWhiteBallController3D.instance.Show();
    }

    public void StartMotorBikeStunt()
    {
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        Rugs.SFXController.Play("MAP_MOTORBIKE_STUNT", audioSource, -1, -1, false);

        triggered = true;
        anim.Play("BikeBridgeJump");
        MapCameraController1.Instance.SetNewTarget(gameObject);
        WorldWhiteBallController3D.instance.Hide();
    }

    void OnTriggerEnter(Collider other)
    {
        if (triggered)
            return;
        if (other.CompareTag("Player"))
            StartMotorBikeStunt();
    }
}
