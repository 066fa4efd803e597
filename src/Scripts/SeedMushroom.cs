/*
 * Collects flying spores into typed holes and turns its head into a ball person once every hole is
 * filled. Each frame it checks the shared spore registry and snaps nearby free spores into the
 * first matching free hole, fixing them in place. When the filled count reaches the hole count, it
 * spawns the ball, hides the head, destroys the gathered spores and disables the holes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SeedMushroom : MonoBehaviour
{
    /// <summary>
    /// Registry of live seed mushrooms, created by the first Awake; spores scan it to find their
    /// nearest target.
    /// </summary>
    public static List<SeedMushroom> AllMushrooms;

    public SporeHole[] SporeHoles;

    BallPerson ballMushroom;
    public BallPerson ballMushroomPrefab;

    List<Spore2> spores;

    public float SporeSnapDistance = 6;
    public SpriteRenderer headSprite;
    public SpriteRenderer stalkSprite;

    void Awake()
    {
        if (AllMushrooms == null)
        {
            AllMushrooms = new List<SeedMushroom>();
        }
        AllMushrooms.Add(this);

        spores = new List<Spore2>();
    }

    void OnDestroy()
    {
        AllMushrooms.Remove(this);
    }

    // Update is called once per frame
    void Update()
    {
        // Comparing squared distances avoids a square root: the default 6 gives a threshold of 36.
        float distanceSquared = SporeSnapDistance * SporeSnapDistance;

        if (Spore2.AllSpores != null)
        {
            for (int i = 0; i < Spore2.AllSpores.Count; i++)
            {
                Spore2 spore = Spore2.AllSpores[i];
                if (spore.IsFixed) continue;

                if ((spore.transform.position - transform.position).sqrMagnitude < distanceSquared)
                {
                    TryToFillHole(spore);
                }
            }
        }

        int filledHoles = 0;
        for (int i = 0; i < SporeHoles.Length; i++)
        {
            SporeHole hole = SporeHoles[i];

            if (hole.Filled)
            {
                filledHoles++;
            }
        }

        // Requiring the head to be active makes this run only once, because the head is hidden
        // below. With no holes at all, 0 equals 0, so it runs on the first frame.
        if(filledHoles == SporeHoles.Length && headSprite.gameObject.activeSelf)
        {
            ballMushroom = Instantiate(ballMushroomPrefab);
            ballMushroom.transform.position = headSprite.transform.position;
            ballMushroom.rb.position = headSprite.transform.position;

            headSprite.gameObject.SetActive(false);
            for (int i = 0; i < spores.Count; i++)
            {
                Spore2 spore = spores[i];
                Destroy(spore.gameObject);
            }

            for (int i = 0; i < SporeHoles.Length; i++)
            {
                SporeHole hole = SporeHoles[i];
                hole.gameObject.SetActive(false);

            }


            spores.Clear();
        }
    }

    private void TryToFillHole(Spore2 spore)
    {
        for (int i = 0; i < SporeHoles.Length; i++)
        {
            SporeHole hole = SporeHoles[i];

            // Takes the first free hole of the spore's type; if no such hole is free, the spore
            // keeps flying.
            if (!hole.Filled && hole.Type == spore.Type)
            {
                hole.Filled = true;
                spore.transform.position = hole.transform.position;
                spore.Fix();
                spores.Add(spore);
                break;
            }
        }
    }
}
