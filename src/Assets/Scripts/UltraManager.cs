/*
 * Instance wrapper over the static UltraInterfaceAndroid bridge: each method forwards its
 * arguments unchanged and returns the bridge's result, adding no state or checks. The provider
 * constants name the ad network a call is about; SuperSonicMediator passes SUPERSONIC_ADS when it
 * reports readiness and impressions. Init starts the bridge with an app key, user id and flags for
 * using rewarded video and the offer wall, and CleanUp tears it down.
 */
using System;
using UnityEngine;


public class UltraManager {

    ///////////////////////////
    //Consts to send to providers
    public const string SUPERSONIC_ADS = "SupersonicAds";
    public const string TAPJOY = "Tapjoy";
    public const string AARKI = "Aarki";
    public const string TRIAL_PAY = "TrialPay";
    public const string SPONSOR_PAY = "SponsorPay";
    public const string AD_COLONY = "AdColony";
    public const string VUNGLE = "Vungle";
    public const string FLURRY = "Flurry";
    public const string MATOMY = "Matomy";
    public const string RADIUM_ONE = "RadiumOne";
    public const string TOKEN_ADS = "TokenAds";
    public const string NATIVE_X = "NativeX";
    public const string PAYMENT_WALL = "PaymentWall";
    /////////////////////////

    public UltraManager()
    {}

    public void Init(String appKey, String uuid, bool useRV, bool useOW)
    {
        UltraInterfaceAndroid.StartUltra(appKey, uuid, useRV, useOW);
    }

    public void CleanUp()
    {
        UltraInterfaceAndroid.CleanUp();
    }

    public void StartRewardVideos()
    {
        UltraInterfaceAndroid.StartRewardVideos();
    }

    public void StartOfferWall()
    {
        // The provider is fixed to SUPERSONIC_ADS here rather than taken as a parameter.
        UltraInterfaceAndroid.StartOfferWall(SUPERSONIC_ADS);
    }

    public void RegisterGameObject(String provider, String objectName)
    {
        UltraInterfaceAndroid.RegisterGameObject(provider, objectName);
    }

    public void SetRewardVideoReadyness(String provider, bool ready)
    {
        UltraInterfaceAndroid.SetRewardVideoReadyness(provider, ready);
    }

    public void SetOfferWallReadyness(String provider, bool ready)
    {
        UltraInterfaceAndroid.SetOfferWallReadyness(provider, ready);
    }

    public void SetRewardVideoMethod(String provider, String method)
    {
        UltraInterfaceAndroid.SetRewardVideoMethod(provider, method);
    }

    public void SetOfferWallMethod(String provider, String method)
    {
        UltraInterfaceAndroid.SetOfferWallMethod(provider, method);
    }

    /// <summary>
    /// With no argument the provider is null, and it is passed to the bridge as null.
    /// </summary>
    public bool CanPlayRewardVideo(String provider = null)
    {
        return UltraInterfaceAndroid.CanPlayRewardVideo(provider);
    }

    public bool CanShowOfferWall(String provider = null)
    {
        return UltraInterfaceAndroid.CanShowOfferWall(provider);
    }

    /// <summary>
    /// showed is true for a completed impression and false for a failed attempt, as
    /// SuperSonicMediator reports it.
    /// </summary>
    public void ReportRewardVideoImpression(String provider, bool showed)
    {
        UltraInterfaceAndroid.ReportRewardVideoImpression(provider, showed);
    }

    public void ReportOfferWallImpression(String provider, bool showed)
    {
        UltraInterfaceAndroid.ReportOfferWallImpression(provider, showed);
    }

    public void EnableVideoPlaying(bool e)
    {
        UltraInterfaceAndroid.EnableVideoPlaying(e);
    }
    
    public void SetEmptyInventoryCallback(String objName, String method)
    {
        UltraInterfaceAndroid.SetEmptyInventoryCallback(objName, method);
    }
}
