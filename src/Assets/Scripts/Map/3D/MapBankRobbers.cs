/*
 * Shows the map's bank robbers according to save data. If the blocker is saved as complete, the
 * end animation plays. If the level marker is complete, the robbers listen for the world white
 * ball. Otherwise they are hidden. Each accepted touch raises the animator's ScareCount, and
 * further touches are ignored until NotifyReadyForTrigger is called. Completed stores the result
 * in save data.
 */
using UnityEngine;

public class MapBankRobbers : MonoBehaviour
{
    private Animator anim;

    public LevelMarker levelMarker;

    private int count;

    private bool readyForTrigger = true;

    private void Start()
    {
        anim = GetComponent<Animator>();
        if (GameController.Instance.saveData.IsMapBlockerAtState(PoolPanicSaveData.MapBlockerNames.BANK_ROBBERS, PoolPanicSaveData.MapBlockerStates.Complete))
        {
            anim.Play("BankBallsEnd");
        }
        else if (levelMarker.isComplete())
        {
            ColliderWithDelegates[] colliders = GetComponentsInChildren<ColliderWithDelegates>();
            for (int i = 0; i < colliders.Length; i++)
            {
                // Routes trigger events from each child collider to this component's handler.
                colliders[i].OnTriggerEnterDelegate += OnTriggerEnter;
            }
        }
        else
        {
            base.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
    }

    public void NotifyReadyForTrigger()
    {
        readyForTrigger = true;
    }

    public void Completed()
    {
        GameController.Instance.saveData.RegisterMapBlockerState(PoolPanicSaveData.MapBlockerNames.BANK_ROBBERS, PoolPanicSaveData.MapBlockerStates.Complete);
    }

    private void GoGoGo()
    {
        readyForTrigger = false;
        count++;
        // count keeps rising past 4, but the animator only ever receives 1 to 4.
        if (count < 5)
        {
            anim.SetInteger("ScareCount", count);
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        // Only the world white ball's own collider counts.
        if (readyForTrigger && col == WorldWhiteBallController3D.instance.collider)
        {
            GoGoGo();
        }
    }
}
