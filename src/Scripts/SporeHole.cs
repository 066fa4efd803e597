/*
 * A typed slot; SeedMushroom sets Filled when a matching spore snaps in.
 */
using UnityEngine;

public class SporeHole : MonoBehaviour
{
    public SporeType Type;
    public bool Filled;
}
