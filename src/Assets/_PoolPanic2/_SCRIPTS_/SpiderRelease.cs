/*
 * Releases a batch of spider ball persons from a hole once something enters its trigger. The first
 * entry plays a start sound, adds this object as a camera focus item, hides the sprite and plays
 * particles. Update then spawns one spider each time the spawn timer runs out, counting down
 * spiderCount. Each spider jumps from spawnPoint to spawnTarget and ignores pockets until the jump
 * finishes. When the count reaches zero, the end sound plays, the focus item is removed and Update
 * stops working.
 */
using UnityEngine;

using Rugs;

public class SpiderRelease : MonoBehaviour
{
    GameObject spiderResource;
    public Transform spawnPoint, spawnTarget;
    public SpriteRenderer sr;
    bool isTriggered,done;

    GameObject lastReleased;
    BallPerson lastReleasedBall;

    public int  spiderCount;

    public float defaultTimeBetweenSpawns = 0.5f;


    AudioSource audioSource;

    ParticleSystem ps;


    /// <summary>
    /// Start resets both timers. The spawn timer only counts down after the 1-second start delay
    /// has gone below zero, so the first spawn comes about 1.5 seconds after triggering.
    /// </summary>
    float timeBeforeSpawnStarts = 1.0f, timeBeforeNextSpawn = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>(); 

        done = false; 
        timeBeforeNextSpawn = 0.5f;
        timeBeforeSpawnStarts = 1.0f;

        spiderResource = (GameObject) Resources.Load ("_Prefabs/BallPersonSpider", typeof(GameObject));

        ps = GetComponentInChildren<ParticleSystem>();
    }   

    void Update()
    {
        if(done)
            return; 

        if(isTriggered)
        {
            if(timeBeforeSpawnStarts < 0)
            {
                if(spiderCount > 0)
                {
                    if(timeBeforeNextSpawn < 0)
                    {
                        SpawnNewBall(); 
                    }
                    else
                    {
                        timeBeforeNextSpawn -= Time.deltaTime;
                    } 
                } 
            }
            else
            {
                timeBeforeSpawnStarts -= Time.deltaTime;  
            } 
        } 
    }

    void SpawnNewBall()
    {  const  float  OK_SPAWN_DIST = 8.0f * 8.0f;

        for (int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson person = BallManager.GetBall(i);

            if(Vector3.SqrMagnitude(person.GetPosition() - spawnPoint.position) < OK_SPAWN_DIST)
                return;

        }

        spiderCount--;

        lastReleased = Instantiate(spiderResource, spawnPoint.position, Quaternion.identity);  

        lastReleasedBall = lastReleased.GetComponent<BallPerson>();
        lastReleasedBall.ignorePockets = true;

        lastReleasedBall.ballActions
            .Freeze(lastReleasedBall)
            .Wait(0.01f)
            .UnFreeze(lastReleasedBall)
            .JumpTo(lastReleasedBall, spawnTarget.position, Random.Range(1.5f,1.6f), true, false)
            .CallFunction(lastReleasedBall,EnableHolePhysicsAgain);  

        timeBeforeNextSpawn = defaultTimeBetweenSpawns; 

        if(spiderCount<=0)
        {
            SFXController.Play("SPIDER_HOLE_RELEASE_END", audioSource);
            done = true; 
            CameraManager.instance.RemoveFocusItem(gameObject);
        }
    }

    void EnableHolePhysicsAgain(BallPerson bp)
    {
        bp.ignorePockets = false; 
    }

    void OnTriggerEnter(Collider col)
    {
        if(!isTriggered)
        {
            SFXController.Play("SPIDER_HOLE_RELEASE_START", audioSource); 
            CameraManager.instance.AddFocusItem(gameObject,0); 
            isTriggered = true;
            sr.enabled = false;
            if(ps!=null)
                ps.Play();
        }
    }
}
