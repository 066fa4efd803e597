/*
 * Spawns a puffer mushroom on a countdown, first after SpawnDelay and then every SpawnInterval
 * seconds. Each puffer gets a random point on the table at HeightOffset height and is destroyed
 * PufferLifetime seconds later by a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PufferMushroomSpawner : MonoBehaviour
{
    PufferMushroom puffer;

    public PufferMushroom PufferPrefab;
    public Spore2 TriangleSporePrefab;
    public Spore2 SquareSporePrefab;

    public float SpawnDelay = 3;
    public float SpawnInterval = 20;
    public float PufferLifetime = 10;

    public float HeightOffset = 5.6f;

    float t;

    // Start is called before the first frame update
    void Start()
    {
        t = SpawnDelay;       
    }

    // Update is called once per frame
    void Update()
    {
        if (t <= 0)
        {
            puffer = Instantiate(PufferPrefab);

            // Random.value lies in [0, 1], so the square and triangle types each have an even
            // chance. The spore prefab is paired to match the type.
            if (Random.value < 0.5f)
            {
                puffer.Type = SporeType.Square;
                puffer.SporePrefab = SquareSporePrefab;
            }
            else
            {
                puffer.Type = SporeType.Triangle;
                puffer.SporePrefab = TriangleSporePrefab;
            }

            Vector3 position = TableManager.instance.GetRandomPointOnTable();
            position.y = HeightOffset;
            puffer.transform.position = position;

            // The decrement below still runs in the spawn frame, so the next countdown starts at
            // SpawnInterval minus one frame.
            t = SpawnInterval;

            // Each puffer gets its own coroutine, so overlapping puffers expire independently even
            // though the field keeps only the latest.
            StartCoroutine(KillPuffer(puffer));
        }

        t -= Time.deltaTime;
    }

    IEnumerator KillPuffer(PufferMushroom puffer)
    {
        yield return new WaitForSeconds(PufferLifetime);

        Destroy(puffer.gameObject);
    }

}
