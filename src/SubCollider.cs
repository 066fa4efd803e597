/*
 * Relays Unity's collision and trigger messages on this object to delegates that other code
 * assigns, so a component elsewhere can react to this object's physics events. Each handler does
 * nothing when its delegate is unset. OnDestroy clears all six delegates, so the destroyed object
 * keeps no references to its subscribers.
 */
using System;
using UnityEngine;

public class SubCollider : MonoBehaviour
{

    /// <summary>
    /// These are public fields, so assigning with = replaces any earlier subscriber, while += keeps
    /// them.
    /// </summary>
    public Action<Collision> OnCollisionEnterDelegate;

    public Action<Collision> OnCollisionStayDelegate;

    public Action<Collision> OnCollisionExitDelegate;

    public Action<Collider> OnTriggerEnterDelegate;

    public Action<Collider> OnTriggerStayDelegate;

    public Action<Collider> OnTriggerExitDelegate;

    public Collider Collider;

    private void Awake()
    {
        // Takes the first collider on this object or its children, or null if there is none.
        Collider = GetComponentInChildren<Collider>();
    }

    private void OnDestroy()
    {
        if (OnCollisionEnterDelegate != null)
        {
            OnCollisionEnterDelegate = null;
        }
        if (OnCollisionExitDelegate != null)
        {
            OnCollisionExitDelegate = null;
        }
        if (OnCollisionStayDelegate != null)
        {
            OnCollisionStayDelegate = null;
        }
        if (OnTriggerEnterDelegate != null)
        {
            OnTriggerEnterDelegate = null;
        }
        if (OnTriggerExitDelegate != null)
        {
            OnTriggerExitDelegate = null;
        }
        if (OnTriggerStayDelegate != null)
        {
            OnTriggerStayDelegate = null;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (OnCollisionEnterDelegate != null)
        {
            OnCollisionEnterDelegate(collision);
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (OnCollisionStayDelegate != null)
        {
            OnCollisionStayDelegate(collision);
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (OnCollisionExitDelegate != null)
        {
            OnCollisionExitDelegate(collision);
        }
    }
     
    private void OnTriggerEnter(Collider collider)
    {
        if (OnTriggerEnterDelegate != null)
        {
            OnTriggerEnterDelegate(collider);
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (OnTriggerStayDelegate != null)
        {
            OnTriggerStayDelegate(collider);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (OnTriggerExitDelegate != null)
        {
            OnTriggerExitDelegate(collider);
        }
    }
}
