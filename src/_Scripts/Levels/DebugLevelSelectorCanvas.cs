/*
 * Debug menu, driven by player 0's menu input, for picking an area and then a level from the game
 * properties and loading it. Start builds a table from status to colour, picks the starting
 * selection from the last played area and level, and draws both lists. FixedUpdate runs a
 * two-state selector with a press cooldown: in area mode up and down move the area and OK switches
 * to level mode; in level mode up and down move the level, cancel returns, and OK loads the level.
 * Each move redraws the lists with rich-text colour tags. FillAreaList and FillLevelList store the
 * level count of the shown area in currentLevelCount, which NextLevel and PreviousLevel use to
 * wrap.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using Rugs;
public class DebugLevelSelectorCanvas : MonoBehaviour {
    private int currentArea;
    private int currentLevel;
    private int currentLevelCount;

    public Text areaListText;
    public Text areaLableText;
    public Text levelListText;
    public Text levelLableText;
    public Text levelData;
    public string selectedColor;
    public string unselectedColor;
    /// <summary>
    /// Maps a level's status text to the hex colour used in its rich-text tag. The empty key covers
    /// levels whose status is null.
    /// </summary>
    private Dictionary<string, string> statusColours;
    private bool buttonReleased;
    /// <summary>
    /// Cooldown in seconds. allowPressTime counts down every fixed step, and each accepted press
    /// sets it again, so a held button repeats at most once per cooldown.
    /// </summary>
    private float allowPressTimeMAX = 0.2f;
    private float allowPressTime = 0.0f;

    private PoolPanicPlayer player;


    private ScreenState screenState;
    private enum ScreenState {
        SelectingArea,
        SelectingLevel,
    }

    void Start() {
        player = PoolPanicPlayerManager.Instance.GetPlayer(0);

        statusColours = new Dictionary<string, string>();
        statusColours.Add(string.Empty, "#cccccc");
        statusColours.Add("File Made", "#FFFFFF");
        statusColours.Add("Rough Shape", "#990000");
        statusColours.Add("Rough Mockup", "#FFcc00");
        statusColours.Add("Working Level", "#cccc00");
        statusColours.Add("Artwork OK", "#006600");
        statusColours.Add("Artwork Good", "#009900");
        statusColours.Add("Good", "#00FF00");

        screenState = ScreenState.SelectingArea;   // start by selecting areas not levels
        levelLableText.color = Color.white;
        areaLableText.color = Color.red;


        if (GameController.Instance != null) {
            currentArea = GameController.Instance.LastPlayedArea;
            // A negative last-played value is clamped to the first entry so the list indexes stay
            // in range.
            if (currentArea < 0) currentArea = 0;
            currentLevel = GameController.Instance.LastPlayedLevel;
            if (currentLevel < 0) currentLevel = 0;
            FillAreaList(currentArea);
            FillLevelList(currentArea, currentLevel);
        }
        else {
            FillAreaList(0);
            FillLevelList(0, 0);
        }
    }

    void FixedUpdate() {
        // The timer keeps falling below zero while idle, so a press is accepted as soon as it is
        // zero or less.
        allowPressTime -= Time.fixedDeltaTime;

        if (screenState == ScreenState.SelectingArea) {
            if (player.Input.GetMenuUp() && allowPressTime <= 0) {
                PreviousArea();
                allowPressTime = allowPressTimeMAX;
            }
            else if (player.Input.GetMenuDown() && allowPressTime <= 0) {
                NextArea();
                allowPressTime = allowPressTimeMAX;
            }
            else if (player.Input.GetOKButton(false) && allowPressTime <= 0) {
                // The label in red marks which list up and down currently move.
                screenState = ScreenState.SelectingLevel;
                areaLableText.color = Color.white;
                levelLableText.color = Color.red;
                allowPressTime = allowPressTimeMAX;
            }
        }
        else {
            if (player.Input.GetMenuUp() && allowPressTime <= 0) {
                PreviousLevel();
                allowPressTime = allowPressTimeMAX;
            }
            else if (player.Input.GetMenuDown() && allowPressTime <= 0) {
                NextLevel();
                allowPressTime = allowPressTimeMAX;
            }
            else if (player.Input.GetCancel() && allowPressTime <= 0) {
                screenState = ScreenState.SelectingArea;
                levelLableText.color = Color.white;
                areaLableText.color = Color.red;
                allowPressTime = allowPressTimeMAX;
            }
            else if (player.Input.GetOKButton(false) && allowPressTime <= 0) {
                // Game items are reset before the chosen area and level load asynchronously.
                GameController.ResetGameItems();
                GameController.LoadGameLevelAsync(currentArea, currentLevel, true);
                // Four seconds of cooldown blocks further presses while the level loads.
                allowPressTime = 4;
            }
        }

    }

    private void NextLevel() {
        currentLevel++;

        // Wraps using the count from the last list redraw. With 5 levels, moving down from 4 gives
        // 0, and PreviousLevel moves from 0 to 4.
        if (currentLevel >= currentLevelCount) {
            currentLevel = 0;
        }

        FillLevelList(currentArea, currentLevel);
    }

    private void PreviousLevel() {
        currentLevel--;

        if (currentLevel <= -1) {
            currentLevel = currentLevelCount - 1;
        }

        FillLevelList(currentArea, currentLevel);
    }

    private void NextArea() {
        currentArea++;

        if (currentArea >= GameController.Instance.gameProperties.areaNames.Length) {
            currentArea = 0;
        }
        // The level goes back to 0 on an area change because the new area may have fewer levels
        // than the old index.
        currentLevel = 0;
        FillAreaList(currentArea);
        FillLevelList(currentArea, currentLevel);
    }

    private void PreviousArea() {
        currentArea--;

        if (currentArea <= -1) {
            // Wraps to the last area, e.g. with 3 areas moving up from 0 gives 2.
            currentArea = GameController.Instance.gameProperties.areaNames.Length - 1;
        }
        currentLevel = 0;
        FillAreaList(currentArea);
        FillLevelList(currentArea, currentLevel);
    }

    private void FillAreaList(int index = 0) {
        if (index < 0) {
            index = 0;
        }
        string outputString = string.Empty;

        for (int i = 0; i < GameController.Instance.gameProperties.areaNames.Length; i++) {
            GamePropertiesArea area = GameController.Instance.gameProperties.GetAreaByIndex(i);
            outputString += "<color=";
            if (i == index) {
                outputString += selectedColor;
                // Only the selected area sets currentLevelCount, so it matches the area shown in
                // the level list.
                currentLevelCount = area.levels.Length;
            }
            else {
                outputString += unselectedColor;
            }

            outputString += ">"
              + area.name
              + "</color>\n";
        }
        areaListText.text = outputString;
    }

    private void FillLevelList(int areaIndex, int index = 0) {
        if (index < 0) {
            index = 0;
        }
        if (areaIndex < 0) {
            areaIndex = 0;
        }

        string outputString = string.Empty;
        GamePropertiesArea area = GameController.Instance.gameProperties.GetAreaByIndex(areaIndex);
        currentLevelCount = area.levels.Length;

        for (int i = 0; i < currentLevelCount; i++) {
            GamePropertiesLevel level = area.levels[i];
            outputString += "<color=";
            // The selected entry gets a marker in the selected colour, "#EMPTY" for a null status
            // or "#" otherwise, and also fills the description panel. A new colour tag then opens
            // for the name.
            if (i == index) {
                FillLevelDescription(level);
                if (level.status == null) {
                    outputString += selectedColor + ">#EMPTY</color><color=";
                }
                else {
                    outputString += selectedColor + ">#</color><color=";
                }
            }
            string col;
            // Adding a null status to an empty string gives "", which finds the grey entry. A
            // status not in the table leaves col null, so the tag gets no colour value.
            string statusKey = string.Empty + level.status;
            statusColours.TryGetValue(statusKey, out col);
            outputString += col;

            outputString += ">"
              + level.name
              + "</color>\n";
        }
        levelListText.text = outputString;
    }

    private void FillLevelDescription(GamePropertiesLevel level) {
        string outputString = string.Empty;

        outputString += level.description + "\n";

        string col;
        string statusKey = string.Empty + level.status;
        statusColours.TryGetValue(statusKey, out col);

        // The status text is shown in its own table colour, so it matches its entry in the level
        // list.
        outputString += "Status : " + "<color=" + col + ">" + level.status + "</color>\n";

        if (level.status == null) {
            outputString += "<color=" + col + ">THIS LEVEL HAS NO STATUS AND IS LIKELY NOT IN THIS BUILD</color>\n";
        }
        outputString += "Level Idea :" + level.generalVibe + "\n";

        outputString += "Balls needed to activate 8 ball :" + level.ballsNeededToActivate8 + "\n";
        outputString += "Notes :" + level.notes + "\n";
        // A buildIndex of -1 from the scene lookup adds a note naming the scene stored in
        // level.level.
        if (SceneManager.GetSceneByName(level.level).buildIndex == -1) {
            outputString += "Scene not in project. Add  :" + level.level + "\n";
        }
        levelData.text = outputString;
    }


}
