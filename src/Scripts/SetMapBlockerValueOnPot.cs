/*
 * Marks a map blocker as Found in the save data when the ball person on this object is potted,
 * using the level's ball event.
 */
using UnityEngine;

public class SetMapBlockerValueOnPot : MonoBehaviour
{
    BallPerson bp;

    public PoolPanicSaveData.MapBlockerNames mapBlockerReference;

    // Start is called before the first frame update
    void Start()
    {
        bp = GetComponent<BallPerson>();

        LevelController.instance.OnBallEvent += OnBallEvent;
    }

    private void OnBallEvent(BallEventType arg1, BallPerson ball)
    {
        if (ball == bp)
        {
            if (arg1 == BallEventType.Pot)
            {
                // Only the first pot records it: once the blocker is Found, later pots leave both
                // mapBlockerFoundFromPotLastLevel and the save data unchanged.
                if(GameController.Instance.saveData.IsMapBlockerAtState(mapBlockerReference, PoolPanicSaveData.MapBlockerStates.Found) == false)
                {
                    GameController.Instance.mapBlockerFoundFromPotLastLevel = mapBlockerReference;
                    GameController.Instance.saveData.RegisterMapBlockerState(mapBlockerReference, PoolPanicSaveData.MapBlockerStates.Found);
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing means the level controller keeps no handler pointing at a destroyed
        // object.
        if(LevelController.instance != null)
        {
            LevelController.instance.OnBallEvent -= OnBallEvent;
        }
    }
}
