/*
 * Steps a UI Image through the sprites array on scaled game time, running the loop from OnEnable
 * until OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FrameCyclerImage : MonoBehaviour 
{
	public Sprite[] sprites;

	public float frameTime = 0.76f;
	int frame = 0;
	

	float currentTime = 0;

	Coroutine myCoroutine = null;
	void Start () 
	{
		waitForSeconds = new WaitForSeconds(frameTime);
		sr = GetComponent<Image>();
	}

	WaitForSeconds waitForSeconds;
	Image sr;
	IEnumerator NextFrame()
	{
		while(true)
		{

			// currentTime is kept across a disable, so a re-enabled cycle finishes the interrupted
			// wait first.
			while(currentTime < frameTime)
			{
				yield return null;

				currentTime += Time.deltaTime;

			}


			// Any time past frameTime is dropped, not carried into the next interval.
			currentTime = 0;
			frame ++;
			if(frame >= sprites.Length)
				frame = 0;
			
			sr.sprite = sprites[frame];
		}
	}

	void OnEnable()
	{
		myCoroutine = StartCoroutine(NextFrame());
		
	}


	void OnDisable()
	{
		if(myCoroutine != null)
		{
			StopCoroutine(myCoroutine);
			myCoroutine = null;
		}
	}
	
	

}
