// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro): they hold their text,
// font size and sprite asset and draw nothing; the bounds come from a plain layout of the text.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex spriteTag = new Regex("<sprite[^>]*>", RegexOptions.IgnoreCase);
        static readonly Regex lineBreakTag = new Regex("<br>", RegexOptions.IgnoreCase);
        static readonly Regex anyTag = new Regex("<[^>]*>");

        string textValue = "";
        float fontSizeValue = 36f;
        bool layoutDirty = true;
        Bounds layoutBounds;

        public string text
        {
            get => textValue;
            set { textValue = value ?? ""; layoutDirty = true; }
        }

        public float fontSize
        {
            get => fontSizeValue;
            set { fontSizeValue = value; layoutDirty = true; }
        }

        public TMP_SpriteAsset spriteAsset { get; set; }

        // Local bounds of the laid-out text, centred on the object.
        public Bounds bounds
        {
            get
            {
                if (layoutDirty) ForceMeshUpdate();
                return layoutBounds;
            }
        }

        // Lays the text out now: every visible character (a sprite counts as one) is half the font size wide,
        // every line one font size high, in this component's units.
        public void ForceMeshUpdate()
        {
            string plain = anyTag.Replace(spriteTag.Replace(lineBreakTag.Replace(textValue, "\n"), "#"), "");
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.TrimEnd('\r').Length);
            float unit = fontSizeValue * UnitsPerPoint;
            layoutBounds = plain.Length == 0
                ? new Bounds(Vector3.zero, Vector3.zero)
                : new Bounds(Vector3.zero, new Vector3(longest * unit * 0.5f, lines.Length * unit, 0f));
            layoutDirty = false;
        }

        protected abstract float UnitsPerPoint { get; }
    }

    // Text on a canvas: sizes in canvas units, one per point.
    public class TextMeshProUGUI : TMP_Text
    {
        protected override float UnitsPerPoint => 1f;
    }

    // Text in the world: sizes in world units, a tenth of a unit per point.
    public class TextMeshPro : TMP_Text
    {
        protected override float UnitsPerPoint => 0.1f;
    }
}
