using UnityEngine;

public class ComponentWithLevelAndArea : MonoBehaviour {

	[HideInInspector]
	public int areaIndex;
	[HideInInspector]
	public int levelIndex;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	internal bool isComplete() {
		return GameController.IsLevelComplete(areaIndex, levelIndex);
	}
}
