/*
 * Schedules music on the audio clock to start on the next half-second beat counted from Awake, and
 * raises MusicStarted from the first Update at or after that time.
 */
using System;
using UnityEngine;

// music that starts on the next beat
public class TempoSyncedMusic : MonoBehaviour
{
    public AudioSource Music;

    public event Action MusicStarted;

    private double tempoStartTime;
    private double queuedStartTime = -1;

    private void Awake()
    {
        if (Music == null)
        {
            Music = GetComponent<AudioSource>();
        }

        tempoStartTime = AudioSettings.dspTime;
    }

    public void PlayNext()
    {
        double beatLength = 0.5; // 120 beats a minute
        double now = AudioSettings.dspTime;
        // E.g. 1.3 s after Awake, 1.3/0.5 = 2.6 rounds up to beat 3, so the music starts at 1.5 s;
        // exactly on a beat, it starts at once.
        double nextBeat = Math.Ceiling((now - tempoStartTime) / beatLength);

        queuedStartTime = tempoStartTime + nextBeat * beatLength;

        Music.Stop();
        Music.PlayScheduled(queuedStartTime);
    }

    private void Update()
    {
        if (queuedStartTime >= 0 && AudioSettings.dspTime >= queuedStartTime)
        {
            queuedStartTime = -1;

            if (MusicStarted != null)
            {
                MusicStarted();
            }
        }
    }
}
