/*
 * Holds only a radius, 30 units by default, for other code to read.
 */
using UnityEngine;

public class CarDropOffArea : MonoBehaviour
{
    public float Radius = 30f;
}
