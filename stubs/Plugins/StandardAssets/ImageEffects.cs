// Stand-in for Unity's standard-asset image effects: camera effects that hold their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour { }

    public class Vortex : PostEffectsBase
    {
        public float angle = 50f;
    }

    public class VignetteAndChromaticAberration : PostEffectsBase
    {
        public float intensity = 0.036f;
    }

    public class ColorCorrectionCurves : PostEffectsBase { }
}
