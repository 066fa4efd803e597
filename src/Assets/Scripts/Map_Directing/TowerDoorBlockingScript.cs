using Rugs;
using System.Collections;
using UnityEngine;

// Help make tower doors open
public class TowerDoorBlockingScript : MonoBehaviour {

    // Texture map frames to animate doors
    public Material[] Frames;
    // Renderers of doors to animate
    public Renderer[] Doors;
    // Renderer of door currently being animated
    private Renderer door;
    // Unused
    private string doorName;
    // Time since last door open animation frame proceeded
    private float timeCounter;
    // Index of the last animation frame
    private float numberOfFrames;
    // Current door open animation frame
    private int frameNumber;
    // Flag that the door open animation frames are advancing
    private bool firing;
    // Created when opening a door
    private AudioSource audioSource;
    // Flag that we are currently running a door open sequence
    internal bool isOpeningDoor;


    // Get frame count
    void Start()
    {
        numberOfFrames = Frames.Length - 1;
    }

    // Advance the door open animation by one frame every quarter second until the last frame
    void Update() {
        if(firing) {
            timeCounter += Time.deltaTime;

            if(timeCounter > 0.25f)
            {
                frameNumber++;
                timeCounter = 0;

                door.material = Frames[frameNumber];

                if(frameNumber >= numberOfFrames)
                {
                    firing = false;

                }
            }
        }

    }


    // Preprare to open a door after a delay, and carry out opening and audio effect
    private IEnumerator StartOpenSequence(int doorIndex)
    {
        isOpeningDoor = true;
        MapTowerManager.instance.disableHide = true;
        
        // Create audio effect component if we haven't done so already
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // Wait until the door is visible, for at most 3 seconds
        float count = 0;
        while (!MapTowerManager.instance.towerDoorBlocking.Doors[doorIndex].isVisible && count < 3.0f)
        {
            count += Time.deltaTime;
            yield return null;
        }

        SFXController.Play("TOWER_GATE_OPEN_EXTERIOR", audioSource, -1f, -1f, false);

        door = Doors[doorIndex];
        frameNumber = 0;
        timeCounter = 0;
        firing = true;

        while (firing) 
        {
                yield return null;
        } 

        // Wait for 2 seconds
        float delay = 2f;
        while (delay > 0f)
        {
            yield return null;
            delay -= Time.deltaTime;
            
        }
 
        isOpeningDoor = false;

    }

    // Either instantly open a door, or animate the opening of one
    public void SwitchDoorState(int doorIndex, bool instant)
    {
        if (instant) // Show the door already opened
        {         
            Doors[doorIndex].material = Frames[(Frames.Length - 1)]; // Skip directly to last frame
        }
        else // Animate the opening of a door
        {
            if (!isOpeningDoor)
            {
                StartCoroutine(StartOpenSequence(doorIndex));
            }
        }
    }

    // Animation event receiver; does nothing
    public void SwitchFrameEvent(string str)
    {
        
    }

}
