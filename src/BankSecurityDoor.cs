/*
 * Opens a door when a ball person wearing a banker or knight hat enters its trigger and closes it
 * for any other ball person, mirroring each change to a camera animator's Open bool and a Changed
 * trigger. Update clears that trigger one second after it is set. ForceOpen latches the door open
 * so later Close calls do nothing. PlaySound and NotifySlammedShut are public so other code can
 * fire sounds, screen shake and particles.
 */
using UnityEngine;
using Rugs;

public class BankSecurityDoor : MonoBehaviour
{
    private bool Openend;
    private bool forcedOpen;

    private Animator anim;

    public Animator cameraAnim;

    private float clearChangedTriggerInSeconds;

    private AudioSource audioSource;

    private ParticleSystem particleSystem;
    

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        particleSystem = GetComponentInChildren<ParticleSystem>();
        forcedOpen = false;
    }

    void Update()
    {
        if (clearChangedTriggerInSeconds > 0)
        {
            clearChangedTriggerInSeconds -= Time.deltaTime;
            if (clearChangedTriggerInSeconds <= 0)
            {
                cameraAnim.ResetTrigger("Changed");   
            }
        }
    }

    public void ForceOpen()
    {
        forcedOpen = true;
        Open();
    }

    private void Open()
    {
        anim.SetBool("Open", true);
        cameraAnim.SetBool("Open", true);
        // Restarting the one-second countdown here means Update resets the Changed trigger a
        // second after the latest change.
        clearChangedTriggerInSeconds = 1;
        cameraAnim.SetTrigger("Changed");
    }

    private void Close()
    {
        if (forcedOpen)
        {
            return;
        }
        anim.SetBool("Open", false);
        cameraAnim.SetBool("Open", false);
        clearChangedTriggerInSeconds = 1;
        cameraAnim.SetTrigger("Changed");
    }

    public void PlaySound(string trigger)
    {
        SFXController.Play(trigger, audioSource);
    }

    public void NotifySlammedShut()
    {
        CameraManager.instance.ApplyScreenShake(1f);
        particleSystem.Play();
    }

    private void OnTriggerEnter(Collider col)
    {
        var b = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (b != null)
        {
            // A ball person with no hat counts as not allowed and shuts the door.
            if (b.hat == null || (b.hat.HatType != BallHat.HatTypes.BANKER && b.hat.HatType != BallHat.HatTypes.KNIGHT))
            {
                Close();
            }
            else
            {
                Open();
            }
        }
    }
}
