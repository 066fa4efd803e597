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

        // the run starts in the first area; each act change takes another area of the act (EndlessMode.LoadNextLevel)
        AreaData area = properties.Areas[0];
        // The bound includes ActCount so that the wrap back after the last act is checked too.
        for (int actsPlayed = 0; actsPlayed <= properties.ActCount; actsPlayed++)
        {
            if (actsPlayed > 0)
            {
                // The act wraps with % ActCount but never drops below ActLoop. With ActCount 5 and
                // ActLoop 2, the sixth act gives max(0, 2), which is act 2, not act 0.
                var areas = properties.GetAreasForAct(Mathf.Max(actsPlayed % properties.ActCount, properties.ActLoop));
                // The next area must differ from the current one, so the act must offer at least
                // one other area.
                areas.RemoveAll(a => a.Name == area.Name);
                Assert.NotEmpty(areas);
                area = areas[0];
            }
            Assert.Equal(BallPerson.BallPersonType.Red, Assert.Single(properties.SpawnTable[area.Name]).Type);
            Assert.NotNull(Assert.Single(properties.PropSpawnTable[area.Name]).PropPrefab);
        }
    }
}
