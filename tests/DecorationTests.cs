/*
 * Places two decorations in a fresh player and runs engine frames: a spinner whose angles are
 * checked after one second, and a puffer spawner on a table whose spawned puffer must carry a
 * spore prefab of its own type.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DecorationTests : FrameLoopTest
{
    [Fact]
    public void SpinThisTurnsItsTransformAtItsRatePerSecond() => InFreshPlayer(nameof(Spin));

    internal void Spin()
    {
        var spin = Place<SpinThis>(s => s.perSecond = new Vector3(0f, 90f, 0f));

        // 60 frames make one second here, so 90 degrees per second on y should end at exactly 90
        // degrees, with x left at 0 to two decimal places.
        EngineLoop.Run(60);

        Assert.Equal(90f, spin.transform.localEulerAngles.y, 2);
        Assert.Equal(0f, spin.transform.localEulerAngles.x, 2);
    }

    [Fact]
    public void APufferSpawnedOnTheTableEjectsSporesOfItsOwnType() => InFreshPlayer(nameof(Puffer));

    internal void Puffer()
    {
        Place<TablePoly>(t => t.positions = new[] { new Vector3(-100, 0, -50), new Vector3(100, 0, -50), new Vector3(100, 0, 50), new Vector3(-100, 0, 50) });
        var spawner = Place<PufferMushroomSpawner>(s =>
        {
            // With no delay, the spawn happens within the two frames run below.
            s.SpawnDelay = 0;
            s.PufferPrefab = Place<PufferMushroom>();
            s.TriangleSporePrefab = Place<Spore2>(spore => spore.Type = SporeType.Triangle);
            s.SquareSporePrefab = Place<Spore2>(spore => spore.Type = SporeType.Square);
        });
        EngineLoop.Run(2);

        // The prefab is itself a placed PufferMushroom, so it is excluded; Single fails if the
        // spawner made no puffer or more than one.
        PufferMushroom puffer = Object.FindObjectsOfType<PufferMushroom>().Single(p => p != spawner.PufferPrefab);
        Assert.Equal(puffer.Type, puffer.SporePrefab.Type);
    }
}
