/*
 * Plays a music track with an optional intro followed by a seamless loop. Two AudioSources take
 * turns on the audio DSP clock. Per-track metadata (loop in and out points in "l", volume in "v")
 * comes from JSON, loaded from a URL or from Resources in Awake. StartTrack schedules the intro
 * and the first loop pass. The SetNextLoop coroutine then repeatedly calls SetupNextLoop, which
 * swaps the sources and schedules the idle one to start when the playing one reaches outPoint.
 * Stop halts both sources and the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Audio;

namespace Rugs
{
    public class RugsMusicLooper : MonoBehaviour
    {
        /// <summary>
        /// These two are swapped by SetupNextLoop, so audioSource1_1 is not always the same
        /// component.
        /// </summary>
        AudioSource audioSource1_1;
        AudioSource audioSource1_2;
        internal AudioMixerGroup mixerGroup;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the last instance to wake wins.
        /// </summary>
        public static RugsMusicLooper Instance;

        float loopLength;
        bool appPaused;
        internal bool isSimpleLoop;
        internal AudioClip audioClip;

        /// <summary>
        /// Real-time seconds the coroutine waits after StartTrack before it starts chaining loops.
        /// </summary>
        float waitForIt = 0;
        WaitForSecondsRealtime waitForIt2;
        float timeToWaitIncludingIntro = 0;
        float timeToWaitJustLoop = 0;
        Coroutine loopCoroutine = null;

        public string linkToOnlineJSON;

        JSONNode jsonTrackList;
        internal List<string> trackNames;

        internal string trackName;
        internal float inPoint = 1f;
        internal float outPoint = 2f;

        float trackVolume = 1f;
        /// <summary>
        /// The volume heard is trackVolume × _volume; it is only pushed to the sources once Awake
        /// has created them.
        /// </summary>
        internal float volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                if (audioSource1_1 != null)
                {
                    audioSource1_1.volume = trackVolume * _volume;
                    audioSource1_2.volume = trackVolume * _volume;
                }
            }
        }

        /// <summary>
        /// When only the second source is playing, its position is the one reported.
        /// </summary>
        internal float currentTime
        {
            get
            {
                if (audioSource1_2.isPlaying && !audioSource1_1.isPlaying)
                    return audioSource1_2.time;

                return audioSource1_1.time;
            }
        }

        public void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Runs SetupData here so jsonTrackList is filled before any StartTrack call. Both sources
        /// go to the first "Music" mixer group when the mixer loads.
        /// </summary>
        public void Awake()
        {
            Instance = this;
            audioSource1_1 = gameObject.AddComponent<AudioSource>();
            audioSource1_2 = gameObject.AddComponent<AudioSource>();

            var mixer = Resources.Load("_Audio/MasterMixer") as AudioMixer;
            if (mixer != null)
            {
                mixerGroup = mixer.FindMatchingGroups("Music")[0];
                audioSource1_1.outputAudioMixerGroup = mixerGroup;
                audioSource1_2.outputAudioMixerGroup = mixerGroup;
            }
            else
            {
                Debug.LogError("_Audio/MasterMixer resource not found");
            }
            SetupData();
        }

        void SetupData()
        {
            JSONNode data = null;
            if (!getLocalData)
            {
                // The empty loop blocks the calling thread until the download is done. If the text
                // fails to parse, the local resource is used instead.
                WWW request = new WWW(linkToOnlineJSON);
                while (!request.isDone) { }

                string json = request.text;
                data = JSON.Parse(json);
                if (data == null)
                {
                    Debug.Log("I couldn't find the _Audio folder above the application root");
                    getLocalData = true;
                }
            }

            if (getLocalData)
            {
                data = JSONNode.LoadFromResources("_Audio/" + "music_loop_data");
            }
            jsonTrackList = data["tracks"];

            // order matters. return list based on the tracks
            trackNames = new List<string>();
            // trackNames keeps the key order of the "tracks" object.
            foreach(string trackName in jsonTrackList.Keys)
            {
                trackNames.Add(trackName);
            }
        }

        internal void Stop()
        {
            if (audioSource1_1 != null)
            {
                audioSource1_1.Stop();
                audioSource1_2.Stop();
                if(loopCoroutine!=null)
                    StopCoroutine(loopCoroutine);
            }

        }
        internal void Play()
        {
            if (audioClip != null)
                StartTrack(audioClip);
        }

        /// <summary>
        /// Stop comes first because StartTrack returns early when the same clip is still playing.
        /// </summary>
        public void Restart()
        {
            Stop();
            StartTrack(audioSource1_1.clip);
        }
        public void RestartLast10()
        {
            Stop();
            StartTrack(audioSource1_1.clip, true);
        }



        /// <summary>
        /// Reloads the track data, then restarts 10 seconds before the loop's out point (or the
        /// clip's end).
        /// </summary>
        public void ReloadSpreadsheet()
        {
            SetupData();
            RestartLast10();
        }

        public bool getLocalData = true;
        /// <summary>
        /// Loads the clip from Resources under _Audio/_Mus; a missing clip is logged and nothing
        /// changes.
        /// </summary>
        internal void StartTrack(string _trackName, bool jumpToLast10Secs = false)
        {
            var clip = Resources.Load<AudioClip>("_Audio/_Mus/" + _trackName);
            if (clip == null)
            {
                Debug.Log("Track not found ");
                return;
            }

            StartTrack(clip, jumpToLast10Secs);
        }

        public void StartTrack(AudioClip clip, bool jumpToLast10Secs = false)
        {
            // Asking for the clip that is already playing does nothing.
            if (clip == null || audioClip == clip && (audioSource1_1.isPlaying || audioSource1_2.isPlaying))
                return;

            audioClip = clip;

            trackName = clip.name;
            var track = jsonTrackList[clip.name];
            isSimpleLoop = true;
            trackVolume = 1f;
            // An "l" array with fewer than 2 entries means a plain whole-clip loop. With no JSON
            // entry at all, volume is 1 and inPoint/outPoint keep their earlier values.
            if (track != null)
            {
                var loop = track["l"].AsArray;
                if (loop.Count < 2)
                {
                    isSimpleLoop = true;
                    outPoint = clip.length;
                    inPoint = 0;
                }
                else
                {
                    isSimpleLoop = false;
                    inPoint = loop[0].AsFloat;
                    outPoint = loop[1].AsFloat;
                }
                trackVolume = track["v"].AsFloat;
            }

            // Stops both sources and any running loop coroutine before they are set up again.
            Stop();
            audioSource1_1.volume = trackVolume * _volume;
            audioSource1_2.volume = trackVolume * _volume;
            audioSource1_1.clip = clip;
            audioSource1_1.loop = isSimpleLoop;

            // A simple loop uses Unity's own looping on one source, and no coroutine is started.
            if (isSimpleLoop)
            {
                if (jumpToLast10Secs)
                {
                    audioSource1_1.time = audioClip.length - 10;
                    audioSource1_1.Play();
                }
                else
                {
                    audioSource1_1.time = 0;
                    audioSource1_1.Play();
                }
                return;
            }

            audioSource1_2.clip = clip;
            loopLength = outPoint - inPoint;
            // bufferTime (1 s) puts the first scheduled start in the future. E.g. inPoint 5,
            // outPoint 65: source 1 plays 0–65 s, then source 2 plays 5–65 s of the clip
            // (loopLength 60).
            var start = AudioSettings.dspTime + bufferTime;

            if (jumpToLast10Secs)
            {
                audioSource1_1.time = outPoint - 10;
                audioSource1_1.PlayScheduled(start);
                audioSource1_1.SetScheduledEndTime(start + 10);

                audioSource1_2.time = inPoint;
                audioSource1_2.PlayScheduled(start + 10);
                audioSource1_2.SetScheduledEndTime(start + 10 + loopLength);

                // Source 1 plays just the 10 seconds before outPoint, then hands over to source 2
                // at inPoint.
                waitForIt = 3f + bufferTime + 10;
            }
            else
            {
                audioSource1_1.time = 0;
                audioSource1_1.PlayScheduled(start);
                audioSource1_1.SetScheduledEndTime(start + outPoint);

                audioSource1_2.time = inPoint;
                audioSource1_2.PlayScheduled(start + outPoint);
                audioSource1_2.SetScheduledEndTime(start + outPoint + loopLength);

                // E.g. outPoint 65 gives 3 + 1 + 65 = 69 seconds, so the first swap happens while
                // source 2 is already looping.
                waitForIt = 3f + bufferTime + outPoint;
            }

            loopCoroutine = StartCoroutine(SetNextLoop(waitForIt));
        }

        public bool isPlaying()
        {
            return (audioSource1_1 && audioSource1_1.isPlaying) || (audioSource1_2 && audioSource1_2.isPlaying);
        }

        float bufferTime = 1f;
        /// <summary>
        /// After the swap, audioSource1_1 is the one playing. The other is scheduled to start at
        /// inPoint exactly when the playing one reaches outPoint. E.g. time 8, outPoint 65: it
        /// starts in 57 s, and 57 is returned.
        /// </summary>
        float SetupNextLoop()
        {
            var temp = audioSource1_2;
            audioSource1_2 = audioSource1_1;
            audioSource1_1 = temp;

            var start = AudioSettings.dspTime;
            float currentElapsedTime = audioSource1_1.time;

            audioSource1_2.time = inPoint;
            audioSource1_2.PlayScheduled(start + outPoint - currentElapsedTime);
            audioSource1_2.SetScheduledEndTime(loopLength + start + outPoint - currentElapsedTime);

            return outPoint - currentElapsedTime;
        }

        bool wasPaused = true;
        float _volume = 1;

        /// <summary>
        /// wasPaused latches true until pauseCheck clears it after the app resumes.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            appPaused = paused;
            wasPaused = wasPaused || appPaused;
        }

        /// <summary>
        /// On the first frame after a resume, a frame gap over 0.5 s is skipped so time spent
        /// paused isn't counted off the wait. wasPaused starts true, so the very first frame is
        /// checked too.
        /// </summary>
        bool pauseCheck()
        {
            if (wasPaused && !appPaused)
            {
                wasPaused = false;
                return Time.unscaledDeltaTime > .5f;
            }
            return false;
        }

        /// <summary>
        /// Counts down in unscaled time, so the game's timeScale does not shift the loop timing. It
        /// only ends through Stop.
        /// </summary>
        IEnumerator SetNextLoop(float myWaitForIt)
        {
            while (myWaitForIt > 0)
            {
                yield return null;
                if (pauseCheck())
                    continue;

                myWaitForIt -= Time.unscaledDeltaTime;
            }

            while (true)
            {
                // Extra margin after the returned time: with in 5, out 65 and a source at 8 s,
                // this waits 57 + 2 + 1 = 60 s, one loop length, before the next swap.
                float nextStartTime = SetupNextLoop() + 2 + bufferTime;
                while (nextStartTime > 0)
                {
                    yield return null;
                    if (pauseCheck())
                        continue;

                    nextStartTime -= Time.unscaledDeltaTime;
                }
            }
        }
    }
}
