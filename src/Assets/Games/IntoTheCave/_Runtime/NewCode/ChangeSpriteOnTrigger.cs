/*
 * When the white ball enters, swaps in hitSprite, plays the optional hitSound through the ball's
 * audio source, and disables the collider so this happens once.
 */
using Rugs;
using UnityEngine;

public class ChangeSpriteOnTrigger : MonoBehaviour
{
	public SpriteRenderer spriteRenderer;

	public Sprite hitSprite;

	public string hitSound;

	private void Start()
	{
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!(other != WorldWhiteBallController3D.instance.sphereCollider))
		{
			GetComponent<Collider>().enabled = false;
			spriteRenderer.sprite = hitSprite;
			if (!string.IsNullOrEmpty(hitSound))
			{
				SFXController.Play(hitSound, WorldWhiteBallController3D.instance.audioSource);
			}
		}
	}
}
