using System.Linq;
using UnityEngine;
using Xunit;

public class BallPersonTests : FrameLoopTest
{
    [Fact]
    public void ABallPersonIsScaredWhenAWhiteBallComesIntoItsSpace() => InFreshPlayer(nameof(Scared));

    internal void Scared()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        BallPerson ball = PlaceBall(BallPerson.BallPersonType.Red, b =>
        {
            b.freeze = true;   // standing where the level holds it
            b.GetComponent<Animator>().SetBool("Scared", false);   // a parameter its controller holds
        });
        PlaceBall(BallPerson.BallPersonType.White, b =>
        {
            b.freeze = true;
            b.transform.position = new Vector3(1.2f, 0, 0);
            b.GetComponent<WhiteBallController>().enabled = false;   // no player aims it: its cue's art is not shipped
        });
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
        EngineLoop.Run(5);

        Assert.False(ball.ballActions.active);   // its behaviours run again
    }

    [Fact]
    public void AHerdBallThatIsNotItRunsFromTheWhiteBallWhenNoBlackBallIsOut() => InFreshPlayer(nameof(Herd));

    internal void Herd()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(1);
        Place<TablePoly>(t => t.positions = new[] { new Vector3(-200, 0, -100), new Vector3(200, 0, -100), new Vector3(200, 0, 100), new Vector3(-200, 0, 100) });
        var herd = new[] { BallBehaviour.BehaviourNames.Herd };
        BallPerson white = PlaceBall(BallPerson.BallPersonType.White, b =>
        {
            b.addonBallBehaviours = herd;
            b.GetComponent<WhiteBallController>().enabled = false;   // no player aims it: its cue's art is not shipped
        });
        BallPerson[] reds = new[] { new Vector3(20, 0, 0), new Vector3(-20, 0, 0) }.Select(at => PlaceBall(BallPerson.BallPersonType.Red, b =>
        {
            b.addonBallBehaviours = herd;
            b.transform.position = at;
        })).ToArray();
        foreach (BallPerson ball in reds.Append(white))
        {
            ball.rb.isKinematic = true;   // standing where placed, as freeze would but with its behaviours running
            ball.forceIsOnTableTrue = true;
        }
        EngineLoop.Run(80);   // after a second of the level one red is made it, and it stands still for two

        Assert.Contains(reds, red => red.currentWalkSpeed > 0);   // the other runs from the white ball
    }
}
