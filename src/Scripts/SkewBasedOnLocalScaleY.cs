/*
 * Feeds a horizontal skew value to shaders from how far each object's Y scale sits below 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkewBasedOnLocalScaleY : MonoBehaviour
{
    public Renderer[] renderers;
    public Image[] UIrenderers;

    int skewKey;
    Material[] mat;
    public float multiplier = 2;

    void Start()
    {
        skewKey = Shader.PropertyToID("_HorizontalSkew");

        if (UIrenderers != null && UIrenderers.Length > 0)
        {
            mat = new Material[UIrenderers.Length];

            for(int i = 0; i < mat.Length; ++i)
            {
                // Each Image gets its own material copy, so the skew set on it affects only that
                // Image.
                UIrenderers[i].material = Instantiate(UIrenderers[i].material);
            }
        }
    }

    void LateUpdate()
    {
        for (int i = 0; i < renderers.Length; ++i)
        {
            var t = renderers[i];
            t.material.SetFloat(skewKey, 1-t.transform.localScale.y);
        }

        for (int i = 0; i < UIrenderers.Length; ++i)
        {
            var t = UIrenderers[i];
            // UI values are scaled by multiplier. A Y scale of 0.8 with the default of 2 gives
            // 0.4.
            var v = (1 - t.rectTransform.localScale.y) * multiplier;

            t.material.enableInstancing = true;
            t.material.SetFloat(skewKey, v);
        }
    }
}
