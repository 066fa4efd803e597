/*
 * On start, if the main camera has a pan controller, the camera frames the player's aim object. It
 * then shows the golf title for 3 seconds when one exists, then the first pocket's marker and the
 * player ball. Afterwards it keeps easing the field of view toward 31.3 for good.
 */
using UnityEngine;
using System.Collections;

public class GolfController : MonoBehaviour {
	
	private CameraPanControllerMultiplePoints camPanMan;
	
	void Start(){
		camPanMan = Camera.main.GetComponent<CameraPanControllerMultiplePoints>();
		if (camPanMan!=null){
			camPanMan.trackThese.Add(WhiteBallController.P1.aimObject.transform);
			
			StartCoroutine(GolfCamera());
		}
	}
	
	IEnumerator GolfCamera(){
		// Waiting one frame lets other objects finish their Start before the lookups below.
		yield return null;
		
		GolfLevelDisplay scoreDisplay = FindObjectOfType<GolfLevelDisplay>();
		if (scoreDisplay!=null){
			camPanMan.trackThese.Clear();
			camPanMan.trackThese.Add(scoreDisplay.transform.Find("TitleText"));
			
			float waitFor = 3;
			while (waitFor>0){
				yield return null;
				waitFor -= Time.deltaTime;
			}
		
			camPanMan.trackThese.Clear();
		}

		var hole = TableManager.instance.GetPocket(0);
		if (hole != null){
			camPanMan.trackThese.Add(hole.holeMarker.transform);
		}

		camPanMan.trackThese.Add(WhiteBallController.P1.ballPerson.rb.transform);
		camPanMan.trackThese.Add(WhiteBallController.P1.ballPerson.rb.transform);
		camPanMan.trackThese.Add(WhiteBallController.P1.ballPerson.rb.transform);
		
		while (true){
			yield return null;
			// Moving at 15 degrees per second, a view starting at 60 reaches 31.3 in about 1.9
			// seconds.
			Camera.main.fov = Mathf.MoveTowards(Camera.main.fov,31.3f,Time.deltaTime*15f);//31.3
		}
	}
}
