/*
 * Keeps bundle lookup tables by SKU and by bundle ID, plus a table by store item for the built-in
 * single-item bundles. It also keeps, for three point-of-loss items, offer flows keyed by the
 * starting level index of a band. RefreshBundles rebuilds all of these: it clears them, adds
 * hard-coded single-item defaults, and, when game data tunables are enabled, lays server bundles
 * over them and loads the offer flows. It runs on Start, on each tunables load and when the
 * pricing A/B variable arrives. GetPointOfLossBundleOffer picks an offer from the level band and
 * the lives lost, and falls back to the single-item bundle.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class MTXBundleManager : MonoBehaviour, ABTestable
{
	// AB-testable variable(s)
	private	const	string	ABTestVariableUseAlternateSKUs	= "sku_price";
	/// <summary>
	/// Static, so the choice is shared by every instance. It selects alternate SKUs for MoreLives
	/// and RingOfFire in BuildDefaultSKUs.
	/// </summary>
	[NonSerialized]
	public	static	bool	useAlternateSKUs				= false;

	/// <summary>
	/// Server bundles are stored with the indexer, so a server entry with the same SKU or ID
	/// replaces a default one.
	/// </summary>
	private	Dictionary<string,	MTXBundle>					_bundlesBySKU;
	private Dictionary<string,	MTXBundle>					_bundlesByBundleID;
	/// <summary>
	/// Filled only by AddSingleItemBundle, so it holds just the hard-coded defaults.
	/// </summary>
	private Dictionary<StoreItemID, MTXBundle>				_singleItemBundlesByItemID;
	/// <summary>
	/// Maps the first level index of a band to its offers. ChooseBundleOffer expects the offers in
	/// ascending order of numberOfLosses.
	/// </summary>
	private SortedDictionary<int, List<MTXBundleOfferDefinition>> _moreBallsBundleOfferFlow;
	private SortedDictionary<int, List<MTXBundleOfferDefinition>> _timeBombBundleOfferFlow;
	private SortedDictionary<int, List<MTXBundleOfferDefinition>> _eggNetBundleOfferFlow;

	private	LevelManager				_lvlMgr;
	/// <summary>
	/// Set only when the server list is non-null: true when it had at least one bundle.
	/// </summary>
	private	bool						_bundlesAvailable;	// whether we have valid tunables		
	
	private void Awake()
	{
		// Containers are created in Awake so that RefreshBundles in Start can clear them.
		_lvlMgr						=	SharedManagers.levelManager;
		
		_bundlesBySKU				=	new Dictionary<string, MTXBundle>();
		_bundlesByBundleID			=	new Dictionary<string, MTXBundle>();
		_singleItemBundlesByItemID	=	new Dictionary<StoreItemID, MTXBundle>();
		
		_moreBallsBundleOfferFlow	=	new SortedDictionary<int, List<MTXBundleOfferDefinition>>();
		_timeBombBundleOfferFlow	=	new SortedDictionary<int, List<MTXBundleOfferDefinition>> ();
		_eggNetBundleOfferFlow		=	new SortedDictionary<int, List<MTXBundleOfferDefinition>> ();
	}

	private void Start()
	{
		SharedManagers.abTestManager.RegisterTestable(this);

		// Every later tunables load rebuilds the tables through OnNewTunables.
		SharedManagers.serverTunablesManager.OnTunablesLoaded	+=	OnNewTunables;

		RefreshBundles();
	}
	
	private void OnNewTunables(ServerTunablesManager.TunablesSource source)
	{
		RefreshBundles();
	}

	private void RefreshBundles()
	{
		// reset all
		_bundlesBySKU.Clear();
		// Clearing must come first: BuildDefaultSKUs uses Dictionary.Add, which throws on a key
		// left from an earlier refresh.
		_bundlesByBundleID.Clear();
		_singleItemBundlesByItemID.Clear();

		_moreBallsBundleOfferFlow.Clear();
		_timeBombBundleOfferFlow.Clear();
		_eggNetBundleOfferFlow.Clear();
		
		BuildDefaultSKUs();

		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			// get the available bundles
			List<MTXBundle>									bundles;
			
			bundles			=	GameDataTunables.GetBundleSKUDefinitions();
			
			if (bundles != null)
			{
				int							count;
				
				count		=	bundles.Count;
				
				for (int bundleIndex = 0; bundleIndex < count; bundleIndex++)
				{
					MTXBundle				bundle;
					
					bundle					=	bundles[bundleIndex];
					
					// The indexer, unlike Add, overwrites a default bundle that shares this SKU or
					// bundle ID instead of throwing.
					_bundlesBySKU[bundle.sku]				=	bundle;
					_bundlesByBundleID[bundle.bundleID]		=	bundle;
					
					PDebug.Log("Adding bundle "+bundle.bundleID+" for SKU "+bundle.sku+": "+bundle.ToString());
				}
				
				_bundlesAvailable	=	(count > 0);
			}
			else
			{
				PDebug.Log("No bundles from server tunables");
			}
			
			// Get the bundle offer flows
			GameDataTunables.GetBundleOffers(StoreItemID.MoreBallsPointOfLoss, ref _moreBallsBundleOfferFlow);
			// Offer flows are filled by ref into the just-cleared dictionaries; with tunables
			// disabled they stay empty.
			GameDataTunables.GetBundleOffers(StoreItemID.TimeBombExtender, ref _timeBombBundleOfferFlow);
			GameDataTunables.GetBundleOffers(StoreItemID.EggNet, ref _eggNetBundleOfferFlow);
		}
		else
		{
			PDebug.Log("Tunables disabled");
		}
	}
	
	public bool AreBundlesAvailable()
	{
		return _bundlesAvailable;
	}

	public	MTXBundle		GetMTXBundle(string bundleID)
	{
		if (_bundlesByBundleID.ContainsKey(bundleID))
		{
			return _bundlesByBundleID[bundleID];
		}
		else
		{
			PDebug.Log("No bundle exists for bundle ID "+bundleID);
			// Unknown IDs give null; callers such as ChooseBundleOffer pass that null on.
			return null;
		}
	}

	public	MTXBundle		GetMTXBundleForSKU(string sku)
	{
		if (_bundlesBySKU.ContainsKey(sku))
		{
			return _bundlesBySKU[sku];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Covers only the built-in single-item bundles, not server-defined ones.
	/// </summary>
	public MTXBundle		GetSingleItemMTXBundle(StoreItemID itemID)
	{
		if (_singleItemBundlesByItemID.ContainsKey(itemID))
		{
			return _singleItemBundlesByItemID[itemID];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Only the three point-of-loss items are handled. Each tries a tiered offer first and falls
	/// back to its single-item default. Any other item ID logs an error and returns null.
	/// </summary>
	public	MTXBundle		GetPointOfLossBundleOffer(StoreItemID itemID, string levelName)
	{
		MTXBundle	result;
		
		result				=	null;
		
		// get the appropriate level range, how many losses the player's sustained on that range
		// and find the best offer relevant to that threshold
		switch (itemID)
		{
		case StoreItemID.EggNet:
			result	=	ChooseBundleOffer(levelName, _eggNetBundleOfferFlow);
			if (result == null)
			{
				result		=	GetSingleItemMTXBundle(StoreItemID.EggNet);
			}
			break;
			
		case StoreItemID.TimeBombExtender:
			result	=	ChooseBundleOffer(levelName, _timeBombBundleOfferFlow);	
			if (result == null)
			{
				result	=	GetSingleItemMTXBundle(StoreItemID.TimeBombExtender);
			}
			break;
			
		case StoreItemID.MoreBallsPointOfLoss:
			result	=	ChooseBundleOffer(levelName, _moreBallsBundleOfferFlow);	
			if (result == null)
			{
				result	=	GetSingleItemMTXBundle(StoreItemID.MoreBallsPointOfLoss);
			}
			break;
		}
		
		if (result == null)
		{
			PDebug.LogError("Tried to get bundle for non-POL item ID "+itemID.ToString());
		}
		
		return result;
	}
	
	// Returns a specific POL offer
	private	MTXBundle		ChooseBundleOffer(string levelName, SortedDictionary<int, List<MTXBundleOfferDefinition>> offerFlow)
	{
		// Works in two steps: it first picks the level band, then the richest offer whose loss
		// threshold the player has reached on that band.
		int							levelIndex;
		int							relevantOfferLevelKey	=	0;	// our default
		int							lifetimeLossesOnRange;

		if (!_bundlesAvailable)
		{
			// With no server bundles it returns null, so GetPointOfLossBundleOffer uses the
			// single-item default.
			return null;
		}
		
		// find the right band
		// the SortedDictionary is sorted from low key value to high

		// where does this level fit in?
		levelIndex		=	_lvlMgr.GetLevelIndex(levelName);

		// Keys come in ascending order, so the last key not above the level index wins. Example:
		// with keys 0, 10 and 25, level index 17 selects 10.
		foreach (int key in offerFlow.Keys)
		{
			if (key <= levelIndex)
			{
				relevantOfferLevelKey	=	key;
			}
			else
			{
				break;
			}
		}

		// at this point, relevantOfferLevelKey is the range that qualifies for the current level

		PDebug.Log("MTXBundleMgr: Using level offers for level index "+relevantOfferLevelKey);

		// we need to figure out how many losses we had on the bracket of levels
		// that starts with relevantOfferLevelKey
		PersistedDataManager	data	=	PersistedDataManager.instance;

		lifetimeLossesOnRange	=	0;

		// For a level in a series, losses are summed over every level of the series. Example: 2 +
		// 0 + 3 gives 5.
		if (_lvlMgr.isLevelInSeries(levelName))
		{
			// count losses: all the levels in the series
			List<string>				levelList;
			int							levelListSize;	

			// get the levels in the series
			levelList				=	_lvlMgr.GetAllLevelsInSeries(levelName);
			levelListSize			=	levelList.Count;

			for (int i = 0; i < levelListSize; i++)
			{
				lifetimeLossesOnRange	+=	data.GetLivesLostOnLevel(levelList[i]);
			}
		}
		else
		{
			// count losses: just the current level
			lifetimeLossesOnRange	=	data.GetLivesLostOnLevel(levelName);
		}
		
		PDebug.Log("MTXBundleMgr: # of losses is "+lifetimeLossesOnRange);

		// now that we have the right level range and the # of losses on that range,
		// time to iterate on the list of bundle offers for that level range and to find the
		// first one that meets our threshold
		
		List<MTXBundleOfferDefinition> offerAvailabilityByNumLosses	=	offerFlow[relevantOfferLevelKey];
		// Example: thresholds 0, 3 and 6 with 5 losses select the offer at 3. The break relies on
		// ascending thresholds. If the first threshold is above the loss count, null is returned.
		int											numOffers		=	offerAvailabilityByNumLosses.Count;
		MTXBundleOfferDefinition					matchedOffer;
		MTXBundleOfferDefinition					currentOffer;

		matchedOffer	=	null;
		
		for (int k = 0; k < numOffers; k++)
		{
			currentOffer	=	offerAvailabilityByNumLosses[k];
			
			if (currentOffer.numberOfLosses <= lifetimeLossesOnRange)
			{
				matchedOffer	=	currentOffer;
			}
			else	// all the rest of them too
			{
				break;
			}
		}

		if (matchedOffer == null)
		{
			return null;
		}

		PDebug.Log("MTXBundleMgr: Using bundle ID "+matchedOffer.bundleID);

		// The offer names a bundle by ID; an ID not in the table gives null.
		return GetMTXBundle(matchedOffer.bundleID);
	}

	/// <summary>
	/// Hard-coded single-item bundles that exist even without tunables. Every bundle ID, SKU and
	/// item ID here must be distinct, because AddSingleItemBundle uses Add.
	/// </summary>
	private	void	BuildDefaultSKUs()
	{
		if (useAlternateSKUs)
		{
			AddSingleItemBundle("MoreLives_Single", "869848", StoreItemID.MoreLives, 1);
			AddSingleItemBundle("RingOfFire_Single", "869833", StoreItemID.RingOfFire, 3);
			
			// Only the alternate SKUs are pushed into the IAC catalog so that its entries match
			// the swapped SKUs.
			UpdateIACCatalogForItem(StoreItemID.MoreLives);
			UpdateIACCatalogForItem(StoreItemID.RingOfFire);
		}
		else
		{
			AddSingleItemBundle("MoreLives_Single", "869112", StoreItemID.MoreLives, 1);
			AddSingleItemBundle("RingOfFire_Single", "869101", StoreItemID.RingOfFire, 3);
		}

		AddSingleItemBundle("ExtraGreenPeg_Single", "869115", StoreItemID.ExtraGreenPeg, 3);
		AddSingleItemBundle("ExtraPurplePeg_Single", "869114", StoreItemID.ExtraPurplePeg, 3);

		AddSingleItemBundle("MoreBalls_Single", "869655", StoreItemID.MoreBalls, 3);
		AddSingleItemBundle("TimeBombExtender_Single", "869099", StoreItemID.TimeBombExtender, 1);

		AddSingleItemBundle("SuperGuide_Single", "869100", StoreItemID.SuperGuide, 3);
		AddSingleItemBundle("SuperMaster_Single", "869116", StoreItemID.SuperMaster, 3);
		AddSingleItemBundle("RainbowBall_Single", "869102", StoreItemID.RainbowBall, 3);

		AddSingleItemBundle("CrewGateA_Single", "869117", StoreItemID.CrewGateA, 1);
		AddSingleItemBundle("CrewGateB_Single", "869642", StoreItemID.CrewGateB, 1);

		AddSingleItemBundle("BossRebattle_Single", "869643", StoreItemID.BossRebattle, 1);

		AddSingleItemBundle("MoreBallsPOL_Single", "869113", StoreItemID.MoreBallsPointOfLoss, 1);
		AddSingleItemBundle("EggNet_Single", "869710", StoreItemID.EggNet, 1);

		AddSingleItemBundle("Unlimited_Lives_Next_World", "869825", StoreItemID.UnlimitedLives, 1);
	}
	
	private void UpdateIACCatalogForItem(StoreItemID itemID)
	{
		IACProductCatalog	itemProductCatalog	=	SharedManagers.catalogManager.productCatalog;
		TransactionManager transactionManager	=	SharedManagers.transactionManager;
		
		MTXBundle mtxBundle			=	GetSingleItemMTXBundle(itemID);
		
		// The same description string is used as both the full name and the description.
		string fullName				=	transactionManager.TryGetCatalogItemDescription(mtxBundle);
		string description			=	transactionManager.TryGetCatalogItemDescription(mtxBundle);
		float	price				=	transactionManager.TryGetCatalogItemPrice(mtxBundle);
		string priceString			=	transactionManager.TryGetCatalogItemPriceWithCurrencyAndFormat(mtxBundle);
		
		// The catalog entry is keyed by the bundle's ID and SKU, with the price figures taken from
		// the transaction manager.
		itemProductCatalog.AddOrUpdateAPhysicalItem(mtxBundle.bundleID, mtxBundle.sku, price, priceString, fullName, description);
	}

	private	void	AddSingleItemBundle(string bundleID, string sku, StoreItemID itemID, int quantity)
	{
		MTXBundle	itemBundle;
		
		itemBundle				=	MTXBundle.MakeSingleItemBundle(itemID, quantity);
		itemBundle.bundleID		=	bundleID;
		itemBundle.sku			=	sku;
		
		// Dictionary.Add throws ArgumentException on a duplicate key, so a repeated SKU, bundle ID
		// or item ID stops the rebuild.
		_bundlesBySKU.Add(sku, itemBundle);
		_bundlesByBundleID.Add(bundleID, itemBundle);
		_singleItemBundlesByItemID.Add(itemID, itemBundle);
	}

	// AB Test
	public string GetABTestResourceID() { return "pricing_test"; }
	
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string value = string.Empty;
		if (variables.TryGetValue(ABTestVariableUseAlternateSKUs, out value))
		{
			// The tables are rebuilt at once so that the SKU swap takes effect; without the key
			// nothing changes.
			ABTestManager.TryConvertValueAbsolute(value, ref useAlternateSKUs);
			
			// update the bundles
			RefreshBundles();
		}
	}
}
