/*
 * Draws a titled debug panel that holds a fixed 32 by 32 grid of coloured cells with Unity's
 * immediate-mode GUI, so it must be called from an OnGUI pass. DrawGraph paints the tinted
 * background and title, fills one cell per PanelData entry row by row, pads the remaining cells
 * with an empty colour, and then draws grid lines over them. All drawing goes through DrawRect and
 * DrawString, which share one static GUIStyle whose white background is tinted by temporarily
 * swapping GUI.backgroundColor.
 */
using UnityEngine;

namespace Rugs.XNet.Unity.UI
{
  public static class DebugPanelArray
  {
    #region Data

    private static readonly Texture2D backgroundTexture = Texture2D.whiteTexture;
    /// <summary>
    /// The white texture makes each box fill take exactly the tint set in GUI.backgroundColor;
    /// because the style is shared, the font size last set by DrawString stays on it for later
    /// calls.
    /// </summary>
    private static readonly GUIStyle textureStyle = new GUIStyle() { normal = new GUIStyleState() { background = backgroundTexture } } ;

    #endregion

    public static void DrawGraph(string name, float x, float y, float w, float h, int fontSize, PanelData[] panelData, Color emptyPanel)
    {
      Color graphBack = new Color(0.0f, 0.0f, 0.0f, 0.2f);
      Color graphText = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      Color lineCol = new Color(0.0f, 0.0f, 0.0f, 0.5f);

      // The title always uses font size 12; the fontSize argument applies only to the cell text.
      DrawGraphOutline(name, x, y, w, h, graphBack, graphText, 12);

      // Insets the cell area by 10 px on each side, 30 px from the top to clear the title and 10
      // px from the bottom; for example, w = 340 gives a 320 px inner width and 10 px cells.
      x += 10.0f;
      y += 30.0f;
      w -= 20.0f;
      h -= 40.0f;

      float panelW = w / 32.0f;
      float panelH = h / 32.0f;

      if (panelData != null)
      {
        int index = 0;
        int width = 0;

        int panelDataLen = panelData.Length;

        // Always walks all 1024 cells, with column i % 32 and row i / 32, so i = 33 lands at
        // column 1, row 1; entries past 1024 are never drawn, and a null element throws when
        // panel.str is read.
        for (int i = 0; i < 0x400; ++i)
        {
          index = i % 32;
          width = i / 32;

          if (i < panelDataLen)
          {
            PanelData panel = panelData[i];

            DrawGraphPanel(x + panelW * index, y + panelH * width, panelW, panelH, panel.str, panel.panelCol, panel.strCol, fontSize);
          }
          else
          {
            // Draw empty panels
            DrawGraphPanel(x + panelW * index, y + panelH * width, panelW, panelH, null, emptyPanel, emptyPanel, fontSize);
          }
        }
      }

      // Draw Line
      for (int i = 0; i <= 32; ++i) // Height
      {
        // i runs to 32 inclusive, so 33 lines close both outer edges of the 32 cells; these lines
        // are drawn even when panelData is null.
        DrawRect(new Rect(x, y + panelH * i, w, 1.0f), lineCol);
      }

      // Draw Line
      for (int i = 0; i <= 32; ++i) // Width
      {
        DrawRect(new Rect(x + panelW * i, y, 1.0f, h), lineCol);
      }
    }

    #region Protected functions

    private static void DrawString(Rect position, string str, Color color, int fontSize)
    {
      textureStyle.fontSize = fontSize;
      textureStyle.clipping = TextClipping.Clip;

      Color backTemp = GUI.backgroundColor;
      GUI.backgroundColor = Color.clear;
      GUI.Label(position, str, textureStyle);
      GUI.backgroundColor = backTemp;
    }

    private static void DrawRect(Rect position, Color color, GUIContent content = null)
    {
      Color backTemp = GUI.backgroundColor;
      // Restoring the previous background colour afterwards keeps the tint from leaking into other
      // GUI calls in the same pass.
      GUI.backgroundColor = color;
      GUI.Box(position, content ?? GUIContent.none, textureStyle);
      GUI.backgroundColor = backTemp;
    }

    private static void DrawGraphOutline(string name, float x, float y, float w, float h, Color bgCol, Color strCol, int fontSize)
    {
      float startX = x;

      // Draw panel
      DrawRect(new Rect(x, y, w, h), bgCol);

      // Draw name
      DrawString(new Rect(x + 5, y + 5, w, h), name, strCol, fontSize);
    }

    private static void DrawGraphPanel(float x, float y, float w, float h, string str, Color panelCol, Color strCol, int fontSize)
    {
      Rect rect = new Rect(x, y, w, h);

      // First Panel
      DrawRect(rect, panelCol);

      if (str != null && str.Length > 0)
      {
        DrawString(rect, str, strCol, fontSize);
      }
    }

    #endregion
    
    public class PanelData
    {
      public string str;
      public Color panelCol;
      public Color strCol;
    }
  } // End of class
}
