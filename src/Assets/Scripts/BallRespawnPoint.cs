/*
 * Base respawn point that always allows the respawn; subclasses can override the check.
 */
using UnityEngine;

public class BallRespawnPoint : MonoBehaviour
{
    public bool clearAfterUse = true;

    public virtual bool TriggerRespawn(BallPerson ballPerson)
    {
        return true;
    }
}
