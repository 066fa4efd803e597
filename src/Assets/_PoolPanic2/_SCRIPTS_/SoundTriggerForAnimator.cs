using UnityEngine;

using Rugs;

public class SoundTriggerForAnimator : MonoBehaviour
{
    AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if(audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlaySound(string soundname)
    {
        SFXController.Play(soundname, audioSource);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
