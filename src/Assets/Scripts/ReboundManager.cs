/*
 * Holds only inspector data: a sprite, two flags and a ball filter.
 */
using UnityEngine;

public class ReboundManager : MonoBehaviour
{
	
	public Sprite sprite;
	[HideInInspector] public bool ignore;
	public bool showReboundAngle;
	public BallFilter Filter = null;

}
