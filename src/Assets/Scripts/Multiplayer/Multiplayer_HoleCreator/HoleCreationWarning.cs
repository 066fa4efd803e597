using System.Collections;
using UnityEngine;

// A spot on the table where a hole is about to open. Once its count down starts it shows a warning; when that
// runs out the spot becomes a scoring zone, growing to its full radius, where every ball standing in it scores;
// after timeGivingPoints the ground gives way and a hole opens there, under whoever stayed.
public class HoleCreationWarning : MonoBehaviour
{
	public float countDownTime = 3f;
	public float timeGivingPoints = 5f;
	public float radius = 12f;
	// how long the zone takes to grow to its full radius
	public float growTime = 0.5f;

	// shown while counting down
	public GameObject warning;
	// scaled to the zone while it gives points
	public Transform zone;

	[HideInInspector]
	public bool isGivingPoints;
	[HideInInspector]
	public float currentRadius;

	void Start ()
	{
		isGivingPoints = false;
		currentRadius = 0;
		if (warning != null) {
			warning.SetActive (false);
		}
		UpdateZone ();
	}

	public void BeginCountDown ()
	{
		StartCoroutine (CountDown ());
	}

	IEnumerator CountDown ()
	{
		if (warning != null) {
			warning.SetActive (true);
		}
		yield return new WaitForSeconds (countDownTime);
		if (warning != null) {
			warning.SetActive (false);
		}

		isGivingPoints = true;
		float time = 0;
		while (time < timeGivingPoints) {
			time += Time.deltaTime;
			currentRadius = radius * Mathf.Clamp01 (time / growTime);
			UpdateZone ();
			yield return null;
		}

		isGivingPoints = false;
		currentRadius = 0;
		UpdateZone ();

		Vector3 position = TableManager.instance.tablePoly.transform.InverseTransformPoint (transform.position);
		TableManager.instance.MakeHoleHere (position, radius, true, false, -1f);
	}

	void UpdateZone ()
	{
		if (zone != null) {
			zone.gameObject.SetActive (currentRadius > 0);
			zone.localScale = Vector3.one * currentRadius * 2;
		}
	}
}
