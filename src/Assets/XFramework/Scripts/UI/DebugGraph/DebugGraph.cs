/*
 * Draws simple bar graphs with Unity's immediate-mode GUI, so every call must run during OnGUI.
 * DrawGraph finds the largest sample and draws the outline first, then the bars. The outline is
 * the panel, the labels for max, half and zero, and three guide lines; each bar rises from the
 * baseline. Both steps share one plot area: 30 pixels in from the left, 10 down, 40 narrower and
 * 20 shorter than the panel. The overload taking several DebugScrollingGraph data sets draws them
 * in each column tallest first, so the smaller values stay visible in front.
 */
using System;
using UnityEngine;

namespace Rugs.XNet.Unity.UI
{
    public static class DebugGraph
    {
        public static Color bgCol = new Color(0, 0, 0, 0.2f);
        public static Color bgLine = new Color(0.3f, 0.3f, 0.3f, 0.5f);
        public static Color lineCol = new Color(1, 0, 0, 1);
        public static Color strCol = new Color(1, 1, 1, 1);
        
        /// <summary>
        /// Saves the global background colour and the shared style's text colour and alignment,
        /// draws, then restores all three so later draws are not affected.
        /// </summary>
        static void DrawString(Rect position, string str, Color color, TextAnchor anchor = TextAnchor.UpperLeft)
        {
            var backgroundColor = GUI.backgroundColor;
            var backgroundTextColor = textureStyle.normal.textColor;
            var backgroundAlignment = textureStyle.alignment;
            GUI.backgroundColor = Color.clear;
            
            textureStyle.normal.textColor = color;
            textureStyle.alignment = anchor;
            GUI.Label(position, str, textureStyle);
            
            textureStyle.normal.textColor = backgroundTextColor;
            textureStyle.alignment = backgroundAlignment;
            GUI.backgroundColor = backgroundColor;
        }

        static void DrawRect(Rect position, Color color, GUIContent content = null)
        {
            var backgroundColor = GUI.backgroundColor;
            GUI.backgroundColor = color;
            
            GUI.Box(position, content ?? GUIContent.none, textureStyle);
            GUI.backgroundColor = backgroundColor;
        }

        static readonly Texture2D backgroundTexture = Texture2D.whiteTexture;
        static readonly GUIStyle textureStyle = new GUIStyle { normal = new GUIStyleState { background = backgroundTexture } };

        /// <summary>
        /// max sets the scale; with normals, samples are treated as fractions in the range 0 to 1
        /// instead.
        /// </summary>
        public static void DrawGraph(string name, float x, float y, float w, float h, float[] data, bool normals = false)
        {
            float max = float.MinValue;
            for(int i = 0; i < data.Length; i++)
            {
                max = Math.Max(max, data[i]);
            }
            
            DrawGraphOutline(name, x, y, w, h, max, normals);
            DrawGraphLines(x, y, w, h, data, max, normals);
        }

        public static void DrawGraphOutline(string name, float x, float y, float w, float h, float max, bool normals = false)
        {
            float labelX = x;

            DrawRect(new Rect(x, y, w, h), bgCol);
            DrawString(new Rect(x + 5, y + 5, w, h), name, strCol);

            x += 30;
            y += 10;
            w -= 40;
            h -= 20;

            DrawString(new Rect(labelX + 5, y + 10, 25, h), $"{max:0.0}", strCol);
            DrawString(new Rect(labelX + 5, y + h / 2 - 5, 25, h), $"{max / 2:0.0}", strCol);
            DrawString(new Rect(labelX + 5, y + h - 5, 25, h), $"{0:0.0}", strCol);
            
            // Scale for the middle guide line: 1 without normals; with normals it is 1 / max, or 0
            // when max is not positive.
            float maxLimit = (normals ? max > 0 ? 1f / max : 0 : 1f);

            // The plot spans h - 10 pixels, from the top line at y + 10 down to the baseline at y
            // + h. Without normals and with h = 100 after the inset, the middle line sits at y +
            // 55, halfway between.
            DrawRect(new Rect(x, y + 10, w, 1), bgLine);
            DrawRect(new Rect(x, y + h - (h - 10) / 2 * maxLimit, w, 1), bgLine);
            DrawRect(new Rect(x, y + h, w, 1), bgLine);
        }

        public static void DrawGraphLegend(float x, float y, float w, float h, DebugScrollingGraph.DataSet[] dataSet)
        {
            x += 30;
            y += 10;
            w -= 40;
            h -= 20;

            // Each data set gets an equal-width slot, with its name centred in that set's colour.
            float labelStep = w / dataSet.Length;

            for (int i = 0; i < dataSet.Length; i++)
            {
                DrawString(new Rect(x + labelStep * i, y, labelStep, 20), dataSet[i].GetName(), dataSet[i].GetColor(), TextAnchor.MiddleCenter);
            }
        }

        public static void DrawGraphLines(float x, float y, float w, float h, float[] data, float max, bool normals = false)
        {
            x += 30;
            y += 10;
            w -= 40;
            h -= 20;

            // Bars are at least one pixel wide, and drawing stops at the right edge. With 400
            // samples over w = 200, the bars are 1 pixel wide and only the first 200 samples are
            // shown.
            float barW = Math.Max(w / data.Length, 1f);
            float xWalk = x;

            if (normals)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    // A negative height makes the bar grow upward from the baseline.
                    DrawRect(new Rect(xWalk, y + h, barW, -data[i] * (h-10)), lineCol);
                    xWalk += barW;
                    if (xWalk >= x + w) break;
                }
            }
            else
            {
                // Scales so that a sample equal to max reaches the top line; a max that is not
                // positive gives zero-height bars.
                float maxLimit = (max > 0 ? 1f / max : 0);
                for (int i = 0; i < data.Length; i++)
                {
                    DrawRect(new Rect(xWalk, y + h, barW, -data[i] * (h - 10) * maxLimit), lineCol);
                    xWalk += barW;
                    if (xWalk >= x + w) break;
                }
            }
        }

        /// <summary>
        /// Each column takes one sample index from every data set and draws the values as
        /// 1-pixel-wide bars at the same x.
        /// </summary>
        public static void DrawGraphLines(float x, float y, float w, float h, DebugScrollingGraph.DataSet[] dataSet, int dataLength, float max, bool normals = false)
        {
            x += 30;
            y += 10;
            w -= 40;
            h -= 20;

            int dataSetLen = dataSet.Length;

            float[] orderedValues = new float[dataSetLen];
            Color[] orderedColours = new Color[dataSetLen];

            float barW = Math.Max(w / dataLength, 1);
            float xWalk = x;

            if (normals)
            {
                for (int i = 0; i < dataLength; i++)
                {
                    // Sorted tallest first, so the shorter bars drawn later are painted over the
                    // taller ones.
                    OrderedValues(dataSet, i, ref orderedValues, ref orderedColours);

                    for (int j = 0; j < dataSetLen; j++)
                    {
                        DrawRect(new Rect(xWalk, y + h, 1.0f, -orderedValues[j] * (h - 10)), orderedColours[j]);
                    }

                    xWalk += barW;
                    if (xWalk >= x + w) break;
                }
            }
            else
            {
                float maxLimit = (max > 0 ? 1f / max : 0);

                for (int i = 0; i < dataLength; i++)
                {
                    OrderedValues(dataSet, i, ref orderedValues, ref orderedColours);

                    for (int j = 0; j < dataSetLen; j++)
                    {
                        DrawRect(new Rect(xWalk, y + h, 1.0f, -orderedValues[j] * (h - 10) * maxLimit), orderedColours[j]);
                    }

                    xWalk += barW;
                    if (xWalk >= x + w) break;
                }
            }
        }

        /// <summary>
        /// Selection sort that moves no data. Each pass picks the smallest value after the previous
        /// pick and fills the arrays from the end, so they end in descending order. For example,
        /// samples 3, 1, 3 from sets 0, 1, 2 give values 3, 3, 1 with the colours of sets 2, 0, 1.
        /// </summary>
        private static void OrderedValues(DebugScrollingGraph.DataSet[] dataSet, int bufferIndex, ref float[] orderedValues, ref Color[] orderedColours)
        {
            float lastMin = float.MinValue;
            int lastIdx = -1;

            for (int i = orderedValues.Length - 1; i >= 0; i--)
            {
                float min = float.MaxValue;
                int minIdx = -1;
                Color col = Color.black;

                for (int j = 0; j < dataSet.Length; j++)
                {
                    float v = dataSet[j].GetSample(bufferIndex);
                    // A candidate must come after the last pick in (value, index) order; among the
                    // candidates, the lowest (value, index) pair wins.
                    if ((v > lastMin || (v == lastMin && j > lastIdx)) && (minIdx < 0 || v < min || (v == min && j < minIdx)))
                    {
                        min = v;
                        minIdx = j;
                        col = dataSet[j].GetColor();
                    }
                }

                lastMin = min;
                lastIdx = minIdx;

                orderedValues[i] = min;
                orderedColours[i] = col;
            }
        }
    }
}
