// Rules that many jobs rest on: the game's strings, the shot-complete lock and the pool of effect objects.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void ALocalizedStringHasItsTokensReplaced()
    {
        using TestWorld world = new TestWorld();
        LocalizationManager loc = LocalizationManager.GetInstance();
        // As ScoreUIController's tally of several pegs.
        Dictionary<string, string> tokens = new Dictionary<string, string> { { "{COUNT}", "4" }, { "{SCORE}", "2,500" } };

        Assert.Equal("4 x 2,500", loc.GetLocalizedString("ScoreTallyMultiPeg", tokens));
        Assert.Equal("NoSuchStringID", loc.GetLocalizedString("NoSuchStringID"));
        Assert.Empty(world.Exceptions);
    }

    [Fact]
    public void TheLockIsReleasedOnceWhenItsLastOwnerLetsGo()
    {
        ObjectLock shotCompleteLock = new ObjectLock();
        object board = new object(), barrel = new object();
        int released = 0;
        shotCompleteLock.OnLockReleased += () => released++;

        // BoardManager acquires for itself more than once; one release lets go.
        shotCompleteLock.Acquire(board);
        shotCompleteLock.Acquire(board);
        shotCompleteLock.Acquire(barrel);
        shotCompleteLock.Release(board);
        shotCompleteLock.Release(new object());
        Assert.True(shotCompleteLock.IsLocked());
        Assert.Equal(0, released);

        shotCompleteLock.Release(barrel);
        shotCompleteLock.Release(barrel);
        Assert.False(shotCompleteLock.IsLocked());
        Assert.Equal(1, released);
    }

    [Fact]
    public void APooledEffectComesBackInactiveAndIsHandedOutAgain()
    {
        using TestWorld world = new TestWorld();
        EngineLoop.RegisterPrefab("Effects/ScorchMark", () =>
        {
            GameObject effect = new GameObject("ScorchMark");
            effect.AddComponent<ReturnToPoolAfterDelay>().delay = 0.5f;
            return effect;
        });
        // The board's manager object, as the scene holds it: the pools are set before it wakes.
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<Managers>();
        ObjectPoolManager poolManager = managers.AddComponent<ObjectPoolManager>();
        poolManager.pools = new ObjectPoolManager.ObjectPool[(int)ObjectPoolManager.PoolType.ScorchMark + 1];
        poolManager.pools[(int)ObjectPoolManager.PoolType.ScorchMark] = new ObjectPoolManager.ObjectPool { prefab = (GameObject)Resources.Load("Effects/ScorchMark") };
        managers.SetActive(true);

        GameObject first = poolManager.GetObject(ObjectPoolManager.PoolType.ScorchMark, new Vector3(1f, 2f, 0f), Quaternion.identity);
        Assert.True(first.activeSelf);
        EngineLoop.RunFor(0.6f);
        Assert.False(first.activeSelf);
        Assert.Same(managers.transform, first.transform.parent);

        GameObject second = poolManager.GetObject(ObjectPoolManager.PoolType.ScorchMark, new Vector3(3f, 4f, 0f), Quaternion.identity);
        Assert.Same(first, second);
        Assert.Equal(new Vector3(3f, 4f, 0f), second.transform.position);
        EngineLoop.Step(1f / 60f);
        Assert.True(second.activeSelf);
        Assert.Empty(world.Exceptions);
    }
}
