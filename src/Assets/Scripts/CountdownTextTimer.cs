/*
 * Shows whole seconds left on a clock and briefly flashes a signed bonus or penalty; callers push
 * the time through SetTime and gains through BonusTime, and Update only hides the bonus text when
 * its time runs out.
 */
using UnityEngine;
using UnityEngine.UI;

// Panic mode's clock and the time just gained
public class CountdownTextTimer : MonoBehaviour
{
    public Text timeText;
    public Text bonusText;
    public Color bonusColour = Color.green;
    public Color penaltyColour = Color.red;
    public float bonusShowTime = 1.5f;

    int shownSeconds = -1;
    float bonusTimer;

    void Awake()
    {
        bonusText.enabled = false;
    }

    public void SetTime(float time)
    {
        // Rounds up so the clock reads 1 until the time reaches 0, e.g. 0.2 shows 1; negative
        // times show 0.
        int seconds = Mathf.Max(0, Mathf.CeilToInt(time));
        if (seconds != shownSeconds)
        {
            shownSeconds = seconds;
            timeText.text = seconds.ToString();
        }
    }

    public void BonusTime(int time)
    {
        bonusText.text = time >= 0 ? "+" + time : time.ToString();
        bonusText.color = time >= 0 ? bonusColour : penaltyColour;
        bonusText.enabled = true;
        bonusTimer = bonusShowTime;
    }

    void Update()
    {
        if (bonusTimer > 0f)
        {
            bonusTimer -= Time.deltaTime;
            if (bonusTimer <= 0f)
            {
                bonusText.enabled = false;
            }
        }
    }
}
