/*
 * Applies the same sine bob to this UI element's RectTransform anchoredPosition instead of its
 * world position. The swing therefore happens in anchored coordinates around the offset captured
 * in Start.
 */
using System;
using UnityEngine;

public class BobThisImage : MonoBehaviour {
	public enum Direction { kLeft, kRight, kUp, kDown };

	public float bobDistance = 5f;
	public float bobSpeed = 5f;
	public Direction direction;

	private float counter = 0;
	private Vector3 origPos;

    RectTransform myRect;
	// Use this for initialization
	void Start ()
	{
        myRect = GetComponent<RectTransform>();
		// anchoredPosition is a Vector2, so origPos gets z = 0, and the z of each computed
		// position is dropped again when it is assigned back.
		origPos = myRect.anchoredPosition;
	}

	// Update is called once per frame
	void Update ()
	{
		counter += bobSpeed * Time.deltaTime;

		if(direction == Direction.kLeft)
		{
            // Amplitude is bobDistance either side of the start. kLeft and kUp subtract the sine
            // offset, so they move opposite to kRight and kDown.
            myRect.anchoredPosition = origPos - ((new Vector3((float) Math.Sin (counter), 0, 0)) * bobDistance);
		}
		if(direction == Direction.kRight)
		{
            myRect.anchoredPosition = origPos + ((new Vector3((float) Math.Sin (counter), 0, 0)) * bobDistance);
        }
		if(direction == Direction.kUp)
		{
            myRect.anchoredPosition = origPos - ((new Vector3(0, (float) Math.Sin (counter), 0)) * bobDistance);
        }
		if(direction == Direction.kDown)
		{
            myRect.anchoredPosition = origPos + ((new Vector3(0, (float) Math.Sin (counter), 0)) * bobDistance);
        }
	}
}
