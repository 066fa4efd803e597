using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class SaveTests : FrameLoopTest
{
    [Fact]
    public void ProgressSavedIsReadBackAfterARestart()
    {
        InFreshPlayer(nameof(CompleteALevelAndSave));
        Assert.True(File.Exists(Path.Combine(dataPath, "localSave.sav")));
        InFreshPlayer(nameof(ReadProgressBack));
    }

    internal void CompleteALevelAndSave()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);
        Assert.False(GameController.Instance.saveData.IsLevelComplete(3, 2));

        GameController.Instance.saveData.SimpleComplete(3, 2);
        PoolPanicSaveManager.NotifyGoodTimeToSave(true);

        WaitForTheSave();
    }

    internal void ReadProgressBack()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);

        Assert.False(PoolPanicSaveManager.Instance.saveFileBlank);
        Assert.True(GameController.Instance.saveData.IsLevelComplete(3, 2));
        Assert.False(GameController.Instance.saveData.IsLevelComplete(3, 1));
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
        Assert.False(GameController.Instance.saveData.IsAchievmentAchieved((int)PoolPanicAchievementManager.PPAchievements.TROPHY_50));
    }

    static void WaitForTheSave()
    {
        // five seconds on, the save canvas shows and the save runs on a thread; the canvas hides once it is done
        GameObject canvas = Resources.FindObjectsOfTypeAll<SaveGameCanvas>()[0].gameObject;
        for (int frame = 0; frame < 300 || canvas.activeSelf; frame++)
        {
            Assert.True(frame < 3000, "the save did not finish");
            EngineLoop.Run(1);
            if (canvas.activeSelf) Thread.Sleep(1);
        }
    }
}
