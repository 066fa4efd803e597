using System;
using UnityEngine;

/// <summary>
/// Music that only starts on the beat (the food stand's countdown).
/// PlayNext stops the music and queues it to start again on the next beat of a steady tempo that runs from
/// when this object woke; MusicStarted is raised in the frame the queued start comes round.
/// </summary>
public class TempoSyncedMusic : MonoBehaviour
{
    public AudioSource Music;
    public float BeatsPerMinute = 120f;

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
        double beatLength = 60.0 / BeatsPerMinute;
        double now = AudioSettings.dspTime;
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
