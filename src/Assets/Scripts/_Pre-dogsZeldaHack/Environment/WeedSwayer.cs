/*
 * Makes child weed sprites sway by writing sine-based skew values into each material and pulsing
 * their vertical scale. The phase is offset by world x, so neighbouring weeds move out of step.
 */
using UnityEngine;

public class WeedSwayer : MonoBehaviour
{
    private SpriteRenderer[] weedSprites;
    private int HorizontalSkewKey;
    private int VerticalSkewKey;

    private Vector3 scale;
    private float startScale;

    void Start()
    {
        VerticalSkewKey = Shader.PropertyToID("_VerticalSkew");
        HorizontalSkewKey = Shader.PropertyToID("_HorizontalSkew");

        // Needs at least one child SpriteRenderer, and every weed uses the first one's x scale.
        weedSprites = GetComponentsInChildren<SpriteRenderer>();
        weedSprites[0].material.SetFloat(HorizontalSkewKey, 0);
        startScale = weedSprites[0].transform.localScale.x;
        scale = Vector3.one * startScale;
    }

    void Update()
    {
        for (int i = 0; i < weedSprites.Length; i++)
        {
            SpriteRenderer weedSprite = weedSprites[i];
            // Phase shifts by 0.1 radians per world unit; skew swings between -0.2 and 0.2.
            float skew = Mathf.Sin(Time.timeSinceLevelLoad + weedSprite.transform.position.x * 0.1f) * 0.2f;
            weedSprite.material.SetFloat(HorizontalSkewKey, skew);
            weedSprite.material.SetFloat(VerticalSkewKey, skew);

            // Height swings between 0.4 and 1.6 times startScale, with a period of about 15.7
            // seconds.
            scale.y = startScale + Mathf.Sin(Time.timeSinceLevelLoad * 0.4f + weedSprite.transform.position.x * 0.1f) * startScale*0.6f;
            weedSprite.transform.localScale = scale;
        }
    }
}
