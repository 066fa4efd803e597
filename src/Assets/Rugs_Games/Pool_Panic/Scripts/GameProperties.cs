using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class GamePropertiesLevel
{
    public string level;                        // scene name of the map
    public string name;                         // name of the map for selection UI
    public int trophyShots;                     // score for trophy
    public int[] trophyTimes;                   // times for gold, silver, bronze trophys
    public int ballCount;                       // amount of balls that need to spawn for map
    public int ballsNeededToActivate8;          // min balls that must be removed before 8 can be potted
    public int levelHash;                       // hash of cached lower case value of the _level argument in the constructor
    public string type;                         // what type of level
    public string description;
    public string notes;
    public string status;
    public string generalVibe;
    public int levelIndex;
    public int areaIndex;

    public bool hasTrophyAllBalls;              // player gets trophy for removing all the balls
    public bool hasTrophyShotCount;             // player gets trophy for low enough shot count
    public bool hasTrophyTimer;                 // player gets trophy for low enough time
    public bool hasTrophyNoFouls;               // basically never used. would give a trophy for no scratches

    public bool includeInStoryLevelCount;       // counts toward the story mode level count
    public int trophyCount;                     // how many trophys are available for this level

    public GamePropertiesLevel(string _level, string _name, string _type)
    {
        level = _level;
        type = _type;
        name = _name;

        levelHash = Animator.StringToHash(_level.ToLower());
    }
}
public class GamePropertiesArea
{
    public string name;             // name of the area
    public GamePropertiesLevel[] levels;    // levels in this area
    public int type;                // type of groups in this array. value corresponds to the value in the _JSON/world_data file under "areas" then "type"
    public Color color;             // color UI will show for the area

    public GamePropertiesArea(string _name, int _type, int _levelCount)
    {
        name = _name;
        type = _type;
        levels = new GamePropertiesLevel[_levelCount];
    }
}

/// <summary>
/// Read the data from _JSON/world_data to organize the game based on areas & levels
/// </summary>
public class GameProperties
{
    SimpleJSON.JSONNode jNode;                      // the root of world_data.json
    JSONClass jAreas;                               // list of areas

    public GamePropertiesArea[] areas;              // list of areas in the game (ie; List of Towns, Castles, Golf Courses, etc)
    public string[] areaNames;                      // a list of very the same names of the areas. not sure why this was ever needed?
    public string[] levelNames;                     // a lizit of the levels in a specific area

    public int levelCount;                          // count all levels that are meant for the story mode
    public bool OnlyShowLevelsMarkedForInclude;     // alter how maps are listed in the level selection menu
    public bool goToDebugMenuOnLevelEnd;            // alter what happens when a player finishes a level

    public const int AREA_INDEX_UNDERGROUND = 18;   // not used
    public const int AREA_INDEX_TAVERNS = 19;       // not used
    public const int AREA_INDEX_GOLF = 10;          // used to check if a level is a golf level
    public const int LEVEL_INDEX_GOLF = 5;          // used to check if a level is a golf level


    private static GameProperties instance = null;  //this instance
    public float percentCompleteForTower = 0.88f;   // once the player has earned this many trophies they get the tower unlocked & included in story mode

    public GameProperties()
    {
        instance = this;
        jNode = JSONNode.LoadFromResources("_JSON/world_data");
        jAreas = jNode["areas"].AsObject;
        areas = new GamePropertiesArea[jAreas.Count];
        areaNames = new string[jAreas.Count];
        int areaIndex = 0;

        for (int a = 0; a < jAreas.Count; a++)
        {
            JSONNode cArea = jAreas[a];
            JSONArray cLevels = cArea["levels"].AsArray;

            GamePropertiesArea cGamePropertiesArea = new GamePropertiesArea(cArea["name"].Value, cArea["type"].AsInt, cLevels.Count);

            int levelCounter = 0;
            
            for (int l = 0; l < cLevels.Count; l++)
            {
                JSONNode cLevel = cLevels[l];

                JSONArray cStarTimes = cLevel["star_times"].AsArray;
                GamePropertiesLevel cLevelProp = new GamePropertiesLevel( cLevel["level"].Value, cLevel["name"].Value, cLevel["type"].Value );

                cLevelProp.includeInStoryLevelCount = cLevel["includeInBuild"].AsBool;
                cLevelProp.description = cLevel["description"].Value;
                cLevelProp.notes = cLevel["notes"].Value;

                cLevelProp.ballCount = cLevel["totalBallCount"].AsInt;
                cLevelProp.trophyTimes = new int[3] { cLevel["time1"].AsInt, cLevel["time2"].AsInt, cLevel["time3"].AsInt };
                cLevelProp.trophyShots = cLevel["shotsBonus"].AsInt;

                cLevelProp.hasTrophyShotCount = cLevelProp.trophyShots >= 0;
                cLevelProp.hasTrophyTimer = cLevelProp.trophyTimes[0] > 0;
                cLevelProp.hasTrophyAllBalls = cLevel["allBallTrophy"].AsInt == 1;
                cLevelProp.hasTrophyNoFouls = true;
                cLevelProp.status = (string)cLevel["status"];
                cLevelProp.generalVibe = (string)cLevel["generalVibe"];
                cLevelProp.ballsNeededToActivate8 = cLevel["activate8BallCount"].AsInt;

                cLevelProp.trophyCount = 0;

                if (cLevelProp.hasTrophyShotCount)
                    cLevelProp.trophyCount ++;

                if (cLevelProp.hasTrophyTimer)
                    cLevelProp.trophyCount ++;

                if (cLevelProp.hasTrophyAllBalls)
                    cLevelProp.trophyCount ++;

                if (cLevelProp.hasTrophyNoFouls)
                    cLevelProp.trophyCount ++;

                cLevelProp.levelIndex = levelCounter;
                cLevelProp.areaIndex = areaIndex;

                cGamePropertiesArea.levels[levelCounter] = cLevelProp;

                if(cLevelProp.includeInStoryLevelCount)
                    levelCount++;

                levelCounter ++;
            }

            if( levelCounter < cGamePropertiesArea.levels.Length)
                Array.Resize( ref cGamePropertiesArea.levels, (levelCounter) );

            if( levelCounter == 0 )
                continue;

            ColorUtility.TryParseHtmlString(cArea["color"].Value, out cGamePropertiesArea.color);
            areas[areaIndex] = cGamePropertiesArea;
            areaNames[areaIndex] = cGamePropertiesArea.name;
            areaIndex ++;
        }

        if(areas.Length != areaIndex)
        {
            Array.Resize( ref areas, areaIndex );
            Array.Resize( ref areaNames, areaIndex );
        }
    }
    public static GameProperties Instance
    {
        get
        {
            if (instance == null)
            {
                Debug.Log("GameProperties instance referenced before Instatiated");
                instance = new GameProperties();
            }
            return instance;
        }
    }

    public GamePropertiesArea GetAreaByIndex(int areaIndex)
    {
        if (areaIndex < areas.Length)
        {
            return areas[areaIndex];
        }
        else      //array index out of bounds
        {
            return null;
        }
    }
    public void GenerateLevelNameList(int areaIndex)
    {
        GamePropertiesArea cGamePropertesArea = areas[areaIndex];

        levelNames = new string[cGamePropertesArea.levels.Length];
        for (int l = 0; l < levelNames.Length; l++)
        {
            levelNames[l] = cGamePropertesArea.levels[l].name;
        }
    }

    public string GetDescriptionForLevel(int areaIndex, int levelIndex)
    {
        return areas[areaIndex].levels[levelIndex].description;
    }

    internal string GetLevelFilename(int area, int level)
    {
        return areas[area].levels[level].level;
    }

    public GamePropertiesLevel GetLevelData(int area, int level)
    {
        if (area == -1 || level == -1 || area >= areas.Length || level >= areas[area].levels.Length)
            return null;

        return areas[area].levels[level];
    }

    internal GamePropertiesLevel GetLevelDataByHash(int levelHash)
    {
        for (int a = 0; a < areas.Length; a++)
        {
            GamePropertiesArea cArea = areas[a];
            for (int l = 0; l < cArea.levels.Length; l++)
            {
                GamePropertiesLevel cLevel = cArea.levels[l];
                if (cLevel.levelHash == levelHash)
                    return cLevel;
            }
        }
        return null;
    }
}
