/*
 * Shows an achievement icon that swaps to offSprite when save data says it is not earned; entering
 * its trigger shows the panel for index, and leaving hides it.
 */
using Rugs;
using UnityEngine;

public class TowerRoomAchievement : MonoBehaviour
{
    public Sprite offSprite;
    public int index;

    SpriteRenderer sr;

    /// <summary>
    /// Starts true; Start clears it only for an unearned achievement.
    /// </summary>
    bool achieved = true;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();

        if (!GameController.Instance.saveData.IsAchievmentAchieved(index))
        {
            achieved = false;
            sr.sprite = offSprite;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        AchievementCanvas.Instance.ShowAchievement(index, sr.sprite, achieved);
    }

    void OnTriggerExit(Collider other)
    {
        AchievementCanvas.Instance.Hide();
    }

    void Update()
    {

    }
}
