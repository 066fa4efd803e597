/*
 * Swaps a blocker for its destroyed version once the white ball's sphere collider enters its
 * trigger, and records the SANDCASTLE blocker as complete in the save data. On later loads Start
 * reads that saved state and makes the swap at once, so the fall is shown only the first time.
 */
using UnityEngine;

public class MapBeachBallBlocker : MonoBehaviour
{
    public GameObject destroyedStateGameObject;
    bool triggered;
    AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        if (GameController.Instance.saveData.IsMapBlockerAtState(PoolPanicSaveData.MapBlockerNames.SANDCASTLE, PoolPanicSaveData.MapBlockerStates.Complete))
        {
            destroyedStateGameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }
	
    // Update is called once per frame
    void Update()
    {
    }

    public void SwapForDestroyedState()
    {
        destroyedStateGameObject.SetActive(true);
        gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == WorldWhiteBallController3D.instance.sphereCollider && !triggered)
        {
            Animator anim = GetComponent<Animator>();
            anim.Play("Fall");
            // Set before saving so that repeated trigger entries during the Fall animation do
            // nothing. The swap to the destroyed object happens here only when
            // SwapForDestroyedState is called.
            triggered = true;
            GameController.Instance.saveData.RegisterMapBlockerState(
                PoolPanicSaveData.MapBlockerNames.SANDCASTLE,
                PoolPanicSaveData.MapBlockerStates.Complete);

            Rugs.SFXController.Play("MAP_BOULDER_FALL_BEACH", WorldWhiteBallController3D.instance.audioSource, -1, -1, false);
        }
    }
}
