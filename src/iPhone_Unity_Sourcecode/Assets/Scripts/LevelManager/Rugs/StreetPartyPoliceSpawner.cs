/*
 * Spawns a ball character at this object's position whenever the number of collapsed dining tables
 * changes to a multiple of SpawnFrequency, and a black ball once every table is collapsed. Awake
 * gathers the tables once, Update recounts them each frame, and each Spawn call also creates a
 * police hat for the new ball.
 */
using UnityEngine;

public class StreetPartyPoliceSpawner : MonoBehaviour {
    DiningTable[] tables;

    public BallPerson PolicePrefab;
    public BallHat PoliceHat;
    public BallPerson BlackBallPrefab;

    public int SpawnFrequency = 2;

    /// <summary>
    /// Collapsed-table count from the previous frame; Update compares against it so spawning
    /// happens only on a change, not every frame.
    /// </summary>
    int collapsed = 0;

	void Awake() {
        tables = GameObject.FindObjectsOfType<DiningTable>();
    }

    void Update() {
        int collapsedBefore = collapsed;

        collapsed = 0;
        for (int i = 0; i < tables.Length; i++) {
            DiningTable diningTable = tables[i];
            if (diningTable.IsCollapsed) {
                collapsed++;
            }
        }

        if (collapsedBefore != collapsed) {
            // With 5 tables and SpawnFrequency 2, police spawn at 2 and 4 collapsed and the black
            // ball at 5; the all-collapsed check comes first so it wins even when the count is
            // also a multiple.
            if (collapsed == tables.Length) {
                SpawnBlackBall();
            } else if (collapsed % SpawnFrequency == 0) {
                SpawnPolice();
            }
        }
    }

    private void SpawnPolice() {
        Spawn(PolicePrefab);
    }

    private void SpawnBlackBall() {
        Spawn(BlackBallPrefab);
    }

    private void Spawn(BallPerson prefab) {
        BallPerson newBall = GameObject.Instantiate<BallPerson>(prefab);
        newBall.transform.position = this.transform.position;
        newBall.rb.position = this.transform.position;
        newBall.respawn = false;

        // Every spawned ball gets a PoliceHat, the black ball included.
        BallHat hat = GameObject.Instantiate<BallHat>(PoliceHat);
        hat.wearer = newBall;
    }
}
