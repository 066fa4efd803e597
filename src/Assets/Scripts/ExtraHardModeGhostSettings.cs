/*
 * Per-scene tuning values for the extra hard mode ghost, read by other code through the static
 * Instance, which Awake sets and OnDestroy clears; the speed limits default to -1 and the bounds
 * to ±1000.
 */
using UnityEngine;

public class ExtraHardModeGhostSettings : MonoBehaviour {

	public Vector3 startPosition;
	public float waitBeforeStart;
	public bool rotateForVerticalLevel;

	internal static ExtraHardModeGhostSettings Instance;

	public bool checkForActiveOverlays;

	public float minMoveSpeed = -1;
	public float maxMoveSpeed = -1;

	public bool ignoreWhenWalkDisabled = true;
	public bool ignoreWhenFreeze = true;

	public Vector3 minBounds = new Vector3(-1000, -1000, -1000);
	public Vector3 maxBounds = new Vector3(1000, 1000, 1000);
	// Use this for initialization
	void Awake () {
	
		Instance = this;

	}

	void OnDestroy(){
		Instance = null;
	}
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
