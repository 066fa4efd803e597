using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class SaveTests : FrameLoopTest
{
    [Fact]
    public void ProgressSavedIsReadBackAfterARestart()
    {
        // Both runs use the same save file, so the second run passes only if the first wrote it to
        // disk.
        InFreshPlayer(nameof(CompleteALevelAndSave));
        Assert.True(File.Exists(Path.Combine(dataPath, "localSave.sav")));
        InFreshPlayer(nameof(ReadProgressBack));
    }

    internal void CompleteALevelAndSave()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);
        // Level (3, 2) starts incomplete, so finding it complete after the restart shows the save
        // was read.
        Assert.False(GameController.Instance.saveData.IsLevelComplete(3, 2));

        GameController.Instance.saveData.SimpleComplete(3, 2);
        GameController.Instance.saveData.SetLastLevelEntered(2, 4);
        // This completes (2, 4), the level just set as last entered, which the read-back checks.
        GameController.SetLevelComplete(true);   // a level with no properties in the game data
        Assert.Equal(new[] { 0, 1, 0 }, new[] { 5, 7, 5 }.Select(CentralAreaTrack));   // a central area keeps the track it was given first
        PoolPanicSaveManager.NotifyGoodTimeToSave(true);

        WaitForTheSave();
    }

    internal void ReadProgressBack()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);

        Assert.False(PoolPanicSaveManager.Instance.saveFileBlank);
        Assert.True(GameController.Instance.saveData.IsLevelComplete(3, 2));
        // Only the levels marked before saving are stored, so (3, 1) stays incomplete.
        Assert.False(GameController.Instance.saveData.IsLevelComplete(3, 1));
        Assert.True(GameController.Instance.saveData.IsLevelComplete(2, 4));
        // Level 5 is not placed first in this run, so track 1 for level 7 can only come from the
        // save.
        Assert.Equal(1, CentralAreaTrack(7));
    }

    [Fact]
    public void ALevelVisitedIsStillVisitedInTheCopyThatIsSaved()
    {
        var level = new LevelSaveData();
        level.SetFromJSONNODE(2);   // visited, not complete, as a save holds it
        var saved = new LevelSaveData();
        saved.CopyFrom(level);   // the save manager writes a copy
        Assert.Equal(2, saved.GetAsJSONNODE());
    }

    static int CentralAreaTrack(int level)
    {
        // The level is set before the area is placed, so the area picks its track for that level.
        Place<LevelController>(levelController => levelController.currentLevel = level);
        var area = Place<CentralAreaMusicClip>(clip => clip.musics = new[] { new AudioClip(), new AudioClip(), new AudioClip() });
        // This gives -1 if the area's music is none of the three clips.
        return System.Array.IndexOf(area.musics, area.music);
    }

    [Fact]
    public void AnAchievementTheGameSetsIsInTheSaveReadBackAfterARestart()
    {
        InFreshPlayer(nameof(SetAnAchievementAndSave));
        InFreshPlayer(nameof(ReadAchievementBack));
    }

    internal void SetAnAchievementAndSave()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);
        PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.TROPHY_10);
        PoolPanicSaveManager.NotifyGoodTimeToSave(true);
        WaitForTheSave();
    }

    internal void ReadAchievementBack()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);
        Assert.True(GameController.Instance.saveData.IsAchievmentAchieved((int)PoolPanicAchievementManager.PPAchievements.TROPHY_10));
        // Only the achievement that was set is stored.
        Assert.False(GameController.Instance.saveData.IsAchievmentAchieved((int)PoolPanicAchievementManager.PPAchievements.TROPHY_50));
    }

    static void WaitForTheSave()
    {
        // five seconds on, the save canvas shows and the save runs on a thread; the canvas hides once it is done
        GameObject canvas = Resources.FindObjectsOfTypeAll<SaveGameCanvas>()[0].gameObject;
        // The loop runs at least 300 frames so the save has begun, then keeps going until the
        // canvas hides.
        for (int frame = 0; frame < 300 || canvas.activeSelf; frame++)
        {
            // The wait is capped at 3000 frames so a stuck save fails the test instead of hanging
            // it.
            Assert.True(frame < 3000, "the save did not finish");
            EngineLoop.Run(1);
            // This gives the save thread time while the canvas shows.
            if (canvas.activeSelf) Thread.Sleep(1);
        }
    }
}
