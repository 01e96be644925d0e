/*
 * Static bridge that forwards reward-video and offer-wall calls to a Java plugin class through
 * AndroidJavaClass.CallStatic. Init must run first to store the activity and plugin class, because
 * every forwarding call uses them. Most calls invoke Platform.GetPlatform first and discard its
 * result.
 */
using UnityEngine;

public class UltraInterfaceAndroid {
    //needs to be initialized
    static AndroidJavaObject activityInstance;

    static private AndroidJavaClass nativeUltraPluginClass;

    public UltraInterfaceAndroid() {
    }

    /// <summary>
    /// Both values are held statically, and calling Init again replaces them for all later calls.
    /// </summary>
    public static void Init(AndroidJavaObject activity, AndroidJavaClass plugin) {
        activityInstance = activity;
        nativeUltraPluginClass = plugin;
    }

    #region ULTRA

    /// <summary>
    /// Only startUltra, StartRewardVideos and ReportOfferWallImpression pass the activity to Java.
    /// </summary>
    public static void StartUltra(string appKey, string uuid, bool useRV, bool useOW) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("startUltra", activityInstance, appKey, uuid, useRV, useOW);
    }
    
    public static void CleanUp() {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("CleanUp");
    }

    #endregion // ULTRA

    #region ULTRA_REWARD_VIDEO

    public static void StartRewardVideos() {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("StartRewardVideos", activityInstance);
    }

    #endregion // ULTRA_REWARD_VIDEO

    #region ULTRA_OFFER_WALL

    public static void StartOfferWall(string provider) {
        Platform.GetPlatform();
        // Unlike the start calls above, this call passes only the provider and no activity.
        nativeUltraPluginClass.CallStatic("startOfferWall", provider);
    }
    
    #endregion // ULTRA_OFFER_WALL

    #region RV_AND_OW

    public static void RegisterGameObject(string provider, string objectName) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("RegisterGameObject", provider, objectName);
    }

    public static void SetRewardVideoReadyness(string provider, bool ready) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("SetRewardVideoReadyness", provider, ready);
    }

    public static void SetOfferWallReadyness(string provider, bool ready) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("SetOfferWallReadyness", provider, ready);
    }

    /// <summary>
    /// Java receives RegisterPlayRewardVideoMethod here, and SetOfferWallMethod maps to
    /// RegisterShowOfferWallMethod; these strings must match the plugin's static method names.
    /// </summary>
    public static void SetRewardVideoMethod(string provider, string method) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("RegisterPlayRewardVideoMethod", provider, method);
    }

    public static void SetOfferWallMethod(string provider, string method) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("RegisterShowOfferWallMethod", provider, method);
    }

    #endregion // RV_AND_OW

    #region General Ultra

    /// <summary>
    /// A null provider selects the Java overload without parameters; any other value is passed on.
    /// </summary>
    public static bool CanPlayRewardVideo(string provider) {
        Platform.GetPlatform();
        if (provider == null) {
            return nativeUltraPluginClass.CallStatic<bool>("CanPlayRewardVideoFromProvider");
        }
        return nativeUltraPluginClass.CallStatic<bool>("CanPlayRewardVideoFromProvider", provider);
    }

    /// <summary>
    /// Applies the same null-provider rule as CanPlayRewardVideo.
    /// </summary>
    public static bool CanShowOfferWall(string provider) {
        Platform.GetPlatform();
        if (provider == null) {
            return nativeUltraPluginClass.CallStatic<bool>("CanShowOfferWallFromProvider");
        }
        return nativeUltraPluginClass.CallStatic<bool>("CanShowOfferWallFromProvider", provider);
    }

    public static void ReportRewardVideoImpression(string provider, bool showed) {
    }

    public static void ReportOfferWallImpression(string provider, bool showed) {
        // Only a shown impression reaches Java; a false flag does nothing.
        if (showed) {
            Platform.GetPlatform();
            nativeUltraPluginClass.CallStatic("ReportOfferWallImpression", activityInstance, provider);
        }
    }

    public static void EnableVideoPlaying(bool e) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("EnableVideoPlaying", e);
    }
    
    /// <summary>
    /// Hands Java a GameObject name and a method name as strings for the empty-inventory callback.
    /// </summary>
    public static void SetEmptyInventoryCallback(string objName, string method) {
        Platform.GetPlatform();
        nativeUltraPluginClass.CallStatic("SetEmptyInventoryCallback", objName, method);
    }

    #endregion // General ultra
}
