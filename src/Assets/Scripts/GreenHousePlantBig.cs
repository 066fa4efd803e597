using UnityEngine;

public class GreenHousePlantBig : MonoBehaviour {

	public Transform[] ballAttachmentPoints;

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	public void DropBall()
	{
		
	}
}
