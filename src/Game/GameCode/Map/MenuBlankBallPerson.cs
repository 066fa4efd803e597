/*
 * Receives ball-person audio events on the menu and plays the water particles on a step sound when
 * isOverWater is set and particles are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuBlankBallPerson : MonoBehaviour
{
    public ParticleSystem waterParticles;
    public bool isOverWater;

    // Use this for initialization
    void Start()
    {
        // Start clears isOverWater, so it has to be set after Start for splashes to play.
        isOverWater = false;
    }

    public void TriggerAudio(BallAudioManager.AudioEventType sfxName)
    {
        if (sfxName == BallAudioManager.AudioEventType.StepSound)
        {
            if (isOverWater && waterParticles != null)
                waterParticles.Play();
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// These have empty bodies, so calls to them do nothing here.
    /// </summary>
    public void BaseLayerHasNoFaceAnimations()
    {
    }

    public void BaseLayerHasFaceAnimations()
    {
    }

    public void SetRandomIdleValue()
    {
    }

    public void playFaceAnimation(string name)
    {
    }

    public void PlayAnimation(string name)
    {
    }
}
