/*
 * Holds a drop particle system reference and an empty trigger-enter handler.
 */
using UnityEngine;

public class SauceDispenser : MonoBehaviour
{
    public ParticleSystem juicyDrops;


    void OnTriggerEnter()
    {
    }

}
