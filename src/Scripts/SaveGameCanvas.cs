/*
 * Shows and hides a persistent overlay whose image pops in by scaling. Show turns the object on
 * and scales the image up over 0.25 s. Hide starts the Hiding coroutine, which waits, shrinks the
 * image (and the intro text if it is active) over one second, then turns everything off. The
 * showing and hideSequencePlaying flags together block a second Show or Hide while either is in
 * progress.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SaveGameCanvas : MonoBehaviour
{
    internal static SaveGameCanvas Instance = null;
    public UnityEngine.UI.Image image;
    public GameObject introText;

    bool hideSequencePlaying;
    bool showing;

    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);
        hideSequencePlaying = false;
        showing = false;

        // The overlay starts hidden, and only Show turns it on.
        gameObject.SetActive(false);
    }

    public void Show()
    {
        if (!showing && !hideSequencePlaying)
        {
            showing = true;
            gameObject.SetActive(true);

            iTween.ScaleTo(image.gameObject, Vector3.one, 0.25f);
        }
    }

    public void Hide()
    {
        if (!hideSequencePlaying)
        {
            if (showing)
            {
                showing = false;
                StartCoroutine(Hiding());
            }
        }
    }

    IEnumerator Hiding()
    {
        if (hideSequencePlaying)
            yield break;

        // Keeping showing true for the whole sequence blocks Show until the object is fully off.
        showing = true;
        hideSequencePlaying = true;

        float delay = 0.25f + 0.25f;

        while (delay > 0)
        {
            yield return null;
            delay -= Mathf.Min(Time.deltaTime, 0.05f);
        }
        iTween.ScaleTo(image.gameObject, Vector3.zero, 1f);

        if (introText.activeInHierarchy)
        {
            iTween.ScaleTo(introText, Vector3.zero, 1f);
        }

        delay = 1.1f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        introText.gameObject.SetActive(false);
        gameObject.SetActive(false);
        showing = false;
        hideSequencePlaying = false;
    }
}
