using UnityEngine;
using System.Runtime;
using System.Collections;
using System.Collections.Generic;

using Rugs.XNet.Unity.UI;

public class MapController : MonoBehaviour
{
    DebugMenuItemToggle dmCheat = null;
    DebugMenuItemSubmenu cheatsMenu = null;

    public static bool UseGlider = false;
    public static bool JustStartedHardMode = false;
    public GameObject playerGameObject;

    internal static MapController Instance = null;
    public Transform towerPrayerPointExit;
    public ComponentWithLevelAndArea[] tavernSigns;
    public RugsPoly crazyGolfPoly;

    bool usedGlider = false;

    void Awake()
    {
        GameController.Instance.CurrentScene = GameController.SceneTypes.Map;
        Instance = this;
        if (UseGlider)
            StartUseGlider();
    }

    // Use this for initialization
    void Start()
    {
        GameController.Instance.GameMode = GameController.GameModes.Story;
        GameController.Instance.CurrentScene = GameController.SceneTypes.Map;

        GameController.ResetBallPeople();

        if ( !(GameController.Instance.onTheFinalRail || usedGlider || (GameController.Instance.towerRoomExitedFromDoor && GameController.Instance.lastTowerRoomIndex != -1)) &&
            !(GameController.Instance.PreviousScene == GameController.SceneTypes.Scene && GameController.Instance.CurrentScene == GameController.SceneTypes.Map &&
              !string.IsNullOrEmpty(GameController.Instance.sceneExitPointMapTriggerName))
            )
        {

            if (GameController.Instance.LastPlayedArea == 18)
            {
                StartCoroutine(PlaceWhiteBallOnTower());
            }
            else if (GameController.Instance.LastPlayedArea == 19)
            {
                for (int i = 0; i < tavernSigns.Length; ++i)
                {
                    if (tavernSigns[i].levelIndex == GameController.Instance.LastPlayedLevel)
                    {
                        RugsPoly rp = tavernSigns[i].transform.parent.parent.GetComponent<RugsPoly>();
                        if (rp != null)
                            StartCoroutine(PlaceWhiteBall(rp.GetGlobalPoint(0)));
                        break;
                    }
                }
                    
            }
            else if (GameController.Instance.LastPlayedArea == 10)
                StartCoroutine(PlaceWhiteBall(crazyGolfPoly.GetGlobalPoint(1)));
        }


    }

    IEnumerator PlaceWhiteBall(Vector3 pos)
    {
        int count = 0;
        while (count < 2)
        {
            WorldWhiteBallController3D.instance.setPosition(pos);
            MapCameraController1.Instance.JumpToPlayer(0, 1.5f);
            yield return null;
            ++count;
        }
        MapCameraController1.Instance.ZoomOut();
    }

    IEnumerator PlaceWhiteBallOnTower()
    {
        int count = 0;
        while (count < 5)
        {
            WorldWhiteBallController3D.instance.setPosition(towerPrayerPointExit.position);
            WorldWhiteBallController3D.instance.PutWhiteBallStraightOnTowerTop();
            yield return null;
            ++count;
        }
    }

#if DEVELOPMENT_BUILD || UNITY_EDITOR || DEBUG

    void CheatOpenLevelList()
    {
        GameController.LoadScene("debug_level_selector", 0);
    }

    void CheatResetProgress()
    {
        GameController.Instance.ResetProgress();
        GameController.LoadGameWorld(0);
    }

    void CheatHats()
    {
        GameController.Instance.saveData.cheatHatsWorn = true;
    }

    void ToggleHardMode()
    {
        GameController.Instance.saveData.hardMode = !GameController.Instance.saveData.hardMode;
    }

    void ToggleAllowFastTravel()
    {
        GameController.Instance.allowFastMapTravel = !GameController.Instance.allowFastMapTravel;
    }

#endif

    void StartUseGlider()
    {
        usedGlider = true;
        playerGameObject.GetComponent<WorldWhiteBallController3D>().enabled = false;
        playerGameObject.GetComponent<WorldMapGliding>().enabled = true;

        UseGlider = false;
    }

    public void CompleteClosestLevelMarker()
    {
        if (WorldWhiteBallController3D.instance != null && LevelMarker.selectedMarker != null)
        {
            int areaIndex = LevelMarker.selectedMarker.areaIndex;
            int levelIndex = LevelMarker.selectedMarker.levelIndex;

            GamePropertiesLevel levelProperties = GameProperties.Instance.GetLevelData ( areaIndex, levelIndex );

            GameController.Instance.saveData.SetLastLevelEntered(areaIndex, levelIndex);

            LevelSaveData.TrophyState pressureShotsTrophy = LevelSaveData.TrophyState.None;
            LevelSaveData.TrophyState noFoulTrophy = LevelSaveData.TrophyState.None;
            LevelSaveData.TrophyState gameTrophy = LevelSaveData.TrophyState.None;
            LevelSaveData.TrophyState levelTrophy = LevelSaveData.TrophyState.Gold;

            if (levelProperties != null)
                GameController.Instance.saveData.CompleteLevel(areaIndex, levelIndex, levelTrophy, pressureShotsTrophy, noFoulTrophy, gameTrophy, ref GameController.Instance.newTimeTrophy, ref GameController.Instance.newShotsTakenTrophy, ref GameController.Instance.newAllPottedTrophy, ref GameController.Instance.newNoFoul, levelProperties.includeInStoryLevelCount);

            GameController.Instance.saveData.SetLastLevelEntered( areaIndex, levelIndex );
            GameController.Instance.saveData.SetLastLevelComplete( areaIndex, levelIndex );
            GameController.Instance.completedLastLevel = true;

            GameController.Instance.CurrentScene = GameController.SceneTypes.Level;  //set to add the free shot
            GameController.LoadGameWorld(0);
        }
    }

    public void CheatCompleteGame()
    {
        CheatFinishX(GameController.Instance.GetLevelsLeftInGame() - 1);
        CheatFinishX(GameController.Instance.GetLevelsLeftInGame() - 1);
        CheatFinishX(GameController.Instance.GetLevelsLeftInGame() - 1);
        int areaIndex = 14;
        int levelIndex = 4;

        GamePropertiesLevel levelProperties = GameProperties.Instance.GetLevelData(areaIndex, levelIndex);

        GameController.Instance.saveData.SetLastLevelEntered(areaIndex, levelIndex);

        LevelSaveData.TrophyState pressureShotsTrophy = LevelSaveData.TrophyState.None;
        LevelSaveData.TrophyState noFoulTrophy = LevelSaveData.TrophyState.None;
        LevelSaveData.TrophyState gameTrophy = LevelSaveData.TrophyState.None;
        LevelSaveData.TrophyState levelTrophy = LevelSaveData.TrophyState.Gold;

        if (levelProperties != null)
            GameController.Instance.saveData.CompleteLevel(areaIndex, levelIndex, levelTrophy, pressureShotsTrophy, noFoulTrophy, gameTrophy, ref GameController.Instance.newTimeTrophy, ref GameController.Instance.newShotsTakenTrophy, ref GameController.Instance.newAllPottedTrophy, ref GameController.Instance.newNoFoul, levelProperties.includeInStoryLevelCount);

        GameController.Instance.saveData.SetLastLevelEntered(areaIndex, levelIndex);
        GameController.Instance.saveData.SetLastLevelComplete(areaIndex, levelIndex);
        GameController.Instance.completedLastLevel = true;

        GameController.LoadGameWorld(0);

    }

    public void CheatFinish25()
    {
        CheatFinishX(25);
    }

    public void CheatFinish1()
    {
        CheatFinishX(1);
    }

    public GamePropertiesLevel CheatFinishX(int x)
    {
        int completeCount = 0;

        for (int a = 0; a < GameProperties.Instance.areas.Length; a++)
        {
            GamePropertiesArea area = GameProperties.Instance.GetAreaByIndex(a);

            for (int b = 0; b < area.levels.Length; b++)
            {

                GamePropertiesLevel levelProperties = GameProperties.Instance.GetLevelData(a, b);

                LevelSaveData.TrophyState pressureShotsTrophy = LevelSaveData.TrophyState.None;
                LevelSaveData.TrophyState noFoulTrophy = LevelSaveData.TrophyState.None;
                LevelSaveData.TrophyState gameTrophy = LevelSaveData.TrophyState.None;
                LevelSaveData.TrophyState levelTrophy = LevelSaveData.TrophyState.Gold;

                if (levelProperties != null)
                {
                    bool trophiesEarned = GameController.Instance.saveData.CompleteLevel(a, b, levelTrophy, pressureShotsTrophy, noFoulTrophy, gameTrophy,
                        ref GameController.Instance.newTimeTrophy, ref GameController.Instance.newShotsTakenTrophy, ref GameController.Instance.newAllPottedTrophy, ref GameController.Instance.newNoFoul, levelProperties.includeInStoryLevelCount);

                    if (!trophiesEarned)
                    {
                        ++completeCount;
                        if (completeCount >= x)
                        {
                            MapTowerManager.instance.NotifyLevelPercentagesChanged();
                            MapTowerPin.instance.SetLevelLeftDisplay(0);
                            return levelProperties;
                        }
                    }
                }
            }
        }
        MapTowerManager.instance.NotifyLevelPercentagesChanged();
        MapTowerPin.instance.SetLevelLeftDisplay(0);
        return null;
    }

    void Update()
    {

    }

    void OnDestroy()
    {
        if (cheatsMenu != null)
            cheatsMenu.RemoveMe();

        Instance = null;
    }

    public DebugMenuItemToggle AddCheat(string title, DebugMenuItemToggle.Toggle func)
    {
        return dmCheat;
    }
}
