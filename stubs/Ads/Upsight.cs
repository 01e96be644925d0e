// Stand-in for the Upsight (PlayHaven) Unity SDK's Upsight class: a content request for a placement shows that
// placement's content on a later frame while Upsight.AdsAvailable is true and the network is up. Content unlocks a
// reward only when a test has set one (Upsight.NextReward, used once), sent through UpsightManager.unlockedRewardEvent.
// Read-back: Upsight.ContentRequests lists the placements requested. Test switch: Upsight.AdsAvailable = false shows nothing.
using System.Collections.Generic;
using UnityEngine;

public static class Upsight
{
    public static bool AdsAvailable = true;
    public static UpsightReward NextReward;
    public static readonly List<string> ContentRequests = new List<string>();

    public static void sendContentRequest(string placementID)
    {
        ContentRequests.Add(placementID);
        EngineLoop.NextFrame(() =>
        {
            if (!AdsAvailable || !AdsNetwork.Online || NextReward == null)
            {
                return;
            }
            UpsightReward reward = NextReward;
            NextReward = null;
            UpsightManager.UnlockReward(reward);
        });
    }
}
