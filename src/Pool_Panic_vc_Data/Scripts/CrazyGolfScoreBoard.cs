/*
 * Builds nine score windows on Start from children named Window1 to Window9, each showing a face
 * fill and a score relative to 3.
 */
using UnityEngine;
using UnityEngine.UI;


public class CrazyGolfScoreBoard : MonoBehaviour
{
  private class GolfScoreWindowBig
  {
    public Image faces;
    public Text scoreText;
    public Text timeText;

    public void UpdateScore(int score, float time)
    {
      // Fill is score over nine, so 3 gives 0.33. The text is 0 at 3, has a minus sign above 3 (5
      // shows -2) and a plus sign below (1 shows +2).
      faces.fillAmount = score / 9f;
      if (score == 3)
      {
        scoreText.text = "0";
      }
      else if (score > 3)
      {
        scoreText.text = ("-" + (score - 3));
      }
      else
      {
        scoreText.text = ("+" + (3 - score));
      }
    }
  }

  private GolfScoreWindowBig[] scoreWindows;

  void Start()
  {
    scoreWindows = new GolfScoreWindowBig[9];
    for (int i = 0; i < 9; ++i)
    {
      Transform windowTransform = transform.Find("Window" + (i + 1));
      GolfScoreWindowBig window = new GolfScoreWindowBig();
      window.faces = windowTransform.Find("WindowFaces").GetComponent<Image>();
      window.scoreText = windowTransform.Find("ScoreText").GetComponent<Text>();
      // Each window is filled with its own index as a sample score.
      window.UpdateScore(i, 123f);

      scoreWindows[i] = window;
    }
  }

  void Update()
  {

  }
}
