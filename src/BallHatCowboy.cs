/*
 * Turns a worn hat into a gun that holds up to four bullets. Hats register in a static list so
 * GetClosestCowboyHatWithSpace can pick one to receive a bullet, and AddBullet stores the bullet
 * and syncs the bullet sprites and animator count. BallHat's on and off events gate firing: a
 * player wearer fires on a fresh hard press and loses the normal cue shot while loaded, and a
 * non-player wearer fires every three seconds. Fire pops the newest bullet, aims it at the best
 * ball found or straight back from the hat, and recoils the wearer.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class BallHatCowboy : MonoBehaviour {

    /// <summary>
    /// Holds the live hats and is null whenever none exist, so readers must check for null.
    /// </summary>
    public static List<BallHatCowboy> cowboyHats = null;

    public BallHat ballHat;
    public SpriteRenderer[] inPlaceBullets;
    Transform ballCollector;

    List<BallHatCowboyBullet> bullets;
    const int MAX_BULLET_COUNT = 4;
    public Transform StartBulletStore;

    float timeSinceLastFired;
    bool isOn;
    bool releasedSinceLastFire;

    public ParticleSystem lastShotParticle;
    public ParticleSystem shotParticle;

    public bool startFull = false;

    private void Awake()
    {
        if (cowboyHats == null)
            cowboyHats = new List<BallHatCowboy>();

        cowboyHats.Add(this);

        bullets = new List<BallHatCowboyBullet>();
        ballHat = GetComponent<BallHat>();

        releasedSinceLastFire = true;

        isOn = ballHat.wearer != null;
    }

    private void OnDestroy()
    {
        if (cowboyHats != null)
        {
            cowboyHats.Remove(this);
            if (cowboyHats.Count == 0)
                cowboyHats = null;
        }

        bullets.Clear();
    }

    // Use this for initialization
    void Start () {

        if (StartBulletStore != null)
        {
            // Always takes child 0 because unparenting removes it from the store; without
            // startFull, the bullets are only detached.
            while (StartBulletStore.childCount > 0)
            {
                Transform child = StartBulletStore.GetChild(0);
                child.SetParent(null);

                if (startFull)
                    AddBullet(child.GetComponent<BallHatCowboyBullet>());
            }
        }

        ballCollector = transform.Find("CowboyBallCollector");

        for (int i = 0; i < inPlaceBullets.Length; i++)
            inPlaceBullets[i].enabled = (i < bullets.Count);

        ballHat.NotifyHatOn += OnHatOn;
        ballHat.NotifyHatOff += OnHatOff;
    }
	
	void FixedUpdate () {

        if (!isOn)
            return;

        timeSinceLastFired += Time.deltaTime;

        if (ballHat.wearer != null && ballHat.wearer.playerControlled)
        {
            if (bullets.Count > 0)
            {
                ballHat.wearer.whiteBallController.disableFire = true;
                ballHat.wearer.whiteBallController.disableCueVisuals = true;
            }
            else if (releasedSinceLastFire)
            {
                ballHat.wearer.whiteBallController.disableFire = false;
                ballHat.wearer.whiteBallController.disableCueVisuals = false;
            }

            // Needs a fresh press: Fire clears releasedSinceLastFire, and only a released
            // hard-fire input sets it again; shots are at least 0.1 s apart.
            if (ballHat.wearer.whiteBallController.player.Input.GetFireHard() && timeSinceLastFired > 0.1f && bullets.Count > 0 && releasedSinceLastFire)
            {
                Fire();
                CameraManager.instance.ApplyScreenShake(0.7f);
            }
            else if (!ballHat.wearer.whiteBallController.player.Input.GetFireHard())
            {
                releasedSinceLastFire = true;
            }
        }
        else
        {
            // A wearer without player control fires one bullet each time three seconds pass
            // without a shot or a new bullet.
            if (timeSinceLastFired > 3f && bullets.Count > 0)
            {
                Fire();
            }
        }
    }

    void OnHatOn()
    {
        isOn = true;
    }

    void OnHatOff()
    {
        if (ballHat.wearer != null && ballHat.wearer.playerControlled)
        {
            ballHat.wearer.whiteBallController.disableCueVisuals = false;
            ballHat.wearer.whiteBallController.disableFire = false;
        }
        isOn = false;
    }

    void LateUpdate()
    {
        ballCollector.rotation = Quaternion.identity;
    }

    void Fire()
    {
        releasedSinceLastFire = false;

        if (bullets.Count > 0)
        {
            var firedBullet = bullets[bullets.Count - 1];
            bullets.RemoveAt(bullets.Count - 1);
            timeSinceLastFired = 0;


            firedBullet.currentState = BallHatCowboyBullet.BulletStates.Fired;
            if (ballHat.wearer != null && ballHat.wearer.playerControlled)
                firedBullet.firedByWhiteBallIndex = ballHat.wearer.whiteBallController.playerIndex;
            else
                firedBullet.firedByWhiteBallIndex = -1;

            var dir = transform.rotation * Vector3.back * 6000f;
            dir += (Vector3.up * 250);

            var bestBall = BallPerson.GetBestBall(transform.position, dir, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count, ballHat.wearer);

            firedBullet.rb.velocity = Vector3.zero;

            // With a target, the aim is flattened to XZ and rescaled to the same 6000 magnitude as
            // the default back-and-up aim.
            if (bestBall != null)
            {
                dir = bestBall.GetPosition() - transform.position;
                dir.y = 0;

                dir = dir.normalized * 6000f;
            }

            // Spawns the bullet 6 units from the wearer along the aim and pushes the wearer back
            // with a tenth of the shot force.
            firedBullet.transform.position = ballHat.wearer.GetPosition() + dir.normalized * 6;
            ballHat.wearer.rb.AddForce(-dir * 0.1f);
            firedBullet.rb.AddForce(dir);

            for (int i = 0; i < inPlaceBullets.Length; i++)
                inPlaceBullets[i].enabled = (i < bullets.Count);

            ballHat.anim.SetInteger("Bullets", bullets.Count);

            ballHat.anim.SetTrigger("Fire");

            ballHat.wearer.PlaySound("COWBOY_HAT_FIRE");

            if (bullets.Count > 0)
            {
                shotParticle.Play();
            }
            else
            {
                lastShotParticle.Play();
            }
        }
    }

    /// <summary>
    /// Returns the nearest hat in XZ with fewer than four bullets; squared distances start at
    /// 1,000,000, so hats 1000 or more units away are never chosen.
    /// </summary>
    public static BallHatCowboy GetClosestCowboyHatWithSpace(Vector3 pos)
    {
        if (cowboyHats == null || cowboyHats.Count == 0)
            return null;

        BallHatCowboy ch = null;
        float bestD = 1000000;

        for (int i = 0; i < cowboyHats.Count; i++)
        {
            var c = cowboyHats[i];
            if (!c.HasSpace())
                continue;

            float d = PridedexUtils.Vector3XZSqrDistance(pos, c.transform.position);
            if (d < bestD)
            {
                bestD = d;
                ch = c;
            }
        }

        return ch;
    }

    public bool HasSpace()
    {
        return bullets.Count < MAX_BULLET_COUNT;
    }

    public void AddBullet(BallHatCowboyBullet bullet)
    {
        // Resets the timer so a non-player wearer waits three seconds after each new bullet.
        timeSinceLastFired = 0;

        bullets.Add(bullet);

        for (int i = 0; i < inPlaceBullets.Length; i++)
            inPlaceBullets[i].enabled = (i < bullets.Count);

        ballHat.anim.SetInteger("Bullets", bullets.Count);

        bullet.currentState = BallHatCowboyBullet.BulletStates.InHat;
    }
}
