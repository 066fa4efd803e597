using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Story mode counter of the balls still to pot before the black ball can be potted.
/// </summary>
public class BallCounterUI : MonoBehaviour
{
    public Text countText;

    int shownCount = -1;

    void Update()
    {
        if (StoryMode.StoryInstance == null)
        {
            return;
        }

        int count = Mathf.Max(0, StoryMode.StoryInstance.ballsPottedToActivateBlackBall);
        if (count != shownCount)
        {
            shownCount = count;
            countText.text = count.ToString();
        }
    }
}
