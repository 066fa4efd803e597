/*
 * Keeps an in-memory list of coloured text lines and draws them with Unity's immediate-mode GUI,
 * so drawing must run inside GUI event code. AddItem labels each entry with its zero-padded
 * position in the list. DrawMenu paints a translucent panel with a title, then draws only the
 * newest entries that fit, each as label, tab, text. The static helpers share one style over a
 * white texture, tinting it per call and restoring the colours afterwards.
 */
using System;
using UnityEngine;

namespace Rugs.XNet.Unity.UI
{
    public class DebugLogItemString
    {
        private static string tabString = "\t";
        public string name;
        public string text;
        public Color col;

        public DebugLogItemString(string name, string text, Color col)
        {
            this.name = name;
            this.text = text;
            this.col = col;
        }

        public void Draw(float x, float y, float w, float h)
        {
            DebugLog.DrawString(new Rect(x, y, w, h), name + tabString + text, col);
        }
    }
    
    public class DebugLog
    {
        public Color strCol = new Color(1, 1, 1, 1);
        public Color bgCol = new Color(0, 0, 0, 0.2f);

        private System.Collections.Generic.List<DebugLogItemString> entries = new System.Collections.Generic.List<DebugLogItemString>();

        public DebugLog() { }

        public void AddItem(string text, Color col)
        {
            // The label comes from the current count, so numbering restarts at 000000 after Clear.
            entries.Add(new DebugLogItemString($"{entries.Count:000000}", text, col));
        }

        public void Clear()
        {
            entries.Clear();
        }

        public void DrawMenu(string name, float x, float y, float w, float h)
        {
            float gap = 15;
            float lastX = x;
            // The panel is capped 10 pixels above the screen bottom, e.g. screen 600, y 400, h 500
            // gives min(190, 100) = 100.
            float height = Math.Min(Screen.height - 10 - y, h - y);
            DrawRect(new Rect(x, y, w, height), bgCol);
            DrawString(new Rect(x + 5, y + 5, w, h), name, strCol);

            // Entries are inset below and right of the title, but each still gets the reduced h as
            // its rect height.
            x += 30;
            y += 20;
            w -= 40;
            h -= 30;

            // Rows are 15 pixels apart, one row is lost to the title: height 100 gives 6 - 1 = 5
            // rows, so with 12 entries drawing starts at index 7.
            int displayCount = (int)(height / gap) - 1;
            int start = Math.Max(0, entries.Count - displayCount);
            if (start >= 0)
            {
                for (int i = start; i < entries.Count; i++)
                {
                    entries[i].Draw(x, y, w, h);
                    y += gap;
                }
            }
        }
        
        private static readonly Texture2D backgroundTexture = Texture2D.whiteTexture;
        /// <summary>
        /// Because the background is plain white, GUI.backgroundColor alone decides the box colour.
        /// </summary>
        private static readonly GUIStyle textureStyle = new GUIStyle { normal = new GUIStyleState { background = backgroundTexture } };

        public static void DrawString(Rect position, string str, Color color)
        {
            var backgroundColor = GUI.backgroundColor;
            // Clearing the background leaves only the text visible; both the GUI colour and the
            // shared style's text colour are restored so later GUI calls are unaffected.
            GUI.backgroundColor = Color.clear;
            var textColor = textureStyle.normal.textColor;
            textureStyle.normal.textColor = color;

            GUI.Label(position, str, textureStyle);

            GUI.backgroundColor = backgroundColor;
            textureStyle.normal.textColor = textColor;
        }

        public static void DrawRect(Rect position, Color color, GUIContent content = null)
        {
            var backgroundColor = GUI.backgroundColor;
            GUI.backgroundColor = color;
            
            // Null content becomes GUIContent.none, so the box draws with no label.
            GUI.Box(position, content ?? GUIContent.none, textureStyle);
            GUI.backgroundColor = backgroundColor;
        }
    }
}
