using System.Collections;
using UnityEngine;

// A mouse hole at one end of a cheese rail. A ball that rides the rail goes in at one hole and comes out at
// the other; a hole blocked by a stuck ball stays hidden until the ball is popped out of it.
public class HouseCheeseHole : MonoBehaviour
{
    // the opening itself, shown once nothing blocks it any more
    public GameObject hole;

    public string EntrySound = "MOUSE_HOLE_ENTER";
    public string ExitSound = "MOUSE_HOLE_EXIT";

    // how long a ball that has reached the end of the rail waits in the hole before it comes out
    public float ExitDelay = 0.3f;

    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void MakeVisible()
    {
        if (hole != null)
        {
            hole.SetActive(true);
        }
    }

    // the rail's ball disappears into this hole
    public void DoEntry(CheeseRail rail)
    {
        MakeVisible();

        if (rail.ballFollowing != null)
        {
            rail.ballFollowing.HideShadow();
        }

        Rugs.SFXController.Play(EntrySound, audioSource);
    }

    // the rail's ball comes out of this hole: one held at the end of the rail carries on as it was going
    public void DoExit(CheeseRail rail)
    {
        if (rail.ballFollowing != null)
        {
            StartCoroutine(Exit(rail.ballFollowing));
        }
    }

    private IEnumerator Exit(BallPerson ball)
    {
        Rugs.SFXController.Play(ExitSound, audioSource);

        if (ball.freeze)
        {
            yield return new WaitForSeconds(ExitDelay);
            ball.UnFreezeAndResume();
        }

        ball.ShowShadow();
    }
}
