/*
 * Gives the ball its own AudioSource on Start and plays one of two clips as one-shots through the
 * shared SFX mixer group. EnableControls passes straight through to the WorldWhiteBallController3D
 * on this object or an ancestor.
 */
using UnityEngine;
using Rugs;

public class WorldWhiteBallSoundController : MonoBehaviour
{
    private AudioSource audioSource;

    public AudioClip soundTranFromBonus;

    public AudioClip soundTranBad;

    private enum SoundType
    {
        FromBonus,
        Bad
    }

    private void Start()
    {
        this.audioSource = base.gameObject.AddComponent<AudioSource>();
    }

    private void TriggerSound(WorldWhiteBallSoundController.SoundType soundType)
    {
        // The source is only created in Start, so a call before then does nothing instead of
        // failing.
        if (this.audioSource == null)
        {
            return;
        }
        this.audioSource.outputAudioMixerGroup = SFXController.Instance.mixerGroup;
        switch (soundType)
        {
            case WorldWhiteBallSoundController.SoundType.FromBonus:
                this.audioSource.PlayOneShot(this.soundTranFromBonus);
                break;
            case WorldWhiteBallSoundController.SoundType.Bad:
                this.audioSource.PlayOneShot(this.soundTranBad);
                break;
        }
    }

    public void EnableControls()
    {
        base.GetComponentInParent<WorldWhiteBallController3D>().EnableControls();
    }

    private void Update()
    {
    }
}
