// Stand-in for TextMeshPro's TMP_SpriteAsset: the sprite sheet that text draws <sprite> tags from; here a blank
// asset, loaded by name through Resources.Load, that text components hold.
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
        public TMP_SpriteAsset() { }
    }
}
