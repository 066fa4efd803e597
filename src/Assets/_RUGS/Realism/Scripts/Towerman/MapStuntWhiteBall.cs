/*
 * Stages a stunt around the white ball: public calls hide or show the ball's child sprites, hand
 * camera tracking to this object and back, move the ball onto this object, play named animations
 * with a slide sound for rail moves, and show the end-game thanks screen. Start must run before
 * these calls, since it creates the audio source and caches the animator, the camera controller
 * and the ball's sprite renderers.
 */
using UnityEngine;

public class MapStuntWhiteBall : MonoBehaviour {

    public GameObject whiteBall;
    SpriteRenderer[] spriteRenderers;
    Animator anim;
    MapCameraController cam;
    AudioSource audioSource;
    public AudioClip soundRailSlide;

    public void HideWhiteBall()
    {
        setWhiteVisibility(false);
    }

    public void HideWhiteBallTrackMoveCameraTrackingToMe()
    {
        setWhiteVisibility(false);
        cam.SetNewTarget(gameObject);
    }

    public void ShowWhiteBall()
    {
        cam.SetNewTarget(null);
        setWhiteVisibility(true);
    }

    public void ShowWhiteBallAndMoveToMyPosition()
    {
        cam.SetNewTarget(null);
        whiteBall.transform.position = transform.position;
        setWhiteVisibility(true);
    }

    public void TriggerEndGame()
    {
        GameController.DisplayThanks();
    }

	// Use this for initialization
	void Start () {
        audioSource = gameObject.AddComponent<AudioSource>();
        anim = GetComponent<Animator>();
        cam = Camera.main.gameObject.GetComponent<MapCameraController>();
        if (whiteBall != null)
        {
            // setWhiteVisibility loops over this array, so whiteBall needs to be assigned before
            // Start for hide and show to work.
            spriteRenderers = whiteBall.GetComponentsInChildren<SpriteRenderer>();
        }
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void PlayAnim(string animName)
    {
        // Any animation name containing "Rail", such as "RailSlideLeft", also plays the slide clip
        // once.
        if (animName.IndexOf("Rail") != -1)
        {
            audioSource.PlayOneShot(soundRailSlide);
        }
        anim.Play(animName);
    }

    void setWhiteVisibility(bool visible)
    {
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            // GetComponentsInChildren also returns a renderer on whiteBall itself; that one is
            // skipped, so only the child sprites are toggled.
            if (spriteRenderers[i].gameObject != whiteBall)
            {
                spriteRenderers[i].enabled = visible;
            }
        }
    }
}
