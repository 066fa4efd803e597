/*
 * Fades the attached camera's background colour to a target colour over a given number of seconds.
 * iTween interpolates from the current colour and passes each step to OnColorUpdated, which writes
 * it back to the camera.
 */
using System.Collections;
using UnityEngine;

public class CameraBGColorController : MonoBehaviour {

    Camera cam;

	void Awake () {

        cam = GetComponent<Camera>();

	}

	void Start () {

	}
	
	// Update is called once per frame
	void Update () {


    }


    public void TweenToColor( Color color , float seconds)
    {
        Hashtable ht = new Hashtable();
        ht.Add("from", cam.backgroundColor);
        ht.Add("to", color);
        ht.Add("time", seconds);
        ht.Add("onupdate", "OnColorUpdated");
    
        
        // Stopping this object's running tweens first keeps an earlier fade from overwriting the
        // new one.
        iTween.Stop(this.gameObject);
        iTween.ValueTo(this.gameObject, ht);
    }

    public void OnColorUpdated( Color color)
    {
        cam.backgroundColor = color;
    }

}
