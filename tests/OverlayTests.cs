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
        EngineLoop.Run(30);

        Assert.True(menu.playerWhoOpenedMe.invertedAiming);
        Assert.True(GameController.Instance.saveData.invertAim);
    }
}
