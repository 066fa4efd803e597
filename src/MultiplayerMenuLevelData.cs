/*
 * Holds the multiplayer menu's shared static state: the level tables, the LevelType enum that
 * indexes them, lobby, mode and round settings, and four-slot arrays of per-player look data.
 * StorePlayerSettings copies caller-supplied arrays into those per-player slots, and
 * LevelTypeAllowed reads the levelTypeEnabled flag for one level type. Because every member is
 * static, whatever is written here stays in place across scene loads until it is overwritten.
 * LevelType, levelTypeEnabled and levelNames must stay in step, since the arrays are indexed by
 * the enum's integer value; the network lobby also depends on this when it maps arena numbers
 * through levelNames.
 */
using UnityEngine;

public static class MultiplayerMenuLevelData
{
    /// <summary>
    /// Tests only the first hat slot, which stays null until StorePlayerSettings receives a hat
    /// array whose first sprite is non-null.
    /// </summary>
    public static void BlankDebugSetupIfNull()
    {
        if (sPlayerHatsRef[0] == null)
        {
            Color[] colors = new Color[]
            {
            Color.red, Color.blue, Color.green, Color.yellow
            };
            Sprite[] s = new Sprite[0];
        }
    }

    /// <summary>
    /// Copies each argument into the matching static per-player array, slot by slot, up to
    /// whichever length is shorter. Extra entries in a longer argument are ignored, and a shorter
    /// argument leaves the remaining slots with their earlier values, so a two-colour array
    /// rewrites slots 0 and 1 and keeps slots 2 and 3. Every argument must be non-null, because
    /// each loop reads its Length.
    /// </summary>
    public static void StorePlayerSettings(
    Color[] teamColours, Sprite[] playerHat, Vector3[] hatOffset,
    Sprite[] teamBG, Sprite[] teamBar, Texture[] cueTextures, Sprite[] teamSpotlight,
    string[] playerNames)
    {
        // The bound comes from the static array and the break from the argument, so the index
        // never passes the end of either one; the seven loops below follow the same pattern.
        for (int i = 0; i < sPlayerColorsRef.Length; i++)
        {
            if (i >= teamColours.Length)
            {
                break;
            }
            sPlayerColorsRef[i] = teamColours[i];
        }
        for (int i = 0; i < sPlayerHatsRef.Length; i++)
        {
            if (i >= playerHat.Length)
            {
                break;
            }
            sPlayerHatsRef[i] = playerHat[i];
        }
        for (int i = 0; i < sPlayerHatOffset.Length; i++)
        {
            if (i >= hatOffset.Length)
            {
                break;
            }
            sPlayerHatOffset[i] = hatOffset[i];
        }
        for (int i = 0; i < sPlayerTeamBG.Length; i++)
        {
            if (i >= teamBG.Length)
            {
                break;
            }
            sPlayerTeamBG[i] = teamBG[i];
        }
        for (int i = 0; i < sPlayerTeamBar.Length; i++)
        {
            if (i >= teamBar.Length)
            {
                break;
            }
            sPlayerTeamBar[i] = teamBar[i];
        }
        for (int i = 0; i < sPlayerTeamCue.Length; i++)
        {
            if (i >= cueTextures.Length)
            {
                break;
            }
            sPlayerTeamCue[i] = cueTextures[i];
        }
        for (int i = 0; i < sPlayerTeamSpotlight.Length; i++)
        {
            if (i >= teamSpotlight.Length)
            {
                break;
            }
            sPlayerTeamSpotlight[i] = teamSpotlight[i];
        }
        for (int i = 0; i < sPlayerName.Length; i++)
        {
            if (i >= playerNames.Length)
            {
                break;
            }
            sPlayerName[i] = playerNames[i];
        }
    }

    /// <summary>
    /// kAny (-1) and Count (18) are rejected first because neither has a flag: kAny would index
    /// below zero and Count one past the last entry. Any other value indexes levelTypeEnabled
    /// directly, so kHockey (3) returns levelTypeEnabled[3], which is true, while kTable2 (11)
    /// returns false.
    /// </summary>
    public static bool LevelTypeAllowed(LevelType lt)
    {
        if (lt == LevelType.kAny || lt == LevelType.Count)
        {
            return false;
        }
        return levelTypeEnabled[(int)lt];
    }

    /// <summary>
    /// One flag per LevelType from kTableTest (0) to kRandom (17), in enum order, with the trailing
    /// labels naming each slot's type. A new LevelType needs a flag at the same position, or
    /// LevelTypeAllowed will read the wrong flag or run past the array.
    /// </summary>
    public static bool[] levelTypeEnabled =
    {
        false, //Table Test
        false, //Table
        true, //Table Time
        true, //Hockey
        true, //Survival
        true, //FarmHerd
        true, //Sumo
        true, //Graveyard
        true, //King of the Hat
        true, //Cowboy Town
        true, //Hide and Seek
        false, //Table 2
        true, //Recolor
        true, //Regions
        true, //Hole Avoider
        true, //Candles
        true, //Climbing
        true, //Random
    };

    public enum GameMode
    {
        kRandom,
        kTable,
    }

    public enum LobbyType
    {
        kLocal,
        kOnline,
    }

    /// <summary>
    /// With kAny set to -1, kTableTest gets 0 and each later type the next integer, which is the
    /// index used into levelTypeEnabled and levelNames. Count ends up equal to the number of real
    /// types (18), and LevelTypeAllowed rejects it as a level.
    /// </summary>
    public enum LevelType
    {
        kAny = -1,
        kTableTest,
        kTable,
        kTableTime,
        kHockey,
        kSurvival,
        kFarmHerd,
        kSumo,
        kGraveyard,
        kKingOfTheHat,
        kCowboyTown,
        kHideAndSeek,
        kTable2,
        kRecolor,
        kRegions,
        kHoleAvoider,
        kCandles,
        kClimbing,
        kRandom,
        Count,
    }

    public const int MAX_ROUNDS = 10;

    /// <summary>
    /// Entry i has gameType equal to LevelType i for i from 0 (kTableTest) to 11 (kTable2), so the
    /// array index and the enum value agree. The network lobby sends a LevelType as an integer
    /// arena and turns it back with levelNames[arena].gameType, so any type from kRecolor (12)
    /// upward falls outside this array and arrives as kRandom. Hockey is the only entry capped at
    /// two players, and survival is the only one with playableOnline false.
    /// </summary>
    public static LevelData[] levelNames =
    {
        new LevelData{ levelName = "level_Multiplayer_TableTest", gameType = LevelType.kTableTest, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLETEST },
        new LevelData{ levelName = "level_Multiplayer_Table", gameType = LevelType.kTable, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLE },
        new LevelData{ levelName = "level_Multiplayer_TableTime", gameType = LevelType.kTableTime, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLETIME },
        new LevelData{ levelName = "level_Multiplayer_hockey", gameType = LevelType.kHockey, playableOnline = true, minPlayers = 2, maxPlayers = 2, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_HOCKEY },
        new LevelData{ levelName = "level_Multiplayer_SurvivalZombie", gameType = LevelType.kSurvival, playableOnline = false, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SURVIVAL },
        new LevelData{ levelName = "level_Multiplayer_FarmHerd", gameType = LevelType.kFarmHerd, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_FARMHERD },
        new LevelData{ levelName = "level_Multiplayer_CueSumo", gameType = LevelType.kSumo, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SUMO },
        new LevelData{ levelName = "level_Multiplayer_Graveyard", gameType = LevelType.kGraveyard, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_GRAVESCORE },
        new LevelData{ levelName = "level_Multiplayer_KingOfTheHat", gameType = LevelType.kKingOfTheHat, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_KINGOFTHEHAT },
        new LevelData{ levelName = "level_Multiplayer_CowboyTown", gameType = LevelType.kCowboyTown, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_COWBOYTOWN },
        new LevelData{ levelName = "level_Multiplayer_HideAndSeek", gameType = LevelType.kHideAndSeek, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_HIDEANDSEEK },
        new LevelData{ levelName = "level_Multiplayer_Table2", gameType = LevelType.kTable2, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLE2 },
    };

    /// <summary>
    /// One selectable arena: its level name, level type, online flag, minimum and maximum player
    /// count, and the text key for its label.
    /// </summary>
    public class LevelData
    {
        public string levelName;
        public LevelType gameType;
        public bool playableOnline;
        public int minPlayers;
        public int maxPlayers;
        public PoolPanicLanguage.Words word;
    };

    public static string nextLevel;

    /// <summary>
    /// Same shape as LevelData plus ignoreAlts; name defaults to empty and playableOnline to true,
    /// so an entry that leaves them out is an online level with an empty name.
    /// </summary>
    public class NetRandomLevelData
    {
        public string name = string.Empty;
        public LevelType gameType;
        public bool playableOnline = true;
        public int[] ignoreAlts;
        public int minPlayers;
        public int maxPlayers;
        public PoolPanicLanguage.Words word;
    };
    /// <summary>
    /// Sixteen entries covering kTableTime through kClimbing; kTableTest, kTable, kTable2 and
    /// kRandom have none. kRegions appears three times, with a separate level for exactly 2, 3 and
    /// 4 players (minPlayers equal to maxPlayers), so a search by type alone finds three entries
    /// that differ only in name and player count. ignoreAlts is null in every entry.
    /// </summary>
    public static NetRandomLevelData[] randomLevelNames =
    {
        new NetRandomLevelData { name = "level_Multiplayer_TableTime", gameType = LevelType.kTableTime, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLETIME },
        new NetRandomLevelData { name = "level_Multiplayer_hockey", gameType = LevelType.kHockey, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 2, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_HOCKEY },
        new NetRandomLevelData { name = "level_Multiplayer_SurvivalZombie", gameType = LevelType.kSurvival, ignoreAlts = null, playableOnline = false, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SURVIVAL },
        new NetRandomLevelData { name = "level_Multiplayer_FarmHerd", gameType = LevelType.kFarmHerd, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_FARMHERD },
        new NetRandomLevelData { name = "level_Multiplayer_CueSumo", gameType = LevelType.kSumo, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SUMO },
        new NetRandomLevelData { name = "level_Multiplayer_Graveyard", gameType = LevelType.kGraveyard, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_GRAVE },
        new NetRandomLevelData { name = "level_Multiplayer_KingOfTheHat", gameType = LevelType.kKingOfTheHat, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_KINGOFTHEHAT },
        new NetRandomLevelData { name = "level_Multiplayer_CowboyTown", gameType = LevelType.kCowboyTown, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_COWBOYTOWN },
        new NetRandomLevelData { name = "level_Multiplayer_HideAndSeek", gameType = LevelType.kHideAndSeek, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_HIDEANDSEEK },
        new NetRandomLevelData { name = "level_Multiplayer_Recolour", gameType = LevelType.kRecolor, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_RECOLOUR },
        new NetRandomLevelData { name = "level_Multiplayer_Regions", gameType = LevelType.kRegions, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 2, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_REGIONS },
        new NetRandomLevelData { name = "level_Multiplayer_Regions3", gameType = LevelType.kRegions, ignoreAlts = null, playableOnline = true, minPlayers = 3, maxPlayers = 3, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_REGIONS },
        new NetRandomLevelData { name = "level_Multiplayer_Regions4", gameType = LevelType.kRegions, ignoreAlts = null, playableOnline = true, minPlayers = 4, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_REGIONS },
        new NetRandomLevelData { name = "level_Multiplayer_HoleAvoider", gameType = LevelType.kHoleAvoider, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_HOLEAVOIDER },
        new NetRandomLevelData { name = "level_Multiplayer_Candles", gameType = LevelType.kCandles, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_CANDLES },
        new NetRandomLevelData { name = "level_Multiplayer_Climbing", gameType = LevelType.kClimbing, ignoreAlts = null, playableOnline = true, minPlayers = 2, maxPlayers = 4, word = PoolPanicLanguage.Words.MultiplayerMenuGameLevel_CLIMBING },
    };

    /// <summary>
    /// Starting values before any menu writes them: five rounds, a local lobby, the kTable level
    /// type and random mode.
    /// </summary>
    public static int roundCount = 5;
    public static LobbyType lobbyType = LobbyType.kLocal;
    public static LevelType gameType = LevelType.kTable;
    public static GameMode gameMode = GameMode.kRandom;

    /// <summary>
    /// This and the arrays below hold four per-player slots, indexed 0 to 3 and filled by
    /// StorePlayerSettings. Colours start white and hat offsets zero, the sprite and texture arrays
    /// start with null slots, and names start empty.
    /// </summary>
    public static Color[] sPlayerColorsRef =
    {
        Color.white, Color.white, Color.white, Color.white,
    };

    // Sprite array of size 4
    public static Sprite[] sPlayerHatsRef = new Sprite[4];


    // Array of Vector3 with size 4
    public static Vector3[] sPlayerHatOffset =
    {
        Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero,
    };

    // Array of Texture with size 4
    public static Texture[] sPlayerTeamCue = new Texture[4];

    // Array of Sprite with size 4
    public static Sprite[] sPlayerTeamBG = new Sprite[4];


    // Array of Sprite with size 4
    public static Sprite[] sPlayerTeamBar = new Sprite[4];


    // Array of Sprite with size 4
    public static Sprite[] sPlayerTeamSpotlight = new Sprite[4];


    // Array of String with size 4
    public static string[] sPlayerName = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };
}
