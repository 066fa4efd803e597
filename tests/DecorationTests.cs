using UnityEngine;
using Xunit;

public class DecorationTests : FrameLoopTest
{
    [Fact]
    public void SpinThisTurnsItsTransformAtItsRatePerSecond() => InFreshPlayer(nameof(Spin));

    internal void Spin()
    {
        var spin = Place<SpinThis>(s => s.perSecond = new Vector3(0f, 90f, 0f));

        // Sixty frames make one second of game time, so 90 degrees about y.
        EngineLoop.Run(60);

        Assert.Equal(90f, spin.transform.localEulerAngles.y, 2);
        Assert.Equal(0f, spin.transform.localEulerAngles.x, 2);
    }
}
