/*
 * Pulls a map follower toward this object and reacts when it arrives. When the follower's collider
 * enters the trigger, the follower is told to walk here. When it then collides, it roars, walking
 * stops, the arrival sound plays and the optional map blocker is saved as complete. If the player
 * collides first while in control, the player is scared instead and loses control. A blocker
 * already saved as complete skips straight to the Complete animation.
 */
using UnityEngine;

public class MapFollowerAttractor : MonoBehaviour
{

    /// <summary>
    /// Suffix for the arrival and scare sound names; empty means no sound plays.
    /// </summary>
    public string audioTriggerName = string.Empty;

    public MapFollower mapFollower;
    public WorldWhiteBallController3D player;
    /// <summary>
    /// BLANK means nothing is read from or written to the save data.
    /// </summary>
    public PoolPanicSaveData.MapBlockerNames mapBlocker;
    bool complete;
    bool attractingFollower;
    Animator anim;
    Animator[] anims;

    AudioSource audioSource;

    // Use this for initialization
    void Awake()
    {
        complete = false;
        attractingFollower = false;
    }

    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        anim = GetComponent<Animator>();
        // Includes this object's own Animator, since GetComponentsInChildren also searches the
        // object itself.
        anims = GetComponentsInChildren<Animator>();

        if (mapBlocker != PoolPanicSaveData.MapBlockerNames.BLANK && GameController.Instance.saveData.IsMapBlockerAtState(mapBlocker, PoolPanicSaveData.MapBlockerStates.Complete))
            CompleteFromStart();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void PlayChildAnims(string animName)
    {
        for (int i = 0; i < anims.Length; ++i)
            anims[i].Play(animName);
    }

    void CompleteFromStart() // for if they have already seen the follower get happy
    {
        anim.Play("Complete");
        complete = true;
    }

    void mapFollowerArrived()
    {
        complete = true;
        mapFollower.TriggerAttractorAnimation("Roar", 40);
        anim.Play("FollowerArrived");
        mapFollower.SetWalkTo(null);

        if (!string.IsNullOrEmpty(audioTriggerName))
            Rugs.SFXController.Play("MAP_FOLLOWER_ARRIVED_AT_" + audioTriggerName, audioSource, -1, -1, false);
        if (mapBlocker != PoolPanicSaveData.MapBlockerNames.BLANK)
            GameController.Instance.saveData.RegisterMapBlockerState(mapBlocker, PoolPanicSaveData.MapBlockerStates.Complete);
    }

    void OnTriggerEnter(Collider other)
    {
        // attractingFollower keeps the walk-to order from being sent again on each entry.
        if (complete || attractingFollower)
            return;
        if (other == mapFollower.collider)
        {
            attractingFollower = true;
            mapFollower.SetWalkTo(transform);
        }


    }

    void OnCollisionEnter(Collision collision)
    {
        // Once complete, neither the follower nor the player gets a reaction.
        if (complete)
            return;
        if (collision.collider == mapFollower.collider)
            mapFollowerArrived();
        else if (collision.collider == player.collider && !player.disableControl)
        {
            if (!string.IsNullOrEmpty(audioTriggerName))
                Rugs.SFXController.Play("MAP_PLAYER_SCARED_BY_" + audioTriggerName, audioSource, -1, -1, false);
            player.disableControl = true;
            player.anim.Play("Scared", 0, 0);
            anim.Play("Scare", 0, 0);
        }
    }
}
