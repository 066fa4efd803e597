/*
 * Plays a looping track for each band member and reacts to each member's state. Start sends every
 * clip through the SFX mixer group and counts the members. When a member's ball is destroyed, it
 * is marked dead, its pot sound plays from its pocket and the count drops. Update muffles each
 * living member with a low-pass filter that opens as the nearest white ball comes closer, and
 * mutes members that are not standing. It plays completeMusic once no members remain.
 */
using UnityEngine;
using System;

using Rugs;

public class LevelSuburbiaBand : MonoBehaviour {

	[Serializable]
	public class BandMember
	{
		public BallPerson bp;
		public AudioClip audioClip;
		public AudioSource audioSource;
		public string POTTED_SOUND;

		/// <summary>
		/// Fetched in Start from the audio source's object; Update uses it without a null check.
		/// </summary>
		internal AudioLowPassFilter lowPassFilter;
		internal bool dead;
		internal bool standing;
	}

	public BandMember[] bandMembers;

	private Vector3 tv;

	public CameraTrackWithOptionalValues cameraTracking;

	private int activeBandMemberCount;
	private bool startedMusic;
	public AudioClip completeMusic;

	// Use this for initialization
	void Start ()
	{
		startedMusic = false;

		activeBandMemberCount = 0;

		for (int i = 0; i < bandMembers.Length; i++)
		{
			BandMember bm = bandMembers[i];
			bm.lowPassFilter = bm.audioSource.GetComponent<AudioLowPassFilter>();
			bm.audioSource.loop = true;
			bm.audioSource.clip = bm.audioClip;
			bm.audioSource.outputAudioMixerGroup = SFXController.Instance.mixerGroup;
			bm.audioSource.Play();
			bm.dead = false;

			activeBandMemberCount++;
			
			bm.bp.OnDestroyDelegate += NotifyPotted;
		}
	}

	void NotifyPotted(BallPerson bp)
	{
		for (int i = 0; i < bandMembers.Length; i++)
		{
			BandMember bm = bandMembers[i];
			if (bm.bp == bp)
			{
				bm.dead = true;
				if (bp.currentPocket != null)
				{
					SFXController.Play(bm.POTTED_SOUND, bp.currentPocket.audioSource);
				}

				activeBandMemberCount--;

				// Once bp and audioSource are cleared here, every loop must check dead before
				// touching them.
				bm.bp = null;
				bm.audioSource = null;
				return;
			}
		}
	}

	void OnDestroy()
	{
		
	}

	public Vector3 GetBandCenter ()
	{
		tv = Vector3.zero;
		int ballsCalculated = 0;
		
		for (int i = 0; i < bandMembers.Length; i++)
		{
			BandMember bm = bandMembers[i];
			
			// Dead and fallen members are left out; if none are counted, the method returns the
			// zero vector instead of dividing by zero.
			if (!bm.dead && bm.bp.isStanding())
			{
				tv += bm.bp.GetPosition();
				ballsCalculated++;
			}
		}
		if (ballsCalculated > 0)
		{
			tv /= (float)ballsCalculated;
		}

		return tv;
	}

	void Update ()
	{
		if (BallPerson.BlackBall != null &&
			BallPerson.BlackBall.isMagic &&
			cameraTracking != null)
		{
			cameraTracking.startOffset.x = Mathf.MoveTowards(cameraTracking.startOffset.x, 0.0f, Time.deltaTime);
		}

		if (ActiveBandMemberCount() <= 0 && !startedMusic)
		{
			// The flag makes the completion music start once, even though the count stays at zero
			// afterwards.
			startedMusic = true;
			MusicController.Instance.PlayClip(completeMusic);
		}

		for (int i = 0; i < bandMembers.Length; i++)
		{
			BandMember bm = bandMembers[i];
			if (!bm.dead)
			{
				if (bm.bp.currentDistanceSqToNearestWhiteBall > 0)
				{
					// The cutoff is (200 minus distance) times 100, clamped to 1000..20000. For
					// example, a distance of 50 gives 15000 Hz, and 190 or more gives 1000.
					bm.lowPassFilter.cutoffFrequency = Mathf.Clamp(
						(200 - Mathf.Sqrt(bm.bp.currentDistanceSqToNearestWhiteBall) ) * 100, 1000, 20000);
				}

				// standing starts false, so a member standing on the first update gets its volume
				// set to 1 then.
				if (bm.standing != bm.bp.isStanding())
				{
					bm.standing = !bm.standing;
					if (bm.standing)
					{
						bm.audioSource.volume = 1;
					}
					else
					{
						bm.audioSource.volume = 0;
					}
				}
			}
		}
	}

	internal void SetPitch(float v)
	{
		for (int i = 0; i < bandMembers.Length; i++)
		{
			BandMember bm = bandMembers[i];
			if (!bm.dead)
			{
				// The pitch follows v on a straight line: v 0 gives 0.7, and v 1 gives 1.05.
				bm.audioSource.pitch=  0.7f + v * 0.35f;
			}
		}
	}
	
	internal int ActiveBandMemberCount ()
	{
		return activeBandMemberCount;
	}
}
