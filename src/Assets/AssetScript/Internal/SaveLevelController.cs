/*
 * Packs one level's completion flag, visit flag and four trophy states into an int bit mask and
 * unpacks it again. GetAsJSONNODE builds the mask and SetFromJSONNODE reads it back and returns
 * how many trophies are Gold. For the all-balls, shots-taken and no-foul trophies only Gold
 * survives the round trip, and Bronze or Silver come back as None. The time trophy keeps all four
 * states in two bits.
 */
using System;
using UnityEngine;

[System.Serializable]
public class LevelSaveData
{
    private enum LevelSaveDataParam {
        complete = 0,
        visited = 1,
        trophyAllBalls = 2,
        trophyShotsTaken = 3,
        trophyNoFoul = 4,
        trophyTime = 5
    };

    public enum TrophyState {
        None,
        Bronze,
        Silver,
        Gold
    };

    public bool complete;
    public bool visited;

    public TrophyState trophyTime;
    public TrophyState trophyAllBalls;
    public TrophyState trophyNoFoul;
    public TrophyState trophyShotsTaken;

    /// <summary>
    /// Starts from the same cleared state that Clear produces.
    /// </summary>
    public LevelSaveData()
    {
        Clear();
    }

    public void CopyFrom(LevelSaveData otherLevel)
    {
        this.complete = otherLevel.complete;
        this.visited = otherLevel.visited;
        this.trophyTime = otherLevel.trophyTime;
        this.trophyAllBalls = otherLevel.trophyAllBalls;
        this.trophyNoFoul = otherLevel.trophyNoFoul;
        this.trophyShotsTaken = otherLevel.trophyShotsTaken;
    }

    public void Clear()
    {
        this.complete = false;
        this.trophyTime = TrophyState.None;
        this.trophyAllBalls = TrophyState.None;
        this.trophyNoFoul = TrophyState.None;
        this.trophyShotsTaken = TrophyState.None;
    }

    public int GetAsJSONNODE()
    {
        // A level that is neither complete nor visited encodes as 0, whatever trophy states it
        // holds.
        if (!this.complete && !this.visited)
            return 0;
        
        int newValue = 0;
        int param = 1;
        newValue = complete ? newValue | param : newValue & ~param;

        param = 2;
        newValue = visited ? newValue | param : newValue & ~param;

        param = 4;
        newValue = this.trophyAllBalls == TrophyState.Gold ? newValue | param : newValue & ~param;

        param = 8;
        newValue = this.trophyShotsTaken == TrophyState.Gold ? newValue | param : newValue & ~param;

        param = 16;
        newValue = this.trophyNoFoul == TrophyState.Gold ? newValue | param : newValue & ~param;

        // The time trophy uses two bits: Bronze sets 32, Silver sets 64 and Gold sets both.
        // Example: complete, visited, all-balls Gold and time Silver give 1 + 2 + 4 + 64 = 71.
        param = 32;
        newValue = this.trophyTime == TrophyState.Bronze || this.trophyTime == TrophyState.Gold ? newValue | param : newValue & ~param;

        param = 64;
        newValue = this.trophyTime == TrophyState.Silver || this.trophyTime == TrophyState.Gold ? newValue | param : newValue & ~param;

        return newValue;
    }
    
    public int SetFromJSONNODE(int newValue)
    {
        int allCount = 0;

        int param = 1;
        complete = (newValue & param) == 0 ? false : true;

        param = 2;
        visited = (newValue & param) == 0 ? false : true;

        param = 4;
        trophyAllBalls = (newValue & param) == 0 ? TrophyState.None : TrophyState.Gold;

        param = 8;
        trophyShotsTaken = (newValue & param) == 0 ? TrophyState.None : TrophyState.Gold;

        param = 16;
        trophyNoFoul = (newValue & param) == 0 ? TrophyState.None : TrophyState.Gold;

        // The two bits add up to the enum's own order: 32 alone gives 1 (Bronze), 64 alone gives 2
        // (Silver), both give 3 (Gold).
        int timeTrophy = 0;
        param = 32;
        timeTrophy += (newValue & param) == 0 ? 0 : 1;
        param = 64;
        timeTrophy += (newValue & param) == 0 ? 0 : 2;
        trophyTime = (TrophyState)timeTrophy;

        // The returned count of Gold trophies is between 0 and 4. Decoding 71 from the example
        // gives 1.
        if (trophyAllBalls == TrophyState.Gold) allCount++;
        if (trophyShotsTaken == TrophyState.Gold) allCount++;
        if (trophyNoFoul == TrophyState.Gold) allCount++;
        if (trophyTime == TrophyState.Gold) allCount++;

        return allCount;
    }
}
