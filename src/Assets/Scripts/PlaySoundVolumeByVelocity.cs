/*
 * Plays a looping sound whose volume follows a rigidbody's speed, with optional one-shot sounds
 * when movement starts and stops. Start finds or adds the components. FixedUpdate computes the
 * volume each physics step and compares it with the previous step's value to catch crossings of
 * the 0.1 threshold.
 */
using UnityEngine;
using Rugs;

public class PlaySoundVolumeByVelocity : MonoBehaviour
{
	public string soundName;
	public string startSound; // Optional.
	public string stopSound;  // Optional.
	public Rigidbody rb;
	public float velocityMultiplier = 0.2f;
	AudioSource audioSource;
	float volume;
	float lastVolume;
	bool startedAudio;
		
	void Start ()
	{
		if (rb == null)
		{
			rb = GetComponent<Rigidbody>();
		}
		audioSource = GetComponent<AudioSource>();
		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}
		audioSource.loop = true;
	}
	
	void FixedUpdate() {
		// Volume is squared speed times 0.01 times the multiplier, capped at 1. At the default
		// 0.2, a speed of 10 gives 100*0.01*0.2 = 0.2.
		volume = Mathf.Min(1f, rb.velocity.sqrMagnitude*0.01f*velocityMultiplier);
		if (volume < 0.1f)
		{
			volume = 0f;
		}
			
		if (volume < 0.1f && lastVolume > 0.1f)
		{
			if (startedAudio)
			{
				audioSource.Stop();
				if (!string.IsNullOrEmpty(stopSound))
				{
					SFXController.Play(stopSound, audioSource);
				}
			}
		}
		else if (volume > 0.1f && lastVolume < 0.1f) {
			startedAudio = true;
			SFXController.Play(soundName, audioSource, volume, -1f, true);
			if (!string.IsNullOrEmpty(startSound))
			{
				SFXController.Play(startSound, audioSource);
			}
		}
		audioSource.volume = volume;
		lastVolume = volume;
	}
}
