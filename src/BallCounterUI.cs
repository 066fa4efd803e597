using UnityEngine;
using UnityEngine.UI;

// story mode's count of the balls left before the black ball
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
