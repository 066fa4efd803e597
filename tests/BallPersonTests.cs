using UnityEngine;
using Xunit;

public class BallPersonTests : FrameLoopTest
{
    [Fact]
    public void ABallPersonIsScaredWhenAWhiteBallComesIntoItsSpace() => InFreshPlayer(nameof(Scared));

    internal void Scared()
    {
        // Without this argument the licence check quits before the first frame (see
        // BootTests.PlainBoot).
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        BallPerson ball = PlaceBall(BallPerson.BallPersonType.Red, b =>
        {
            b.freeze = true;   // standing where the level holds it
            b.GetComponent<Animator>().SetBool("Scared", false);   // a parameter its controller holds
        });
        PlaceBall(BallPerson.BallPersonType.White, b =>
        {
            b.freeze = true;
            // The white ball sits 1.2 units along x from the red one, close enough to be inside
            // its space.
            b.transform.position = new Vector3(1.2f, 0, 0);
            b.GetComponent<WhiteBallController>().enabled = false;   // no player aims it: its cue's art is not shipped
        });
        // The red ball needs these frames to notice the white one and set its Animator parameter.
        EngineLoop.Run(3);

        Assert.True(ball.animator.GetBool(KEY.Scared));
    }

    [Fact]
    public void ABallPersonsActionsEndOnceTheyHaveMovedItToAnotherLayer() => InFreshPlayer(nameof(MoveToLayer));

    internal void MoveToLayer()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        BallPerson ball = PlaceBall(BallPerson.BallPersonType.Red, b => b.freeze = true);
        ball.ballActions.MoveToLayer(ball, KEY.LAYER_FLOOR_ONLY);   // as the bumper car operator queues it
        // Five frames let the queued layer move run to its end.
        EngineLoop.Run(5);

        Assert.False(ball.ballActions.active);   // its behaviours run again
    }
}
