/*
 * Starts and stops an ambience sound as the world white ball moves near or away from this object
 * on the XZ plane. Distance checks run only every few frames at random intervals, and the stop
 * radius is a little larger than the start radius. The first start loads the named sound through
 * SFXController; later starts play the source directly.
 */
using Rugs;
using UnityEngine;

public class MapAtmosTrigger : MonoBehaviour
{
    public string triggerName;

    private AudioSource audioSource;

    private bool playing;

    private bool loaded;

    private float distance;

    private float distanceLg;

    private float distanceSm;

    private Vector3 position;

    private int checkDistanceIn = 10;

    private void Start()
    {
        loaded = false;
        audioSource = GetComponent<AudioSource>();
        distance = audioSource.maxDistance;
        distanceLg = distance * 1.025f;
        // Stop radius is 2.5% past maxDistance and start radius 1% past it; with maxDistance 40
        // these are 41 and 40.4.
        distanceSm = distance * 1.01f;
        // An extra 0–9 frames staggers the first checks across triggers.
        checkDistanceIn = 10 + Random.Range(0, 10);
        position = base.transform.position;
    }

    private void Update()
    {
        if (Time.timeSinceLevelLoad < 1f)
        {
            return;
        }
        checkDistanceIn--;
        if (checkDistanceIn < 0)
        {
            checkDistanceIn = Random.Range(12, 40);
            if (playing)
            {
                if (!RugsUtilities.IsWithinRadiusXZ(WorldWhiteBallController3D.instance.transform.position, position, distanceLg))
                {
                    playing = false;
                    audioSource.Stop();
                }
            }
            else if (RugsUtilities.IsWithinRadiusXZ(WorldWhiteBallController3D.instance.transform.position, position, distanceSm))
            {
                if (MapTowerPin.instance.playingIntro)
                {
                    // While the tower intro plays, checks again after two frames instead of the
                    // usual 12–39.
                    checkDistanceIn = 2;
                    return;
                }
                playing = true;
                if (loaded)
                {
                    // Replays set the mixer group from SFXController and play the already loaded
                    // source.
                    audioSource.outputAudioMixerGroup = SFXController.Instance.mixerGroup;
                    audioSource.Play();
                }
                else
                {
                    loaded = true;
                    SFXController.Play(triggerName, audioSource, -1f, -1f);
                }
            }
        }
    }
}
