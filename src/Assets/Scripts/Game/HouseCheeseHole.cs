using System.Collections;
using UnityEngine;

// a mouse hole at one end of a cheese rail
public class HouseCheeseHole : MonoBehaviour
{
    // the opening itself, shown once nothing blocks it any more
    public GameObject hole;

    public string EntrySound = "MOUSE_HOLE_ENTER";
    public string ExitSound = "MOUSE_HOLE_EXIT";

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
            yield return new WaitForSeconds(0.3f);
            ball.UnFreezeAndResume();
        }

        ball.ShowShadow();
    }
}
