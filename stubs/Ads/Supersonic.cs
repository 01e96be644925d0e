// Stand-in for the Supersonic (ironSource) Unity SDK: interstitials, rewarded videos and the offer wall are available
// while Supersonic.AdsAvailable is true and the network is up. Every answer comes on a later frame through
// SupersonicEvents: init success/failure, interstitial loaded (or load failed), a shown interstitial opens and closes
// (not loaded: it fails to show), a rewarded video "plays" and credits the player (none left: it fails to show), the
// offer wall credits the player (offline: its credits could not be fetched).
// Test switch: Supersonic.AdsAvailable = false makes no ad available.
using System.Collections.Generic;
using UnityEngine;

public static class Supersonic
{
    public static bool AdsAvailable = true;

    // Read-back: how many interstitials have played.
    public static int InterstitialsShown { get; private set; }

    // What one rewarded video or offer-wall offer credits (set on Supersonic's dashboard for a real app).
    private const int CreditsPerAd = 1;

    private static bool _initialized;
    private static bool _interstitialLoaded;
    private static int _offerWallTotalCredits;

    public static void init()
    {
        _initialized = true;
    }

    public static void initInterstitial(string appKey, string userId, Dictionary<string, object> parameters)
    {
        EngineLoop.NextFrame(() =>
        {
            if (!_initialized || !AdsNetwork.Online)
            {
                SupersonicEvents.ISInitFail(_initialized ? "No internet connection" : "Supersonic.init() was not called");
                return;
            }
            SupersonicEvents.ISInitSuccess();
        });
    }

    public static void initRewardedVideo(string appKey, string userId, Dictionary<string, object> parameters)
    {
        EngineLoop.NextFrame(() =>
        {
            if (!_initialized || !AdsNetwork.Online)
            {
                SupersonicEvents.RVInitFail(_initialized ? "No internet connection" : "Supersonic.init() was not called");
                return;
            }
            int adUnits = AdsAvailable ? 1 : 0;
            var info = new Dictionary<string, object>
            {
                { "numOfAdunits", adUnits },
                { "totalNumberCredits", adUnits * CreditsPerAd },
                { "firstCampaignCredits", adUnits * CreditsPerAd },
            };
            SupersonicEvents.RVInitSuccess(info);
            if (adUnits == 0)
            {
                SupersonicEvents.RVNoMoreOffers();
            }
        });
    }

    public static void loadInterstitial()
    {
        EngineLoop.NextFrame(() =>
        {
            _interstitialLoaded = AdsAvailable && AdsNetwork.Online;
            if (_interstitialLoaded)
            {
                SupersonicEvents.ISLoaded();
            }
            else
            {
                SupersonicEvents.ISLoadedFail("No ads to show");
            }
        });
    }

    public static void showInterstitial()
    {
        // The loaded interstitial plays and is used up; the next one must be loaded again.
        if (_interstitialLoaded)
        {
            _interstitialLoaded = false;
            InterstitialsShown++;
            EngineLoop.NextFrame(() =>
            {
                SupersonicEvents.ISWillOpen();
                EngineLoop.NextFrame(SupersonicEvents.ISDidClose);
            });
        }
        else
        {
            EngineLoop.NextFrame(() => SupersonicEvents.ISShowFail("No interstitial loaded"));
        }
    }

    public static void showRewardedVideo()
    {
        EngineLoop.NextFrame(() =>
        {
            if (AdsAvailable && AdsNetwork.Online)
            {
                SupersonicEvents.RVAdCredited(CreditsPerAd);
            }
            else
            {
                SupersonicEvents.RVShowFail("No ads to show");
                SupersonicEvents.RVNoMoreOffers();
            }
        });
    }

    public static void showOfferWall(string appKey, string userId, Dictionary<string, object> parameters)
    {
        EngineLoop.NextFrame(() =>
        {
            if (!AdsNetwork.Online)
            {
                SupersonicEvents.GetOWCreditsFailed("No internet connection");
                return;
            }
            if (!AdsAvailable)
            {
                SupersonicEvents.OWShowFail("No offers available");
                return;
            }
            _offerWallTotalCredits += CreditsPerAd;
            var credits = new Dictionary<string, object>
            {
                { "credits", CreditsPerAd },
                { "totalCredits", _offerWallTotalCredits },
                { "totalCreditsFlag", false },
            };
            SupersonicEvents.OWAdCredited(credits);
        });
    }
}
