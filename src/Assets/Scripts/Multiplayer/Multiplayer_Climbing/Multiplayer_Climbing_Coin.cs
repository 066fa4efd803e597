/*
 * Keeps a shared pool of climbing coins. Each coin registers in a static list, and the first to
 * wake starts a coroutine that, after a fixed update, shows one random coin and asks it to reveal
 * two more. A touched coin reports the pickup to the controller, hides itself and reveals another
 * hidden coin away from any ball person.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Multiplayer_Climbing_Coin : MonoBehaviour
{
    public ParticleSystem ps;
    public SpriteRenderer sr;
    public SphereCollider col;
    public Multiplayer_ClimbingController climbingController;

    /// <summary>
    /// Shared by every coin; OnDestroy removes entries, so a fresh scene starts from an empty list.
    /// </summary>
    static List<Multiplayer_Climbing_Coin> coins;

    internal bool available;

    private void Awake()
    {
        if (coins == null)
        {
            coins = new List<Multiplayer_Climbing_Coin>();
        }
        // There is always at least one coin on screen
        available = coins.Count == 0;
        coins.Add(this);
    }

    // Use this for initialization
    void Start()
    {
        // Only the first coin starts the coroutine, and Start hides every coin before it resumes.
        if (available)
        {
            StartCoroutine(ChooseRandom());
        }
        Hide();
    }
    IEnumerator ChooseRandom()
    {
        yield return new WaitForFixedUpdate();
        var coin = coins[Random.Range(0, coins.Count)];

        coin.Show();

        coin.GetNextAvailable();
        coin.GetNextAvailable();
    }

    void Show()
    {
        sr.enabled = true;
        iTween.ScaleFrom(sr.gameObject, Vector3.zero, .5f);
        available = true;
        col.enabled = true;
    }

    void Hide()
    {
        col.enabled = false;
        sr.enabled = false;
        available = false;
    }

    void Use()
    {
        ps.Play();
        col.enabled = false;
        sr.enabled = false;
        available = false;
        GetNextAvailable();

		Rugs.SFXController.Play("BALL_POTTED_GOOD_GENERIC", LevelController.instance.audioSourceNoneLooping);
    }

    void GetNextAvailable()
    {
        int start = coins.IndexOf(this);

        int idx = start;

        bool found = false;
        float maxDist = 20f;
        // With no other hidden coin there is nothing to reveal, and the search below could not
        // finish.
        if (!coins.Exists(c => c != this && !c.available))
        {
            return;
        }
        while (!found)
        {
            idx++;
            if (idx >= coins.Count)
            {
                idx = 0;
            }
            // Skips this coin's own index so it never picks itself.
            if (idx == start)
            {
                idx++;
            }
            if (idx >= coins.Count)
            {
                idx = 0;
            }

            if (!coins[idx].available)
            {
                if (BallPerson.GetClosestBall(coins[idx].transform.position, maxDist) == null)
                {
                    found = true;
                    coins[idx].Show();
                }
                // Each rejected hidden coin shrinks the radius by 2% (20, 19.6, 19.208), so a coin
                // near a player is eventually accepted.
                maxDist *= 0.98f;
            }
        }
    }

    void OnDestroy()
    {
        coins.Remove(this);
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(other);

        if (ballPerson != null)
        {
            climbingController.CollectCoint(ballPerson.whiteBallController.PlayerIndex);
            Use();
        }
    }
}
