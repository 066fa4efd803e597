/*
 * Relays only the enter and exit collision and trigger messages of its GameObject into public
 * delegate fields, without Stay handlers, so no per-step contact message is delivered to this
 * component. Each relay method skips a null delegate, and OnDestroy unsubscribes every entry from
 * all four delegates.
 */
using UnityEngine;

public class ColliderWithDelegatesNoStay : MonoBehaviour
{
    public delegate void CollisionDelegate(Collision collision);
    public CollisionDelegate OnCollisionEnterDelegate;
    public CollisionDelegate OnCollisionExitDelegate;

    public delegate void TriggerDelefate(Collider collider);
    public TriggerDelefate OnTriggerEnterDelegate;
    public TriggerDelefate OnTriggerExitDelegate;

    /// <summary>
    /// Loops over the copy returned by GetInvocationList, so removing entries inside the loop
    /// leaves the iteration intact and each field ends up null.
    /// </summary>
    private void OnDestroy() {
        if(OnCollisionEnterDelegate != null) {
            foreach(CollisionDelegate d in OnCollisionEnterDelegate.GetInvocationList()) {
                OnCollisionEnterDelegate -= d;
            }
        }
        if(OnCollisionExitDelegate != null) {
            foreach(CollisionDelegate d in OnCollisionExitDelegate.GetInvocationList()) {
                OnCollisionExitDelegate -= d;
            }
        }
        if(OnTriggerEnterDelegate != null) {
            foreach(TriggerDelefate d in OnTriggerEnterDelegate.GetInvocationList()) {
                OnTriggerEnterDelegate -= d;
            }
        }
        if(OnTriggerExitDelegate != null) {
            foreach(TriggerDelefate d in OnTriggerExitDelegate.GetInvocationList()) {
                OnTriggerExitDelegate -= d;
            }
        }
    }

    private void OnCollisionEnter(Collision collision) {
        if(OnCollisionEnterDelegate != null) {
            OnCollisionEnterDelegate(collision);
        }
    }

    private void OnCollisionExit(Collision collision) {
        if(OnCollisionExitDelegate != null) {
            OnCollisionExitDelegate(collision);
        }
    }

    private void OnTriggerEnter(Collider collider) {
        if(OnTriggerEnterDelegate != null) {
            OnTriggerEnterDelegate(collider);
        }
    }
    private void OnTriggerExit(Collider collider) {
        if(OnTriggerExitDelegate != null) {
            OnTriggerExitDelegate(collider);
        }
    }
}
