/*
 * Flips the sibling SpriteRenderer through the sprites array, one step every frameTime seconds,
 * running the loop only while the renderer is visible to a camera.
 */
using UnityEngine;
using System.Collections;

public class FrameCycler : MonoBehaviour 
{
	public Sprite[] sprites;
	
	public float frameTime = 0.76f;
	int frame = 0;
	
	
	float currentTime = 0;
	
	Coroutine myCoroutine = null;
	void Start () 
	{
		// The wait is built once here, so changing frameTime later does not change the pace.
		waitForSeconds = new WaitForSeconds(frameTime);
		sr = GetComponent<SpriteRenderer>();
	}
	
	WaitForSeconds waitForSeconds;
	SpriteRenderer sr;
	IEnumerator NextFrame()
	{
		while(true)
		{
			yield return waitForSeconds;
			
			
			frame ++;
			// Wraps around: with three sprites, index 2 steps to 3 and resets to 0.
			if(frame >= sprites.Length)
				frame = 0;
			
			sr.sprite = sprites[frame];
		}
	}
	
	void OnBecameVisible()
	{
		myCoroutine = StartCoroutine(NextFrame());
		
	}
	
	
	void OnBecameInvisible()
	{
		if(myCoroutine != null)
		{
			StopCoroutine(myCoroutine);
			myCoroutine = null;
		}
	}
		

}
