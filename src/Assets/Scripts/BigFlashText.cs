/*
 * Shows a message for showTime seconds, starting at popScale and shrinking to normal size over the
 * first popTime seconds, then hides it; each FlashText call restarts the timer.
 */
using UnityEngine;
using UnityEngine.UI;

// Panic mode's big flashing text
public class BigFlashText : MonoBehaviour
{
    public Text text;
    public float showTime = 0.8f;
    public float popTime = 0.2f;
    public float popScale = 2f;

    float timer;

    void Awake()
    {
        text.enabled = false;
    }

    public void FlashText(string message)
    {
        text.text = message;
        text.enabled = true;
        text.transform.localScale = Vector3.one * popScale;
        timer = showTime;
    }

    void Update()
    {
        if (timer <= 0f)
        {
            return;
        }

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            text.enabled = false;
            return;
        }

        float shown = showTime - timer;
        // With the defaults, 0.1 s in the scale is Lerp(2, 1, 0.5) = 1.5; Lerp clamps, so after
        // 0.2 s it stays 1.
        text.transform.localScale = Vector3.one * Mathf.Lerp(popScale, 1f, shown / popTime);
    }
}
