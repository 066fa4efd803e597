/*
 * Picks this scene's music from musics using the track index that save data registers for the
 * current level, or index 0 without a GameController.
 */
using UnityEngine;

public class CentralAreaMusicClip : SceneMusicAudioClip
{
	public AudioClip[] musics;

	public override void Awake()
	{
		int trackIndex = 0;
		if (GameController.Instance != null)
		{
			trackIndex = GameController.Instance.saveData.RegisterCentreTrack(LevelController.instance.currentLevel);
		}
		base.Awake();
		SceneMusicAudioClip.Instance.music = musics[trackIndex];
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
