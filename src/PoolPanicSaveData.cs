/*
 * Holds the whole persistent state of a game save: per-level results, rails, cutouts, tower rooms,
 * map blockers, hats, gold trophy counts, an achievement bitmask and player settings, and converts
 * it to and from SimpleJSON bytes. Most progress data is kept twice, once for normal and once for
 * hard play, and the `hardMode` flag decides which copy each getter, setter and Register method
 * touches. Mutators raise `dirty` when they change something, so outside code can tell that a save
 * is pending. `Reset` runs from the constructor and must run before `CloneFrom` or `SetFromJSON`,
 * because it allocates every `LevelSaveData` slot that those methods fill in place.
 */
using UnityEngine;
using System;
using System.IO;

using SimpleJSON;


/// <summary>
/// PARENT DATA TYPE - consider this file as a MODEL for generating save data product - should not include 
/// any references outside of the app
/// </summary>
[System.Serializable]
public class PoolPanicSaveData
{
	/// <summary>
	/// Raised by nearly every mutator in this class and never cleared here, so whoever writes the
	/// save owns lowering it again.
	/// </summary>
	public bool _dirty;
	public bool dirty { get { return _dirty; } set { _dirty = value; } }

	public const int TOWER_ROOM_COUNT = 5;
	public const int CUTOUT_COUNT = 9;
	public const int AREA_COUNT = 25;
	public const int LEVEL_COUNT = 12;

	/// <summary>
	/// Allocated on the first `Reset` and then only cleared in place, so outside holders of a
	/// `LevelSaveData` reference from `GetLevelData` keep seeing the live object after later resets
	/// or loads.
	/// </summary>
	private LevelSaveData[,] levelSaveData;			// must be array [AREA_COUNT, LEVEL_COUNT]
	private LevelSaveData[,] levelSaveDataHard;		// must be array [AREA_COUNT, LEVEL_COUNT]

	/// <summary>
	/// One flag per rail; `Reset`, `CloneFrom` and serialization all loop over
	/// `_railsComplete.Length` and index the hard array with the same index, so both arrays must
	/// keep the same length.
	/// </summary>
	private bool[] _railsComplete = new bool[5];
	private bool[] _railsCompleteHard = new bool[5];

	/// <summary>
	/// Bitmask with one bit per achievement index, so only indices 0 to 31 fit; it is saved as a
	/// decimal string.
	/// </summary>
	private uint achievements = 0U;

	/// <summary>
	/// Enum values compare by their ordinal, in the order Covered, Uncovered, PhotoTaken, so a
	/// later state counts as at least every earlier one in `IsCutOutActive`.
	/// </summary>
	private CutOutTypes[] cutoutStates = new CutOutTypes[CUTOUT_COUNT];
	private CutOutTypes[] cutoutStatesHard = new CutOutTypes[CUTOUT_COUNT];

	/// <summary>
	/// Compared by ordinal as well (Locked &lt; Unlocked &lt; Visited &lt; Activated) in
	/// `IsTowerRoomActive`.
	/// </summary>
	private TowerRoomTypes[] towerRoomsActive = new TowerRoomTypes[TOWER_ROOM_COUNT];
	private TowerRoomTypes[] towerRoomsActiveHard = new TowerRoomTypes[TOWER_ROOM_COUNT];

	/// <summary>
	/// Declaration order matters: `IsMapBlockerAtState` treats a later state as having passed every
	/// earlier one.
	/// </summary>
	public enum MapBlockerStates { UnStarted, Found, Complete }
	/// <summary>
	/// Each name's ordinal indexes `mapBlockers` and `mapBlockersHard`, and COUNT sizes them, so
	/// new names must go before COUNT; the stored JSON arrays are read by position.
	/// </summary>
	public enum MapBlockerNames
	{
		BLANK, BEAR_LOWER, BEAR_UPPER, EYE,
		HM_SB_1,
		HM_SB_2,
		HM_SB_3,
		HM_SB_4,
		HM_SB_5,
		HM_SB_6,
		HM_SB_7,
		HM_LM_LONG_CROPS2,
		HM_LM_BARN2,
		HM_LM_SKYSCRAPER,
		HM_LM_BIG_DIGGER,
		HM_LM_CRANES2,
		HM_LM_CANDLES2,
		HM_LM_PIRATES3,
		HM_SB_8,
		HM_SB_9,
		HM_SB_10,
		HM_SB_11,
		HM_SB_12,
		HM_SB_13,
		HM_LM_CAVE_ENTRANCE,
		HM_LM_CHEESE,
		HM_LM_ZOMBIE4,
		HM_LM_LONGBALLS,
		HM_LM_RESERVE4,
		HM_LM_RESERVE5,
		CRAZY_GOLF_LM,
		BANK_ROBBERS,
		SANDCASTLE,
		COUNT
	}

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public const int HIDDEN_MARKERS = 8;

	// must be array [(int)MapBlockerNames.COUNT]
	private MapBlockerStates[] mapBlockers = new MapBlockerStates[(int)MapBlockerNames.COUNT];
	/// <summary>
	/// Hard-mode twin of `mapBlockers`, indexed by the same `MapBlockerNames` ordinals.
	/// </summary>
	private MapBlockerStates[] mapBlockersHard = new MapBlockerStates[(int)MapBlockerNames.COUNT];

	/// <summary>
	/// -1 means no level entered yet; `IsLevelComplete` checks for this value before indexing the
	/// level grid.
	/// </summary>
	private int lastLevelEntered = -1;
	private int lastAreaEntered = -1;

	/// <summary>
	/// These defaults (1.0 volume, 0.5 sensitivity) match the values `SetFromJSON` falls back to
	/// when a setting is absent from the save.
	/// </summary>
	private float _musicVolume = 1.0f;
	private float _sfxVolume = 1.0f;
	private float _mouseSensitivity = 0.5f;
	private float _focusSensitivity = 0.5f;
	private bool _invertAim = false;
	private bool _manualLockOn = false;
	private bool _treatMouseAsStick = false;
	private bool _showMouseOverlay = false;
	private bool _mute = false;
	private bool _bridgeDropped = false;
	private bool _alwaysShowTrophyUI = true;
	private bool _hideBallCountUI = false;
	private bool _vibrationDisabled = false;
	private bool _freezePanicModeBG = false;

	/// <summary>
	/// An empty value is left out of the JSON entirely by `serializeSaveDataJSON`.
	/// </summary>
	private string _language = string.Empty;

	/// <summary>
	/// Hat indices in the order they were first worn; `RegisterHatWorn` keeps each index unique.
	/// </summary>
	private System.Collections.Generic.List<int> hatsWornList = new System.Collections.Generic.List<int>(62);
	private System.Collections.Generic.List<int> hatsWornListHard = new System.Collections.Generic.List<int>(62);

	/// <summary>
	/// Cleared by `Reset` but neither saved nor cloned, so it lives only in memory.
	/// </summary>
	internal bool cheatHatsWorn = false;

	/// <summary>
	/// Written by `SetLastLevelComplete`, saved and cloned, but no method here reads it back for
	/// game logic.
	/// </summary>
	private int lastLevelComplete = 0;
	private int lastAreaComplete = 0;
	
	public enum TowerRoomTypes { Locked, Unlocked, Visited, Activated }
	public enum CutOutTypes { Covered, Uncovered, PhotoTaken }

	/// <summary>
	/// Counters kept per mode; the public properties below choose the copy by `hardMode` at the
	/// time of the call.
	/// </summary>
	private int _levelCompletePointsUsed = 0;
	private int _levelCompletePointsUsedHard = 0;
	private int _levelCompleteCount = 0;
	private int _levelCompleteCountHard = 0;
	private bool _completedLastLevel = false;
	/// <summary>
	/// Unlike most setters here, this one does not raise `dirty`.
	/// </summary>
	public int levelCompletePointsUsed
	{ 
		get{ return hardMode ? _levelCompletePointsUsedHard : _levelCompletePointsUsed; }
		set
		{
			if(hardMode)
				_levelCompletePointsUsedHard = value;
			else
				_levelCompletePointsUsed = value;
		}
	}

	/// <summary>
	/// Read-only; it grows through `SimpleComplete`, `CompleteLevel` and completing the
	/// CRAZY_GOLF_LM blocker, and `SetFromJSON` rebuilds it from the level completion flags instead
	/// of reading the stored value.
	/// </summary>
	public int levelCompleteCount{ get{ return hardMode ? _levelCompleteCountHard : _levelCompleteCount; } }
	public bool completedLastLevel{ get { return _completedLastLevel; } set{ _completedLastLevel = value; } }

	private int _panicModeBestLevel = 0;
	/// <summary>
	/// Keeps only the best value seen: with 5 stored, setting 3 leaves 5 and `dirty` unchanged,
	/// while setting 7 stores 7 and marks dirty.
	/// </summary>
	public int panicModeBestLevel
	{
		get{ return _panicModeBestLevel; }
		set
		{
			if(_panicModeBestLevel < value)
			{
				_panicModeBestLevel = value;
				dirty = true;
			}
		}
	}

	private int _panicModeBestLevelWithChalk = 0;
	/// <summary>
	/// Same only-increase rule as `panicModeBestLevel`, for a separate record.
	/// </summary>
	public int panicModeBestLevelWithChalk
	{
		get{ return _panicModeBestLevelWithChalk; }
		set
		{
			if(_panicModeBestLevelWithChalk < value)
			{
				_panicModeBestLevelWithChalk = value;
				dirty = true;
			}
		}
	}

	private bool _panicModeActivated = false;
	public bool panicModeActivated { get{ return _panicModeActivated; } set { _panicModeActivated = value; dirty = true; } }
	private bool _hardMode = false;
	/// <summary>
	/// Switching this flag redirects every mode-split accessor below at once, so callers must set
	/// it before reading or registering progress for a mode.
	/// </summary>
	public bool hardMode { get { return _hardMode; } set { _hardMode = value; dirty = true; } }

	private bool _mapCarCrashed = false;
	private bool _mapFactoryFallen = false;

	public bool mapCarCrashed { get { return _mapCarCrashed; } set { _mapCarCrashed = value; dirty = true; } }
	public bool mapFactoryFallen { get { return _mapFactoryFallen; } set { _mapFactoryFallen = value; dirty = true; } }

	private bool _spiralComplete = false;
	private bool _spiralCompleteHard = false;
	/// <summary>
	/// Marks `dirty` even when the value written equals the current one.
	/// </summary>
	public bool spiralComplete{ get { return hardMode ? _spiralCompleteHard : _spiralComplete; } set{ if(hardMode) _spiralCompleteHard = value; else _spiralComplete = value; dirty = true; }}

	private bool _creditsReached = false;
	private bool _creditsReachedHard = false;
	/// <summary>
	/// Split by mode like `spiralComplete`; only the flag for the current mode is read or written.
	/// </summary>
	public bool creditsReached 
	{ 
		get{ return hardMode ? _creditsReachedHard : _creditsReached; }
		set{ if(hardMode) _creditsReachedHard = value; else _creditsReached = value; dirty = true; }
	}

	/// <summary>
	/// The volume is clamped to 0.001..1 before the natural log is scaled by 20 and sent to the
	/// mixer; for example 0.5 gives ln(0.5)*20 ≈ -13.9 and 0 is clamped to 0.001, giving about
	/// -138.2. The stored field keeps the unclamped value.
	/// </summary>
	public float musicVolume { get { return _musicVolume; } set { _musicVolume = value; Rugs.PoolPanicGame.Instance.mixerGroupMusic.audioMixer.SetFloat("MusicVolume", Mathf.Log(Mathf.Clamp(_musicVolume, 0.001f, 1.0f)) * 20.0f); dirty = true; } }
	public float sfxVolume { get { return _sfxVolume; } set { _sfxVolume = value; Rugs.PoolPanicGame.Instance.mixerGroupSFX.audioMixer.SetFloat("SFXVolume", Mathf.Log(Mathf.Clamp(_sfxVolume, 0.001f, 1.0f)) * 20.0f); dirty = true; } }
	/// <summary>
	/// Each of these setters pushes the new value straight to `PoolPanicPlayerManager` so it takes
	/// effect at once, as well as storing it.
	/// </summary>
	public float mouseSensitivity { get { return _mouseSensitivity; } set { _mouseSensitivity = value; PoolPanicPlayerManager.SetGlobalMouseSensitivity(_mouseSensitivity); dirty = true; } }
	public float focusSensitivity { get { return _focusSensitivity; } set { _focusSensitivity = value; PoolPanicPlayerManager.SetGlobalFocusSensitivity(_focusSensitivity); dirty = true; } }
	public bool invertAim { get { return _invertAim; } set { _invertAim = value; dirty = true; } }
	public bool manualLockOn { get { return _manualLockOn; } set { _manualLockOn = value; PoolPanicPlayerManager.SetGlobalManualLockOn(_manualLockOn); dirty = true; } }
	public bool treatMouseAsStick { get { return _treatMouseAsStick; } set { _treatMouseAsStick = value; PoolPanicPlayerManager.SetTreatMouseAsStick(_treatMouseAsStick); dirty = true; } }
	public bool showMouseOverlay { get { return _showMouseOverlay; } set { _showMouseOverlay = value; PoolPanicPlayerManager.SetShowMouseOverlay(_showMouseOverlay); dirty = true; } }
	/// <summary>
	/// Also pushes the value to `MusicController.Mute` when it is set.
	/// </summary>
	public bool mute { get { return _mute; } set { _mute = value; MusicController.Mute = _mute; dirty = true; } }
	public bool bridgeDropped { get { return _bridgeDropped; } set { _bridgeDropped = value; dirty = true; } }
	public bool alwaysShowTrophyUI { get { return _alwaysShowTrophyUI; } set { _alwaysShowTrophyUI = value; dirty = true; } }
	public bool hideBallCountUI { get { return _hideBallCountUI; } set { _hideBallCountUI = value; dirty = true; } }
	public bool vibrationDisabled { get { return _vibrationDisabled; } set { _vibrationDisabled = value; dirty = true; } }
	public bool freezePanicModeBG { get { return _freezePanicModeBG; } set { _freezePanicModeBG = value; dirty = true; } }
	/// <summary>
	/// Raises `dirty` only when the text really changes, so assigning the same language again
	/// causes no save.
	/// </summary>
	public string language { get { return _language; } set { if (_language != value) { _language = value; dirty = true; } } }

	/// <summary>
	/// Three slots that map a level number to a centre track index; -1 marks a free slot, set by
	/// `Reset`.
	/// </summary>
	private int[] centreTrackData = new int[3];

	/// <summary>
	/// Running totals of gold trophies; `CompleteLevel` adds to them and `SetFromJSON` recomputes
	/// them from the level data.
	/// </summary>
	private int goldsCount = 0;
	private int goldsHardCount = 0;

	/// <summary>
	/// Calling `Reset` here allocates the level grid, which `CloneFrom` and `SetFromJSON` need
	/// because they write into existing slots.
	/// </summary>
	public PoolPanicSaveData()
	{
		Reset();
	}

	/// <summary>
	/// No bounds check here: `railIndex` must lie in 0..4, the length of the rail arrays.
	/// </summary>
	public bool isRailComplete(int railIndex)
	{
		return (hardMode ? _railsCompleteHard[railIndex] : _railsComplete[railIndex]);
	}

	/// <summary>
	/// Returns the slot already holding `currentLevel`, or claims the first free slot. For example,
	/// with slots {7, -1, -1}, level 7 returns 0 and level 9 writes 9 into slot 1 and returns 1.
	/// When all three slots hold other levels it returns 0.
	/// </summary>
	internal int RegisterCentreTrack(int currentLevel)
	{
		for (int level = 0; level < 3; ++level)
		{
			// A match is checked before a free slot in each step, and slots fill from the front,
			// so a level that is already stored is found before any free slot.
			if (centreTrackData[level] == currentLevel)
			{
				return level;
			}
			else if (centreTrackData[level] == -1)
			{
				centreTrackData[level] = currentLevel;
				dirty = true;
				return level;
			}
		}
		return 0; // default to first centre track if we can't find one.
	}

	/// <summary>
	/// Both modes set the rail and raise `dirty` only when the rail was not already complete; only
	/// the normal-mode path checks for the all-rails achievement.
	/// </summary>
	public void completeRail(int railIndex)
	{
		if(hardMode)
		{
			dirty = dirty || !_railsCompleteHard[railIndex];
			_railsCompleteHard[railIndex] = true;
		}
		else
		{
			// The achievement check runs only on a fresh completion, so repeated calls for a done
			// rail never re-award it.
			bool isNewSetDirty = !_railsComplete[railIndex];
			dirty = dirty || isNewSetDirty;
			if (isNewSetDirty)
			{
				_railsComplete[railIndex] = true;
				bool isComplete = true;
				// Every flag must be true; one false entry leaves `isComplete` false.
				for (int i = 0; i < _railsComplete.Length; ++i)
				{
					isComplete = _railsComplete[i] && isComplete;
				}
				if (isComplete)
				{
					PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.UNLOCK_ALL_RAILS);
				}
			}
		}
	}

	/// <summary>
	/// Gold count for the current mode; `GetGoldCountRegular` always gives the normal-mode total.
	/// </summary>
	public int GetGoldCount()
	{
		return hardMode ? goldsHardCount : goldsCount;
	}

	public int GetGoldCountRegular()
	{
		return goldsCount;
	}

	public int LastLevelEntered
	{ 
		get 
		{ 
			return lastLevelEntered; 
		} 
	}

	public int LastAreaEntered
	{ 
		get 
		{ 
			return lastAreaEntered; 
		} 
	}

	/// <summary>
	/// Only records the pair; no validation and no `dirty` change.
	/// </summary>
	public void SetLastLevelComplete(int _area, int _level)
	{
		lastAreaComplete = _area;
		lastLevelComplete = _level;
	}
	
	/// <summary>
	/// Also leaves `dirty` untouched; the values feed `WasLevelJustCompleted` and are saved with
	/// the next write.
	/// </summary>
	public void SetLastLevelEntered(int _area, int _level)
	{
		lastLevelEntered = _level;
		lastAreaEntered = _area;
	}

	/// <summary>
	/// Clears progress for both modes and switches back to normal mode. Settings, volumes,
	/// language, achievements, credits flags and the panic-mode best levels are left as they are.
	/// `dirty` is not raised here.
	/// </summary>
	public void Reset()
	{
		cheatHatsWorn = false;

		// The first call (from the constructor) allocates one `LevelSaveData` per area and level
		// in both grids; later calls clear those same objects instead.
		if (levelSaveData == null)
		{
			levelSaveData = new LevelSaveData[AREA_COUNT, LEVEL_COUNT];
			levelSaveDataHard = new LevelSaveData[AREA_COUNT, LEVEL_COUNT];
			for (int i = 0; i < AREA_COUNT; i++)
			{
				for (int j = 0; j < LEVEL_COUNT; j++)
				{
					levelSaveData[i, j] = new LevelSaveData();
					levelSaveDataHard[i, j] = new LevelSaveData();
				}
			}
		}
		else
		{
			for (int i = 0; i < AREA_COUNT; i++)
			{
				for (int j = 0; j < LEVEL_COUNT; j++)
				{
					levelSaveData[i, j].Clear();
					levelSaveDataHard[i, j].Clear();
				}
			}
		}

		for (int i = 0; i < TOWER_ROOM_COUNT; i++)
		{
			towerRoomsActive[i] = TowerRoomTypes.Locked;
			
			// Extra hard versions
			towerRoomsActiveHard[i] = TowerRoomTypes.Locked;
		}

		for (int i = 0; i < _railsComplete.Length; i++)
		{
			_railsComplete[i] = false;
			_railsCompleteHard[i] = false;
		}

		// -1 marks every centre track slot as free for `RegisterCentreTrack`.
		for (int i = 0; i < 3; i++)
		{
			centreTrackData[i] = -1;
		}

		for (int i = 0; i < mapBlockers.Length; i++)
		{
			mapBlockers[i] = MapBlockerStates.UnStarted;
			mapBlockersHard[i] = MapBlockerStates.UnStarted;
		}

		// Cutout arrays are replaced with new arrays rather than cleared, and new elements default
		// to the first enum value, Covered.
		cutoutStates = new CutOutTypes[CUTOUT_COUNT];

		cutoutStatesHard = new CutOutTypes[CUTOUT_COUNT];


		lastLevelEntered = -1;
		lastAreaEntered = -1;

		// These backing fields are set directly so no setter side effects or `dirty` flag fire
		// during a reset.
		_levelCompleteCount = 0;
			_levelCompleteCountHard = 0;
		_levelCompletePointsUsed = 0;
		_levelCompletePointsUsedHard = 0;
		_completedLastLevel = false;
		// The backing field is written directly, so `dirty` is not raised as it would be through
		// the `hardMode` setter.
		_hardMode = false;

		lastLevelComplete = 0;
		lastAreaComplete = 0;

		_panicModeActivated = false;

		_mapCarCrashed = false;
		_mapFactoryFallen = false;

		_spiralComplete = false;
		_spiralCompleteHard = false;

		_bridgeDropped = false;

		goldsCount = 0;
		goldsHardCount = 0;

		hatsWornList.Clear();
		hatsWornListHard.Clear();
	}

	/// <summary>
	/// Copies every saved value from another instance into this one, reusing this instance's
	/// arrays, lists and level objects. Backing fields are assigned directly, so the mixer, player
	/// manager and `MusicController` are not updated and `dirty` is not raised; `cheatHatsWorn` and
	/// `dirty` are not copied.
	/// </summary>
	public void CloneFrom(PoolPanicSaveData otherSaveData)
	{
		// Clone values from another instance.
		for (int i = 0; i < AREA_COUNT; i++)
		{
			for (int j = 0; j < LEVEL_COUNT; j++)
			{
				try
				{
					// Copies into the existing level objects, so this instance must already have
					// its grid allocated; an exception on one slot is logged and the loop goes on
					// with the next.
					levelSaveData[i, j].CopyFrom(otherSaveData.levelSaveData[i, j]);
					levelSaveDataHard[i, j].CopyFrom(otherSaveData.levelSaveDataHard[i, j]);
				}
				catch(Exception e)
				{
					Debug.LogError("SAVE ERROR: exception called during level data clonefrom. PoolPanicSaveData");
				}
			}
		}

		// The achievement bitmask is copied as one value, so every bit comes across together.
		achievements = otherSaveData.achievements;

		// Clone rails.
		for (int i = 0; i < _railsComplete.Length; i++)
		{
			_railsComplete[i] = otherSaveData._railsComplete[i];
			_railsCompleteHard[i] = otherSaveData._railsCompleteHard[i];
		}

		// Clone cutouts.
		for (int i = 0; i < cutoutStates.Length; i++)
		{
			cutoutStates[i] = otherSaveData.cutoutStates[i];
			cutoutStatesHard[i] = otherSaveData.cutoutStatesHard[i];
		}

		// Clone tower rooms.
		for (int i = 0; i < towerRoomsActive.Length; i++)
		{
			towerRoomsActive[i] = otherSaveData.towerRoomsActive[i];
			towerRoomsActiveHard[i] = otherSaveData.towerRoomsActiveHard[i];
		}

		// Clone hats.
		hatsWornList.Clear();
		hatsWornListHard.Clear();
		// Each hat list is copied in its own try block, so a failure in the normal list does not
		// stop the hard list from being copied.
		try
		{
			for (int i = 0; i < otherSaveData.hatsWornList.Count; ++i)
			{
				hatsWornList.Add(otherSaveData.hatsWornList[i]);
			}
		}
		catch(Exception e)
		{
			Debug.LogError("SAVE ERROR: exception called during hatsworn clonefrom. PoolPanicSaveData");
		}
		try
		{
			for (int i = 0; i < otherSaveData.hatsWornListHard.Count; ++i)
			{
				hatsWornListHard.Add(otherSaveData.hatsWornListHard[i]);
			}
		}
		catch(Exception e)
		{
			Debug.LogError("SAVE ERROR: exception called during hatsworn clonefrom. PoolPanicSaveData");
		}
		// The other instance must also have its three centre track slots.
		for (int level = 0; level < 3; ++level)
		{
			centreTrackData[level] = otherSaveData.centreTrackData[level];
		}

		// Clone blockers
		for (int i = 0; i < mapBlockers.Length; i++)
		{
			mapBlockers[i] = otherSaveData.mapBlockers[i];
			mapBlockersHard[i] = otherSaveData.mapBlockersHard[i];
		}

		// Clone volumes
		_musicVolume = otherSaveData.musicVolume;
		// The source's property getters only return the backing fields, so reading through them
		// here has no side effects.
		_sfxVolume = otherSaveData.sfxVolume;
		_invertAim = otherSaveData.invertAim;
		_manualLockOn = otherSaveData._manualLockOn;
		_treatMouseAsStick = otherSaveData._treatMouseAsStick;
		_showMouseOverlay = otherSaveData._showMouseOverlay;
		_mute = otherSaveData._mute;
		_mouseSensitivity = otherSaveData._mouseSensitivity;
		_focusSensitivity = otherSaveData._focusSensitivity;

		// Clone PoolPanicSaveData.
		lastLevelComplete = otherSaveData.lastLevelComplete;
		// The last-entered pair is copied too, so `WasLevelJustCompleted` gives the same answer on
		// both instances.
		lastAreaComplete = otherSaveData.lastAreaComplete;
		lastLevelEntered = otherSaveData.lastLevelEntered;
		lastAreaEntered = otherSaveData.lastAreaEntered;
		_levelCompleteCount = otherSaveData._levelCompleteCount;
		_levelCompleteCountHard = otherSaveData._levelCompleteCountHard;
		_levelCompletePointsUsed = otherSaveData._levelCompletePointsUsed;
		_levelCompletePointsUsedHard = otherSaveData._levelCompletePointsUsedHard;

		_completedLastLevel = otherSaveData._completedLastLevel;

		_panicModeActivated = otherSaveData._panicModeActivated;
		// The mode flag is copied with everything else, so after cloning, mode-split accessors
		// read the same copy as they do on the source.
		_hardMode = otherSaveData._hardMode;

		_mapCarCrashed = otherSaveData._mapCarCrashed;
		_mapFactoryFallen = otherSaveData._mapFactoryFallen;

		_spiralComplete = otherSaveData._spiralComplete;
		_spiralCompleteHard = otherSaveData._spiralCompleteHard;

		_bridgeDropped = otherSaveData._bridgeDropped;
		_alwaysShowTrophyUI = otherSaveData._alwaysShowTrophyUI;
		_hideBallCountUI = otherSaveData._hideBallCountUI;
		_freezePanicModeBG = otherSaveData._freezePanicModeBG;
		_vibrationDisabled = otherSaveData._vibrationDisabled;

		_panicModeBestLevel = otherSaveData._panicModeBestLevel;
		_panicModeBestLevelWithChalk = otherSaveData._panicModeBestLevelWithChalk;

		_creditsReachedHard = otherSaveData._creditsReachedHard;
		_creditsReached = otherSaveData._creditsReached;
		// The language string is shared by reference; strings are immutable, so neither instance
		// can change it for the other.
		_language = otherSaveData._language;

		goldsCount = otherSaveData.goldsCount;
		goldsHardCount = otherSaveData.goldsHardCount;
	}

	/// <summary>
	/// An index outside 0..8 is ignored silently. Only a real state change raises `dirty`, and only
	/// normal-mode changes trigger the photo achievement check.
	/// </summary>
	public void RegisterCutOutActive(int index, CutOutTypes cutOutState)
	{
		if (index < 0 || index >= cutoutStates.Length)
		{
			return;
		}
		if (hardMode)
		{
			if (cutoutStatesHard[index] != cutOutState)
			{
				dirty = true;
				cutoutStatesHard[index] = cutOutState;
			}
		}
		else if (cutoutStates[index] != cutOutState)
		{
			dirty = true;
			cutoutStates[index] = cutOutState;
			CheckCutoutStatesAndSetAchievementIfComplete();
		}
	}

	/// <summary>
	/// Sets the photo achievement only when all nine normal-mode cutouts are at PhotoTaken; any
	/// other state returns early. It can be called more than once once complete.
	/// </summary>
	public void CheckCutoutStatesAndSetAchievementIfComplete()
	{
		for(int i = 0; i < cutoutStates.Length; ++i)
		{
			if(cutoutStates[i] != CutOutTypes.PhotoTaken)
			{
				return;
			}
		}

		PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.PHOTOS_PROFFESIONAL);
	}

	/// <summary>
	/// Tests one bit of the mask: index 3 checks `achievements &amp; 8`.
	/// </summary>
	public bool IsAchievmentAchieved(int index)
	{
		return ((achievements & (1 << index)) != 0);
	}

	public void SetAchievement(int index)
	{
		if(!IsAchievmentAchieved(index))
		{
			// ORing in the bit leaves the other bits as they are; `dirty` is raised only when the
			// bit was clear.
			achievements |= (uint)(1 << index);
			dirty = true;
		}
	}

	/// <summary>
	/// With the default minimum, only PhotoTaken counts; passing Uncovered also accepts PhotoTaken,
	/// because states compare by ordinal.
	/// </summary>
	public bool IsCutOutActive(int index, CutOutTypes minimumCutOutState = CutOutTypes.PhotoTaken)
	{
		if (index < 0 || index >= cutoutStates.Length)
		{
			return false;
		}
		// Reads the array for the current mode.
		return (hardMode ? (int)cutoutStatesHard[index] >= (int)minimumCutOutState : (int)cutoutStates[index] >= (int)minimumCutOutState);
	}

	/// <summary>
	/// Records a blocker state for the current mode. Setting the same state twice changes nothing,
	/// so CRAZY_GOLF_LM adds to the level complete count only on the call that moves it to
	/// Complete.
	/// </summary>
	public void RegisterMapBlockerState(MapBlockerNames blockerName, MapBlockerStates blockerState)
	{
		if (hardMode)
		{
			if (mapBlockersHard[(int)blockerName] != blockerState)
			{
				dirty = true;
				mapBlockersHard[(int)blockerName] = blockerState;
				// This blocker also counts as a completed story level for the current mode.
				if (blockerName == MapBlockerNames.CRAZY_GOLF_LM && blockerState == MapBlockerStates.Complete)
				{
					_levelCompleteCountHard++;
				}
				// Outside scene index 0, a state change also asks `GameController` to check for
				// unsaved changes and start its countdown; in scene 0 only the flag is raised.
				if ((int)(GameController.Instance.CurrentScene) != 0)
				{
					GameController.CheckForSaveChangesAndStartCountDown();
				}
			}
		}
		else if (mapBlockers[(int)blockerName] != blockerState)
		{
			dirty = true;
			mapBlockers[(int)blockerName] = blockerState;
			// Same rule as the hard-mode branch, applied to the normal-mode count.
			if (blockerName == MapBlockerNames.CRAZY_GOLF_LM && blockerState == MapBlockerStates.Complete)
			{
				_levelCompleteCount++;
			}
			if ((int)(GameController.Instance.CurrentScene) != 0)
			{
				GameController.CheckForSaveChangesAndStartCountDown();
			}
		}
	}

	/// Returns if blocker is at a certain state
	public bool IsMapBlockerAtState(MapBlockerNames blockerName, MapBlockerStates blockerState = MapBlockerStates.Complete)
	{
		// Compared by ordinal, so with the default Complete only Complete passes, while asking for
		// Found accepts Found or Complete.
		return (hardMode ? (int)mapBlockersHard[(int)blockerName] >= (int)blockerState : (int)mapBlockers[(int)blockerName] >= (int)blockerState);
	}

	/// <summary>
	/// No range check: `blockerName` must be below COUNT, and passing COUNT itself indexes past the
	/// end.
	/// </summary>
	public MapBlockerStates GetMapBlockerState(MapBlockerNames blockerName)
	{
		return (hardMode ? mapBlockersHard[(int)blockerName] : mapBlockers[(int)blockerName]);
	}

	//
	// Methods for Tower Rooms.
	//
	public void RegisterTowerRoomActive(int index, TowerRoomTypes towerRoomType)
	{
		// Out-of-range indices are ignored; a state change raises `dirty` in either mode.
		if (index < 0 || index >= towerRoomsActive.Length)
		{
			return;
		}

		if (hardMode)
		{
			if (towerRoomsActiveHard[index] != towerRoomType)
			{
				dirty = true;
				towerRoomsActiveHard[index] = towerRoomType;
			}

		}
		else if (towerRoomsActive[index] != towerRoomType)
		{
			dirty = true;
			towerRoomsActive[index] = towerRoomType;
		}
	}

	/// <summary>
	/// With the default minimum only Activated counts; an out-of-range index gives false rather
	/// than throwing.
	/// </summary>
	public bool IsTowerRoomActive(int index, TowerRoomTypes minimumTowerRoomType = TowerRoomTypes.Activated)
	{
		if (index < 0 || index >= towerRoomsActive.Length)
		{
			return false;
		}
		if (hardMode)
		{
			return (int)towerRoomsActiveHard[index] >= (int)minimumTowerRoomType;
		}
		return (int)towerRoomsActive[index] >= (int)minimumTowerRoomType;
	}

	/// <summary>
	/// `List.Contains` keeps each hat index once per mode, so registering a worn hat again leaves
	/// the list and `dirty` alone.
	/// </summary>
	public void RegisterHatWorn(int index)
	{
		if (hardMode)
		{
			if (!hatsWornListHard.Contains(index))
			{
				hatsWornListHard.Add(index);
				dirty = true;
			}
		}
		else
		{
			if(!hatsWornList.Contains(index))
			{
				hatsWornList.Add(index);
				dirty = true;
			}
		}
	}

	/// <summary>
	/// Looks only in the current mode's list.
	/// </summary>
	public bool HasHatBeenWorn(int index)
	{
		return (hardMode ?  hatsWornListHard.Contains(index) : hatsWornList.Contains(index));
	}

	/// <summary>
	/// Returns the live object, not a copy, and does no bounds check on `area` or `level`.
	/// </summary>
	public LevelSaveData GetLevelData(int area, int level)
	{
		if (hardMode)
		{
			return levelSaveDataHard[area, level];
		}
		else
		{
			return levelSaveData[area, level];
		}
	}

	/// Mark a level complete.
	public bool SimpleComplete(int lastPlayedArea, int lastPlayedLevel, bool includeInStoryLevelCount = false)
	{
		// Marks the level complete without touching trophies or golds; unlike `CompleteLevel` it
		// does not check bounds.
		LevelSaveData levelData;
		if (hardMode)
		{
			levelData = levelSaveDataHard[lastPlayedArea, lastPlayedLevel];
		}
		else
		{
			levelData = levelSaveData[lastPlayedArea, lastPlayedLevel];
		}
		
		// The value before marking is returned, so callers get false on a first completion and
		// true on a repeat.
		bool wasLevelComplete = levelData.complete;
		levelData.complete = true;

		if (!wasLevelComplete)
		{
			_completedLastLevel = true;
			if (includeInStoryLevelCount)
			{
				if (hardMode)
					_levelCompleteCountHard++;
				else
					_levelCompleteCount++;
			}
			dirty = true;
		}

		return wasLevelComplete;
	}

	/// Mark a level complete and record trophies.
	public bool CompleteLevel(int lastPlayedArea, int lastPlayedLevel, LevelSaveData.TrophyState timeTrophy, LevelSaveData.TrophyState shotsTakenTrophy, LevelSaveData.TrophyState allPottedTrophy, LevelSaveData.TrophyState noFoulTrophy, ref LevelSaveData.TrophyState newTimeTrophy, ref LevelSaveData.TrophyState newShotsTakenTrophy, ref LevelSaveData.TrophyState newAllPottedTrophy, ref LevelSaveData.TrophyState newNoFoulTrophy, bool includeInStoryLevelCount = false)
	{
		// An out-of-range area or level returns false before anything is changed; callers cannot
		// tell this from a first completion.
		if (lastPlayedArea < 0 || lastPlayedArea >= levelSaveData.GetLength(0) || lastPlayedLevel < 0 || lastPlayedLevel >= levelSaveData.GetLength(1))
		{
			return false;
		}
		LevelSaveData levelData;
		if (hardMode)
		{
			levelData = levelSaveDataHard[lastPlayedArea, lastPlayedLevel];
		}
		else
		{
			levelData = levelSaveData[lastPlayedArea, lastPlayedLevel];
		}
		
		bool wasLevelComplete = levelData.complete;
		levelData.complete = true;


		// A trophy is reported as new only if it beats the stored one by ordinal; otherwise None
		// comes back. For example, stored Silver with a Gold passed in reports Gold, and stored
		// Gold with a Silver passed in reports None.
		newTimeTrophy = (int)levelData.trophyTime < (int)timeTrophy ? timeTrophy : LevelSaveData.TrophyState.None;
		newShotsTakenTrophy = (int)levelData.trophyShotsTaken < (int)shotsTakenTrophy ? shotsTakenTrophy : LevelSaveData.TrophyState.None;
		newAllPottedTrophy = (int)levelData.trophyAllBalls < (int)allPottedTrophy ? allPottedTrophy : LevelSaveData.TrophyState.None;
		newNoFoulTrophy = (int)levelData.trophyNoFoul < (int)noFoulTrophy ? noFoulTrophy : LevelSaveData.TrophyState.None;

		// Counts only the new trophies that are Gold, so a Gold already earned on this level is
		// never counted again.
		int goldsWon = 0;
		if (newTimeTrophy == LevelSaveData.TrophyState.Gold)
		{
			goldsWon++;
		}
		if (newShotsTakenTrophy == LevelSaveData.TrophyState.Gold)
		{
			goldsWon++;
		}
		if (newAllPottedTrophy == LevelSaveData.TrophyState.Gold)
		{
			goldsWon++;
		}
		if (newNoFoulTrophy == LevelSaveData.TrophyState.Gold)
		{
			goldsWon++;
		}

		// The stored trophies keep the best of old and new, so a worse run never lowers them.
		levelData.trophyTime = (LevelSaveData.TrophyState)System.Math.Max((int)timeTrophy, (int)levelData.trophyTime);
		levelData.trophyShotsTaken = (LevelSaveData.TrophyState)System.Math.Max((int)shotsTakenTrophy, (int)levelData.trophyShotsTaken);
		levelData.trophyAllBalls = (LevelSaveData.TrophyState)System.Math.Max((int)allPottedTrophy, (int)levelData.trophyAllBalls);
		levelData.trophyNoFoul = (LevelSaveData.TrophyState)System.Math.Max((int)noFoulTrophy, (int)levelData.trophyNoFoul);

		if (!wasLevelComplete)
		{
			_completedLastLevel = true;
			if (includeInStoryLevelCount)
			{
				if (hardMode)
					_levelCompleteCountHard++;
				else
					_levelCompleteCount++;
			}
			dirty = true;
		}

		// Area 0 level 0 and any level in area 19 add no golds; `SetFromJSON` leaves out the same
		// levels when it rebuilds the totals.
		if (goldsWon > 0)
		{
			if (!(lastPlayedArea == 0 && lastPlayedLevel == 0))
			{
				if (lastPlayedArea != 19)
				{
					if (hardMode)
					{
						goldsHardCount += goldsWon;
					}
					else
					{
						// Checks the thresholds 10, 50, 150 and 360 in that order, and only the
						// first one crossed by this call is set. For example, with 8 golds and 3
						// won the total becomes 11, which crosses 10 and sets TROPHY_10.
						if (goldsCount < 10 && goldsCount + goldsWon >= 10)
						{
							PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.TROPHY_10);
						}
						else if (goldsCount < 50 && goldsCount + goldsWon >= 50)
						{
							PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.TROPHY_50);
						}
						else if (goldsCount < 150 && goldsCount + goldsWon >= 150)
						{
							PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.TROPHY_150);
						}
						else if (goldsCount < 360 && goldsCount + goldsWon >= 360)
						{
							PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.TROPHY_360);
						}
						// Hard-mode golds go to a separate total and set no threshold
						// achievements.
						goldsCount += goldsWon;
					}
					dirty = true;
				}
			}
		}

		return wasLevelComplete;
	}
	
	/// <summary>
	/// -1 stands for the unset last-entered values, so passing them straight through returns false;
	/// other out-of-range values are not checked.
	/// </summary>
	public bool IsLevelComplete(int area, int level)
	{
		if(area == -1 || level == -1)
		{
			return false;
		}

		LevelSaveData levelData;
		if (hardMode)
		{
			levelData = levelSaveDataHard[area, level];
		}
		else
		{
			levelData = levelSaveData[area, level];
		}
		return levelData.complete;
	}
	
	/// <summary>
	/// No guard here, unlike `IsLevelComplete`; `area` and `level` must be valid grid indices.
	/// </summary>
	public bool IsLevelVisited(int area, int level)
	{
		LevelSaveData levelData;
		if (hardMode)
		{
			levelData = levelSaveDataHard[area, level];
		}
		else
		{
			levelData = levelSaveData[area, level];
		}

		return levelData.visited;
	}
	
	/// <summary>
	/// `completedLastLevel` is not split by mode, so a completion in either mode counts if the area
	/// and level match the last level entered.
	/// </summary>
	public bool WasLevelJustCompleted(int area, int level)
	{
		return completedLastLevel && lastLevelEntered == level && lastAreaEntered == area;
	}
	
	/// <summary>
	/// Returns only the time trophy of the level as its rating.
	/// </summary>
	public LevelSaveData.TrophyState GetStarRating(int area, int level)
	{
		LevelSaveData levelData;
		if(hardMode)
		{
			levelData = levelSaveDataHard[area, level];
		}
		else
		{
			levelData = levelSaveData[area, level];
		}
		
		return levelData.trophyTime;
	}
	
	/// <summary>
	/// Builds one SimpleJSON object holding both modes' data and returns it as bytes. Keys must
	/// match those read by `SetFromJSON`, and array entries are positional, so their order must not
	/// change.
	/// </summary>
	public byte[] serializeSaveDataJSON()
	{
		var rootNode = new JSONClass();
		// A version string is written but not checked when loading.
		rootNode["saveVersion"] = "1.1";

		var levelDataNode = new JSONArray();
		rootNode["levelData"] = levelDataNode;
		
		var levelDataHardNode = new JSONArray();
		rootNode["levelDataHard"] = levelDataHardNode;

		// The level data is nested as area arrays of LEVEL_COUNT entries, each a single int packed
		// by `LevelSaveData.GetAsJSONNODE`.
		for (int j = 0; j < AREA_COUNT; ++j)
		{
			var levelNodeArray = new JSONArray();
			levelDataNode.Add(levelNodeArray);

			var levelNodeArrayHard = new JSONArray();
			levelDataHardNode.Add(levelNodeArrayHard);

			for (int i = 0; i < LEVEL_COUNT; ++i)
			{
				levelNodeArray[i].AsInt = levelSaveData[j,i].GetAsJSONNODE();
				levelNodeArrayHard[i].AsInt = levelSaveDataHard[j,i].GetAsJSONNODE();
			}
		}

		// The bitmask is stored as a decimal string, and `SetFromJSON` parses it back with
		// `uint.Parse`.
		rootNode["achievements"] = achievements.ToString();

		var railsCompleteNode = new JSONArray();
		rootNode["railsComplete"] = railsCompleteNode;
		var railsCompleteHardNode = new JSONArray();
		rootNode["railsCompleteHard"] = railsCompleteHardNode;

		for (int i = 0; i < _railsComplete.Length; i++)
		{
			railsCompleteNode[i].AsBool = _railsComplete[i];
			railsCompleteHardNode[i].AsBool = _railsCompleteHard[i];
		}

		var cutoutStatesNode = new JSONArray();
		rootNode["cutoutStates"] = cutoutStatesNode;
		var cutoutStatesHardNode = new JSONArray();
		rootNode["cutoutStatesHard"] = cutoutStatesHardNode;
		for (int i = 0; i < cutoutStates.Length; ++i)
		{
			cutoutStatesNode[i].AsInt = (int)cutoutStates[i];
			cutoutStatesHardNode[i].AsInt = (int)cutoutStatesHard[i];
		}

		var towerRoomsActiveNode = new JSONArray();
		rootNode["towerRoomsActive"] = towerRoomsActiveNode;
		var towerRoomsActiveHardNode = new JSONArray();
		rootNode["towerRoomsActiveHard"] = towerRoomsActiveHardNode;

		for (int i = 0; i < towerRoomsActive.Length; ++i)
		{
			towerRoomsActiveNode[i].AsInt = (int)towerRoomsActive[i];
			towerRoomsActiveHardNode[i].AsInt = (int)towerRoomsActiveHard[i];
		}

		var hatsWornListNode = new JSONArray();
		rootNode["hatsWornList"] = hatsWornListNode;
		var hatsWornListHardNode = new JSONArray();
		rootNode["hatsWornListHard"] = hatsWornListHardNode;

		// The hat lists may differ in length between modes, so each one is written by its own
		// loop.
		for (int i = 0; i < hatsWornList.Count; i++)
		{
			hatsWornListNode[i].AsInt = hatsWornList[i];
		}
		for (int i = 0; i < hatsWornListHard.Count; i++)
		{
			hatsWornListHardNode[i].AsInt = hatsWornListHard[i];
		}

		var mapBlockersNode = new JSONArray();
		rootNode["mapBlockers"] = mapBlockersNode;
		var mapBlockersHardNode = new JSONArray();
		rootNode["mapBlockersHard"] = mapBlockersHardNode;

		for(int i = 0; i < mapBlockers.Length; ++i)
		{
			mapBlockersNode[i].AsInt = (int)mapBlockers[i];
			mapBlockersHardNode[i].AsInt = (int)mapBlockersHard[i];
		}

		rootNode["lastLevelComplete"].AsInt = lastLevelComplete;
		rootNode["lastAreaComplete"].AsInt = lastAreaComplete;
				
		rootNode["lastLevelEntered"].AsInt = lastLevelEntered;
		rootNode["lastAreaEntered"].AsInt = lastAreaEntered;
		
		rootNode["_levelCompleteCount"].AsInt = _levelCompleteCount;
		rootNode["_levelCompleteCountHard"].AsInt = _levelCompleteCountHard;
		rootNode["_levelCompletePointsUsed"].AsInt = _levelCompletePointsUsed;
		rootNode["_levelCompletePointsUsedHard"].AsInt = _levelCompletePointsUsedHard;
		
		rootNode["_completedLastLevel"].AsBool = _completedLastLevel;

		rootNode["_panicModeActivated"].AsBool = _panicModeActivated;
		rootNode["_hardMode"].AsBool = _hardMode;

		rootNode["_mapCarCrashed"].AsBool = _mapCarCrashed;
		rootNode["_mapFactoryFallen"].AsBool = _mapFactoryFallen;

		rootNode["_spiralComplete"].AsBool = _spiralComplete;
		rootNode["_spiralCompleteHard"].AsBool = _spiralCompleteHard;

		rootNode["_bridgeDropped"].AsBool = _bridgeDropped;
		rootNode["_alwaysShowTrophyUI"].AsBool = _alwaysShowTrophyUI;
		rootNode["_hideBallCountUI"].AsBool = _hideBallCountUI;
		rootNode["_freezePanicModeBG"].AsBool = _freezePanicModeBG;
		// Written through the property, which returns the same backing field.
		rootNode["_vibrationDisabled"].AsBool = vibrationDisabled;

		rootNode["_creditsReached"].AsBool = _creditsReached;
		rootNode["_creditsReachedHard"].AsBool = _creditsReachedHard;

		rootNode["panicModeBestLevel"].AsInt = panicModeBestLevel;
		rootNode["panicModeBestLevelWithChalk"].AsInt = panicModeBestLevelWithChalk;

		rootNode["golds"].AsInt = goldsCount;
		rootNode["goldsHard"].AsInt = goldsHardCount;

		// The key is left out when the language is empty; on load a missing key is read back into
		// `_language`.
		if(!string.IsNullOrEmpty(_language))
		{
			rootNode["language"] = _language;
		}

		var centreTrackNode = new JSONArray();
		rootNode["centreTrackData"] = centreTrackNode;
		for (int level = 0; level < 3; ++level)
		{
			centreTrackNode[level].AsInt = centreTrackData[level];
		}

		// SOUND AND RETICLE SETTINGS
		rootNode["_musicVolume"].AsFloat = _musicVolume;
		rootNode["_sfxVolume"].AsFloat = _sfxVolume;
		rootNode["_mouseSensitivity"].AsFloat = _mouseSensitivity;
		rootNode["_focusSensitivity"].AsFloat = _focusSensitivity;
		rootNode["_invertAim"].AsBool = _invertAim;
		rootNode["_manualLockOn"].AsBool = _manualLockOn;
		rootNode["_treatMouseAsStick"].AsBool = _treatMouseAsStick;
		rootNode["_showMouseOverlay"].AsBool = _showMouseOverlay;
		rootNode["_mute"].AsBool = _mute;

		// The stream is only used to collect the bytes, and `ToArray` gives a copy of what was
		// written.
		MemoryStream saveBuffer = new MemoryStream();
		rootNode.SaveToStream(saveBuffer);
		return saveBuffer.ToArray();
	}
	
	/// <summary>
	/// Wraps the bytes in a stream for SimpleJSON's binary loader and passes the parsed node to
	/// `SetFromJSON`; it expects the format written by `serializeSaveDataJSON`.
	/// </summary>
	public void SetFromByteArrayJSON(byte[] jsonBytes)
	{
		System.IO.MemoryStream stream = new System.IO.MemoryStream(jsonBytes);
		SimpleJSON.JSONNode readNode = SimpleJSON.JSONNode.LoadFromStream(stream);
		SetFromJSON(readNode);
	}

	/// <summary>
	/// Overwrites the current state from a parsed save. The level grid must already exist. Gold
	/// totals and level complete counts are derived from the level data instead of read from their
	/// stored keys.
	/// </summary>
	public void SetFromJSON(SimpleJSON.JSONNode jsonNode)
	{
		var levelDataNode = jsonNode["levelData"].AsArray;
		var levelDataHardNode = jsonNode["levelDataHard"].AsArray;

		// These locals hide the fields of the same names while the totals are summed, and are
		// copied into the fields after the loop.
		int goldsCount = 0;
		int goldsHardCount = 0;

		for (int j = 0; j < AREA_COUNT; j++)
		{
			var levelNodeArray = levelDataNode[j].AsArray;
			var levelNodeArrayHard = levelDataHardNode[j].AsArray;

			GamePropertiesLevel levelData = null;

			for (int i = 0; i < LEVEL_COUNT; i++)
			{
				// `GameProperties` decides which levels count as story levels; a level with no
				// properties or not marked as a story level is restored without being counted.
				levelData = GameProperties.Instance.GetLevelData(j, i);
				if(levelData != null && levelData.includeInStoryLevelCount)
				{
					// For story levels, area 0 level 0 and area 19 are restored without adding
					// their golds, matching the exclusions in `CompleteLevel`.
					if((j == 0 && i == 0) || j == 19)
					{
						levelSaveData[j,i].SetFromJSONNODE(levelNodeArray[i].AsInt);
						levelSaveDataHard[j,i].SetFromJSONNODE(levelNodeArrayHard[i].AsInt);
					}
					else
					{
						goldsCount += levelSaveData[j,i].SetFromJSONNODE(levelNodeArray[i].AsInt);
						goldsHardCount += levelSaveDataHard[j,i].SetFromJSONNODE(levelNodeArrayHard[i].AsInt);
					}

					// Each completed story level adds one to its mode's completion count, which is
					// how the count is rebuilt on load.
					if(levelSaveData[j,i].complete)
					{
						_levelCompleteCount++;
					}
					if(levelSaveDataHard[j,i].complete)
					{
						_levelCompleteCountHard++;
					}
				}
				else
				{
					levelSaveData[j,i].SetFromJSONNODE(levelNodeArray[i].AsInt);
					levelSaveDataHard[j,i].SetFromJSONNODE(levelNodeArrayHard[i].AsInt);
				}
			}
		}

		// Replaces the running totals with the sums from the stored level data.
		this.goldsCount = goldsCount;
		this.goldsHardCount = goldsHardCount;

		// Reads the decimal string written by the serializer into the full unsigned mask.
		this.achievements = uint.Parse((string)(jsonNode["achievements"]));

		var railsCompleteNode = jsonNode["railsComplete"].AsArray;
		var railsCompleteHardNode = jsonNode["railsCompleteHard"].AsArray;
		for (int i = 0; i < _railsComplete.Length; i++)
		{
			_railsComplete[i] = railsCompleteNode[i].AsBool;
			_railsCompleteHard[i] = railsCompleteHardNode[i].AsBool;
		}

		var cutoutStatesNode = jsonNode["cutoutStates"].AsArray;
		var cutoutStatesHardNode = jsonNode["cutoutStatesHard"].AsArray;
		// Stored ints are cast back to enums by position, so the enum order must stay as it was
		// when the save was written.
		for (int i = 0; i < cutoutStates.Length; ++i)
		{
			cutoutStates[i] = (CutOutTypes)cutoutStatesNode[i].AsInt;
			cutoutStatesHard[i] = (CutOutTypes)cutoutStatesHardNode[i].AsInt;
		}

		var towerRoomsActiveNode = jsonNode["towerRoomsActive"].AsArray;
		var towerRoomsActiveHardNode = jsonNode["towerRoomsActiveHard"].AsArray;

		for (int i = 0; i < towerRoomsActive.Length; ++i)
		{
			towerRoomsActive[i] = (TowerRoomTypes)towerRoomsActiveNode[i].AsInt;
			towerRoomsActiveHard[i] = (TowerRoomTypes)towerRoomsActiveHardNode[i].AsInt;
		}

		var hatsWornListNode = jsonNode["hatsWornList"].AsArray;
		var hatsWornListHardNode = jsonNode["hatsWornListHard"].AsArray;
		// Lists are cleared before loading, so hats from the previous state do not mix with the
		// loaded ones.
		hatsWornList.Clear();
		hatsWornListHard.Clear();
		for (int i = 0; i < hatsWornListNode.Count; i++)
		{
			hatsWornList.Add(hatsWornListNode[i].AsInt);
		}
		for (int i = 0; i < hatsWornListHardNode.Count; i++)
		{
			hatsWornListHard.Add(hatsWornListHardNode[i].AsInt);
		}
		
		var centreTrackDataNode = jsonNode["centreTrackData"].AsArray;
		for (int level = 0; level < 3; ++level)
		{
			centreTrackData[level] = centreTrackDataNode[level].AsInt;
		}

		var mapBlockersNode = jsonNode["mapBlockers"].AsArray;
		var mapBlockersHardNode = jsonNode["mapBlockersHard"].AsArray;
		
		// A stored blocker array shorter than COUNT is padded with UnStarted, so enum names added
		// after a save was written load in their starting state.
		for(int i = 0; i < mapBlockers.Length; ++i)
		{
			if(mapBlockersNode.Count > i)
			{
				mapBlockers[i] = (MapBlockerStates) mapBlockersNode[i].AsInt;
			}
			else
			{
				mapBlockers[i] = MapBlockerStates.UnStarted;
			}

			if(mapBlockersHardNode.Count > i)
			{
				mapBlockersHard[i] = (MapBlockerStates) mapBlockersHardNode[i].AsInt;
			}
			else
			{
				mapBlockersHard[i] = MapBlockerStates.UnStarted;
			}
		}
		
		lastLevelComplete = jsonNode["lastLevelComplete"].AsInt;
		lastAreaComplete = jsonNode["lastAreaComplete"].AsInt;
		
		lastLevelEntered = jsonNode["lastLevelEntered"].AsInt;
		lastAreaEntered = jsonNode["lastAreaEntered"].AsInt;
		
		// Points-used counters are read back directly, while the complete counters were rebuilt
		// from the level data above.
		_levelCompletePointsUsed = jsonNode["_levelCompletePointsUsed"].AsInt;
		_levelCompletePointsUsedHard = jsonNode["_levelCompletePointsUsedHard"].AsInt;

		_completedLastLevel = jsonNode["_completedLastLevel"].AsBool;
		_panicModeActivated = jsonNode["_panicModeActivated"].AsBool;
		_hardMode = jsonNode["_hardMode"].AsBool;
		_mapCarCrashed = jsonNode["_mapCarCrashed"].AsBool;
		_mapFactoryFallen = jsonNode["_mapFactoryFallen"].AsBool;
		_spiralComplete = jsonNode["_spiralComplete"].AsBool;
		_spiralCompleteHard = jsonNode["_spiralCompleteHard"].AsBool;
		_bridgeDropped = jsonNode["_bridgeDropped"].AsBool;
		_alwaysShowTrophyUI = jsonNode["_alwaysShowTrophyUI"].AsBool;
		_hideBallCountUI = jsonNode["_hideBallCountUI"].AsBool;
		_freezePanicModeBG = jsonNode["_freezePanicModeBG"].AsBool;
		_vibrationDisabled = jsonNode["_vibrationDisabled"].AsBool;

		_creditsReached = jsonNode["_creditsReached"].AsBool;
		_creditsReachedHard = jsonNode["_creditsReachedHard"].AsBool;
		_panicModeBestLevel = jsonNode["panicModeBestLevel"].AsInt;
		_panicModeBestLevelWithChalk = jsonNode["panicModeBestLevelWithChalk"].AsInt;

		// SOUND AND RETICLE SETTINGS
		if (!string.IsNullOrEmpty(jsonNode["_musicVolume"].Value))
		{
			// A missing or empty value falls back to the same defaults as the field initializers;
			// setting the backing field does not push the value to the mixer or player manager.
			_musicVolume = jsonNode["_musicVolume"].AsFloat;
		}
		else
		{
			_musicVolume = 1.0f;
		}
		if (!string.IsNullOrEmpty(jsonNode["_sfxVolume"].Value))
		{
			_sfxVolume = jsonNode["_sfxVolume"].AsFloat;
		}
		else
		{
			_sfxVolume = 1.0f;
		}
		if (!string.IsNullOrEmpty(jsonNode["_mouseSensitivity"].Value))
		{
			_mouseSensitivity = jsonNode["_mouseSensitivity"].AsFloat;
		}
		else
		{
			_mouseSensitivity = 0.5f;
		}
		if (!string.IsNullOrEmpty(jsonNode["_focusSensitivity"].Value))
		{
			_focusSensitivity = jsonNode["_focusSensitivity"].AsFloat;
		}
		else
		{
			_focusSensitivity = 0.5f;
		}
		// These flags are read directly, so a missing key is read through `AsBool` like the other
		// flags.
		_invertAim = jsonNode["_invertAim"].AsBool;
		_manualLockOn = jsonNode["_manualLockOn"].AsBool;
		_treatMouseAsStick = jsonNode["_treatMouseAsStick"].AsBool;
		_showMouseOverlay = jsonNode["_showMouseOverlay"].AsBool;
		_mute = jsonNode["_mute"].AsBool;

		// The value is assigned directly to `_language`, without going through the `language`
		// setter, so `dirty` is not raised.
		_language = jsonNode["language"];
	}
}
