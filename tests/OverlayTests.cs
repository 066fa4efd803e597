using System.Linq;
using UnityEngine;
using Xunit;

public class OverlayTests : FrameLoopTest
{
    [Fact]
    public void ASettingsOverlayIsBuiltFromItsViewAndItsItemAnswersTheGamepad() => InFreshPlayer(nameof(InvertAim));

    internal void InvertAim()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(60);

        var menu = OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.ControlSettings);
        Assert.IsType<OverlayControlSettings>(menu);
        InputScript.Add(Time.frameCount + 10, "Action1", 3);   // apply on the first item, invert_p1_aim
        // Thirty frames take the loop past the input queued ten frames ahead, leaving time for the
        // menu to act on it.
        EngineLoop.Run(30);

        // The setting must reach both the player who opened the menu and the save data.
        Assert.True(menu.playerWhoOpenedMe.invertedAiming);
        Assert.True(GameController.Instance.saveData.invertAim);
    }

    [Fact]
    public void ALocalTableMatchsResultsShowTheBonusHatOfItsWinnerOnly() => InFreshPlayer(nameof(Results));

    internal void Results()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(2);
        MultiplayerMenuLevelData.gameMode = MultiplayerMenuLevelData.GameMode.kTable;
        // Only slots 0 to 2 are connected.
        for (int i = 0; i < 3; i++) MultiplayerMenuLobbyLocal2Controller.connected[i] = true;
        MultiplayerMenuLobbyLocal2Controller.PrepareMatch();
        MultiplayerMenuLobbyLocal2Controller.StartMatch();
        EngineLoop.Run(60);

        NetLevelProgress.ProgressMatch(new[] { 1, 3, 2, 0 }, new[] { false, true, false, false });   // the last round: player 2 wins
        // The canvas is looked up right after the match progresses, before any further frame runs.
        var results = Object.FindObjectOfType<MultiplayerResultsCanvas>();
        EngineLoop.Run(420);   // the sequence shows the bonus hats after 5 s

        Assert.Equal(new[] { false, true, false, false }, results.playerBonusHatImages.Select(image => image.enabled));
        // Entry 1 of the round scores is 3, so a total of 6 would mean the round was counted
        // twice.
        Assert.Equal(3, MultiplayerMenuLobbyLocal2Controller.GetPlayerScore(1));   // the last round is added to the lobby's totals once
    }
}
