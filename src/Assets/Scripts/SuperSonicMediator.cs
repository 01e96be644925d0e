/*
 * Connects the Supersonic ad SDK to the IMediator interface for interstitials, rewarded videos and
 * an offer wall. Each Init method subscribes its handlers to SupersonicEvents once and then starts
 * that feature in the SDK. The handlers set the canShow flags and raise this class's own events.
 * They also report readiness and impressions to the UltraManager from
 * SharedManagers.adsMediatorManager when GetUltra returns one. Interstitials take two steps:
 * ShowInterstitial only asks for a load, and ISLoaded shows the ad. CleanUp removes each feature's
 * subscriptions and clears its has flag, so that feature's Init can subscribe again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SuperSonicMediator : IMediator
{
    /// <summary>
    /// Static, so it is shared by every instance; only the first mediator constructed in the
    /// process calls Supersonic.init.
    /// </summary>
    private static bool initialized = false;


    //////EVENT
    public event Action<int> OnRewardVideoResultChanged;
    public event Action<InterstitialStatus> OnInterstitialStatusChanged;
    /// <summary>
    /// Raised with the credit count from the SDK, 0 when the credit dictionary has no "credits"
    /// key, and -1 on a show or credit-fetch failure.
    /// </summary>
    public event Action<int> OnOfferWallCreditReceived;

    /// <summary>
    /// Each has flag is set when its Init subscribes handlers and cleared by CleanUp. It stops a
    /// second Init call from adding the same handlers twice.
    /// </summary>
    private bool hasInterstitials;
    private bool hasRewardVideos;
    private bool hasOfferWall;

    /// <summary>
    /// Set only by SDK callbacks, so they stay false until the matching init-success event arrives.
    /// </summary>
    private bool canShowInterstitials;
    private bool canShowRewardVideos;

    /// <summary>
    /// Saved by InitOfferWall and passed back to the SDK on every ShowOfferWall call; they stay
    /// null until InitOfferWall runs.
    /// </summary>
    private string owAppKey;
    private string owUUID;



    ///////////////////////INIT
    public SuperSonicMediator()
    {
        if (!initialized)
        {
            initialized = true;
            Supersonic.init();
        }
    }

    /// <summary>
    /// Calls after the first do nothing until CleanUp clears hasInterstitials. A userInfo that is
    /// not a Dictionary&lt;string, object&gt; becomes null through the as cast and is passed to the
    /// SDK as null.
    /// </summary>
    public void InitInterstitial(string appKey, string uuid, object userInfo)
    {
        if (!hasInterstitials)
        {
            hasInterstitials = true;
            PDebug.Log("InitInterstitial: " + appKey + "  " + uuid);

            // Handlers are attached before initInterstitial, so a result the SDK reports for that
            // call reaches ISInitSuccess or ISInitFail.
            SupersonicEvents.onISInitSuccessEvent += ISInitSuccess;
            SupersonicEvents.onISInitFailEvent += ISInitFail;
            SupersonicEvents.onISLoadedEvent += ISLoaded;
            SupersonicEvents.onISLoadedFailEvent += ISLoadedFail;
            SupersonicEvents.onISShowFailEvent += ISShowFail;
            SupersonicEvents.onISDidCloseEvent += ISDidClose;
            SupersonicEvents.onISWillOpenEvent += ISWillOpen;


            Dictionary<string, object> dict = userInfo as Dictionary<string, object>;
            Supersonic.initInterstitial(appKey, uuid, dict);
        }
    }

    public void InitRewardVideo(string appKey, string uuid, object userInfo)
    {
        if (!hasRewardVideos)
        {
            // NotifyUltraRVReadyness drops its report while GetUltra returns null. This
            // subscription resends the current readiness once the Ultra manager is initialized.
            SharedManagers.adsMediatorManager.OnUltraInitialized += PostUltraIntialization;

            hasRewardVideos = true;
            PDebug.Log("InitRewardVideo: " + appKey + "  " + uuid);

            SupersonicEvents.onRVInitSuccessEvent += RVInitSuccess;
            SupersonicEvents.onRVInitFailEvent += RVInitFail;
            SupersonicEvents.onRVNoMoreOffersEvent += RVNoMoreOffers;
            SupersonicEvents.onRVAdCreditedEvent += RVAdCredited;
            SupersonicEvents.onRVShowFailEvent += RVShowFail;


            Dictionary<string, object> dict = userInfo as Dictionary<string, object>;
            Supersonic.initRewardedVideo(appKey, uuid, dict);
        }
    }

    public void InitOfferWall(string appKey, string uuid)
    {
        if (!hasOfferWall)
        {
            hasOfferWall = true;
            PDebug.Log("InitOfferWall: " + appKey + "  " + uuid);

            // ShowOfferWall reuses these later because its own signature has no key or id.
            owAppKey = appKey;
            owUUID = uuid;

            SupersonicEvents.onOWAdCreditedEvent += OWReceivedCredits;
            SupersonicEvents.onGetOWCreditsFailedEvent += OWGetCreditsFailed;
            SupersonicEvents.onOWShowFailEvent += OWFailed;

            //It's always supposed to be ready on android
            NotifyUltraOWReadyness(true);
        }
    }


    /// <summary>
    /// Resends the rewarded-video state kept so far, which is false if no init-success callback has
    /// arrived yet.
    /// </summary>
    private void PostUltraIntialization()
    {
        NotifyUltraRVReadyness(CanShowRewardVideo());
    }

    ////////////////////////CLEAN
    public void CleanUp()
    {
        if (hasInterstitials)
        {
            SupersonicEvents.onISInitSuccessEvent -= ISInitSuccess;
            SupersonicEvents.onISInitFailEvent -= ISInitFail;
            SupersonicEvents.onISLoadedEvent -= ISLoaded;
            SupersonicEvents.onISLoadedFailEvent -= ISLoadedFail;
            SupersonicEvents.onISShowFailEvent -= ISShowFail;
            SupersonicEvents.onISDidCloseEvent -= ISDidClose;
            SupersonicEvents.onISWillOpenEvent -= ISWillOpen;

            hasInterstitials = false;
        }

        if (hasRewardVideos)
        {
            SupersonicEvents.onRVInitSuccessEvent -= RVInitSuccess;
            SupersonicEvents.onRVInitFailEvent -= RVInitFail;
            SupersonicEvents.onRVNoMoreOffersEvent -= RVNoMoreOffers;
            SupersonicEvents.onRVAdCreditedEvent -= RVAdCredited;
            SupersonicEvents.onRVShowFailEvent -= RVShowFail;

            hasRewardVideos = false;

            SharedManagers.adsMediatorManager.OnUltraInitialized -= PostUltraIntialization;
        }

        if (hasOfferWall)
        {
            SupersonicEvents.onOWAdCreditedEvent -= OWReceivedCredits;
            SupersonicEvents.onGetOWCreditsFailedEvent -= OWGetCreditsFailed;
            SupersonicEvents.onOWShowFailEvent -= OWFailed;

            hasOfferWall = false;
        }
    }

    ///////////////////////SHOW
    public bool CanShowInterstitial()
    {
        return hasInterstitials && canShowInterstitials;
    }

    public bool CanShowRewardVideo()
    {
        return hasRewardVideos && canShowRewardVideos;
    }

    /// <summary>
    /// Only requests a load and reports Loading; the ad is shown later in ISLoaded. A true return
    /// means a load was requested, not that an ad appeared.
    /// </summary>
    public bool ShowInterstitial()
    {
        if (canShowInterstitials)
        {
            Supersonic.loadInterstitial();
            if (OnInterstitialStatusChanged != null)
            {
                OnInterstitialStatusChanged(InterstitialStatus.Loading);
            }
        }

        return canShowInterstitials;
    }

    /// <summary>
    /// When no video is ready, failure is reported right away as -1 plus an unsuccessful Ultra
    /// impression. When one is ready, the result arrives later through RVAdCredited or RVShowFail.
    /// </summary>
    public bool ShowRewardVideo()
    {
        if (canShowRewardVideos)
        {
            Supersonic.showRewardedVideo();
        }
        else
        {
            if (OnRewardVideoResultChanged != null)
            {
                OnRewardVideoResultChanged(-1);
            }

            //Report to ultra rv
            UltraManager ultraMgr = SharedManagers.adsMediatorManager.GetUltra();
            if (ultraMgr != null)
            {
                ultraMgr.ReportRewardVideoImpression(UltraManager.SUPERSONIC_ADS, false);
            }
        }

        return canShowRewardVideos;
    }

    /// <summary>
    /// A Dictionary&lt;string, object&gt; passed as userInfo is changed in place, not copied. For
    /// example, null becomes a new dictionary {"useClientSideCallbacks": "true"}, while a caller's
    /// dictionary that already holds that key keeps its own value.
    /// </summary>
    public void ShowOfferWall(object userInfo)
    {
        Dictionary<string, object> serverParams = null;
        serverParams = userInfo as Dictionary<string, object>;
        if (serverParams == null)
        {
            serverParams = new Dictionary<string, object>();
        }

        if (!serverParams.ContainsKey("useClientSideCallbacks"))
        {
            serverParams.Add("useClientSideCallbacks", "true");
        }

        Supersonic.showOfferWall(owAppKey, owUUID, serverParams);
    }

    //////////////////////CALLS
    #region IS
    private void ISInitSuccess()
    {
        PDebug.Log("ISInitSuccess");

        canShowInterstitials = true;

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.Initialized);
        }
    }

    private void ISInitFail(string description)
    {
        PDebug.Log("ISInitFail: " + description);

        canShowInterstitials = false;

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.InitializationError);
        }
    }

    private void ISLoaded()
    {
        PDebug.Log("ISLoaded");

        // Finishes the request made by ShowInterstitial by showing the ad as soon as it loads,
        // then reports Presented.
        Supersonic.showInterstitial();

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.Presented);
        }
    }

    private void ISLoadedFail(string info)
    {
        PDebug.Log("ISLoadedFail: " + info);

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.Error);
        }
    }

    private void ISShowFail(string info)
    {
        PDebug.Log("ISShowFail: " + info);

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.Error);
        }
    }

    private void ISDidClose()
    {
        PDebug.Log("ISDidClose");

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.Dismissed);
        }
    }

    private void ISWillOpen()
    {
        PDebug.Log("ISWillOpen");

        if (OnInterstitialStatusChanged != null)
        {
            OnInterstitialStatusChanged(InterstitialStatus.WillOpen);
        }
    }
    #endregion


    #region RV
    private void RVInitSuccess(Dictionary<string, object> dict)
    {
        PDebug.Log("RVInitSuccess");
        // Each key is checked first, so a missing statistic is logged as "unknown" instead of the
        // indexer throwing KeyNotFoundException.
        PDebug.Log("numOfAdunits: " + (dict.ContainsKey("numOfAdunits") ? dict["numOfAdunits"] : "unknown"));
        PDebug.Log("totalNumberCredits: " + (dict.ContainsKey("totalNumberCredits") ? dict["totalNumberCredits"] : "unknown"));
        PDebug.Log("firstCampaignCredits: " + (dict.ContainsKey("firstCampaignCredits") ? dict["firstCampaignCredits"] : "unknown"));

        // The local flag and Ultra's readiness are set together, so CanShowRewardVideo and the
        // Ultra manager agree.
        canShowRewardVideos = true;
        NotifyUltraRVReadyness(true);
    }

    private void RVInitFail(string description)
    {
        PDebug.Log("RVInitFail : " + description);

        canShowRewardVideos = false;
        NotifyUltraRVReadyness(false);
    }

    /// <summary>
    /// A successful impression is reported to Ultra only here, after the SDK credits the user; the
    /// failure paths report a false impression or only -1.
    /// </summary>
    private void RVAdCredited(int credits)
    {
        PDebug.Log("RVAdCredited");
        PDebug.Log("credits: " + credits);

        if (OnRewardVideoResultChanged != null)
        {
            OnRewardVideoResultChanged(credits);
        }

        UltraManager ultraMgr = SharedManagers.adsMediatorManager.GetUltra();
        if (ultraMgr != null)
        {
            ultraMgr.ReportRewardVideoImpression(UltraManager.SUPERSONIC_ADS, true);
        }
    }

    private void RVNoMoreOffers()
    {
        PDebug.Log("RVNoMoreOffers");

        // Readiness stays false until another RVInitSuccess arrives; ShowRewardVideo will report
        // -1 until then.
        canShowRewardVideos = false;
        NotifyUltraRVReadyness(false);
    }

    private void RVShowFail(string description)
    {
        PDebug.Log("RVShowFail: " + description);
        OnRewardVideoResultChanged(-1);
    }

    private void RVWillOpen()
    {
        PDebug.Log("RVWillOpen");
    }

    private void RVDidClose()
    {
        PDebug.Log("RVDidClose");
    }
    #endregion

    #region OW
    private void OWSuccess()
    {
        PDebug.Log("OfferwallShowSuccessEvent");
    }

    private void OWDidClose()
    {
        PDebug.Log("OfferwallDidCloseEvent");
    }

    private void OWFailed(string error)
    {
        // A show failure counts as an unsuccessful impression for Ultra, and listeners get -1.
        NotifyOfferWallImpression(false);

        PDebug.Log("OfferwallShowFailedWithErrorEvent : " + error);

        if (OnOfferWallCreditReceived != null)
        {
            OnOfferWallCreditReceived(-1);
        }
    }

    private void OWGetCreditsFailed(string errorMessage)
    {
        PDebug.Log("OfferwallDidFailGettingCreditWithErrorEvent : " + errorMessage);

        if (OnOfferWallCreditReceived != null)
        {
            OnOfferWallCreditReceived(-1);
        }
    }

    private void OWReceivedCredits(Dictionary<string, object> creditsDictionary)
    {
        // The impression is counted as shown before the credit values are read, even when no
        // "credits" key is present.
        NotifyOfferWallImpression(true);

        PDebug.Log("OfferwallDidReceiveCreditEvent");
        PDebug.Log("Credits: " + (creditsDictionary.ContainsKey("credits") ? creditsDictionary["credits"] : "unknown"));
        PDebug.Log("TotalCredits: " + (creditsDictionary.ContainsKey("totalCredits") ? creditsDictionary["totalCredits"] : "unknown"));
        PDebug.Log("TotalCreditsFlag: " + (creditsDictionary.ContainsKey("totalCreditsFlag") ? creditsDictionary["totalCreditsFlag"] : "unknown"));

        if (OnOfferWallCreditReceived != null)
        {
            if (creditsDictionary.ContainsKey("credits"))
            {
                // Convert.ToInt32 accepts a boxed number or a numeric string, for example "25"
                // gives 25. A value that cannot be converted makes Convert.ToInt32 throw.
                OnOfferWallCreditReceived(Convert.ToInt32(creditsDictionary["credits"]));
            }
            else
            {
                OnOfferWallCreditReceived(0);
            }
        }
    }
    #endregion


    /// <summary>
    /// All three Notify helpers do nothing when GetUltra returns null, so a report made before the
    /// Ultra manager exists is lost unless it is resent later, as PostUltraIntialization does for
    /// rewarded video.
    /// </summary>
    private void NotifyUltraRVReadyness(bool ready)
    {
        UltraManager ultraMgr = SharedManagers.adsMediatorManager.GetUltra();
        if (ultraMgr != null)
        {
            ultraMgr.SetRewardVideoReadyness(UltraManager.SUPERSONIC_ADS, ready);
        }
    }

    private void NotifyUltraOWReadyness(bool ready)
    {
        UltraManager ultraMgr = SharedManagers.adsMediatorManager.GetUltra();
        if (ultraMgr != null)
        {
            ultraMgr.SetOfferWallReadyness(UltraManager.SUPERSONIC_ADS, ready);
        }
    }

    private void NotifyOfferWallImpression(bool showed)
    {
        UltraManager ultraMgr = SharedManagers.adsMediatorManager.GetUltra();
        if (ultraMgr != null)
        {
            ultraMgr.ReportOfferWallImpression(UltraManager.SUPERSONIC_ADS, showed);
        }
    }
}
