// Stand-in for the Upsight Unity SDK's UpsightManager: the SDK's static event for an unlocked reward, raised by the
// Upsight stand-in.
using System;

public static class UpsightManager
{
    public static event Action<UpsightReward> unlockedRewardEvent;

    internal static void UnlockReward(UpsightReward reward)
    {
        if (unlockedRewardEvent != null)
        {
            unlockedRewardEvent(reward);
        }
    }
}
