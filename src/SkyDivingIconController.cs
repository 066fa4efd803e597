/*
 * Fills in the result-screen icons for the last played level at Start. For each of the four trophy
 * kinds it shows a previous-best icon only when the level has that trophy and the saved state
 * compares greater than the current one. That icon is tinted from MEDAL_COLORS. The current icon
 * is tinted or labelled unless its state is None.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class SkyDivingIconController : MonoBehaviour
{
    public SpriteRenderer trophyTimebase;
    public SpriteRenderer trophyTime;

    public SpriteRenderer trophyShotsbase;
    public SpriteRenderer trophyShots;
    public TMP_Text trophyShotsText;

    public SpriteRenderer trophyAllbase;
    public SpriteRenderer trophyAll;

    public SpriteRenderer trophyNoFoulbase;
    public SpriteRenderer trophyNoFoul;

    public TMP_Text shotsTakenText;

    public SpriteRenderer prevTrophyTime;
    public SpriteRenderer prevTrophyShots;
    public TMP_Text prevTrophyShotsText;
    public SpriteRenderer prevTrophyAll;
    public SpriteRenderer prevTrophyNoFoul;

    private Vector3 tv;

    // Use this for initialization
    void Start()
    {
        // ForcePhysicsFalse is set for the duration of Start and reset at its end.
        iTween.ForcePhysicsFalse = true;
        // Saved data for the last played area and level. When it is null, every saved comparison
        // below fails, so the previous-best icons are hidden.
        LevelSaveData prevLevelData = GameController.Instance != null ? GameController.Instance.saveData.GetLevelData(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel) : null;

        Hashtable hash = new Hashtable();
        float delay = 1.25f;
        hash.Add("time", 0.75f);
        hash.Add("delay", delay);
        hash.Add("x", 0.1f);
        hash.Add("y", 0.1f);
        hash.Add("z", 0.1f);

        // When no level is recorded as opened, the has-trophy checks are skipped and the saved
        // comparison alone decides.
        if (GameController.Instance.currentLevelOpened != null && !GameController.Instance.currentLevelOpened.hasTrophyTimer)
        {
            prevTrophyTime.gameObject.SetActive(false);
        }
        else if (prevLevelData != null && prevLevelData.trophyTime > GameController.Instance.currentTimeTrophy)
        {
            // The trophy state's enum value is the index into MEDAL_COLORS.
            prevTrophyTime.color = MapTrophyDisplay.MEDAL_COLORS[(int)prevLevelData.trophyTime];
        }
        else
        {
            prevTrophyTime.gameObject.SetActive(false);
        }
        // A None current state leaves the icon's color as set in the scene.
        if (GameController.Instance.currentTimeTrophy != LevelSaveData.TrophyState.None)
        {
            trophyTime.color = MapTrophyDisplay.MEDAL_COLORS[(int)GameController.Instance.currentTimeTrophy];
        }

        if (GameController.Instance.currentLevelOpened != null && !GameController.Instance.currentLevelOpened.hasTrophyShotCount)
        {
            prevTrophyShots.gameObject.SetActive(false);
            prevTrophyShotsText.gameObject.SetActive(false);
        }
        else if (prevLevelData != null && prevLevelData.trophyShotsTaken > GameController.Instance.currentShotsTakenTrophy)
        {
            // The previous shots icon and its text share one color, and the text shows the level's
            // trophyShots figure.
            prevTrophyShotsText.color = prevTrophyShots.color = MapTrophyDisplay.MEDAL_COLORS[(int)prevLevelData.trophyShotsTaken];
            if (GameController.Instance.currentLevelOpened != null) { prevTrophyShotsText.text = (GameController.Instance.currentLevelOpened.trophyShots.ToString()); }
        }
        else
        {
            prevTrophyShots.gameObject.SetActive(false);
            prevTrophyShotsText.gameObject.SetActive(false);
        }
        if (GameController.Instance.currentShotsTakenTrophy != LevelSaveData.TrophyState.None)
        {
            // The current shots icon is labelled with the level's trophyShots figure instead of
            // being tinted.
            trophyShotsText.text = GameController.Instance.currentLevelOpened.trophyShots.ToString();
        }

        if (GameController.Instance.currentLevelOpened != null && !GameController.Instance.currentLevelOpened.hasTrophyAllBalls)
        {
            prevTrophyAll.gameObject.SetActive(false);
        }
        else if (prevLevelData != null && prevLevelData.trophyAllBalls > GameController.Instance.currentAllPottedTrophy)
        {
            prevTrophyAll.color = MapTrophyDisplay.MEDAL_COLORS[(int)prevLevelData.trophyAllBalls];
        }
        else
        {
            prevTrophyAll.gameObject.SetActive(false);
        }
        if (GameController.Instance.currentAllPottedTrophy != LevelSaveData.TrophyState.None)
        {
            trophyAll.color = MapTrophyDisplay.MEDAL_COLORS[(int)GameController.Instance.currentAllPottedTrophy];
        }
        if (GameController.Instance.currentLevelOpened != null && !GameController.Instance.currentLevelOpened.hasTrophyNoFouls)
        {
            prevTrophyNoFoul.gameObject.SetActive(false);
        }
        else if (prevLevelData != null && prevLevelData.trophyNoFoul > GameController.Instance.currentNoFoulTrophy)
        {
            prevTrophyNoFoul.color = MapTrophyDisplay.MEDAL_COLORS[(int)prevLevelData.trophyNoFoul];
        }
        else
        {
            prevTrophyNoFoul.gameObject.SetActive(false);
        }
        // Shots taken are written as the number followed by the localized ShotsTaken_SHOTS word.
        shotsTakenText.text = GameController.Instance.lastShotsTaken + PoolPanicLanguage.GetText(PoolPanicLanguage.Words.ShotsTaken_SHOTS);
        if (GameController.Instance.currentNoFoulTrophy != LevelSaveData.TrophyState.None)
        {
            trophyNoFoul.color = MapTrophyDisplay.MEDAL_COLORS[(int)GameController.Instance.currentNoFoulTrophy];
        }
        iTween.ForcePhysicsFalse = false;
    }

    void TrophyIconUpdatez(Transform uiDisplayTransform, SpriteRenderer spriteRenderer, bool won)
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
