/*
 * Singleton that picks and plays background music for the active scene. Instantiate must run once
 * before Instance is read; it calls Awake, which attaches an AudioSource and a RugsMusicLooper to
 * the root object and loads the fixed clips. OnLevelFinishedLoading chooses a clip through an
 * ordered chain of checks and hands it to PlayClip, which starts it on the looper or, when muted,
 * only stores it there. BeginAsyncMapLoad fills useThisIfNotNull ahead of time so the next load
 * plays that clip first.
 */
using System.Collections;
using Rugs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rugs.XNet.Utility;

public class MusicController
{
    public AudioClip level2Music;

    public AudioClip menuMusic;

    public AudioClip mapMusic;

    public AudioClip campMusic;

    /// <summary>
    /// One-shot override: the next OnLevelFinishedLoading plays it ahead of every other rule, then
    /// resets it to null.
    /// </summary>
    public AudioClip useThisIfNotNull;

    private AudioClip currentClip;

    public float _musicVolume;

    private bool _mute;

    private static MusicController instance;

    public AudioSource Source;

    public RugsMusicLooper musicLooper;

    /// <summary>
    /// Starts at -10 so the first OnSceneActive call is never suppressed by the half-second window.
    /// </summary>
    private float lastTimeOnLoadCalled = -10f;

    public static MusicController Instance
    {
        get
        {
            if (MusicController.instance == null)
            {
                throw new System.Exception("MusicController instance referenced before Instatiated");
            }
            return MusicController.instance;
        }
    }

    /// <summary>
    /// A second call throws instead of replacing the instance, so the components are added only
    /// once.
    /// </summary>
    public static MusicController Instantiate()
    {
        if (MusicController.instance == null)
        {
            MusicController.instance = new MusicController();
            MusicController.instance.Awake();
        }
        else
        {
            throw new System.Exception("MusicController was Instatiated twice");
        }
        return MusicController.instance;
    }

    public float musicVolume
    {
        get
        {
            return this._musicVolume;
        }
        set
        {
            this._musicVolume = value;
            // Negative values clamp to 0; values above 1 pass through unchanged.
            if (this._musicVolume < 0f)
            {
                this._musicVolume = 0f;
            }
            musicLooper.volume = this._musicVolume;
        }
    }

    public bool mute
    {
        get
        {
            return this._mute;
        }
        set
        {
            _mute = value;
            // Before Awake has attached the looper, only the flag is stored.
            if(musicLooper == null)
                return;
            if(_mute) {
                musicLooper.Stop();
            }
            else {
                musicLooper.Play();
            }
        }
    }

    public static bool Mute { get { return Instance.mute; } set { Instance.mute = value; } }

    public static void ToggleMute()
    {
        // Flips the flag in the save data; this method itself does not touch mute or the looper.
        GameController.Instance.saveData.mute = !GameController.Instance.saveData.mute;
    }

    private void Awake()
    {
        // The class is not a MonoBehaviour, so it hosts its components on the root MonoBehaviour's
        // GameObject.
        Source = RugsGlobals.Instance.rootMonoBehaviour.gameObject.AddComponent<AudioSource>();
        musicLooper = RugsGlobals.Instance.rootMonoBehaviour.gameObject.AddComponent<RugsMusicLooper>();
        menuMusic = (AudioClip)Resources.Load("_Audio/_Mus/Pool Panic Theme", typeof(AudioClip));
        level2Music = (AudioClip)Resources.Load("_Audio/_Mus/Pool Panic Cueland Climbing", typeof(AudioClip));
        campMusic = (AudioClip)Resources.Load("_Audio/_Mus/default", typeof(AudioClip));
        mapMusic = (AudioClip)Resources.Load("_Audio/_Mus/New/Pool Panic Map Music", typeof(AudioClip));
        Source.loop = true;
        _mute = false;
    }
    private void Start()
    {
    }

    private IEnumerator FirstRun()
    {
        yield return new WaitForFixedUpdate();
        OnLevelFinishedLoading(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }

    public void OnSceneActive()
    {
        // Skips the call if a load was handled less than 0.5 s of unscaled time ago: a load at
        // 12.0 and activation at 12.3 gives 12.5 > 12.3, so it returns.
        if (lastTimeOnLoadCalled + 0.5f > Time.unscaledTime)
        {
            return;
        }
        OnLevelFinishedLoading(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }
    public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        lastTimeOnLoadCalled = Time.unscaledTime;
        AudioClip clipToPlay = null;
        // The checks below run in priority order and the first match wins; if none match, null is
        // still passed to PlayClip.
        int buildIndex = scene.buildIndex;
        // When muted, both players are stopped first and PlayClip then only records the chosen
        // clip.
        if(mute) {
            musicLooper.Stop();
            Source.Stop();
        }
        if(useThisIfNotNull != null) {
            clipToPlay = useThisIfNotNull;
            useThisIfNotNull = null;
        }
        else if(SceneMusicAudioClip.Instance!=null)
        {
            clipToPlay = SceneMusicAudioClip.Instance.music;
        }
        else if(scene.name=="SuccessBackToMap") 
        {
            clipToPlay = LevelController.instance.music;
        }
        else if(GameController.IsInEndlessModeLevel()) {
            clipToPlay = (AudioClip)Resources.Load("_Audio/_Mus/New/Pool Panic Endless Mode", typeof(AudioClip));
        }
        else if (GameController.IsInStoryModeLevel())
        {
            if (LevelController.instance != null && LevelController.instance.music != null)
            {
                clipToPlay = LevelController.instance.music;
            } else {
                clipToPlay = level2Music;
            }
        }
        else if (buildIndex == 3)
        {
            clipToPlay = level2Music;
        }
        else if (buildIndex == 1 || buildIndex == 0)
        {
            clipToPlay = menuMusic;
        }
        else if (GameController.Instance.CurrentScene == GameController.SceneTypes.Map) {
            // Area numbers wrap every 7: area 9 gives 9 % 7 = 2 and loads the map track with
            // suffix 2, while areas 0, 7 and 14 use the preloaded mapMusic.
            int musTrackNo = GameController.Instance.LastPlayedArea % 7;
            if(musTrackNo == 0) {
                clipToPlay = mapMusic;
            } else {
                clipToPlay = (AudioClip)Resources.Load("_Audio/_Mus/Pool Panic Map Music" + musTrackNo, typeof(AudioClip));
            }
        } else if(TavernInteriorScene.Instance != null) {
            clipToPlay = TavernInteriorScene.Instance.music;
        }
        PlayClip(clipToPlay);
    }

    public void PlayClip(AudioClip clip)
    {
        if(!mute) {
            // Starting a clip resets volume to full, discarding any earlier musicVolume setting.
            musicVolume = 1f;
            musicLooper.StartTrack(clip, false);
        } else {
            musicLooper.audioClip = clip;
        }
    }

    internal void BeginAsyncMapLoad()
    {
        RugsGlobals.StartCoroutine(AysncLoading());
    }
    /// <summary>
    /// Same area-to-track rule as the map branch above; the result lands in useThisIfNotNull only
    /// once the async request completes.
    /// </summary>
    IEnumerator AysncLoading() {
        int musicTrack = GameController.Instance.LastPlayedArea % 7;
        if(musicTrack == 0) {
            useThisIfNotNull = mapMusic;
        } else {
            ResourceRequest rr = Resources.LoadAsync<AudioClip>("_Audio/_Mus/Pool Panic Map Music" + musicTrack);
            yield return rr;
            useThisIfNotNull = (AudioClip)rr.asset;
        }
    }
}
