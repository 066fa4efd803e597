/*
 * Shows one achievement's icon, name and description on a panel, all three tinted by whether it is
 * won, and hides it again. Awake registers the single instance and hides the panel; callers reach
 * it through Instance and call ShowAchievement or Hide.
 */
using UnityEngine;
using UnityEngine.UI;

// the tower room's panel showing the achievement whose plaque the white ball stands on, greyed out until won
public class AchievementCanvas : MonoBehaviour
{
    public static AchievementCanvas Instance;

    public GameObject panel;
    public Image icon;
    public Text nameText;
    public Text descriptionText;
    public Color achievedColour = Color.white;
    public Color notAchievedColour = Color.grey;

    void Awake()
    {
        Instance = this;
        panel.SetActive(false);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ShowAchievement(int index, Sprite sprite, bool achieved)
    {
        icon.sprite = sprite;
        // Keys are built from the index, e.g. index 3 gives NEW_ACHIEVEMENT_1_3; Word throws if no
        // Words member has that name.
        nameText.text = Word("NEW_ACHIEVEMENT_1_" + index);
        descriptionText.text = Word("NEW_ACHIEVEMENT_DESC_1_" + index);

        Color colour = achieved ? achievedColour : notAchievedColour;
        icon.color = colour;
        nameText.color = colour;
        descriptionText.color = colour;

        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }

    static string Word(string key)
    {
        return PoolPanicLanguage.GetText(System.Enum.Parse<PoolPanicLanguage.Words>(key));
    }
}
