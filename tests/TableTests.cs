using UnityEngine;
using Xunit;

public class TableTests : FrameLoopTest
{
    [Fact]
    public void AHoleMadeOnTheTableIsAPocketThatBallsCanFallThrough() => InFreshPlayer(nameof(HoleInTable));

    internal void HoleInTable()
    {
        var table = Place<TablePoly>(t =>
        {
            t.positions = new[] { new Vector3(-100, 0, -50), new Vector3(100, 0, -50), new Vector3(100, 0, 50), new Vector3(-100, 0, 50) };
            t.holeShader = Resources.Load<GameObject>("_Prefabs/HoleShading");
        });
        EngineLoop.Run(2);
        // No pockets exist before a hole is made.
        Assert.Equal(0, TableManager.GetPocketCount());

        TablePoly.TableHole hole = TableManager.instance.MakeHoleHere(new Vector3(40, 0, 10), 9, mayFall: false);
        EngineLoop.Run(10);

        Assert.Equal(1, TableManager.GetPocketCount());
        // The only pocket is the closest one, even from far across the table.
        Assert.Same(hole, TableManager.instance.GetClosestPocket(new Vector3(90, 0, 40)));
        Assert.True(table.IsOverTablePoly(new Vector3(40, 0, 12)));
        // (40, 12) lies in the hole; it counts as table by default but not when the second
        // argument is false.
        Assert.False(table.IsOverTablePoly(new Vector3(40, 0, 12), false));
        Assert.True(table.IsOverTablePoly(new Vector3(-40, 0, 12), false));
        // (140, 12) is past the x = 100 edge.
        Assert.False(table.IsOverTablePoly(new Vector3(140, 0, 12)));

        // off a corner, a point brought in 20 lands 20 inside both edges, not on the rim
        Vector3 corner = TableManager.instance.GetNearestPointOnTable(new Vector3(150, 0, 80), false, -20);
        Assert.Equal((80f, 30f), (corner.x, corner.z));
    }
}
