/*
 * Tracks achievements, recording each in the save data and unlocking the matching trophy through
 * the XNet social achievements service. Instantiate creates a single instance whose Awake fills a
 * name table indexed by the PPAchievements enum. SetAchievement and the catch-up coroutine both
 * read that table through the static instance, so Instantiate must run before either is used.
 * PickUpMissedAchievements starts a coroutine that re-sends trophies the save data holds but the
 * service does not report as unlocked, then awards progress-based achievements from saved totals,
 * pausing two seconds after each re-sent or gold-count trophy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

using Rugs;
using Rugs.XNet;
using Rugs.XNet.Social;

public class PoolPanicAchievementManager {
    /// <summary>
    /// Values double as indices into AchievementNames and as the integer key passed to saveData;
    /// COUNT (32) sizes the table and bounds the catch-up loop, so new entries belong before it.
    /// </summary>
    public enum PPAchievements {
        CARPARK_GATE_POT,   // 0
        ENDLESS_LEVEL_10,
        PHOTOS_PROFFESIONAL,
        SKI_SUNDAY,
        RACE_WINNER,        // 4
        GET_TO_CREDITS,
        GET_SERVED_FOOD,
        RUSSIAN_DOLL,
        KILL_SEAGULLS,
        HAT_COLLECTOR,      // 9
        SECRET_LEVEL,
        CAUSE_CAR_CRASH,
        STOP_INFECTION,
        SCORE_PAR_CRAZY_GOLF,
        BREAK_CHURCH_WINDOWS,   // 14
        RAISE_GHOSTS_WITHOUT_RETURN,
        EASY_RIDER,
        COWBOYS_GUN_ONLY,
        DARK_NO_CANDLE,
        JOUSTING_POT,       // 19
        TOPPLE_ALL_TOILETS,
        FLY_GLIDER,
        PHOTOS_AMATEUR,
        TROPHY_10,
        UNLOCK_ALL_RAILS,   // 24
        CANON_SHOT,
        TROPHY_50,
        TROPHY_150,
        TROPHY_360,
        GET_TO_CREDITS_HARD,    // 29
        Tutorial_Done,
        ALL_LEVELS_COMPLETE,
        COUNT                   // 32
    }
    static PoolPanicAchievementManager instance = null;
	
	bool addedSaveEvent = false;
	float lastSaveTime;
	float countDownToSave = -1f;
	
	// these should be in the same order as defined in the enum
	string[] AchievementNames;


    public PoolPanicAchievementManager() {
    }

    /// <summary>
    /// Records the achievement in save data when a GameController exists, then separately tries the
    /// platform unlock; a non-kOK code is only logged, so the save data still holds the
    /// achievement. Needs Instantiate to have run, since the unlock reads names through instance.
    /// </summary>
    static public void SetAchievement(PPAchievements achievement) {
		if (GameController.Instance != null) {
	        GameController.Instance.saveData.SetAchievement((int)achievement);
		}
		
        // trophies for xnet

        Rugs.XNet.Core core = Rugs.XNet.Core.GetInstance();
        if (core != null) {
            Rugs.XNet.Social.Achievement social = core.GetSocialAchievements();
            if (social != null) {
            	Rugs.XNet.Result.eReturnCode returnCode = social.UnlockTrophy(instance.AchievementNames[(int)achievement]);
                if (returnCode != Rugs.XNet.Result.eReturnCode.kOK) {
                    Rugs.XNet.Result.LogOutput(Rugs.XNet.Result.eLogType.kError, "PoolPanicAchievementSet: UnlockTrophy returned " + returnCode, Rugs.XNet.CoreBase.eModule.kAll);
                }
            }
        }
    }

    static public void PickUpMissedAchievements() {
        // Runs on RugsRoot's coroutine runner because this plain class cannot start coroutines
        // itself.
        RugsRoot.Instance.StartCoroutine(instance.ApplyingLostAchievements());
    }
	
	IEnumerator ApplyingLostAchievements() {
	   
	   yield return null; // prevent 1st call from running when no waits will occur
	   
	   Rugs.XNet.Core core = Rugs.XNet.Core.GetInstance();
       if (core != null) {
        	Rugs.XNet.Social.Achievement xnetAchievements = core.GetSocialAchievements();
            if (xnetAchievements != null) {
		
		        int achievementCount = (int)PPAchievements.COUNT;
		        // Only indices from CANON_SHOT (25) to COUNT-1 (31) are checked: CANON_SHOT,
		        // TROPHY_50, TROPHY_150, TROPHY_360, GET_TO_CREDITS_HARD, Tutorial_Done and
		        // ALL_LEVELS_COMPLETE.
		        for (int a = (int)PPAchievements.CANON_SHOT; a < achievementCount; a++) {
					if (GameController.Instance.saveData.IsAchievmentAchieved(a)==true) {
		                Rugs.XNet.Result.eReturnCode returnCode = xnetAchievements.IsTrophyUnlocked(instance.AchievementNames[a]);
		                // Any code other than kOK, not only a locked answer, leads to
		                // SetAchievement being called again for that entry.
		                if (returnCode != Rugs.XNet.Result.eReturnCode.kOK) {
							SetAchievement((PPAchievements)a);
							// Waits two seconds of unscaled time, so the wait still ends when
							// Time.timeScale is zero, spacing out successive unlock calls.
							float delay = 2f;
							while (delay > 0f) {
								yield return null;
								delay -= Time.unscaledDeltaTime;
							}
		                }
					}
				}
				
				// Delegates to saveData, which decides from the cutout states whether this
				// achievement is earned.
				if (GameController.Instance.saveData.IsAchievmentAchieved((int)PPAchievements.PHOTOS_PROFFESIONAL) == false) {
					GameController.Instance.saveData.CheckCutoutStatesAndSetAchievementIfComplete();
		        }
				
				// A panic-mode best level of 10 or more earns this achievement; unlike the others,
				// no delay follows it.
				if (GameController.Instance.saveData.IsAchievmentAchieved((int)PPAchievements.ENDLESS_LEVEL_10) == false && GameController.Instance.saveData.panicModeBestLevel>=10) {
					SetAchievement(PPAchievements.ENDLESS_LEVEL_10);
		        }
				
                // Thresholds are nested, so higher counts are checked only after lower ones pass;
                // for example, a regular gold count of 120 can award TROPHY_10 and TROPHY_50, then
                // stops at the 150 test. Trophies already achieved are skipped with no delay.
                if (GameController.Instance.saveData.GetGoldCountRegular() >= 10) {
                    if (GameController.Instance.saveData.IsAchievmentAchieved((int)PPAchievements.TROPHY_10) == false) {
						SetAchievement(PPAchievements.TROPHY_10);
						float delay = 2f;
						while (delay > 0f) {
							yield return null;
							delay -= Time.unscaledDeltaTime;
						}
                    }

                    if (GameController.Instance.saveData.GetGoldCountRegular() >= 50) {
                        if (GameController.Instance.saveData.IsAchievmentAchieved((int)PPAchievements.TROPHY_50) == false) {
                            SetAchievement(PPAchievements.TROPHY_50);
							float delay = 2f;
							while (delay > 0f) {
								yield return null;
								delay -= Time.unscaledDeltaTime;
							}
                        }

                        if (GameController.Instance.saveData.GetGoldCountRegular() >= 150) {
                            if (GameController.Instance.saveData.IsAchievmentAchieved((int)PPAchievements.TROPHY_150) == false) {
                                SetAchievement(PPAchievements.TROPHY_150);
								float delay = 2f;
								while (delay > 0f) {
									yield return null;
									delay -= Time.unscaledDeltaTime;
								}
                            }

                            if (GameController.Instance.saveData.GetGoldCountRegular() >= 360) {
                                if (GameController.Instance.saveData.IsAchievmentAchieved((int)PPAchievements.TROPHY_360) == false) {
                                    SetAchievement(PPAchievements.TROPHY_360);
									float delay = 2f;
									while (delay > 0f) {
										yield return null;
										delay -= Time.unscaledDeltaTime;
									}
                                }
                            }
                        }
                    }
                }
	
            }
        }
	}



    static public PoolPanicAchievementManager Instance {
        get {
            if (instance == null) {
                // Unlike the game class, this accessor throws rather than creating an instance;
                // call Instantiate first.
                throw new System.Exception("GameController instance referenced before Instatiated");
            }
            return instance;
        }
    }


    static public PoolPanicAchievementManager Instantiate() {
        // Creates the instance once and runs Awake so the name table exists before it is returned;
        // a second call throws.
        if (instance == null) {
            instance = new PoolPanicAchievementManager();
            instance.Awake();   // make sure we run Awake
        } else {
            throw new System.Exception("GameController was Instatiated twice");
        }
        return instance;
    }


    public void Awake() {
        // these should be in the same order as defined in the enum
        AchievementNames = new string[(int)PPAchievements.COUNT];
        AchievementNames[(int)PPAchievements.CARPARK_GATE_POT] = "NEW_ACHIEVEMENT_1_0";
        AchievementNames[(int)PPAchievements.ENDLESS_LEVEL_10] = "NEW_ACHIEVEMENT_1_1";
        AchievementNames[(int)PPAchievements.PHOTOS_PROFFESIONAL] = "NEW_ACHIEVEMENT_1_2";
        AchievementNames[(int)PPAchievements.SKI_SUNDAY] = "NEW_ACHIEVEMENT_1_3";
        AchievementNames[(int)PPAchievements.RACE_WINNER] = "NEW_ACHIEVEMENT_1_4";
        AchievementNames[(int)PPAchievements.GET_TO_CREDITS] = "NEW_ACHIEVEMENT_1_5";
        AchievementNames[(int)PPAchievements.GET_SERVED_FOOD] = "NEW_ACHIEVEMENT_1_6";
        AchievementNames[(int)PPAchievements.RUSSIAN_DOLL] = "NEW_ACHIEVEMENT_1_7";
        AchievementNames[(int)PPAchievements.KILL_SEAGULLS] = "NEW_ACHIEVEMENT_1_8";
        AchievementNames[(int)PPAchievements.HAT_COLLECTOR] = "NEW_ACHIEVEMENT_1_9";
        AchievementNames[(int)PPAchievements.SECRET_LEVEL] = "NEW_ACHIEVEMENT_1_10";
        AchievementNames[(int)PPAchievements.CAUSE_CAR_CRASH] = "NEW_ACHIEVEMENT_1_11";
        AchievementNames[(int)PPAchievements.STOP_INFECTION] = "NEW_ACHIEVEMENT_1_12";
        AchievementNames[(int)PPAchievements.SCORE_PAR_CRAZY_GOLF] = "NEW_ACHIEVEMENT_1_13";
        AchievementNames[(int)PPAchievements.BREAK_CHURCH_WINDOWS] = "NEW_ACHIEVEMENT_1_14";
        AchievementNames[(int)PPAchievements.RAISE_GHOSTS_WITHOUT_RETURN] = "NEW_ACHIEVEMENT_1_15";
        AchievementNames[(int)PPAchievements.EASY_RIDER] = "NEW_ACHIEVEMENT_1_16";
        AchievementNames[(int)PPAchievements.COWBOYS_GUN_ONLY] = "NEW_ACHIEVEMENT_1_17";
        AchievementNames[(int)PPAchievements.DARK_NO_CANDLE] = "NEW_ACHIEVEMENT_1_18";
        AchievementNames[(int)PPAchievements.JOUSTING_POT] = "NEW_ACHIEVEMENT_1_19";
        AchievementNames[(int)PPAchievements.TOPPLE_ALL_TOILETS] = "NEW_ACHIEVEMENT_1_20";
        AchievementNames[(int)PPAchievements.FLY_GLIDER] = "NEW_ACHIEVEMENT_1_21";
        AchievementNames[(int)PPAchievements.PHOTOS_AMATEUR] = "NEW_ACHIEVEMENT_1_22";
        AchievementNames[(int)PPAchievements.TROPHY_10] = "NEW_ACHIEVEMENT_1_23";
        AchievementNames[(int)PPAchievements.UNLOCK_ALL_RAILS] = "NEW_ACHIEVEMENT_1_24";
        AchievementNames[(int)PPAchievements.CANON_SHOT] = "NEW_ACHIEVEMENT_1_25";
        AchievementNames[(int)PPAchievements.TROPHY_50] = "NEW_ACHIEVEMENT_1_26";
        AchievementNames[(int)PPAchievements.TROPHY_150] = "NEW_ACHIEVEMENT_1_27";
        AchievementNames[(int)PPAchievements.TROPHY_360] = "NEW_ACHIEVEMENT_1_28";
        AchievementNames[(int)PPAchievements.GET_TO_CREDITS_HARD] = "NEW_ACHIEVEMENT_1_29";
        AchievementNames[(int)PPAchievements.Tutorial_Done] = "NEW_ACHIEVEMENT_1_30";
        AchievementNames[(int)PPAchievements.ALL_LEVELS_COMPLETE] = "NEW_ACHIEVEMENT_1_31";

        // Also sets the static when Awake runs on an instance created outside Instantiate.
        instance = this;   
	}
	
	public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
	}
}
