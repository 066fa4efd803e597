/*
 * When any collider belonging to a ball person enters the trigger, hands this exit's name to the
 * mini map scene controller, sets its maxDistance to zero and points its trackObject at the
 * controller's own object.
 */
using UnityEngine;

public class MiniMapSceneExitTrigger : MonoBehaviour
{
    public string exitName;
    public MiniMapSceneController miniMapSceneController;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (bp != null)
        {
            miniMapSceneController.mapTriggerName = exitName;
            miniMapSceneController.maxDistance = 0;
            miniMapSceneController.trackObject = miniMapSceneController.gameObject;
        }
    }
}
