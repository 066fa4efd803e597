using UnityEngine;

public class CentralAreaMusicClip : SceneMusicAudioClip
{
	public AudioClip[] musics;

	public override void Awake()
	{
		int num = 0;
		if (GameController.Instance != null)
		{
			num = GameController.Instance.saveData.RegisterCentreTrack(LevelController.instance.currentLevel);
		}
		base.Awake();
		SceneMusicAudioClip.Instance.music = musics[num];
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
