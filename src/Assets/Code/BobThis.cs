/*
 * Swings this object along one world axis in a sine wave around its Start position. It moves
 * bobDistance units either side, with the phase advancing bobSpeed radians per second.
 */
using System;
using UnityEngine;

public class BobThis : MonoBehaviour {
	public enum Direction { kLeft, kRight, kUp, kDown };

	public float bobDistance = 5f;
	public float bobSpeed = 5f;
	public Direction direction;

	private float counter = 0;
	private Vector3 origPos;

	// Use this for initialization
	void Start ()
	{
		origPos = transform.position;
	}

	// Update is called once per frame
	void Update ()
	{
		// With the default bobSpeed of 5, one full swing takes 2π / 5, about 1.26 seconds. kLeft
		// and kUp subtract the offset, so they move opposite to kRight and kDown.
		counter += bobSpeed * Time.deltaTime;

		if(direction == Direction.kLeft)
		{
			transform.position = origPos - ((new Vector3((float) Math.Sin (counter), 0, 0)) * bobDistance);
		}
		if(direction == Direction.kRight)
		{
			transform.position = origPos + ((new Vector3((float) Math.Sin (counter), 0, 0)) * bobDistance);
		}
		if(direction == Direction.kUp)
		{
			transform.position = origPos - ((new Vector3(0, (float) Math.Sin (counter), 0)) * bobDistance);
		}
		if(direction == Direction.kDown)
		{
			transform.position = origPos + ((new Vector3(0, (float) Math.Sin (counter), 0)) * bobDistance);
		}
	}
}
