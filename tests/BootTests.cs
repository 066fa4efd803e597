using Rugs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : FrameLoopTest
{
    [Fact]
    public void BootMakesTheManagersLoadsTheSaveAndSetsTheLanguage() => InFreshPlayer(nameof(Boot));

    [Fact]
    public void APlainBootIsRefusedByTheLicenceCheckAndQuits() => InFreshPlayer(nameof(PlainBoot));

    [Fact]
    public void AStoryLevelPreloadedSwitchesInOnlyWhenActivated() => InFreshPlayer(nameof(PreloadLevel));

    /// <summary>
    /// StartLoadGameLevel only loads the level. It must not become the active scene until
    /// ActivateLoadedGameLevel is called.
    /// </summary>
    internal void PreloadLevel()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);
        // The level name is read only after the boot frames, once GameProperties exists.
        string level = GameProperties.Instance.GetLevelData(0, 0).level;

        GameController.StartLoadGameLevel(0, 0);
        EngineLoop.Run(60);
        Assert.NotEqual(level, SceneManager.GetActiveScene().name);

        GameController.ActivateLoadedGameLevel(0, 0);
        EngineLoop.Run(10);
        Assert.Equal(level, SceneManager.GetActiveScene().name);
    }

    internal void PlainBoot()
    {
        // With no bypass argument the licence check refuses the boot.
        Program.Boot();
        EngineLoop.Run(300);

        // Application.Quit came before the first frame: the loop runs none
        Assert.Equal(0, Time.frameCount);
    }

    internal void Boot()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(300);

        PoolPanicGame game = PoolPanicGame.Instance;
        Assert.NotNull(game.gameController);
        Assert.NotNull(game.saveManager);
        Assert.NotNull(game.playerManager);
        Assert.NotNull(game.musicController);
        Assert.NotNull(game.cameraManager);
        // The save is blank because each test gets its own empty save folder (see the
        // FrameLoopTest constructor).
        Assert.True(PoolPanicSaveManager.Instance.saveFileBlank);
        Assert.Equal("Go", PoolPanicLanguage.GetText(PoolPanicLanguage.Words.GO));

        // a sound the game plays by name reaches its AudioSource with its clip
        Place<TowerCutSceneController>();
        EngineLoop.Run(1);
        Assert.Equal("LEVEL_UNDERGROUND_INTRO", RugsGlobals.Instance.rootMonoBehaviour.GetComponent<AudioSource>().oneShot.name);
    }
}
