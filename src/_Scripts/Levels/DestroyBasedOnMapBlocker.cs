/*
 * In Start, deactivates its object based on whether a named map blocker's saved state lies in an
 * inclusive range, optionally combined with whether this object's name was among the map followers
 * recorded on scene entry.
 */
using UnityEngine;
using static PoolPanicSaveData;

public class DestroyBasedOnMapBlocker : MonoBehaviour
{
    public MapBlockerNames mapBlockerName = MapBlockerNames.BLANK;

    public bool checkIfNameWasFollowingOnMap = false;

    public PoolPanicSaveData.MapBlockerStates minMapBlockerState = MapBlockerStates.Found;
    public PoolPanicSaveData.MapBlockerStates maxMapBlockerState = MapBlockerStates.Found;
    public enum BlockDestroyModes {
        DestroyInsideRange,
        DestroyOutsideRange

    }
    public BlockDestroyModes mode = BlockDestroyModes.DestroyOutsideRange;

    void Start() {

        MapBlockerStates ms = GameController.Instance.saveData.GetMapBlockerState(mapBlockerName);

        // Range test compares enum values in declaration order, both ends inclusive.
        bool isInState = ms >= minMapBlockerState && ms <= maxMapBlockerState;

        bool nameCheck = !checkIfNameWasFollowingOnMap || GameController.Instance.mapFollowersFollowingOnSceneEntry.ContainsKey(gameObject.name);

        // Inside mode deactivates when both checks pass; outside mode deactivates when either
        // fails, so the two modes are exact opposites.
        if (mode == BlockDestroyModes.DestroyInsideRange && isInState && nameCheck
            ||
            mode == BlockDestroyModes.DestroyOutsideRange && (!isInState || !nameCheck)){
            gameObject.SetActive(false);
        }

    }

    // Update is called once per frame
    void Update () {
		
	}
}
