/*
 * Holds inspector references to a digging particle effect and a hole cover sprite.
 */
using UnityEngine;

public class MinerHoleToBe : MonoBehaviour
{
    public ParticleSystem HoleDiggingParticles;
    public SpriteRenderer HoleCover;
}
