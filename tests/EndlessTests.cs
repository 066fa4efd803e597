using EndlessMode;
using UnityEngine;
using Xunit;

public class EndlessTests : FrameLoopTest
{
    [Fact]
    public void TheSpawnTablesGiveEachActItsAreasBallsAndProps() => InFreshPlayer(nameof(SpawnTables));

    internal void SpawnTables()
    {
        var properties = (EndlessModeProperties)ScriptableObject.CreateInstance(typeof(EndlessModeProperties));
        properties.LoadSpawnTables();

        AreaData area = Assert.Single(properties.GetAreasForAct(0));
        Assert.Equal("default", area.Name);
        Assert.Empty(properties.GetAreasForAct(1));
        Assert.Equal(BallPerson.BallPersonType.Red, Assert.Single(properties.SpawnTable["default"]).Type);
        Assert.NotNull(Assert.Single(properties.PropSpawnTable["default"]).PropPrefab);
    }
}
