/*
 * Animates an on-screen button prompt by cycling through numbered sprite frames loaded from
 * Resources, with an optional text overlay placed per frame. Start takes the prompt data for the
 * chosen button from player 0's input, builds the frame array and shows a frame. Update then
 * toggles a 0.6 second timer and advances one frame each time it runs out.
 */
using UnityEngine;
using TMPro;

public class PoolPanicButtonPrompt : MonoBehaviour
{
	SpriteRenderer sr;
	PoolPanicPlayer player;
	Sprite[] sprites;
	Vector3[] textOffsets;
	Sprite spriteUp;
	Sprite spriteDown;
	TextMeshPro textMesh;
	Vector3 textPositionUp;
	Vector3 textPositionDown;
	float timeBetweenStates = 0.6f;
	float currentTimeBetweenStates;
	public PPButtonNames button;
	bool currentStateUp;
	int currentFrame;
	PoolPanicInputButtonPromptData buttonData;
		
	void Start() {
		sr = GetComponent<SpriteRenderer>();
		textMesh = GetComponentInChildren<TextMeshPro>();
		if (player == null)
		{
			player = PoolPanicPlayerManager.Instance.GetPlayer(0);
		}
		if (player != null)
		{
			SetupNewSpriteData(player.Input.GetButtonSprite(button));
		}
		UpdateSprites();
	}
	
	void SetupNewSpriteData(PoolPanicInputButtonPromptData _buttonData) {
		if (_buttonData != null)
		{
			buttonData = _buttonData;
			sprites = new Sprite[buttonData.frameCount];
			for (int i=0;i<sprites.Length;i++)
			{
				// Frame names are the resource name plus "_000" and a one-based index, so i=0
				// loads name_0001, and an index of 10 would give name_00010.
				sprites[i] = Resources.Load<Sprite>(buttonData.resourceName+"_000" + (i+1).ToString());
			}
			spriteUp = Resources.Load<Sprite>(buttonData.resourceName+"_0001");
			spriteDown = Resources.Load<Sprite>(buttonData.resourceName+"_0001");
			currentFrame = 0;
			textMesh.enabled = buttonData.textOverlay;
			
			if (buttonData.textOverlay)
			{
				textOffsets = buttonData.frameOffsets;
				textMesh.text = buttonData.text;
			}
		}
	}
	
	void Update() {
		currentTimeBetweenStates -= Time.deltaTime;
		if (currentTimeBetweenStates < 0f)
		{
			currentTimeBetweenStates += timeBetweenStates;
			currentStateUp = !currentStateUp;
			UpdateSprites();
		}
	}
	
	void UpdateSprites() { 
        if (sprites == null) {
            return;
        }
		// The frame is incremented before display, so the first call after setup shows index 1
		// rather than 0 whenever there are two or more frames.
		currentFrame++;
		if (currentFrame >= sprites.Length)
		{
			currentFrame = 0;
		}
		if (textOffsets != null && currentFrame < textOffsets.Length)
		{
			// The text is moved 0.2 units along negative Z from the frame's offset. Frames past
			// the end of the offsets array keep the last position.
			textMesh.transform.localPosition = textOffsets[currentFrame]+Vector3.back*0.2f;
		}
		sr.sprite = sprites[currentFrame];
	}
}
