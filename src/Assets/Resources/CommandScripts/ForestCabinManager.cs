/*
 * Moves the player between a forest cabin's inside and outside when the player's ball person
 * touches this object. Which way it goes depends on its X position, and the move swaps cameras,
 * camera target, vignette and overlay colours and ambient audio, and slides a border object open
 * or closed. Start fades the screen in from black to the outdoor colours.
 */
using UnityEngine;
using Rugs;

public class ForestCabinManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // The border's starting position is its closed pose; the open pose is 50 up and 35 toward
        // negative X.
        borderPositionClosed = border.position;
        borderPositionOpen = borderPositionClosed;
        borderPositionOpen.y += 50f;
        borderPositionOpen.x -= 35f;
        colOpen = Color.black;
        colClosed = Color.black;
        colOpen.a = 0;
        // Starts fully black and fades to the outdoor overlay and vignette over 2 seconds.
        VignetteController.instance.SetFullScreenOverlayColor(Color.black);
        VignetteController.instance.TweenToFullScreenOverlayColor(outerOverlayColor, 2f);
        VignetteController.instance.TweenToVignetteColor(outerVignetteColor, 2f);
    }

	// Update is called once per frame
	void Update () {
		
	}

    void TransportBall(BallPerson bp)
    {
        bool goingInside = false;
        // X beyond 250 is treated as inside, so that ball person is sent out; anything else is
        // sent in.
        if (bp.GetX() > 250)
        {
            // Send them out
            bp.rb.transform.position = exitPosition.position;
            goingInside = false;
            // Camera tracking of the ball person is turned off while it is inside.
            bp.doNotTrackWithCamera = false;
        } else
        {
            // Send them in
            bp.rb.transform.position = entryPosition.position;
            goingInside = true;
            bp.doNotTrackWithCamera = true;
        }

        // If player
        if (bp.playerControlled)
        {
            // Toggle inside
            inside = goingInside;

            if (goingInside)
            {
                internalCamera.enabled = true;
                externalCamera.enabled = false;

                // Inside, the camera follows only the cabin's focal point; leaving sets the solo
                // target back to null.
                CameraManager.instance.SetSoloTarget(cameraFocalPoint);

                // Open blinds
                iTween.MoveTo(border.gameObject, borderPositionOpen, 3f);
                
                VignetteController.instance.TweenToFullScreenOverlayColor(innerOverlayColor, 2f);
                VignetteController.instance.TweenToVignetteColor(innerVignetteColor, 2f);

				LevelController.instance.audioSource.Stop();
				SFXController.Play("FOREST_CABIN_ATMOS", LevelController.instance.audioSource);
			}
            else
            {
				LevelController.instance.audioSource.Stop();
				SFXController.Play("LEVEL_FOREST_GRIZZLYADAMS", LevelController.instance.audioSource);
				SFXController.Play("FOREST_CABIN_EXIT", interiorAtmos);
				VignetteController.instance.TweenToFullScreenOverlayColor(outerOverlayColor, 2f);
                VignetteController.instance.TweenToVignetteColor(outerVignetteColor, 2f);
                // Close blinds
                iTween.MoveTo(border.gameObject, borderPositionClosed, 3f);

                CameraManager.instance.SetSoloTarget(null);
                internalCamera.enabled = false;
                externalCamera.enabled = true;
            }
            // The teleported ball person is stopped and stood up so it does not carry its entry
            // momentum.
            bp.rb.velocity = Vector3.zero;
            bp.MakeBallStand(true);
        }
    }

    public void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null)
        {
            // Only player-controlled ball people are transported.
            if (bp.playerControlled)
            {
                TransportBall(bp);
            }
        }
    }

    public Transform entryPosition;
    public Transform exitPosition;

    public Camera internalCamera;
    public Camera externalCamera;

    public SphereCollider cameraFocalPoint;

    private bool inside;

    public Transform border;
    private Vector3 borderPositionClosed, borderPositionOpen;

    private Color32 colOpen, colClosed;

    public Color outerVignetteColor, innerVignetteColor;
    public Color outerOverlayColor, innerOverlayColor;

    public AudioSource interiorAtmos;
    public AudioClip interiorAtmosClip;
}
