/*
 * Places every child on a sphere of radius around this object, using the shared helper to give
 * index i of childCount its direction; run it from the component's Inspector context menu or call
 * it directly.
 */
using UnityEngine;

public class DistributeContentsAroundSphere : MonoBehaviour {

	public float radius = 4;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	[ContextMenu("Distribute")]
	public void DistributeChildrenAroundSphere(){
		Vector3 tmpdir = Vector3.zero;
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild(i);
			Rugs.RugsUtilities.DistributeAroundASphere(transform.childCount,i, ref tmpdir);
			child.localPosition = tmpdir * radius;
		}
	}
}
