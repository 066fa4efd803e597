/*
 * Plays sound effects described by a JSON list in which each entry is keyed by
 * Animator.StringToHash of its name. A lazily created singleton reads the list, from Resources
 * "_Audio/sound_effects" or from a web address in external mode. It builds one RugsAudioClips per
 * entry and routes play, load and clip requests to them by hash. Each RugsAudioClips loads its
 * numbered clip variants on demand in coroutines started through RugsGlobals, picks a variant by
 * its count method, randomises volume and pitch within ranges, ignores retriggers within 0.1 s and
 * can fire a chain of other entries. Requests made before the list is parsed are only queued as
 * loads and replayed once parsing finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using SimpleJSON;

namespace Rugs
{
    /// <summary>
    /// Holds the singleton's settings, the name-hash to entry table and the shared path builder,
    /// plus static entry points that all go through Instance.
    /// </summary>
    public class SFXController
    {
        /// <summary>
        /// Hashes asked for before the JSON list was parsed, each stored once. PostJSONLoadClearup
        /// turns them into load requests and then empties the list.
        /// </summary>
        static List<int> presetupLoadRequests = null;
        /// <summary>
        /// Set true at the end of a successful LoadJSON and not reset anywhere in this class.
        /// ManagePreLoadRace uses it to decide whether requests are queued or served.
        /// </summary>
        static bool loadedJSON = false;

        /// <summary>
        /// Chooses both where the JSON list is read from and where clip files are loaded from.
        /// </summary>
        public enum ResourceType
        {
            unity = 0,
            external = 1,
        }
        /// <summary>
        /// Awake sets this back to unity, and a failed external JSON fetch also falls back to
        /// unity.
        /// </summary>
        public ResourceType resourceType = ResourceType.unity;
        public string protocol = "file:///";
        public string ExternalFolder = Application.dataPath + "/../../_Audio/";        // These are just pointers and don't contain info
        /// <summary>
        /// In external mode, Load appends the entry's folder, its trigger name, "_" plus the
        /// variant index when there are several variants, and ".ogg" to this path.
        /// </summary>
        public string ExternalSFXFolder = Application.dataPath + "/../../_Audio/_SFX/";    // eg MyGame/PC_Data/_Audio or MyGame/PC_Dat/_Audio/_SFX        

        /// <summary>
        /// Fetched only while resourceType is external; the response text is parsed as the JSON
        /// entry list.
        /// </summary>
        const string LatestJSONStreamPath = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";

        ///////////////////////////////////////////////////////////////////////////
        /// Singleton Instance
        /// 
        static SFXController instance;
        /// <summary>
        /// First access runs Instantiate, which constructs the controller and runs Awake. Awake
        /// starts the JSON load and looks up the mixer group.
        /// </summary>
        public static SFXController Instance
        {
            get // The getter allows you to reference the Manager from any external class.
            {
                if (instance == null)
                {
                    Instantiate();

                }
                return instance;
            }
        }
        //Debugging
        public bool DebugListUnloadedPlayRequests = false;
        ////////////////////////////////////////////////////////////////////////////

        StringBuilder stringBuilder;

        /// <summary>
        /// Entries keyed by nameHash. LoadJSON creates or clears this table, and ReLoadJSON updates
        /// it in place.
        /// </summary>
        Dictionary<int, RugsAudioClips> audioClipsList = null;
        /// <summary>
        /// Hash to name of triggers that could not be resolved or whose files were missing; each
        /// name is added once.
        /// </summary>
        Dictionary<int, string> missingFiles = null;
        /// <summary>
        /// Stores only the name it is given. Load passes the trigger name with "_" and the variant
        /// index appended, so each missing variant gets its own record.
        /// </summary>
        void ReportMissingFile(string triggerName, string folder)
        {
            if (!missingFiles.ContainsKey(Animator.StringToHash(triggerName)))
            {
                missingFiles.Add(Animator.StringToHash(triggerName), triggerName);
            }
        }
        /// <summary>
        /// Records names that static Play or GetClip could not turn into a playable result. A
        /// repeat of the same name is ignored.
        /// </summary>
        void ReportMissingTrigger(string triggerName)
        {
            if (!missingFiles.ContainsKey(Animator.StringToHash(triggerName)))
            {
                missingFiles.Add(Animator.StringToHash(triggerName), triggerName);
            }
        }

        /// <summary>
        /// Creates the singleton only once and runs Awake straight after construction. Awake has to
        /// run before Load or RequestLoad use stringBuilder or audioClipsList through Instance.
        /// </summary>
        internal static SFXController Instantiate()
        {
            if (instance == null)
            {
                instance = new SFXController();
                instance.Awake();
            }
            return instance;
        }
        /////////////////////////////////////////////////////////////////////////////////////////
        /// Class Definition
        public class RugsAudioClips
        {
            /// <summary>
            /// One slot per numbered variant, sized from the entry's count. Load can shrink it when
            /// a higher-numbered variant is missing, and SetCurrentIndex reads its current length.
            /// </summary>
            AudioClip[] audioClips;

            /// <summary>
            /// Values are cast straight from the JSON integer "countMethod". An integer outside 0–2
            /// hits the default case in SetCurrentIndex, which leaves the index unchanged.
            /// </summary>
            public enum CountMethod
            {
                Single = 0,
                Sequential = 1,
                Random = 2,
            }

            public string folder = string.Empty;
            public string triggerName = string.Empty;

            public CountMethod countMethod;
            /// <summary>
            /// Play draws a uniform random pitch between these two values; with both at 1 the pitch
            /// stays 1.
            /// </summary>
            public float pitchMin = 1f;
            public float pitchMax = 1f;

            /// <summary>
            /// Play draws a uniform random volume between these two values. JSON "volume" sets them
            /// from a two-element array or from a single number.
            /// </summary>
            public float volumeMin = 1f;
            public float volumeMax = 1f;

            /// <summary>
            /// Passed to AudioSource.panStereo. The JSON loaders in this class do not set it, so it
            /// is 0 unless a caller assigns it.
            /// </summary>
            public float pan;
            public int priority = 128;


            /// <summary>
            /// Index of the variant chosen by the last SetCurrentIndex call. Reset and
            /// ResetWithoutUnload put it back to 0.
            /// </summary>
            int currentIndex; // keep track of where we are in the playback
            /// <summary>
            /// Starts at -100 so the first play passes the 0.1 s retrigger check and Reset's 10 s
            /// idle test. It is stamped with Time.realtimeSinceStartup on each play.
            /// </summary>
            float lastPlayedTime = -100f;

            /// <summary>
            /// -1 means leave the AudioSource's own distance settings. JSON "distance" sets both
            /// values only when it is given as a two-element array.
            /// </summary>
            public float distanceMin = -1f;
            public float distanceMax = -1f;

            /// <summary>
            /// Milliseconds before the clip plays, counted down per frame with Time.deltaTime. For
            /// example, 250 gives a 0.25 s wait.
            /// </summary>
            public ulong delay;
            public bool loop;

            /// <summary>
            /// loading is set when Load starts and is cleared only by Reset or ReLoadJSON, so a
            /// repeat Load returns at once. loaded is set when Load finishes. noFile marks a
            /// missing first variant or a failed download; after that, a play fires only the chain.
            /// </summary>
            public bool loading;
            public bool debugLog;
            public bool loaded;
            public bool noFile;
            /// <summary>
            /// From JSON "clear". Stops everything on the AudioSource before this entry plays.
            /// </summary>
            public bool stopOtherSounds;
            /// <summary>
            /// Animator.StringToHash of the trimmed name; it is the entry's key in audioClipsList.
            /// </summary>
            public int nameHash;
            public string groupName;
            /// <summary>
            /// Overwritten on every static Play call with that call's ignoreTimeCheck argument, so
            /// the value carries over to later plays that don't go through static Play.
            /// </summary>
            public bool ignoreRetriggerTimeCheck = false;

            /// <summary>
            /// Hashes of other entries, each played through static Play on the same source whenever
            /// this entry plays, including when it has no file of its own.
            /// </summary>
            public int[] chain = null;

            /// <summary>
            /// The folder gets a trailing "/" unless it is empty, so paths become folder/name. A
            /// count below 1 is raised to 1. For example, count 3 gives slots 0–2, which load as
            /// name_0 to name_2, while count 0 gives a single slot loaded as plain name.
            /// </summary>
            public RugsAudioClips(string _triggerName, string _folder, int _count, CountMethod _countMethod, ulong _delay = 0)
            {
                triggerName = _triggerName.Trim();
                folder = _folder;
                if (folder != string.Empty)
                {
                    folder = folder + "/";
                }
                nameHash = Animator.StringToHash(triggerName);
                if (_count < 1)
                {
                    _count = 1; // make sure we have something to play 
                }

                audioClips = new AudioClip[_count];
                countMethod = _countMethod;

                delay = _delay;
            }

            /// <summary>
            /// Always rewinds the variant index and the retrigger time. Clip data is unloaded only
            /// when the entry is loaded and was last played more than 10 s ago. For example, a play
            /// at 5 s and a Reset at 20 s gives 15 &gt; 10, so the data is unloaded and both flags
            /// are cleared, and the next play reloads.
            /// </summary>
            public void Reset()
            {
                currentIndex = 0;
                if (loaded && audioClips != null && (Time.realtimeSinceStartup - lastPlayedTime) > 10) // time should be more than the longest possible sound
                {
                    {
                        for (int i = 0; i < audioClips.Length; i++)
                        {
                            if (audioClips[i] != null)
                            {
                                if (audioClips[i].loadState == AudioDataLoadState.Loaded)
                                {
                                    audioClips[i].UnloadAudioData();
                                }
                            }
                        }
                        loaded = loading = false;
                    }
                }
                lastPlayedTime = -100f;
            }

            /// <summary>
            /// Rewinds the same state as Reset but keeps the clip data and the loaded and loading
            /// flags.
            /// </summary>
            public void ResetWithoutUnload()
            {
                lastPlayedTime = -100f;
                currentIndex = 0;
            }

            /// <summary>
            /// Coroutine form used when NoneYieldingPlay cannot play yet. It waits out the delay,
            /// applies the retrigger check, then waits each frame until the entry is loaded or
            /// marked noFile. It gives up if the source is destroyed or disabled meanwhile.
            /// </summary>
            public IEnumerator Play(AudioSource _audioSource, int _soundIndex, float _volume, bool _loop, float _pitch, float _pan, int _priority)
            {

                if (_audioSource == null)
                {
                    yield break;
                }
                if (!_audioSource.isActiveAndEnabled)
                {
                    yield break;
                }
                if (delay > 0)
                {
                    // Converts milliseconds to seconds. For example, 500 becomes 0.5, which is
                    // reduced by Time.deltaTime each frame.
                    float delayCountDown = (float)delay / 1000f;
                    while (delayCountDown > 0)
                    {
                        yield return null;
                        delayCountDown -= Time.deltaTime;
                    }
                }
                if (stopOtherSounds)
                {
                    _audioSource.Stop();
                }
                if (!ignoreRetriggerTimeCheck)
                {
                    // This check runs after the delay, so it compares against the last play as of
                    // the end of the wait.
                    if (Time.realtimeSinceStartup - lastPlayedTime < .1f) // Time.timeSinceLevelLoad is better b ut this should never be delayed more than a few frames 
                    {
                        yield break;
                    }
                }
                if (!loaded)
                {
                    while (!loaded && !noFile)
                    {
                        if (_audioSource == null) // audio component removed during delay or on level change
                        {
                            yield break;
                        }
                        if (!_audioSource.isActiveAndEnabled)
                        {
                            yield break;
                        }
                        yield return null;
                    }
                    // The wait loop also exits when noFile is set, so noFile and the source are
                    // checked again before playing.
                    if (noFile || _audioSource == null || !_audioSource.isActiveAndEnabled)
                    {
                        yield break;
                    }
                }
                // Passes ignoreDelay as true because the delay has already been waited out above.
                NoneYieldingPlay(_audioSource, _soundIndex, _volume, _loop, _pitch, _pan, _priority, true);
            }

            //  if this returns false then we should kick off a coroutine as this means it is still loading
            public bool NoneYieldingPlay(AudioSource _audioSource, int _soundIndex, float _volume, bool _loop, float _pitch, float _pan, int _priority, bool ignoreDelay = false)
            {
                // Returns false only when a delay still has to be waited out or the clips are
                // still loading without noFile; the caller then starts the coroutine form. Every
                // other outcome returns true, including a null or disabled source and a skipped
                // retrigger, so no coroutine follows.
                if (_audioSource == null || !_audioSource.isActiveAndEnabled)
                {
                    return true;
                }
                if (delay > 0 && !ignoreDelay)
                {
                    return false;
                }
                if (!loaded && !noFile)
                {
                    return false;
                }
                if (stopOtherSounds)
                {
                    _audioSource.Stop();
                }
                if (!ignoreRetriggerTimeCheck)
                {
                    if (Time.realtimeSinceStartup - lastPlayedTime < .1f) // Time.timeSinceLevelLoad is better b ut this should never be delayed more than a few frames 
                    {
                        return true;
                    }
                }
                // The chain fires before this entry's own clip, and also when noFile is set. Each
                // chained entry goes through static Play, so its own delay, loading and retrigger
                // rules apply.
                PlayChain(_audioSource);
                if (noFile)
                {
                    return true;
                }
                // Pitch and pan are set on the shared AudioSource, so they also affect anything
                // else already playing on it.
                _audioSource.pitch = _pitch;
                _audioSource.panStereo = _pan;
                // Setting a minimum distance also makes the source fully 3D through spatialBlend =
                // 1.
                if (distanceMin != -1f)
                {
                    _audioSource.spatialBlend = 1f; // just to keep me honest
                    _audioSource.minDistance = distanceMin;
                }
                if (distanceMax != -1f)
                {
                    _audioSource.maxDistance = distanceMax;
                }
                // Stamped before the null-slot check, so a variant with no clip still blocks
                // retriggers for 0.1 s.
                lastPlayedTime = Time.realtimeSinceStartup;
                // A slot stays null when its load produced no clip, for example when creating the
                // external clip threw.
                if (audioClips[_soundIndex] == null) // Probably not loaded for some reason
                {
                    return true;
                }
                // Routes output to the "SFX" mixer group found in Awake. This is null when the
                // mixer resource was not found.
                _audioSource.outputAudioMixerGroup = SFXController.instance.mixerGroup;
                // Looping entries replace the source's clip and volume so they keep playing. Other
                // entries use PlayOneShot, so several one-shots can overlap on one source.
                if (loop)
                {
                    _audioSource.clip = audioClips[_soundIndex];
                    _audioSource.volume = _volume;
                    _audioSource.loop = true;
                    _audioSource.Play();                
                }
                else
                {
                    _audioSource.PlayOneShot(audioClips[_soundIndex], _volume);
                }
                return true;    // play function was completely executed so as not to need to call it in yield form in the coroutine
            }

            /// <summary>
            /// Does nothing without a chain or without a source.
            /// </summary>
            public void PlayChain(AudioSource _audioSource)
            {
                if (chain != null && _audioSource != null)
                {
                    for (int i = 0; i < chain.Length; i++)
                    {
                        SFXController.Play(chain[i], _audioSource);
                    }
                }
            }



            /// <summary>
            /// Entry point used by static Play. A value of -1 for volume or pitch means draw a
            /// random one from the entry's range. The variant is chosen before trying to play, and
            /// if the immediate play is refused, the coroutine is started with that same variant,
            /// volume and pitch.
            /// </summary>
            public void Play(AudioSource _audioSource, float overrideVolume = -1f, float overridePitch = -1f)
            {
                if (!ignoreRetriggerTimeCheck)
                {
                    if (Time.realtimeSinceStartup - lastPlayedTime < .1f) // Time.timeSinceLevelLoad is better b ut this should never be delayed more than a few frames 
                    {
                        return;
                    }
                }
                SetCurrentIndex();
                if (overrideVolume == -1)
                {
                    overrideVolume = UnityEngine.Random.Range(volumeMin, volumeMax); // Random Pitch and Volume
                }
                if (overridePitch == -1)
                {
                    overridePitch = UnityEngine.Random.Range(pitchMin, pitchMax); // Random pitch
                }
                if (!NoneYieldingPlay(_audioSource,currentIndex, overrideVolume, loop, overridePitch, pan, priority))
                {
                    RugsGlobals.StartCoroutine(Play(_audioSource, currentIndex, overrideVolume, loop, overridePitch, pan, priority));
                }
            }
            /// <summary>
            /// Single always uses slot 0. Sequential increments before reading, so after a reset
            /// the first play uses variant 1; with 3 slots the order is 1, 2, 0, 1. Random uses
            /// Random.Range with an exclusive upper bound, which gives 0 to Length-1.
            /// </summary>
            void SetCurrentIndex()
            {
                switch (countMethod)
                {
                    case CountMethod.Single:
                        currentIndex = 0;
                        break;
                    case CountMethod.Sequential:
                        currentIndex++;
                        if (currentIndex >= audioClips.Length)
                        {
                            currentIndex = 0;
                        }
                        break;
                    case CountMethod.Random:
                        currentIndex = UnityEngine.Random.Range(0, audioClips.Length);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Advances the index just as a play would and returns that slot. The slot is null
            /// while clips are not loaded.
            /// </summary>
            public AudioClip GetClip()
            {
                SetCurrentIndex();
                return audioClips[currentIndex];                
            }

            /// <summary>
            /// Loads every variant in order, in Resources mode or external file mode. If variant 0
            /// is missing, it marks noFile, stops the source if stopOtherSounds is set, waits out
            /// the delay, fires the chain and ends. A missing later variant shrinks the array to
            /// the variants found. On success it marks the entry loaded and plays on the given
            /// source, if there is one.
            /// </summary>
            public IEnumerator Load(AudioSource playOnLoadIfNotNull = null)
            {
                if (loading)
                {
                    yield break;
                }
                loading = true;
                // as we are awaiting loading we need to make sure the delay is clocking up
                float timeLoading = 0f;

                // The builder is shared by all entries. Each path is turned into a string before
                // the next yield, so loads running in parallel don't mix their paths.
                Instance.stringBuilder.Length = 0;
                if (Instance.resourceType == ResourceType.unity)
                {
                    for (int i = 0; i < audioClips.Length; i++)
                    {
                        // Measures how long the current request has been waiting, so that time can
                        // count toward the delay if the first variant turns out to be missing.
                        timeLoading = 0f;
                        Instance.stringBuilder.Length = 0;
                        Instance.stringBuilder.Append("_Audio/_SFX/");
                        Instance.stringBuilder.Append(folder);
                        Instance.stringBuilder.Append(triggerName);
                        // The "_index" suffix is used only when there are several slots; a single
                        // slot loads the plain name and forces the Single count method.
                        if (audioClips.Length > 1)
                        {
                            Instance.stringBuilder.Append("_");
                            Instance.stringBuilder.Append(i.ToString());
                        }
                        else 
                        {
                            countMethod = CountMethod.Single; //  if we have only one sound in the folder then that's what we want to hear
                        }
                        ResourceRequest clipRequest = Resources.LoadAsync<AudioClip>(Instance.stringBuilder.ToString());
                        while (!clipRequest.isDone)
                        {
                            yield return null;
                            timeLoading += Time.deltaTime;
                        }
                        // The asset is null when nothing at that path loads as an AudioClip.
                        audioClips[i] = (AudioClip)clipRequest.asset;
                        if ( audioClips[i] == null)
                        {
                            if (i == 0)
                            {
                                if (stopOtherSounds && playOnLoadIfNotNull != null)
                                {
                                    playOnLoadIfNotNull.Stop();
                                }
                                if (delay > 0)
                                {
                                    // Loading time counts toward the delay. For example, a 300 ms
                                    // delay after a 0.1 s load leaves 0.2 s to wait.
                                    float delayCountDown = ((float)delay / 1000f) - timeLoading;
                                    while (delayCountDown > 0)
                                    {
                                        yield return null;
                                        delayCountDown -= Time.deltaTime;
                                    }
                                }
                                PlayChain(playOnLoadIfNotNull);
                                noFile = true;
                                yield break;
                            }
                            else
                            {
                                // Keeps variants 0 to i-1. For example, count 4 with only name_0
                                // and name_1 present leaves 2 slots, and Sequential and Random
                                // then cycle over those 2.
                                System.Array.Resize(ref audioClips, i);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < audioClips.Length; i++)
                    {
                        timeLoading = 0f;
                        Instance.stringBuilder.Length = 0;
                        Instance.stringBuilder.Append(Instance.ExternalSFXFolder);
                        Instance.stringBuilder.Append(folder);
                        Instance.stringBuilder.Append(triggerName);
                        if (audioClips.Length > 1)
                        {
                            Instance.stringBuilder.Append("_");
                            Instance.stringBuilder.Append(i.ToString());
                        }
                        else 
                        {
                            countMethod = CountMethod.Single; //  if we have only one sound in the folder then that's what we want to hear
                        }
                        // External mode loads only Ogg Vorbis files.
                        Instance.stringBuilder.Append(".ogg");

                        // The existence check runs synchronously before any download, so nothing
                        // has been loaded yet when the missing-file delay below is counted.
                        if (!File.Exists(Instance.stringBuilder.ToString()))
                        {
                            Instance.ReportMissingFile(triggerName + "_" + i.ToString(), folder);
                            if (i == 0)
                            {
                                noFile = true;

                                if (stopOtherSounds && playOnLoadIfNotNull != null)
                                {
                                    playOnLoadIfNotNull.Stop();
                                }
                                if (delay > 0)
                                {
                                    float delayCountDown = (float)delay / 1000f;
                                    while (delayCountDown > 0)
                                    {
                                        yield return null;
                                        delayCountDown -= Time.deltaTime;
                                    }
                                }
                                PlayChain(playOnLoadIfNotNull);
                                yield break;
                            }
                            else
                            {
                                System.Array.Resize(ref audioClips, i);
                            }
                            break;
                        }
                        
                        // The protocol prefix turns the file path into an address WWW can read.
                        WWW www = new WWW(Instance.protocol + Instance.stringBuilder.ToString());
                        while (!www.isDone)
                        {
                            yield return null;
                        }
                        if (www.error == null)
                        {
                            try 
                            {
                                // A download under 5000 bytes marks the entry noFile and ends the
                                // load. Variants loaded earlier stay in their slots, but loaded is
                                // not set.
                                if (www.bytesDownloaded < 5000) 
                                {
                                    noFile = true;
                                    yield break;
                                }
                                // Creates a 3D, streamed clip from the Ogg Vorbis data.
                                audioClips[i] = www.GetAudioClip(true, true, AudioType.OGGVORBIS);
                                if (www.error != null)
                                {
                                    Debug.Log("An error occured " + www.error);
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            Debug.Log("An error occured " + www.error);
                            noFile = true;
                            yield break;
                        }
                    }
                }
                // Success clears any earlier noFile and marks the entry loaded.
                noFile = false;
                loaded = true;
                if (playOnLoadIfNotNull != null)
                {
                    // Goes through the instance Play, so a fresh random volume and pitch are drawn
                    // and the retrigger check applies.
                    Play(playOnLoadIfNotNull);
                }
            }
        }
        /////////////////////////////////////////////////////////////////////////////////////////
        /// Static

        internal AudioMixerGroup mixerGroup;

        public bool mute
        {
            get { return _mute; }
            set { _mute = value; }
        }
        internal bool _mute;

        /// <summary>
        /// Resets the mode to unity, then starts the JSON load before looking up the SFX group of
        /// the MasterMixer resource.
        /// </summary>
        void Awake()
        {
            resourceType = ResourceType.unity;
            missingFiles = new Dictionary<int, string>();

            stringBuilder = new StringBuilder(128);
            
            RugsGlobals.StartCoroutine(LoadJSON());
            AudioMixer mixer = Resources.Load("_Audio/MasterMixer") as AudioMixer;
            if (mixer != null)
            {
                mixerGroup = mixer.FindMatchingGroups("SFX")[0];
            }
            else
            {
                Debug.LogError("_Audio/MasterMixer resource not found");
            }
        }
        /// <summary>
        /// Reads the instance field directly, so the singleton must already exist when this is
        /// called.
        /// </summary>
        public static void ReloadJSON()
        {
            RugsGlobals.StartCoroutine(instance.ReLoadJSON());
        }

        void Start()
        {
        }
        void OnLevelWasLoaded(int level)
        {
        }

        /// Update for JSON
        /// 
        public static int RequestLoad(string name)
        {
            string nameString = name;
            // Uses the same hash as entry names and chains, so a name matches only when the
            // strings are exactly equal.
            int nameHash = Animator.StringToHash(nameString);
            RequestLoad(nameHash);
            return nameHash;
        }
        /// <summary>
        /// Returns true while the JSON list is unparsed and queues the hash, without duplicates.
        /// Callers treat true as handled and return. A Play in that state therefore queues only a
        /// load, and the sound itself is not played.
        /// </summary>
        public static bool ManagePreLoadRace(int hashName)
        {
            if (!loadedJSON)
            {
                if (presetupLoadRequests == null)
                {
                    presetupLoadRequests = new List<int>();
                }
                if (!presetupLoadRequests.Contains(hashName))
                {
                    presetupLoadRequests.Add(hashName);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads without a play source, so nothing sounds when the load finishes. Unknown hashes
        /// are ignored. An entry already loading or loaded returns at once from Load because
        /// loading stays set.
        /// </summary>
        public static void RequestLoad(int hashName)
        {
            if (ManagePreLoadRace(hashName))
            {
                return;
            }
            RugsAudioClips clipClass = null;
            Instance.audioClipsList.TryGetValue(hashName, out clipClass);
            if (clipClass != null)
            {
                RugsGlobals.StartCoroutine(clipClass.Load()); // This has to be called from the controller because all of these class function require a coroutine
            }
        }

        /// <summary>
        /// Returns false only when the hash has no entry. Queued, loading and played cases all
        /// return true. The first request for an unloaded entry starts Load with the source, and
        /// Load plays once the clips are in. Requests made while a load is running go through the
        /// entry's Play and wait in its coroutine.
        /// </summary>
        public static bool Play(int hashName, AudioSource source, float overrideVolume = -1f, float overridePitch = -1f, bool ignoreTimeCheck = false)
        {
            bool ignorePreLoad = ManagePreLoadRace(hashName);
            if (ignorePreLoad)
            {
                return true;
            }
            RugsAudioClips clipClass = null;
            Instance.audioClipsList.TryGetValue(hashName, out clipClass);
            if (clipClass != null)
            {
                clipClass.ignoreRetriggerTimeCheck = ignoreTimeCheck;
                if (!clipClass.noFile && !clipClass.loaded && !clipClass.loading)
                {
                    RugsGlobals.StartCoroutine(clipClass.Load(source)); // This has to be called from the controller because all of these class function require a coroutine
                    return true; // this will start playing once it loads 
                }
                clipClass.Play(source, overrideVolume, overridePitch);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reports the name only when no entry has that hash.
        /// </summary>
        public static void Play(string name, AudioSource source, float overrideVolume = -1f, float overridePitch = -1f, bool ignoreTimeCheck = false)
        {
            if (!Play(Animator.StringToHash(name), source, overrideVolume, overridePitch, ignoreTimeCheck))
            {
                instance.ReportMissingTrigger(name);
            }

        }

        /// <summary>
        /// Applies Reset to every entry, so long-idle entries drop their clip data.
        /// </summary>
        public static void Reset()
        {
            foreach (RugsAudioClips clip in Instance.audioClipsList.Values)
            {
                clip.Reset();
            }
        }

        public static void ResetWithoutUnload()
        {
            foreach (RugsAudioClips clip in Instance.audioClipsList.Values)
            {
                clip.ResetWithoutUnload();
            }
        }

        /// <summary>
        /// A null result is also returned for known entries whose clips aren't loaded yet, and
        /// those names are recorded too.
        /// </summary>
        public static AudioClip GetClip(string name, bool loadIfNeeded = true)
        {
            AudioClip clip = GetClip(Animator.StringToHash(name), loadIfNeeded);
            if (clip == null)
            {
                instance.ReportMissingTrigger(name);
            }
            return clip;
        }

        /// <summary>
        /// Starts a load if needed but returns the current slot immediately, so the first call for
        /// an unloaded entry returns null. Unlike Play, it does not consult the pre-load queue.
        /// </summary>
        public static AudioClip GetClip(int hashName, bool loadIfNeeded = true)
        {
            RugsAudioClips clipClass = null;
            Instance.audioClipsList.TryGetValue(hashName, out clipClass);
            if (clipClass != null)
            {
                if (!clipClass.loaded && !clipClass.loading)
                {
                    RugsGlobals.StartCoroutine(clipClass.Load()); // This has to be called from the controller because all of these class function require a coroutine
                }
                return clipClass.GetClip();
            }
            return null;
        }

        /// <summary>
        /// Runs after loadedJSON is set, so RequestLoad serves each queued hash instead of queuing
        /// it again. The queue is then emptied.
        /// </summary>
        void PostJSONLoadClearup()
        {
            if (presetupLoadRequests == null)
            {
                return;
            }
            for (int i = 0; i < presetupLoadRequests.Count; i++)
            {
                RequestLoad(presetupLoadRequests[i]);
            }
            presetupLoadRequests.Clear();
        }

        /// <summary>
        /// Rebuilds the entry table from scratch. In external mode it fetches the list and falls
        /// back to Resources when parsing fails. Nameless entries are skipped, and for duplicate
        /// names the first entry is kept. If no list is found, loadedJSON stays false and requests
        /// keep queuing.
        /// </summary>
        IEnumerator LoadJSON()
        {
            if (audioClipsList == null)
            {
                audioClipsList = new Dictionary<int, RugsAudioClips>();
            }
            else
            {
                audioClipsList.Clear();
            }
            JSONNode mainNode = null;
            
            if (resourceType == ResourceType.external)
            {
                WWW www = new WWW(LatestJSONStreamPath);
                while (!www.isDone) { }
                string data = www.text;
                mainNode = JSON.Parse(data);

                if (mainNode == null)
                {
                    Debug.Log("I couldn't find the _Audio folder above the application root");
                    // The fallback changes the mode for the rest of the session, so clip loading
                    // also uses Resources from then on.
                    resourceType = ResourceType.unity;
                }
            }
            if (resourceType == ResourceType.unity)
            {
                mainNode = JSONNode.LoadFromResources("_Audio/sound_effects");
            }
            if (mainNode == null)
            {
                Debug.Log("The main JSON Node was null. Aborting");
                yield break;
            }
            // The list must be a top-level JSON array of entry objects.
            var array = mainNode.AsArray;
            for (int i = 0; i < array.Count; i++)
            {
                var node = array[i];
                if (string.IsNullOrEmpty(node["name"].Value))
                {
                    continue;
                }
                RugsAudioClips newClip = new RugsAudioClips(node["name"].Value, 
                    node["folder"].Value, 
                    node["count"].AsInt,
                    (RugsAudioClips.CountMethod)node["countMethod"].AsInt, 
                    (ulong)node["delay"].AsInt);
                if (node["report"] != null)
                {
                    newClip.debugLog = node["report"].AsBool;
                }
                // The duplicate check happens after construction. The later entry is logged and
                // dropped, and the first one stays.
                if (audioClipsList.ContainsKey(newClip.nameHash))
                {
                    Debug.Log("SFX list already contains " + newClip.triggerName);
                    continue;
                }
                // A missing "loop" or "clear" means false.
                newClip.loop = node["loop"] == null ? false : node["loop"].AsBool;
                newClip.stopOtherSounds = node["clear"] == null ? false : node["clear"].AsBool;
                // A two-element array gives a range, and any other value is used for both ends.
                // For example, [0.8, 1.0] plays between 0.8 and 1.0, while 0.5 plays at 0.5 every
                // time.
                var nd = node["volume"];
                if (nd != null)
                {
                    if (nd.AsArray != null && nd.Count == 2)
                    {
                        newClip.volumeMin = nd.AsArray[0].AsFloat;
                        newClip.volumeMax = nd.AsArray[1].AsFloat;
                    }
                    else
                    {
                        newClip.volumeMin = newClip.volumeMax = nd.AsFloat;
                    }
                }
                nd = node["pitch"];
                if (nd != null)
                {
                    if (nd.AsArray != null && nd.Count == 2)
                    {
                        newClip.pitchMin = nd.AsArray[0].AsFloat;
                        newClip.pitchMax = nd.AsArray[1].AsFloat;
                    }
                    else
                    {
                        newClip.pitchMin = newClip.pitchMax = nd.AsFloat;
                    }
                }
                nd = node["distance"];
                if (nd != null && nd.AsArray != null && nd.Count == 2)
                {
                    newClip.distanceMin = nd.AsArray[0].AsFloat;
                    newClip.distanceMax = nd.AsArray[1].AsFloat;
                }
                // The comma-separated names are hashed without trimming, so each must match an
                // entry name exactly. For example, "hit,spark" yields two hashes, which are played
                // in that order.
                nd = node["chain"];
                if (nd != null)
                {
                    //chain
                    string chainString = nd.Value;
                    string[] stringChain = chainString.Split(',');
                    newClip.chain = new int[stringChain.Length];
                    for (int j = 0; j < stringChain.Length; j++)
                    {
                        newClip.chain[j] = Animator.StringToHash(stringChain[j]);
                    }
                }
                audioClipsList.Add(newClip.nameHash, newClip);
            }
            // Set before flushing the queue so that RequestLoad serves the queued hashes instead
            // of queuing them again.
            loadedJSON = true;
            PostJSONLoadClearup();
        }

        /// <summary>
        /// Updates existing entries in place instead of clearing the table, so existing objects and
        /// their clip arrays are kept. Clearing loaded and loading makes the next use start a fresh
        /// Load. Folder and count come only from the constructor, so for existing entries they keep
        /// their old values. Volume, pitch, distance and chain are overwritten only when present.
        /// </summary>
        IEnumerator ReLoadJSON()
        {
            JSONNode mainNode = null;

            if (resourceType == ResourceType.external)
            {
                WWW www = new WWW(LatestJSONStreamPath);
                while (!www.isDone) { yield return null; }
                string data = www.text;
                mainNode = JSON.Parse(data);
                if (mainNode == null)
                {
                    Debug.Log("I couldn't find the _Audio folder above the application root");
                    resourceType = ResourceType.unity;
                }
            }
            if (resourceType == ResourceType.unity)
            {
                mainNode = JSONNode.LoadFromResources("_Audio/sound_effects");
            }
            if (mainNode == null)
            {
                Debug.Log("The main JSON Node was null. Aborting");
                yield break;
            }
            var array = mainNode.AsArray;
            for (int i = 0; i < array.Count; i++)
            {
                var node = array[i];
                if (string.IsNullOrEmpty(node["name"].Value))
                {
                    continue;
                }

                int hashName = Animator.StringToHash(node["name"].Value);
                RugsAudioClips newClip = null;
                // Known names reuse their entry; new names get a fresh entry, which is added to
                // the table.
                if (audioClipsList.ContainsKey(hashName))
                {
                    audioClipsList.TryGetValue(hashName, out newClip);
                }
                else
                {
                    newClip = new RugsAudioClips(node["name"].Value,
                                        node["folder"].Value,
                                        node["count"].AsInt,
                                        (RugsAudioClips.CountMethod)node["countMethod"].AsInt,
                                        (ulong)node["delay"].AsInt);
                    audioClipsList.Add(newClip.nameHash, newClip);
                }

                if (newClip == null)
                {
                    continue;
                }
                if (node["report"] != null)
                {
                    // Logging is enabled only when the list came from the external source.
                    newClip.debugLog = node["report"].AsBool && resourceType == ResourceType.external;
                }
                // Clip data already loaded is not unloaded here; the next Load overwrites the
                // slots.
                newClip.loading = false;
                newClip.loaded = false;
                newClip.countMethod = (RugsAudioClips.CountMethod)node["countMethod"].AsInt;
                newClip.delay = (ulong)node["delay"].AsInt;
                newClip.loop = node["loop"] == null ? false : node["loop"].AsBool;
                newClip.stopOtherSounds = node["clear"] == null ? false : node["clear"].AsBool;
                var nd = node["volume"];
                if (nd != null)
                {
                    if (nd.AsArray != null && nd.Count == 2)
                    {
                        newClip.volumeMin = nd.AsArray[0].AsFloat;
                        newClip.volumeMax = nd.AsArray[1].AsFloat;
                    }
                    else
                    {
                        newClip.volumeMin = newClip.volumeMax = nd.AsFloat;
                    }
                }
                nd = node["pitch"];
                if (nd != null)
                {
                    if (nd.AsArray != null && nd.Count == 2)
                    {
                        newClip.pitchMin = nd.AsArray[0].AsFloat;
                        newClip.pitchMax = nd.AsArray[1].AsFloat;
                    }
                    else
                    {
                        newClip.pitchMin = newClip.pitchMax = nd.AsFloat;
                    }
                }
                nd = node["distance"];
                if (nd != null && nd.AsArray != null && nd.Count == 2)
                {
                    newClip.distanceMin = nd.AsArray[0].AsFloat;
                    newClip.distanceMax = nd.AsArray[1].AsFloat;
                }
                nd = node["chain"];
                if (nd != null)
                {
                    //chain
                    string chainString = nd.Value;
                    string[] stringChain = chainString.Split(',');
                    newClip.chain = new int[stringChain.Length];
                    for (int j = 0; j < stringChain.Length; j++)
                    {
                        newClip.chain[j] = Animator.StringToHash(stringChain[j]);
                    }
                }
            }
        }



    }
}
