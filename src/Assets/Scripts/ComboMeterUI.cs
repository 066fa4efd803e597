/*
 * Each frame mirrors the endless mode's combo count and combo timer; neither shows until the count
 * passes 1, and the text is rebuilt only when the count changes.
 */
using UnityEngine;
using UnityEngine.UI;

// Panic mode's combo meter
public class ComboMeterUI : MonoBehaviour
{
    public Text comboText;
    public Image timerBar;

    int shownCombo = -1;

    void Update()
    {
        EndlessMode.EndlessMode endless = EndlessMode.EndlessMode.EndlessInstance;
        if (endless == null)
        {
            return;
        }

        int combo = endless.ComboCount;
        if (combo != shownCombo)
        {
            shownCombo = combo;
            comboText.text = "x" + combo;
            comboText.enabled = combo > 1;
        }

        float timerMax = endless.Properties.ComboTimerMax;
        // A zero or negative ComboTimerMax empties the bar instead of dividing by it.
        timerBar.fillAmount = timerMax > 0f ? Mathf.Clamp01(endless.ComboTimer / timerMax) : 0f;
        timerBar.enabled = combo > 1;
    }
}
