/*
 * Loads translated UI text from a JSON resource into a static array indexed by the Words enum, and
 * serves lookups from it. SetLanguageFromSystem turns Unity's system language into a two-letter
 * code, tidies it with TidyLanguageKey, and passes it to SetLanguageData, falling back to "en"
 * when that finds no usable text. SetLanguageData parses each key under the "Language" group to a
 * Words value and stores that entry's text for the chosen code. currentLanguage records the loaded
 * code so a repeat call is skipped. Both GetText overloads only read the array, so a language must
 * be set before any lookup.
 */
using UnityEngine;
using System;
using System.Text;
using SimpleJSON;

public class PoolPanicLanguage
{
	/// <summary>
	/// Each member name is looked up by its string form in the JSON "Language" group, and its
	/// implicit position gives its slot in wordsTranslated. Because matching goes by name through
	/// Enum.Parse, the JSON does not depend on these numbers.
	/// </summary>
	public enum Words
	{
		/// <summary>
		/// The explicit zero starts the numbering, so every later member is its position in the
		/// list.
		/// </summary>
		GO = 0,
		MultiplayerMenuLobbyType_ONLINE,
		MultiplayerMenuLobbyType_LOCAL,
		MultiplayerMenuPlayerCount_2,
		MultiplayerMenuPlayerCount_3,
		MultiplayerMenuPlayerCount_4,
		MultiplayerMenuGameLevel_ANY,
		MultiplayerMenuGameLevel_TABLE,
		MultiplayerMenuGameLevel_TABLETIME,
		MultiplayerMenuGameLevel_TABLEOPPCOLOUR,
		MultiplayerMenuGameLevel_MINIGOLF,
		MultiplayerMenuGameLevel_HOCKEY,
		MultiplayerMenuGameLevel_SURVIVAL,
		MultiplayerMenuGameLevel_FARMHERD,
		MultiplayerMenuGameLevel_SUMO,
		MultiplayerMenuGameLevel_GRAVE,
		MultiplayerMenuGameLevel_GRAVESCORE,
		MultiplayerMenuGameLevel_FOOTBALL,
		MultiplayerMenuGameLevel_SKI,
		MultiplayerMenuGameLevel_TABLETEST,
		MultiplayerMenuGameLevel_TERRITORY,
		MultiplayerMenuGameLevel_KINGOFTHEHAT,
		MultiplayerMenuGameLevel_LIGHTUP,
		MultiplayerMenuGameLevel_COWBOYTOWN,
		MultiplayerMenuGameLevel_HIDEANDSEEK,
		MultiplayerMenuGameLevel_TABLE2,
		MultiplayerMenuGameLevel_RANDOM,
		MultiplayerMenuRounds_ANY,
		MultiplayerMenuRounds_1,
		MultiplayerMenuRounds_2,
		MultiplayerMenuRounds_3,
		MultiplayerMenuRounds_4,
		MultiplayerMenuRounds_5,
		MultiplayerMenuColour_RED,
		MultiplayerMenuColour_YELLOW,
		MultiplayerMenuColour_GOALIE,
		MultiplayerMenuColour_MUSCLE,
		MultiplayerMenuSlotType_LOCAL,
		MultiplayerMenuSlotType_INVITE,
		MultiplayerMenuSlotType_PUBLIC,
		MultiplayerMenuSlotType_CLOSED,
		MultiplayerMenuSlotType_READY,
		MultiplayerMenuSlotType_FRIENDS,
		MultiplayerMenuSlotLocalType_READY,
		MultiplayerMenuSlotLocalType_PLAYER,
		MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN,
		MultiplayerMenuSlotLocalType_WINS,
		MultiplayerMenuGameType_PARTY,
		MultiplayerMenuGameType_TABLE,
		MultiplayerMenuContinue_CONTINUE,
		MultiplayerMenuContinue_BACK,
		MultiplayerMenuReady_READY,
		MultiplayerMenuReady_NOTREADY,
		MultiplayerMenuOverlay_CONNECTING,
		MultiplayerMenuOverlay_CONNECTERROR,
		MultiplayerMenuOverlay_CONNECTIONLOST,
		MultiplayerMenuOverlay_LEAVING,
		MultiplayerMenuOverlay_LOADING,
		MultiplayerMenuOverlay_NOTENOUGHPLAYERS,
		MultiplayerMenuOverlay_WAITINGFOROTHERS,
		MultiplayerMenuOverlay_HOSTQUIT,
		MultiplayerMenuInvite_INVITEFRIENDS,
		MultiplayerMenuLobbyTeamCol_YELLOW,
		MultiplayerMenuLobbyTeamCol_PURPLE,
		MultiplayerMenuLobbyTeamCol_GREEN,
		MultiplayerMenuLobbyTeamCol_RED,
		MultiplayerMenuLobby_STARTMATCH,
		ShotsTaken_SHOTS,
		Tutorial_WALKCOLLECT,
		Tutorial_AIMATBALLANDWAITFORLOCKON,
		Tutorial_BREAKOUTOFLOCKON,
		Tutorial_WALKWITHLOCKON,
		Tutorial_WALKWITHLOCKONTOMIDDLE,
		Tutorial_HARDSHOT,
		Tutorial_SOFTSHOT,
		Controller_LEFTSTICK,
		Controller_PUSHLEFTSTICK,
		Controller_LEFTTRIGGER,
		Controller_LEFTBUMPER,
		Controller_RIGHTSTICK,
		Controller_PUSHRIGHTSTICK,
		Controller_RIGHTTRIGGER,
		Controller_RIGHTBUMPER,
		Controller_WASD,
		Controller_HOLDLEFTMOUSEANDDRAG,
		Controller_RELEASELEFTMOUSE,
		Controller_PRESSRIGHTMOUSEBUTTON,
		Controller_PRESSMIDDLEMOUSEBUTTON,
		Level_LastManStanding,
		BonusBall_BONUSBALL,
		GotBonusBall_GOTBONUSBALL,
		EndlessModeRandomSeed_SEED,
		Multiplayer_AREYOUSURELEAVELOBBY,
		StoryNewGame_STARTINGNEWGAMEOVERWRITEPROGRESS,
		SwitchControlHelperTeamCol_YELLOW,
		SwitchControlHelperTeamCol_GREEN,
		SwitchControlHelperTeamCol_PURPLE,
		SwitchControlHelperTeamCol_RED,
		TimeShortSeconds_SECS,
		Level,
		Bonus,
		Controller_LEFTSTICK_SWITCH,
		Controller_PUSHLEFTSTICK_SWITCH,
		Controller_LEFTTRIGGER_SWITCH,
		Controller_LEFTBUMPER_SWITCH,
		Controller_RIGHTSTICK_SWITCH,
		Controller_PUSHRIGHTSTICK_SWITCH,
		Controller_RIGHTTRIGGER_SWITCH,
		Controller_RIGHTBUMPER_SWITCH,
		MENU_STORYMODE,
		MENU_PANICMODE,
		MENU_VSARENA,
		MENU_OPTIONS,
		MENU_BACK,
		MENU_INVERTAIM,
		MENU_VIBRATION,
		MENU_MUTEMUSIC,
		MENU_CONTINUE,
		MENU_BACKTOMAP,
		MENU_TROPHY_UI_ALWAYS_ON,
		MENU_SHOW_BALLS_NEEDED,
		MENU_SETTINGS,
		MENU_QUIT_TO_MAIN_MENU,
		MENU_BACK_TO_TOWER_ROOM,
		MENU_FREEZE_BACKGROUND,
		MENU_QUIT,
		Controls_TAKE_SHOT,
		Controls_SOFT_SHOT,
		Controls_AIM,
		Controls_RUN,
		Controls_BREAK_FOCUS_AIM,
		Controls_BREAK,
		Controls_USE,
		Controls_JUMP,
		Controls_SHORT_SHOT_SOUND,
		SCORE,
		TEAM,
		SWITCH_ROTATE_GRIP,
		RESULTS,
		BALLS,
		COMBO,
		FOULS,
		PRESS_BUTTONX_TO_CONTINUE,
		Controller_SPACE,
		Controller_LEFTMOUSEBUTTON,
		Controller_RIGHTMOUSEBUTTON,
		Controller_ARROW_KEYS,
		Controls_STOP,
		Controls_SHORT_TAP_SOUND,
		Tavern_TRY_AGAIN,
		Tavern_NAAAAH,
		MENU_NEW_GAME,
		MENU_BACK_TO_MENU,
		MENU_OK,
		MENU_CANCEL,
		MENU_QUIT_TO_LOBBY,
		VS,
		AUTO_SAVE_WARNING,
		TUTORIAL_CUBESTUCKONTHECUE,
		TUTORIAL_COLLECTTHECUE,
		TUTORIAL_CUECOLLECTED,
		TUTORIAL_CUECOLLECTED2,
		TUTORIAL_CUECOLLECTED3,
		TUTORIAL_CALLFIRSTBALL,
		TUTORIAL_AIMATFIRSTBALL,
		TUTORIAL_NOWFIREATFIRSTBALL,
		TUTORIAL_FIRSTBALLHIT,
		TUTORIAL_COMEBACKHERE,
		TUTORIAL_CALLSECONDBALL,
		TUTORIAL_AIMATSECONDBALL,
		TUTORIAL_WAITFORLOCKONSECONDBALL,
		TUTORIAL_BADLOCKONSECOND,
		TUTORIAL_GOODLOCKONSECOND,
		TUTORIAL_FOLLOWMEOVERHERE,
		TUTORIAL_FOLLOWMEOVERHERE2,
		TUTORIAL_FOLLOWINGGOOD,
		TUTORIAL_WALKEDTOBALLOVERPOCKETREADYTOFIRE,
		TUTORIAL_POTTEDSECONDBALL,
		TUTORIAL_SOFTERAPPROACHINTRO,
		TUTORIAL_CALLTHIRDBALL,
		TUTORIAL_AIMATTHIRDBALL,
		TUTORIAL_SOFTSHOTTHIRDBALL,
		TUTORIAL_THIRDBALLPOTTED,
		TUTORIAL_THIRDBALLPOTTED2,
		TUTORIAL_CALLALLBALLSBACK,
		TUTORIAL_ENDTUTORIAL_,
		TUTORIAL_FOLLOWEIGHTBALLIN,
		NEW_ACHIEVEMENT_1_0,
		NEW_ACHIEVEMENT_DESC_1_0,
		NEW_ACHIEVEMENT_1_1,
		NEW_ACHIEVEMENT_DESC_1_1,
		NEW_ACHIEVEMENT_1_2,
		NEW_ACHIEVEMENT_DESC_1_2,
		NEW_ACHIEVEMENT_1_3,
		NEW_ACHIEVEMENT_DESC_1_3,
		NEW_ACHIEVEMENT_1_4,
		NEW_ACHIEVEMENT_DESC_1_4,
		NEW_ACHIEVEMENT_1_5,
		NEW_ACHIEVEMENT_DESC_1_5,
		NEW_ACHIEVEMENT_1_6,
		NEW_ACHIEVEMENT_DESC_1_6,
		NEW_ACHIEVEMENT_1_7,
		NEW_ACHIEVEMENT_DESC_1_7,
		NEW_ACHIEVEMENT_1_8,
		NEW_ACHIEVEMENT_DESC_1_8,
		NEW_ACHIEVEMENT_1_9,
		NEW_ACHIEVEMENT_DESC_1_9,
		NEW_ACHIEVEMENT_1_10,
		NEW_ACHIEVEMENT_DESC_1_10,
		NEW_ACHIEVEMENT_1_11,
		NEW_ACHIEVEMENT_DESC_1_11,
		NEW_ACHIEVEMENT_1_12,
		NEW_ACHIEVEMENT_DESC_1_12,
		NEW_ACHIEVEMENT_1_13,
		NEW_ACHIEVEMENT_DESC_1_13,
		NEW_ACHIEVEMENT_1_14,
		NEW_ACHIEVEMENT_DESC_1_14,
		NEW_ACHIEVEMENT_1_15,
		NEW_ACHIEVEMENT_DESC_1_15,
		NEW_ACHIEVEMENT_1_16,
		NEW_ACHIEVEMENT_DESC_1_16,
		NEW_ACHIEVEMENT_1_17,
		NEW_ACHIEVEMENT_DESC_1_17,
		NEW_ACHIEVEMENT_1_18,
		NEW_ACHIEVEMENT_DESC_1_18,
		NEW_ACHIEVEMENT_1_19,
		NEW_ACHIEVEMENT_DESC_1_19,
		NEW_ACHIEVEMENT_1_20,
		NEW_ACHIEVEMENT_DESC_1_20,
		NEW_ACHIEVEMENT_1_21,
		NEW_ACHIEVEMENT_DESC_1_21,
		NEW_ACHIEVEMENT_1_22,
		NEW_ACHIEVEMENT_DESC_1_22,
		NEW_ACHIEVEMENT_1_23,
		NEW_ACHIEVEMENT_DESC_1_23,
		NEW_ACHIEVEMENT_1_24,
		NEW_ACHIEVEMENT_DESC_1_24,
		NEW_ACHIEVEMENT_1_25,
		NEW_ACHIEVEMENT_DESC_1_25,
		MultiplayerMenuGameLevel_RECOLOUR,
		MultiplayerMenuGameLevel_REGIONS,
		MultiplayerMenuGameLevel_HOLEAVOIDER,
		MultiplayerMenuGameLevel_CANDLES,
		MultiplayerMenuGameLevel_CLIMBING,
		DONE,
		TUTORIAL_BREAK,
		CHALK_BLOCKED,
		CHALK_UNBLOCKED,
		CHALK_EYEBALL_BLOCKED,
		CHALK_EYEBALL_UNBLOCKED,
		CHALK_CENTRE_POINTS,
		CHALK_CENTRE_POINTS_DONE,
		CHALK_CENTRE_LEVEL_MARKER,
		MENU_MUSIC_VOLUME,
		MENU_SFX_VOLUME,
		MENU_RESTART_LEVEL,
		MENU_VIBRATION_SWITCH,
		Controls_FIRE,
		NEW_ACHIEVEMENT_DESC_1_27,
		NEW_ACHIEVEMENT_1_28,
		NEW_ACHIEVEMENT_DESC_1_28,
		NEW_ACHIEVEMENT_1_29,
		NEW_ACHIEVEMENT_DESC_1_29,
		NEW_ACHIEVEMENT_1_30,
		NEW_ACHIEVEMENT_DESC_1_30,
		MENU_CONTROLLER_DISCONNECTED,
		MENU_CONTROLLER_RECONNECT_AND_PRESS,
		MENU_DROP_PLAYER_ARE_YOU_SURE,
		MENU_CANCEL_FROM_OTHER_CONTROLLER,
		CHALK_CENTRE_HARDMODE,
		LANGUAGE,
		BALLS_REQUIRED,
		DISABLE_WALK_ON_8BALL,
		DISABLE_WALK_ON_POCKET,
		END_GAME,
		POCKET_SELF,
		POCKET_8BALL,
		HATS,
		TUTORIAL_DONT_FIRE_UNTIL_I_SAY,
		TUTORIAL_LETS_TRY_THAT_AGAIN,
		NEW_ACHIEVEMENT_1_26,
		NEW_ACHIEVEMENT_DESC_1_26,
		NEW_ACHIEVEMENT_1_27,
		NEW_ACHIEVEMENT_1_31,
		NEW_ACHIEVEMENT_DESC_1_31,
		CONTROLLER_RECOMMENDED,
		MENU_WINDOWED,
		MANUAL_LOCK_ON,
		MENU_CONTROL_SETTINGS,
		MENU_GRAPHICS_SETTINGS,
		MENU_AUDIO_SETTINGS,
		MOUSE_SENSITIVITY,
		FOCUS_SENSITIVITY,
		SHOW_MOUSE_OVERLAY,
		TREAT_MOUSE_AS_STICK,
		CANCEL_AIM,
		CANCEL_LOCKON,
		TUTORIAL_AIMATSECONDBALL_MANUAL,
		
		/// <summary>
		/// Count must stay last: its value equals the number of members before it and sizes
		/// wordsTranslated. A member placed after it would index past the end of the array.
		/// </summary>
		Count,
	};
	
	/// <summary>
	/// Every other member is static, so an instance holds no state.
	/// </summary>
	public PoolPanicLanguage ()
	{
	}

	/// <summary>
	/// Parallel arrays: a code found at index i in remapFrom is replaced by remapTo[i]. For
	/// example, "en-us" is at index 1 and becomes remapTo[1], "en".
	/// </summary>
	static string[] remapFrom = {"en-gb", "en-us"};
	static string[] remapTo = {"en", "en"}; // MAKE SURE ARRAYS ARE SAME!

	/// <summary>
	/// Holds the code of the last load that found text. It stays empty when nothing has loaded or
	/// after a failed load, and SetLanguageData compares against it to skip reloading.
	/// </summary>
	internal static string currentLanguage = string.Empty;
	/// <summary>
	/// Stays null until SetLanguageData first runs, so both GetText overloads need a language set
	/// beforehand.
	/// </summary>
	static string[] wordsTranslated = null;
	
	public static void SetLanguageFromSystem()
	{
		string systemCode = string.Empty;
		
		
		// Unity's SystemLanguage is mapped by a fixed switch, and unmatched languages come back as
		// "en".
		systemCode = Get2LetterISOCodeFromSystemLanguage();
		systemCode  = TidyLanguageKey(systemCode );
		
		bool success = SetLanguageData(systemCode); // if language does not exist, will return false
		if (!success) {
			// missing translation - load english instead
			SetLanguageData("en");
		}
	}

	
	/// <summary>
	/// Normalises a language code before it is used as the JSON field name. For example, " EN-US "
	/// is lowered and trimmed to "en-us", then remapped to "en". A code with no remap entry, such
	/// as "de", passes through unchanged.
	/// </summary>
	public static string TidyLanguageKey(string languageKey)
	{
		if( string.IsNullOrEmpty(languageKey) ) {
			// A null or empty code never reaches the lookup; it becomes English.
			return "en";
		}
		
		languageKey = languageKey.ToLower().Trim();
		
		// safeguard against iOS giving us dodgy data
		if (languageKey.Contains("\0")) {
			// Keeps only the text before the first NUL character, so "fr\0xyz" becomes "fr".
			languageKey = languageKey.Substring(0, languageKey.IndexOf('\0'));
		}
		
		// IndexOf returns -1 when the code is not in remapFrom, and then the code is kept as it
		// is.
		int remapNum = Array.IndexOf( remapFrom, languageKey );
		if( remapNum > -1 ) {
			languageKey = remapTo[remapNum];
		}
		
		return languageKey;
	}
	
	/// <summary>
	/// Returns true when the language is already loaded or when at least one entry had two or more
	/// characters. The comparison with currentLanguage runs on the key exactly as passed, so
	/// callers should tidy it first or an equivalent key such as "EN" reloads.
	/// </summary>
	public static bool SetLanguageData(string languageKey)
	{
		if (languageKey == currentLanguage) {
			return true;
		}
		// The previous language's words are dropped before loading, even if this load then fails.
		// That is why the failure branch below clears currentLanguage.
		wordsTranslated = new string[(int)Words.Count];
		
		// The whole resource is read and parsed again on each load that is not skipped.
		JSONNode languages = JSONNode.LoadFromResources("_JSON/PoolPanicLanguage");
		
		
		// One builder is reused for every key, and setting its Length to 0 empties it between
		// entries.
		StringBuilder sb = new StringBuilder();
		
		//	Languages
		JSONNode wordsGroup = languages["Language"];
		
		bool nonBlankText = false; // did we find non-blank text, if not then likely the data for this language doesn't exist
		
		// read each field, and store the text found for this language
		foreach( string key in wordsGroup.Keys ) {
			try {
				// Enum.Parse throws for a key that names no Words member. The catch below logs it
				// and moves on, so extra JSON keys are skipped instead of stopping the load.
				int wordInt = KEY_TO_ENUM_INT(key);
				if( wordInt >= 0 ) {
					sb.Length = 0;
					sb.Append( (string)wordsGroup[key][languageKey] );
					// Turns each literal backslash-r pair from the data into a CR LF line break.
					// For example, the text A\rB becomes A, a line break, then B.
					sb.Replace( "\\r", "\r\n");
					wordsTranslated[wordInt] = sb.ToString();
					
					// Only text longer than one character counts. A load where every entry is
					// empty or a single character is treated as missing data.
					if( sb.Length > 1 ) {
						nonBlankText = true;
					}
				}
			} catch {
				// The loop continues after the log, so one bad entry costs only that word.
				Debug.Log("Error finding language key " + key);
			}
		}
		
		// Words with no key in the JSON stay null in the array even on success.
		if (nonBlankText)
		{
			// success, remember current selected language
			currentLanguage = languageKey;
			// Runs only after a load that found text.
			PostLoadUpdates();
		}
		else
		{
			currentLanguage = string.Empty; // the words were cleared: the next language set must load again
		}
		
		return nonBlankText;
	}
	
	/// <summary>
	/// Called after each successful load. Its body is empty, so it currently changes nothing.
	/// </summary>
	static void PostLoadUpdates()
	{
	}
	
	// converts string based from json file into enum int
	public static int KEY_TO_ENUM_INT(string key)
	{
		// Enum.Parse matches names case-sensitively and throws ArgumentException for unknown
		// names, so "go" fails where "GO" succeeds.
		return	(int)(Enum.Parse(typeof(Words), key));
	}
	
	/// <summary>
	/// The name goes through the same parse as the loader, so an unknown name throws instead of
	/// returning text.
	/// </summary>
	public static string GetText(string wordKeyString)
	{
		return wordsTranslated[KEY_TO_ENUM_INT(wordKeyString)];
	}
	
	/// <summary>
	/// Indexes the array directly with the enum value. The result is null for a word the JSON did
	/// not supply.
	/// </summary>
	public static string GetText(Words word, bool bypassFileLookup=false)
	{
		return wordsTranslated[(int)word];
	}
	
	/// <summary>
	/// Each returned code is used as the field name read from every JSON entry, so text for a
	/// language loads only when its code appears in the data. Unknown and unlisted languages both
	/// give "en".
	/// </summary>
	public static string Get2LetterISOCodeFromSystemLanguage()
	{
		// Unity reports the device or OS language here.
		SystemLanguage language = Application.systemLanguage;
		
		string ISOLanguageCode = "en"; // default to English
		
		switch (language)
		{
			case SystemLanguage.Afrikaans:
				ISOLanguageCode = "af";
				break;
			case SystemLanguage.Arabic:
				ISOLanguageCode = "ar";
				break;
			case SystemLanguage.Basque:
				ISOLanguageCode = "eu";
				break;
			case SystemLanguage.Belarusian:
				ISOLanguageCode = "by";
				break;
			case SystemLanguage.Bulgarian:
				ISOLanguageCode = "bg";
				break;
			case SystemLanguage.Catalan:
				ISOLanguageCode = "ca";
				break;
			case SystemLanguage.Chinese:
				ISOLanguageCode = "zh";
				break;
			case SystemLanguage.Czech:
				ISOLanguageCode = "cs";
				break;
			case SystemLanguage.Danish:
				ISOLanguageCode = "da";
				break;
			case SystemLanguage.Dutch:
				ISOLanguageCode = "nl";
				break;
			case SystemLanguage.English:
				ISOLanguageCode = "en";
				break;
			case SystemLanguage.Estonian:
				ISOLanguageCode = "et";
				break;
			case SystemLanguage.Faroese:
				ISOLanguageCode = "fo";
				break;
			case SystemLanguage.Finnish:
				ISOLanguageCode = "fi";
				break;
			case SystemLanguage.French:
				ISOLanguageCode = "fr";
				break;
			case SystemLanguage.German:
				ISOLanguageCode = "de";
				break;
			case SystemLanguage.Greek:
				ISOLanguageCode = "el";
				break;
			case SystemLanguage.Hebrew:
				ISOLanguageCode = "iw";
				break;
			case SystemLanguage.Hungarian:
				ISOLanguageCode = "hu";
				break;
			case SystemLanguage.Icelandic:
				ISOLanguageCode = "is";
				break;
			case SystemLanguage.Indonesian:
				ISOLanguageCode = "in";
				break;
			case SystemLanguage.Italian:
				ISOLanguageCode = "it";
				break;
			case SystemLanguage.Japanese:
				ISOLanguageCode = "ja";
				break;
			case SystemLanguage.Korean:
				ISOLanguageCode = "ko";
				break;
			case SystemLanguage.Latvian:
				ISOLanguageCode = "lv";
				break;
			case SystemLanguage.Lithuanian:
				ISOLanguageCode = "lt";
				break;
			case SystemLanguage.Norwegian:
				ISOLanguageCode = "no";
				break;
			case SystemLanguage.Polish:
				ISOLanguageCode = "pl";
				break;
			case SystemLanguage.Portuguese:
				ISOLanguageCode = "pt";
				break;
			case SystemLanguage.Romanian:
				ISOLanguageCode = "ro";
				break;
			case SystemLanguage.Russian:
				ISOLanguageCode = "ru";
				break;
			case SystemLanguage.SerboCroatian:
				ISOLanguageCode = "sh";
				break;
			case SystemLanguage.Slovak:
				ISOLanguageCode = "sk";
				break;
			case SystemLanguage.Slovenian:
				ISOLanguageCode = "sl";
				break;
			case SystemLanguage.Spanish:
				ISOLanguageCode = "es";
				break;
			case SystemLanguage.Swedish:
				ISOLanguageCode = "sv";
				break;
			case SystemLanguage.Thai:
				ISOLanguageCode = "th";
				break;
			case SystemLanguage.Turkish:
				ISOLanguageCode = "tr";
				break;
			case SystemLanguage.Ukrainian:
				ISOLanguageCode = "uk";
				break;
			case SystemLanguage.Unknown:
				ISOLanguageCode = "en";
				break;
			case SystemLanguage.Vietnamese:
				ISOLanguageCode = "vi";
				break;
			// Any SystemLanguage value without its own case falls back to English.
			default:
				ISOLanguageCode = "en";
				break;
		}
		
		return ISOLanguageCode;
	}

}
