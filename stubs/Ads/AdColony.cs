// Stand-in for the AdColony Unity SDK: a video (interstitial) or V4VC (rewarded) ad is available in every configured
// zone while AdColony.AdsAvailable is true and the network is up; a shown ad "plays": OnVideoStarted comes on a later
// frame, then OnVideoFinished(true) and, for V4VC, OnV4VCResult(true, currency, amount) on the frame after.
// Test switch: AdColony.AdsAvailable = false makes no ad available.
using System.Collections.Generic;
using UnityEngine;

public static class AdColony
{
    public delegate void VideoStartedDelegate();
    public delegate void VideoFinishedDelegate(bool ad_was_shown);
    public delegate void V4VCResultDelegate(bool success, string name, int amount);

    public static VideoStartedDelegate OnVideoStarted;
    public static VideoFinishedDelegate OnVideoFinished;
    public static V4VCResultDelegate OnV4VCResult;

    public static bool AdsAvailable = true;

    // What a V4VC zone rewards per video (set on AdColony's dashboard for a real zone).
    private const string V4VCCurrencyName = "Reward";
    private const int V4VCAmount = 1;

    private static string _customID;
    private static readonly HashSet<string> _zones = new HashSet<string>();

    public static void Configure(string app_version, string app_id, params string[] zone_ids)
    {
        foreach (string zone in zone_ids)
        {
            _zones.Add(zone);
        }
    }

    public static string GetCustomID()
    {
        return _customID;
    }

    public static void SetCustomID(string custom_id)
    {
        _customID = custom_id;
    }

    public static bool IsVideoAvailable(string zone_id)
    {
        return AdsAvailable && AdsNetwork.Online && zone_id != null && _zones.Contains(zone_id);
    }

    public static bool IsV4VCAvailable(string zone_id)
    {
        return IsVideoAvailable(zone_id);
    }

    public static bool ShowVideoAd(string zone_id)
    {
        return Play(zone_id, false);
    }

    public static bool OfferV4VC(bool postpopup, string zone_id)
    {
        // The pre-popup offer is accepted by the player.
        return Play(zone_id, true);
    }

    public static bool ShowV4VC(bool postpopup, string zone_id)
    {
        return Play(zone_id, true);
    }

    private static bool Play(string zone_id, bool v4vc)
    {
        if (!IsVideoAvailable(zone_id))
        {
            return false;
        }
        EngineLoop.NextFrame(() =>
        {
            if (OnVideoStarted != null)
            {
                OnVideoStarted();
            }
            EngineLoop.NextFrame(() =>
            {
                if (OnVideoFinished != null)
                {
                    OnVideoFinished(true);
                }
                if (v4vc && OnV4VCResult != null)
                {
                    OnV4VCResult(true, V4VCCurrencyName, V4VCAmount);
                }
            });
        });
        return true;
    }
}
