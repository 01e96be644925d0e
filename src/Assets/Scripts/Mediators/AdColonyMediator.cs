/*
 * Adapts the AdColony SDK to the IMediator contract and reports interstitial and rewarded-video
 * (V4VC) progress through two events. InitInterstitial and InitRewardVideo each configure the SDK
 * once, using a zone read from a string dictionary. Both kinds share the SDK's start and finish
 * callbacks, which are installed only while neither kind is set up. The flags hasInterstitials and
 * hasRewardVideos gate the Can and Show methods, and CleanUp resets them. Reward-video readiness
 * and impressions also go to the UltraManager from SharedManagers, both right after setup and
 * whenever that manager raises OnUltraInitialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdColonyMediator : IMediator {

	public event Action <InterstitialStatus> OnInterstitialStatusChanged;
	/// <summary>
	/// Receives the reward amount on a successful V4VC result and -1 on failure.
	/// </summary>
	public event Action<int> OnRewardVideoResultChanged;
	
	int screenOrientation;
	bool hasInterstitials;
	bool hasRewardVideos;
	string interstitialZoneId;
	string rewardVideoZoneId;
	/// <summary>
	/// Parsed from the "PrePopup" entry; when true, the video is offered through OfferV4VC instead
	/// of being shown directly.
	/// </summary>
	bool rewardVideoPrePopup = false;
	/// <summary>
	/// Passed as the first argument to both V4VC show calls.
	/// </summary>
	bool rewardVideoPostPopup = false;
	
	// Constructor
	public AdColonyMediator()
	{
		
	}
	
	// IMediator implementation
	public void InitInterstitial(string appKey, string uuid, object userInfo)
	{
		// Set our custom change delegates, but only once.
		if( !hasInterstitials && !hasRewardVideos )
		{
			// The same two handlers serve both ad kinds, so events from either are reported
			// through OnInterstitialStatusChanged.
			AdColony.OnVideoStarted = OnVideoStarted;
			AdColony.OnVideoFinished = OnVideoFinished;
		}
		
		if( !hasInterstitials )
		{
			Dictionary<string, string> info = userInfo as Dictionary<string, string>;
			// A userInfo that is null, not a string dictionary, or missing either key clears the
			// SDK callbacks and reports InitializationError. hasInterstitials stays false, so a
			// later call runs setup again.
			if( info == null || !info.ContainsKey("Version") || !info.ContainsKey("ZoneID") )
			{
				AdColony.OnVideoStarted = null;
				AdColony.OnVideoFinished = null;
				
				if( OnInterstitialStatusChanged != null )
				{
					OnInterstitialStatusChanged(InterstitialStatus.InitializationError);
				}
				return;
			}
			
			interstitialZoneId = info["ZoneID"];
			string versionStr = string.Format("version:{0}", info["Version"]);
			// For example, a Version of "1.2" gives "version:1.2,store:google".
			versionStr += ",store:google";

			string uuidSaved = AdColony.GetCustomID();
			// The custom ID is written only when none is saved or the saved one differs from uuid.
			if( uuidSaved == null || uuidSaved != uuid )
			{
				AdColony.SetCustomID( uuid );
			}
			
			AdColony.Configure(versionStr, appKey, new string[] {info["ZoneID"]});
			
			if( OnInterstitialStatusChanged != null )
			{
				OnInterstitialStatusChanged(InterstitialStatus.Initialized);
			}
			
			hasInterstitials = true;
		}
	}

	public void InitRewardVideo(string appKey, string uuid, object userInfo)
	{
		// Set our custom change delegates, but only once.
		if( !hasInterstitials && !hasRewardVideos )
		{
			AdColony.OnVideoStarted = OnVideoStarted;
			AdColony.OnVideoFinished = OnVideoFinished;
		}

		if( !hasRewardVideos )
		{
			// This subscription happens before userInfo is validated. PostUltraIntialization
			// re-sends readiness each time Ultra finishes initializing.
			SharedManagers.adsMediatorManager.OnUltraInitialized += PostUltraIntialization;
			
			Dictionary<string, string> info = userInfo as Dictionary<string, string>;
			if (info == null ||
				!info.ContainsKey("Version") ||
				!info.ContainsKey("ZoneID") ||
				!info.ContainsKey("PrePopup") ||
				!info.ContainsKey("PostPopup")
				)
			{
				AdColony.OnVideoStarted = null;
				AdColony.OnVideoFinished = null;
				
				if (OnInterstitialStatusChanged != null)
				{
					// Reward-video setup failures are reported on the interstitial status event,
					// since no other status event exists here.
					OnInterstitialStatusChanged(InterstitialStatus.InitializationError);
				}
				return;
			}
			
			AdColony.OnV4VCResult = OnV4VCResult;
			rewardVideoZoneId = info["ZoneID"];
			bool success = false;
			// Boolean.TryParse accepts "true" or "false" in any letter case; any other text leaves
			// the flag false.
			success = Boolean.TryParse(info["PrePopup"], out rewardVideoPrePopup);
			if (!success) rewardVideoPrePopup = false;
			success = Boolean.TryParse(info["PostPopup"], out rewardVideoPostPopup);
			if (!success) rewardVideoPostPopup = false;
			string versionStr = string.Format("version:{0}", info["Version"]);
			versionStr += ",store:google";
			
			string uuidSaved = AdColony.GetCustomID();
			
			PDebug.Log ("AdConoly AppKey set: " + !string.IsNullOrEmpty(appKey));
			PDebug.Log ("AdConoly VersionStr: " + versionStr);
			PDebug.Log ("AdConoly ZoneID: " + info["ZoneID"]);
			PDebug.Log ("AdConoly Saved UUID: " + uuidSaved);
			PDebug.Log ("AdConoly UUID: " + uuid);
			PDebug.Log ("AdConoly V4VC Pre Popup: " + rewardVideoPrePopup);
			PDebug.Log ("AdConoly V4VC Post Popup: " + rewardVideoPostPopup);
			
			if( uuidSaved == null || uuidSaved != uuid )
			{
				AdColony.SetCustomID( uuid );
			}
			
			AdColony.Configure(versionStr, appKey, new string[] { info["ZoneID"] });
			
			if( OnInterstitialStatusChanged != null )
			{
				OnInterstitialStatusChanged(InterstitialStatus.Initialized);
			}
			
			hasRewardVideos = true;
			
			// Readiness is reported as true straight after configuration, before the SDK is asked
			// about availability. PostUltraIntialization later sends the CanShowRewardVideo
			// result.
			NotifyUltraRVReadyness(true);
		}
	}
	
	private void PostUltraIntialization()
	{
		NotifyUltraRVReadyness(CanShowRewardVideo());
	}
	
	public void InitOfferWall(string appKey, string uuid)
	{
		PDebug.LogWarning("AdColony Doesn't Provide Offer Wall");
	}
	
	// Does cleanup and removes all listeners
	public void CleanUp()
	{
			// Each block clears the shared callbacks, and resetting the flag lets the matching
			// Init method run setup again.
			if( hasInterstitials )
			{
				AdColony.OnVideoStarted = null;
				AdColony.OnVideoFinished = null;
				hasInterstitials = false;
			}
			
			if( hasRewardVideos )
			{
				AdColony.OnVideoStarted = null;
				AdColony.OnVideoFinished = null;
				AdColony.OnV4VCResult = null;
				hasRewardVideos = false;
				SharedManagers.adsMediatorManager.OnUltraInitialized -= PostUltraIntialization;
			}
	}
	
	// Returns true if an interstial ad can be presented right now
	public bool CanShowInterstitial()
	{
		// The && short-circuits, so the SDK is not queried with an unset zone id before
		// initialization.
		return hasInterstitials && AdColony.IsVideoAvailable(interstitialZoneId);
	}
	
	public bool CanShowRewardVideo()
	{
		return hasRewardVideos && AdColony.IsV4VCAvailable(rewardVideoZoneId);
	}
	
	// Attempts to show an interstitial ad.
	public bool ShowInterstitial()
	{
		bool canPresent = CanShowInterstitial();
		if(canPresent)
		{
			PDebug.Log("Play AdColony Video");
			AdColony.ShowVideoAd(interstitialZoneId);
			if( OnInterstitialStatusChanged != null)
			{
				// Loading follows the show request; Presented comes later from OnVideoStarted.
				OnInterstitialStatusChanged(InterstitialStatus.Loading);
			}
		}
		else
		{
			PDebug.Log("AdColony: Video Not Available");
            if( OnInterstitialStatusChanged != null)
            {
                OnInterstitialStatusChanged(InterstitialStatus.Error);
            }
		}
		
		return canPresent;
	}
	
	private void NotifyUltraRVReadyness( bool ready )
	{
		UltraManager ultra = SharedManagers.adsMediatorManager.GetUltra();
		if( ultra != null )
		{
			ultra.SetRewardVideoReadyness("AdColony", ready );
		}
	}
	
	public bool ShowRewardVideo()
	{
		bool canPresent = CanShowRewardVideo();
		if( canPresent )
		{
			PDebug.Log("Play AdColony V4VC Ad");
			// With a pre-popup, OfferV4VC is used; otherwise ShowV4VC plays the video at once.
			if (rewardVideoPrePopup)
			{
				AdColony.OfferV4VC(rewardVideoPostPopup, rewardVideoZoneId);
			}
			else
			{
				AdColony.ShowV4VC(rewardVideoPostPopup, rewardVideoZoneId);
			}
			
			if( OnInterstitialStatusChanged != null)
			{
				OnInterstitialStatusChanged(InterstitialStatus.Loading);
			}
		}
		else
		{
			PDebug.Log("AdColony: V4VC Not Available");
            if( OnInterstitialStatusChanged != null)
            {
                OnInterstitialStatusChanged(InterstitialStatus.Error);
            }
			
			UltraManager ultra = SharedManagers.adsMediatorManager.GetUltra();
			if( ultra != null )
			{
				// A failed show attempt is reported to Ultra as an impression that was not shown.
				ultra.ReportRewardVideoImpression("AdColony", false);
			}
		}
		
		return canPresent;
	}
	
	public void ShowOfferWall(object userInfo)
	{
		PDebug.LogWarning("AdColony Doesn't Provide Offer Wall");
	}
	
	
	private void OnVideoStarted()
	{
		if( OnInterstitialStatusChanged != null)
		{
			OnInterstitialStatusChanged(InterstitialStatus.Presented);
		}
	}
	
	private void OnVideoFinished(bool ad_was_shown)
	{
		if( OnInterstitialStatusChanged != null)
		{
			// ad_was_shown true maps to Closed and false to Dismissed. Because the handler is
			// shared, interstitial finishes are also reported to Ultra as reward-video
			// impressions.
			OnInterstitialStatusChanged(ad_was_shown ? InterstitialStatus.Closed : InterstitialStatus.Dismissed );
		}
		
		UltraManager ultra = SharedManagers.adsMediatorManager.GetUltra();
		if( ultra != null )
		{
			ultra.ReportRewardVideoImpression("AdColony", ad_was_shown );
		}
	}
	
	private void OnV4VCResult(bool success, string name, int amount)
	{
		PDebug.Log("V4VC success: " + success);
		PDebug.Log("V4VC name: " + name);
		PDebug.Log("V4VC amount: " + amount);
		if (OnRewardVideoResultChanged != null)
		{
			// For example, a success with amount 10 sends 10, while any failure sends -1 whatever
			// the amount.
			OnRewardVideoResultChanged(success ? amount : -1);
		}
	}
}
