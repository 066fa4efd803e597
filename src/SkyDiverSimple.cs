/*
 * Animates a menu sky diver that jumps off a planet and comes back. The Animator is frozen at
 * speed 0, and each physics step sets its normalized time by hand from a float easer while a
 * Vector3 easer moves the body. JumpOut and ReturnToPlanet only retarget the easers. FixedUpdate
 * drives both until the diver is back at its start, then hides it and tells mainMenuScene.
 */
using UnityEngine;
using System.Collections;

public class SkyDiverSimple : MonoBehaviour
{
    private SpriteRenderer faceSpriteRenderer;

    private enum SkyDiveStates
    {
        onPlanet,
        flyingOut,
        returning,
    }

    private SkyDiveStates state;

    private Animator anim;
    private int animKey;

    public RugsElasticEaserVector3 rugsElasticEaseVector3;
    public RugsElasticEaserFloat rugsElasticEaseFloat;

    public Vector3 jumpOutToPosition;
    private Vector3 startPosition;

    private float playHead;

    public MainMenuScene mainMenuScene;

    // Use this for initialization
    void Start()
    {
        faceSpriteRenderer = transform.Find("SkyFace").GetComponent<SpriteRenderer>();
        faceSpriteRenderer.gameObject.GetComponent<Renderer>().material.SetInt("_StencilVal", 1);
        gameObject.GetComponent<Renderer>().material.SetInt("_StencilVal", 1);

        anim = GetComponent<Animator>();
        anim.speed = 0.0f;

        animKey = Animator.StringToHash("SkyDiver");
        anim.Play("Hide");
        startPosition = transform.position;
        playHead = 0.5f;

        state = SkyDiveStates.onPlanet;
    }

    IEnumerator TestSequence()
    {
        yield return new WaitForSeconds(3.0f);
        ReturnToPlanet();
    }

    public void JumpOut()
    {
        state = SkyDiveStates.flyingOut;
        // The playhead and the float easer both restart from 0.5, and the position easer starts
        // from where the diver stands.
        playHead = rugsElasticEaseFloat.current = 0.5f;
        rugsElasticEaseFloat.target = 1.95f;
        rugsElasticEaseVector3.target = jumpOutToPosition;
        rugsElasticEaseVector3.current = transform.position;
        anim.Play(animKey, 0, playHead);
    }

    public void ReturnToPlanet()
    {
        state = SkyDiveStates.returning;
        rugsElasticEaseFloat.target = 2.5f;
        rugsElasticEaseVector3.target = startPosition;
    }

    void FixedUpdate()
    {
        if (state == SkyDiveStates.onPlanet) return;

        rugsElasticEaseVector3.Update();
        rugsElasticEaseFloat.Update();

        // Only the fractional part is used as the playhead. The C# remainder keeps the sign of its
        // input, so a negative result is lifted into 0..1. For example, 1.95 gives 0.95, and the
        // return target 2.5 gives 0.5.
        playHead = rugsElasticEaseFloat.current % 1.0f;
        while (playHead < 0) playHead++;

        anim.Play(animKey, 0, playHead);

        transform.position = rugsElasticEaseVector3.current;

        // Within 0.1 of the start, the diver snaps home and stops updating until the next JumpOut.
        if (state == SkyDiveStates.returning && Rugs.RugsUtilities.IsWithinRadius(transform.position, startPosition, 0.1f))
        {
            state = SkyDiveStates.onPlanet;
            transform.position = startPosition;
            anim.Play("Hide");
            mainMenuScene.SkyDiverReturned();
        }
    }
}
