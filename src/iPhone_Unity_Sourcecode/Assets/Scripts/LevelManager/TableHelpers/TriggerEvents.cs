/*
 * Forwards this object's trigger enter, exit and stay callbacks to assignable delegates, passing
 * its own collider first and the other collider second; a callback with no delegate assigned does
 * nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class TriggerEvents : MonoBehaviour {
    public Action<Collider, Collider> OnTriggerEnterEvent;
    public Action<Collider, Collider> OnTriggerExitEvent;
    public Action<Collider, Collider> OnTriggerStayEvent;

    /// <summary>
    /// Cached once in Awake so every event reports the same collider.
    /// </summary>
    private Collider collider;

    void Awake() {
        collider = GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider other) {
        if (OnTriggerEnterEvent != null) {
            OnTriggerEnterEvent(collider, other);
        }
    }

    void OnTriggerExit(Collider other) {
        if (OnTriggerExitEvent != null) {
            OnTriggerExitEvent(collider, other);
        }
    }

    void OnTriggerStay(Collider other) {
        if (OnTriggerStayEvent != null) {
            OnTriggerStayEvent(collider, other);
        }
    }
}
