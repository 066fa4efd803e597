using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tower room's achievement panel: while the white ball stands on an achievement's plaque it shows that
/// achievement's picture, name and description, greyed out while the achievement is not yet won.
/// </summary>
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

    // Not every achievement has each text in the language table.
    static string Word(string key)
    {
        PoolPanicLanguage.Words word;
        if (System.Enum.TryParse(key, out word))
        {
            return PoolPanicLanguage.GetText(word);
        }
        return string.Empty;
    }
}
