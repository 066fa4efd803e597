using UnityEngine;

public class GalleryRoomPicture : MonoBehaviour {


	public int cutoutIndex;
	public Sprite onSprite;
	
	SpriteRenderer sr;

	// Use this for initialization
	void Start () 
	{
		sr = GetComponent<SpriteRenderer>();
		
		if(GameController.Instance.saveData.IsCutOutActive(cutoutIndex, PoolPanicSaveData.CutOutTypes.PhotoTaken))
		{
			sr = GetComponent<SpriteRenderer>();
			
			sr.sprite = onSprite;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
