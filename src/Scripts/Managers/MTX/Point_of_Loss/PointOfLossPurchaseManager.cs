using UnityEngine;


// POL = Point of Loss
// What's a Point of Loss? It's when you lose all your balls, and as a player
// you're given an opportunity to buy a Boost that will get you back into the game at that time
public class PointOfLossPurchaseManager : MonoBehaviour
{
	/// <summary>
	/// Used as the telemetry location for purchase events. It is also set on the boost manager
	/// before granting.
	/// </summary>
	private const string		telemetryLocation					=	"POINT_OF_LOSS";

	// Prefabs
	public	GameObject			pointOfLossDialogPrefab;
	public	GameObject			pointOfLossBundleDialogPrefab;
	
	private	GUIPointOfLossDialog	_pointOfLossDialog;
	private	MTXBundle				_pointOfLossBundle;
	private	System.Action			_pointOfLossPurchaseSuccessCallback;
	private System.Action<string> 	insufficientBalanceCallback;

	public void ShowPointOfLossDialog(GUIPointOfLossDialog.LossType lossType, Boost.BoostType polBoostType,
		System.Action useBoostCallback, System.Action endGameCallback)
	{
		// During a boss battle no dialog is offered and the game ends at once.
		if (!Managers.bossBattleManager.isBossBattleActive)
		{
			if (_pointOfLossDialog != null) // do not re-display a dialog that's already active
			{
				return;
			}
			
			// get the appropriate bundle to display
			// Sometimes, it's just a single item.
			// POL-1530: Only utilize the POL item if available otherwise get the correct offer for a bundled item
			StoreItemID polStoreItemID	=	Boost.GetStoreItemID(polBoostType);
			
			// A boost the player already owns is shown as its single item instead of a bundle
			// offer.
			if (BoostManager.GetBoostInventoryCount(polBoostType) > 0)
			{
				_pointOfLossBundle		=	SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(polStoreItemID);
			}
			else
			{
				_pointOfLossBundle		=	SharedManagers.mtxBundleManager.GetPointOfLossBundleOffer(polStoreItemID, Application.loadedLevelName);
			}
	
			_pointOfLossPurchaseSuccessCallback		=	useBoostCallback;
			
			// POL sound
			Managers.soundManager.PointOfLoss();
			
			GameObject					prefabToUse		=	null;
			if (_pointOfLossBundle.IsSingleItem())
			{
				prefabToUse								=	pointOfLossDialogPrefab;
			}
			else
			{
				prefabToUse								=	pointOfLossBundleDialogPrefab;
			}
	
			System.Action useOrBuyCallback	=	() =>
			{
				// Inventory is read again at tap time rather than reusing the earlier check.
				if (BoostManager.GetBoostInventoryCount(polBoostType) > 0)
				{
					// POL-732. The PoL boost exists in the player's inventory - automatically use it.
					DestroyPointOfLossDialog();
					
					// State is cleared so the next point-of-loss event starts fresh.
					_pointOfLossBundle						=	null;
					_pointOfLossPurchaseSuccessCallback 	=	null;
	
					// ...and run the rocket boost
					useBoostCallback();
				}
				else
				{
					PurchasePointOfLossBundle();
				}
			};
				
			System.Action declineCallback		=	() =>
			{
				DestroyPointOfLossDialog();
				
				_pointOfLossBundle						=	null;
				_pointOfLossPurchaseSuccessCallback 	=	null;
				endGameCallback ();
			};
				
			// The dialog reference is kept for the result callbacks and DestroyPointOfLossDialog.
			// While it is set, no second dialog opens.
			GameObject dialogObj	=	DialogManager.SpawnDialog(prefabToUse, true);
			// Setup the reference for the backround so that we can position it
			_pointOfLossDialog 		=	dialogObj.GetComponent<GUIPointOfLossDialog>();
			
			_pointOfLossDialog.Activate(lossType, useOrBuyCallback, declineCallback, _pointOfLossBundle.bundleID);
			_pointOfLossDialog.buyButtonTextManager.SetBundleForSale(_pointOfLossBundle);
			
			// assign callbacks for success and failure
			insufficientBalanceCallback = (str) =>
			{
				_pointOfLossDialog.Activate(lossType, useOrBuyCallback, declineCallback, _pointOfLossBundle.bundleID);
				_pointOfLossDialog.buyButtonTextManager.SetBundleForSale(_pointOfLossBundle);
				if (!_pointOfLossBundle.IsSingleItem())
				{
					// show the contents of the bundle being purchased
					_pointOfLossDialog.ShowBundleBonusContents(_pointOfLossBundle);
				}
			};
				
			if (!_pointOfLossBundle.IsSingleItem())
			{
				// show the contents of the bundle being purchased
				_pointOfLossDialog.ShowBundleBonusContents(_pointOfLossBundle);
			}
		}
		else
		{
			endGameCallback();
		}
	}
	
	private void PurchasePointOfLossBundle()
	{
		// The bundle ID serves as the product identifier for the catalog lookup.
		SharedManagers.transactionDecider.PurchaseBundle(_pointOfLossBundle.bundleID,
														OnPointOfLossPaymentCompleted,
														OnPointOfLossPaymentError,
														OnPointOfLossPaymentCancelled,
														OnPointOfLossPaymentDeferred,
														insufficientBalanceCallback);
	}
	
	private void OnPointOfLossPaymentError(string reason)
	{
		PDebug.Log("Payment error: " + reason);
	
		// Error, deferred and cancel send the same event and differ only in the result string.
		MetricsManager.SendPELBERIXCustomEvents(
			"2641",
			telemetryLocation,
			"IAP_PURCHASE",
			"IAP_FAIL",
			_pointOfLossBundle.bundleID,
			string.Empty,
			string.Empty,
			false);
		
		PDebug.Log("telemetry call: error at the App Store step");

		if (_pointOfLossDialog != null)
		{
			_pointOfLossDialog.ResultError(reason);
		} // dialog may have been sent away with the purchase manager if task is done
		
		PersistedDataManager.instance.SaveImmediate(true);
	}

	private void OnPointOfLossPaymentDeferred(string reason)
	{
		PDebug.Log("Payment deferred: " + reason);
		
		MetricsManager.SendPELBERIXCustomEvents(
			"2641",
			telemetryLocation,
			"IAP_PURCHASE",
			"IAP_DEFERRED",
			_pointOfLossBundle.bundleID,
			string.Empty,
			string.Empty,
			false);
		
		PDebug.Log("telemetry call: error at the App Store step");
		
		if (_pointOfLossDialog != null)
		{
			_pointOfLossDialog.ResultDefer(reason);
		} // dialog may have been sent away with the purchase manager if task is done
		
		// A deferred purchase is recorded as a point-of-loss purchase like a completed one, but
		// nothing is granted here.
		PersistedDataManager.instance.RecordPOLPurchase();
		PersistedDataManager.instance.SaveImmediate(true);
	}
	
	private void OnPointOfLossPaymentCancelled(string reason)
	{
		PDebug.Log("Payment canceled: " + reason);
		
		MetricsManager.SendPELBERIXCustomEvents(
			"2641",
			telemetryLocation,
			"IAP_PURCHASE",
			"IAP_CANCEL",
			_pointOfLossBundle.bundleID,
			string.Empty,
			string.Empty,
			false);
		
		PDebug.Log("telemetry call: player canceled the purchase at the App Store step");
		
		if (_pointOfLossDialog != null)
		{
			_pointOfLossDialog.ResultCancel(reason);
		} // dialog may have been sent away with the purchase manager if task is done
	}
	
	// The big one. Successfully spent real money on purchase of the point of loss item.
	// Make sure the user is awarded what they purchased and run the purchase success callback.
	private void OnPointOfLossPaymentCompleted()
	{
		PDebug.Log("Payment completed");
		
		if (_pointOfLossDialog != null)
		{
			_pointOfLossDialog.ResultSuccess(true);
		} // dialog may have been sent away with the purchase manager if task is done
		
		// This is set before granting so grant telemetry is attributed to the point of loss.
		SharedManagers.boostManager.telemetryLocation	=	telemetryLocation;
		
		// SUPERSONIC-270 - make sure to deliver everything that's being purchased
		SharedManagers.boostManager.GrantBundleContents(_pointOfLossBundle, null);
		
		PersistedDataManager.instance.RecordUserHasMonetized();
		
		// Run the success callback for whatever this point of loss item was being used for
		if (_pointOfLossPurchaseSuccessCallback != null)
		{
			_pointOfLossPurchaseSuccessCallback();
			// Cleared after running so the callback fires at most once per dialog.
			_pointOfLossPurchaseSuccessCallback	=	null;
		}
		
		PersistedDataManager.instance.RecordPOLPurchase();
		PersistedDataManager.instance.SaveImmediate(true);
		// The bundle is cleared last because the grant above still reads it.
		_pointOfLossBundle		=	null;
	}	

	public void	DestroyPointOfLossDialog()
	{
		if (_pointOfLossDialog != null) 
		{
			Destroy (_pointOfLossDialog.gameObject);
		}
		else 
		{
			PDebug.LogError("Missing reference to POL dialog in DestroyPointOfLossDialog");
		}
		
		// Cleared either way so ShowPointOfLossDialog can open a new dialog.
		_pointOfLossDialog	=	null;
	}
}
