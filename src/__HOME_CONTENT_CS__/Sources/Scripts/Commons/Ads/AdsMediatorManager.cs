using UnityEngine;
using System;
using System.Collections.Generic;

public class AdsMediatorManager : MonoBehaviour
{
	/// <summary>
	/// Possible Mask bits for enabling ads
	/// </summary>
	public const int UltraEnabledMask = 1;
	public const int SSAEnabledMask = 2;
	public const int CAEnabledMask = 4;
	#region Public variables

	#region Initialize Parameters - required to setup Ads Mediators

	public string superSonicAppKey_iOS;
	public string superSonicAppKey_Android;
	public string superSonicAdminUser_iOS;
	public string superSonicAdminUser_Android;

	public string adColonyAppId_iOS;
	public string adColonyAppId_Android;
	public string adColonyVideoZoneId_iOS;
	public string adColonyVideoZoneId_Android;
	public string adColonyV4VCZoneId_iOS;
	public string adColonyV4VCZoneId_Android;
	public string adColonyDemoVideoZoneId_iOS;
	public string adColonyDemoVideoZoneId_Android;
	public string adColonyDemoV4VCZoneId_iOS;
	public string adColonyDemoV4VCZoneId_Android;
	//  Set to true to create a prepopup dialog as part of your ad that warns the user that a video or virtual currency reward is about to begin 
	//	and to ask the user if he wants to continue. If the user chooses "yes" ad playback will commence as expected. If the user chooses "no", 
	//	the ad will not play back, and onVirtualCurrencyRewards will not be fired, 
	//	and onAdColonyAdAttemptFinished will be fired with the AdColonyAd.shown member declared false.
	public bool adColonyV4VCPrePopup;
	//  Creates a prepopup dialog as part of your ad that warns the user that a video or virtual currency reward has just finished and to ask 
	//	the user if they actually watched the ad to completion. If the user chooses "yes", onVirtualCurrencyRewards will be fired as normal. 
	//	If the user chooses "no", onVirtualCurrencyRewards will not be fired, and onAdColonyAdAttemptFinished will be fired with the 
	//	AdColonyAd.notVerifiedViewComplete member declared true.
	public bool adColonyV4VcPostPopup;


	#endregion

	/// <summary>
	/// Playfab TitleData.AdsOffersEnabled to be set here be SharedManager.
	/// </summary>
	public bool useOfferWall;

	/// <summary>
	/// Playfab TitleData.InterstitialAdsEnabled to be set here be SharedManager.
	/// </summary>
	public bool useInterstitials;

	/// <summary>
	/// Playfab TitleData.RewardAdsEnabled to be set here be SharedManager.
	/// </summary>
	public bool useRewardVideos;

	public bool useUltra = true;

	public bool useSuperSonicAds = true;

	public bool useAdColony = true;

	/// <summary>
	/// Ad has started or ended.
	/// </summary>
	public event Action<MediatorType, int> OnRewardVideoResultChanged;

	/// <summary>
	/// Interstitial's status has changed.
	/// </summary>
	public event Action<MediatorType, InterstitialStatus> OnInterstitialStatusChanged;

	/// <summary>
	/// Credit has been received, can be credited to the player.
	/// </summary>
	public event Action<MediatorType, int> OnOfferWallCreditReceived;

	/// <summary>
	/// This event is triggered when Ultra is ready to play ads.
	/// </summary>
	public event Action OnUltraInitialized;
	#endregion

	#region Private variables
	private SuperSonicMediator _ssam;
	private AdColonyMediator _acm;
	private UltraManager _um;
	#endregion

	#region Public properties
	bool _safeToRestart = false;

	[HideInInspector]
	public bool safeToRestart
	{
		get
		{
			return _safeToRestart;
		}
		set
		{
			_safeToRestart = value;
		}
	}
	#endregion

	#region GameObject callbacks

	void Start()
	{
		PDebug.Log("AdsMediatorManager Start()");
		safeToRestart= true;
		Setup();
	}

	void OnDestroy()
	{
		CleanUp();
	}

	#endregion

	#region Public methods

	public void Restart()
	{
		CleanUp();

		Setup();
	}

	public bool SafeRestart()
	{
		if (_safeToRestart)
		{
			Restart();
		}
		return _safeToRestart;
	}

	public void EnableAds(int enable)
	{
		if ((enable & UltraEnabledMask) != 0)
		{
			useUltra = true;
		}
		else
		{
			useUltra = false;
		}

		if ((enable & SSAEnabledMask) != 0)
		{
			useSuperSonicAds = true;
		}
		else
		{
			useSuperSonicAds = false;
		}

		if ((enable & CAEnabledMask) != 0)
		{
			useAdColony = true;
		}
		else
		{
			useAdColony = false;
		}
	}

	public bool IsAdsEnabled()
	{
		return useSuperSonicAds || useAdColony;
	}

	public MediatorType MediatorStringToTypeID(string id)
	{
		if (id == "SupersonicAds")
		{
			return MediatorType.SuperSonicAds;
		}
		else if (id == "AdColony")
		{
			return MediatorType.AdColony;
		}
		return MediatorType.Unknown;
	}

	public string MediatorTypeToStringID(MediatorType type)
	{
		switch (type)
		{
		case MediatorType.AdColony:
			return "AdColony";
		case MediatorType.SuperSonicAds:
			return "SupersonicAds";
		default:
			break;
		}
		return null;
	}

	/// <summary>
	/// Setup this instance.
	/// </summary>
	public void Setup()
	{
		string deviceUIDStr = SystemInfo.deviceUniqueIdentifier;
		string extraUserID = PeggleUtil.Md5Sum(deviceUIDStr, "-pegglex-ssa");
		string acExtraUserID = PeggleUtil.Md5Sum(deviceUIDStr, "-pegglex-ac");
		
		if (useSuperSonicAds) 
		{
			PDebug.Log("Initialize SuperSonicAds");
			string appKey = "";
#if UNITY_IPHONE
			appKey = superSonicAppKey_iOS;
#elif UNITY_ANDROID
			appKey = superSonicAppKey_Android;
#endif

			_ssam = new SuperSonicMediator();
			
			if (useOfferWall)
			{
				_ssam.OnOfferWallCreditReceived += SSAOfferWallCreditReceived;
				_ssam.InitOfferWall(appKey, extraUserID);
			}
			
			if (useInterstitials)
			{
				_ssam.OnInterstitialStatusChanged += SSAInterstitialStatusChanged;
				_ssam.InitInterstitial(appKey, extraUserID, null);
			}
			
			if (useRewardVideos)
			{
				_ssam.OnRewardVideoResultChanged += SSARewardVideoResultChanged;
				_ssam.InitRewardVideo(appKey, extraUserID, null);
			}
		}
		
		
		if (useAdColony) 
		{
			PDebug.Log("Initialize AdColony");
			string appId = "";
			string videoZoneId = "";
			string v4vcZoneId = "";
			
			#if UNITY_IPHONE
			appId = adColonyAppId_iOS;
			videoZoneId = adColonyVideoZoneId_iOS;
			v4vcZoneId = adColonyV4VCZoneId_iOS;
			#elif UNITY_ANDROID
			appId = adColonyAppId_Android;
			videoZoneId = adColonyVideoZoneId_Android;
			v4vcZoneId = adColonyV4VCZoneId_Android;
			#endif

			_acm = new AdColonyMediator();
			
			if (useInterstitials || useRewardVideos)
			{
				_acm.OnInterstitialStatusChanged += ACInterstitialStatusChanged;
			}
			
			if (useInterstitials)
			{
				Dictionary<string, string> extraParams = new Dictionary<string, string>();
				extraParams.Add("Version", Platform.GetMajorVersion());
				extraParams.Add("ZoneID", videoZoneId);
				
				_acm.InitInterstitial(appId, acExtraUserID, extraParams);
			}
			
			if (useRewardVideos)
			{
				_acm.OnRewardVideoResultChanged += ACRewardVideoResultChanged;
				
				Dictionary<string, string> extraParams = new Dictionary<string, string>();
				extraParams.Add("Version", Platform.GetMajorVersion());
				extraParams.Add("ZoneID", v4vcZoneId);
				extraParams.Add("PrePopup", adColonyV4VCPrePopup.ToString());
				extraParams.Add("PostPopup", adColonyV4VcPostPopup.ToString());
				
				_acm.InitRewardVideo(appId, acExtraUserID, extraParams);
			}
		}
		
		if (useUltra) 
		{
			PDebug.Log("Initialize Ultra");
			string appKey = "";
			#if UNITY_IPHONE
			appKey = superSonicAppKey_iOS;
			#elif UNITY_ANDROID
			appKey = superSonicAppKey_Android;
			#endif

			_um = new UltraManager();
			_um.Init(appKey, extraUserID, useRewardVideos, useOfferWall);
			
			if (useSuperSonicAds)
			{				
				_um.RegisterGameObject("SupersonicAds", gameObject.name);
				if (useOfferWall)
				{
					_um.SetOfferWallMethod("SupersonicAds", "UltraShowSSAOfferWall");
				}
				
				if (useRewardVideos)
				{
					_um.SetRewardVideoMethod("SupersonicAds", "UltraShowSSARewardVideo");
				}
			}
			
			if (useAdColony)
			{				
				_um.RegisterGameObject("AdColony", gameObject.name);
				if (useOfferWall)
				{
					_um.SetOfferWallMethod("AdColony", "UltraShowCAOfferWall");
				}
				
				if (useRewardVideos)
				{
					_um.SetRewardVideoMethod("AdColony", "UltraShowCARewardVideo");
				}
			}
			
			if (OnUltraInitialized != null)
			{
				OnUltraInitialized();
			}
		}
	}

	/// <summary>
	/// Cleanup this instance.
	/// </summary>
	public void CleanUp()
	{
		if (useSuperSonicAds && _ssam != null)
		{
			if (useOfferWall)
			{
				_ssam.OnOfferWallCreditReceived -= SSAOfferWallCreditReceived;
			}
			
			if (useInterstitials)
			{
				_ssam.OnInterstitialStatusChanged -= SSAInterstitialStatusChanged;
			}
			
			if (useRewardVideos)
			{
				_ssam.OnRewardVideoResultChanged -= SSARewardVideoResultChanged;
			}
			_ssam.CleanUp();
			_ssam = null;
		}
		
		if (useAdColony && _acm != null)
		{			
			if (useInterstitials || useRewardVideos)
			{
				_acm.OnInterstitialStatusChanged -= ACInterstitialStatusChanged;
			}
			
			if (useRewardVideos)
			{
				_acm.OnRewardVideoResultChanged -= ACRewardVideoResultChanged;
			}
			_acm.CleanUp();
			_acm = null;
		}
		
		if (useUltra && _um != null)
		{
			_um.CleanUp();
			_um = null;
		}
	}


	/// <summary>
	/// Get instance of specific Ads Mediator
	/// </summary>
	/// <returns>The mediator.</returns>
	/// <param name="type">Type.</param>
	public IMediator GetMediator(MediatorType type)
	{
		switch(type)
		{
		case MediatorType.SuperSonicAds:
			return _ssam;
		case MediatorType.AdColony:
			return _acm;
		case MediatorType.Auto:
			throw new Exception("Auto Mediator doesn't have an instance");
		default:
			return null;
		}
	}

	public UltraManager GetUltra()
	{
		return _um;
	}

	/// <summary>
	/// Can the show interstitial instance.
	/// </summary>
	/// <returns><c>true</c>, if show interstitial was cane, <c>false</c> otherwise.</returns>
	/// <param name="type">Type.</param>
	public bool CanShowInterstitial(MediatorType type)
	{
		if (!IsAdsEnabled())
		{
			return false;
		}

		IMediator mediator = GetMediator(type);
		if (mediator != null)
		{
			return mediator.CanShowInterstitial();
		}
		return false;
	}

	/// <summary>
	/// Can the show reward video.
	/// </summary>
	/// <returns><c>true</c>, show reward video, <c>false</c> otherwise.</returns>
	/// <param name="type">Type.</param>
	public bool CanShowRewardVideo(MediatorType type = MediatorType.Auto)
	{
		if (!IsAdsEnabled())
		{
			return false;
		}
		if (useUltra)
		{
			if (_um != null)
			{
				if (type == MediatorType.Auto)
				{
					return _um.CanPlayRewardVideo();
				}
				else
				{
					string mediatorID = MediatorTypeToStringID(type);
					if (mediatorID == null)
					{
						return false;
					}
					return _um.CanPlayRewardVideo(mediatorID);
				}
			}
		}
		else
		{
			IMediator mediator = type == MediatorType.Auto ? null : GetMediator(type);
			if (mediator != null)
			{
				return mediator.CanShowRewardVideo();
			}
		}
		return false;
	}

	/// <summary>
	/// Can the show offer wall.
	/// </summary>
	/// <returns><c>true</c>, if show offer wall was caned, <c>false</c> otherwise.</returns>
	/// <param name="type">Type.</param>
	public bool CanShowOfferWall(MediatorType type = MediatorType.Auto)
	{
		if (!IsAdsEnabled())
		{
			return false;
		}
		if (useUltra)
		{
			if (_um != null)
			{
				if (type == MediatorType.Auto)
				{
					return _um.CanShowOfferWall();
				}
				else
				{
					string mediatorID = MediatorTypeToStringID(type);
					if (mediatorID == null)
					{
						return false;
					}
					return _um.CanShowOfferWall(mediatorID);
				}
			}
		}
		else
		{
			// currently we're only supporting offerwall from SuperSonicAds
			return (useOfferWall && useSuperSonicAds);
		}
		return false;
	}

	/// <summary>
	/// Shows the interstitial.
	/// </summary>
	/// <returns><c>true</c>, interstitial , <c>false</c> otherwise.</returns>
	/// <param name="type">Type.</param>
	public bool ShowInterstitial(MediatorType type)
	{
		if (!IsAdsEnabled())
		{
			return false;
		}
		IMediator mediator = GetMediator(type);
		if (mediator != null)
		{
			return mediator.ShowInterstitial();
		}
		return false;
	}

	/// <summary>
	/// Shows the reward video.
	/// </summary>
	/// <returns><c>true</c>, reward video, <c>false</c> otherwise.</returns>
	/// <param name="type">Type.</param>
	public bool ShowRewardVideo(MediatorType type = MediatorType.Auto)
	{
		if (!IsAdsEnabled())
		{
			return false;
		}
		if (useUltra)
		{
			bool canShow = CanShowRewardVideo(type);
			if (canShow)
			{
				_um.StartRewardVideos();
			}
			return canShow;
		}
		else
		{
			IMediator mediator = type == MediatorType.Auto ? null : GetMediator(type);
			if (mediator != null)
			{
				return mediator.ShowRewardVideo();
			}
		}
		return false;
	}

	/// <summary>
	/// Shows the offer wall.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="userInfo">Mediator specific data to be used when starting Offer Wall.</param>
	public void ShowOfferWall(MediatorType type, object userInfo = null)
	{
		if (!IsAdsEnabled())
		{
			return;
		}
		if (useUltra)
		{
			bool canShow = CanShowOfferWall(type);
			if (canShow)
			{
				_um.StartOfferWall();
			}
		}
		else
		{
			IMediator mediator = GetMediator(type);
			if (mediator != null)
			{
				mediator.ShowOfferWall(userInfo);
			}
		}
	}
	#endregion

	#region Event handling
	void SSARewardVideoResultChanged(int credits)
	{
		if (OnRewardVideoResultChanged != null && useSuperSonicAds)
		{
			OnRewardVideoResultChanged(MediatorType.SuperSonicAds, credits);
		}
	}
	
	void SSAInterstitialStatusChanged(InterstitialStatus status)
	{
		if (OnInterstitialStatusChanged != null && useSuperSonicAds)
		{
			OnInterstitialStatusChanged(MediatorType.SuperSonicAds, status);
		}
	}
	
	void SSAOfferWallCreditReceived(int credits)
	{
		if (OnOfferWallCreditReceived != null && useSuperSonicAds)
		{
			OnOfferWallCreditReceived(MediatorType.SuperSonicAds, credits);
		}
	}
	
	void ACInterstitialStatusChanged(InterstitialStatus status)
	{
		if (OnInterstitialStatusChanged != null && useAdColony)
		{
			OnInterstitialStatusChanged(MediatorType.AdColony, status);
		}
	}
	
	public void ACRewardVideoResultChanged(int credits)
	{
		if (OnRewardVideoResultChanged != null && useAdColony)
		{
			OnRewardVideoResultChanged(MediatorType.AdColony, credits);
		}
	}
	#endregion

	#region Ultra callbacks

	/// <summary>
	/// Callback for when Ultra incides that offer wall should be shown.
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void UltraShowSSAOfferWall(string param)
	{
		IMediator mediator = GetMediator(MediatorType.SuperSonicAds);
		mediator.ShowOfferWall();
	}
	
	/// <summary>
	/// Callback for when Ultra incides that reward video should be shown.
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void UltraShowSSARewardVideo(string param)
	{
		IMediator mediator = GetMediator(MediatorType.SuperSonicAds);
		mediator.ShowRewardVideo();
	}
	
	/// <summary>
	/// Callback for when Ultra incides that offer wall should be shown.
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void UltraShowCAOfferWall(string param)
	{
		PDebug.Log("Ad Colony doesn't support offer wall");
	}
	
	/// <summary>
	/// Callback for when Ultra incides that reward video should be shown.
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void UltraShowCARewardVideo(string param)
	{
		IMediator mediator = GetMediator(MediatorType.AdColony);
		mediator.ShowRewardVideo();
	}
	#endregion
}
