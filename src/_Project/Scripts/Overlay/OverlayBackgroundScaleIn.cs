/*
 * Pops a menu background into view. Start shrinks the image and moves its two pockets to 80% of
 * their layout size and position, and Update grows them back to full.
 */
using UnityEngine;

public class OverlayBackgroundScaleIn : MonoBehaviour
{
    private RectTransform mainImage;
    public RectTransform topPocket;
    public RectTransform bottomPocket;
    private Vector2 startSize;
    private Vector2 startPositionTop;
    private Vector2 startPositionBottom;
    private Vector2 easeFromSize;
    private Vector2 easeFromPositionTop;
    private Vector2 easeFromPositionBottom;
    private float currentLerp;
    private float easedCurrentLerp;

    // Start is called before the first frame update
    void Start()
    {
        // Starting at 0.2 and adding 8 per unscaled second reaches 1 after 0.1 seconds, so the pop
        // finishes even while game time is paused or slowed.
        currentLerp = 0.2f;
        mainImage = GetComponent<RectTransform>();
        startSize = mainImage.sizeDelta;
        startPositionTop = topPocket.localPosition;
        startPositionBottom = bottomPocket.localPosition;

        easeFromSize = startSize * 0.8f;
        easeFromPositionTop = startPositionTop * 0.8f;
        easeFromPositionBottom = startPositionBottom * 0.8f;

        mainImage.sizeDelta = easeFromSize;
        topPocket.localPosition = easeFromPositionTop;
        bottomPocket.localPosition = easeFromPositionBottom;
    }

    // Update is called once per frame
    void Update()
    {
        if (currentLerp < 1f)
        {
            currentLerp += Time.unscaledDeltaTime * 8f;

            if (currentLerp > 1f)
            {
                currentLerp = 1f;
            }
            easedCurrentLerp = Mathf.Sin(currentLerp * Mathf.PI * 0.5f);

            // Interpolation uses the linear currentLerp. At 0.6 the image is 0.8 + 0.2 × 0.6 =
            // 0.92 of its full size.
            mainImage.sizeDelta = Vector2.LerpUnclamped(easeFromSize, startSize, currentLerp);
            topPocket.localPosition = Vector2.LerpUnclamped(easeFromPositionTop, startPositionTop, currentLerp);
            bottomPocket.localPosition = Vector2.LerpUnclamped(easeFromPositionBottom, startPositionBottom, currentLerp);
        }
    }

    private float easeOutElastic( float t)
    {
        float postFix = 0.04f * t;
        t -= 1f;
        return postFix / t * Mathf.Sin(t * 25f);
    }
}
