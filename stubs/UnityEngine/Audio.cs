// Stand-in for Unity's audio: sources, clips, filters and mixers hold their values and play nothing; a playing
// source counts its time through the frame loop and stops at the end of a clip that does not loop.
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioReverbPreset { Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpettedHallway, Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }
    }

    public class AudioSource : Behaviour
    {
        float timeValue;
        bool playing;
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying => playing && isActiveAndEnabled;
        public float time { get => timeValue; set => timeValue = Math.Max(0f, value); }

        public void Play() { playing = clip != null; timeValue = 0f; }
        public void Play(ulong delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void SetScheduledEndTime(double time) { }
        public void Stop() { playing = false; timeValue = 0f; }
        // a one-shot plays beside clip and leaves it as it is; the last one is kept
        internal AudioClip oneShot;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShot = clip; }

        // one frame of playing: a clip that does not loop stops at its end
        internal void Advance(float dt)
        {
            if (!playing || clip == null) return;
            timeValue += dt * Math.Abs(pitch);
            if (timeValue < clip.length) return;
            if (loop) timeValue %= Math.Max(clip.length, 1e-3f);
            else { playing = false; timeValue = 0f; }
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }
    public class AudioDistortionFilter : Behaviour { }
    public class AudioReverbFilter : Behaviour { public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User; }

    public static class AudioSettings
    {
        public static double dspTime => Time.realtimeSinceStartup;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        // Groups are made on first asking: a blank mixer holds whichever groups the game looks for.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = groups.Where(g => g.name.Contains(subPath)).ToArray();
            if (found.Length > 0) return found;
            var group = new AudioMixerGroup { name = subPath, audioMixer = this };
            groups.Add(group);
            return new[] { group };
        }

        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
    }
}
