/*
 * A purchasable bundle: one primary item plus optional bonus items, identified by a bundle ID and
 * a store SKU.
 */
using UnityEngine;


public class MTXBundle
{
	public	MTXBundleItem				primaryOffer;
	public	MTXBundleItem[]				bonusOffers;
	public	string						bundleID;
	public	string						sku;
	
	private	string						_deferredGrantMessage	=	string.Empty;

	public bool IsSingleItem()
	{
		return (bonusOffers == null || bonusOffers.Length == 0);
	}
	
	/// <summary>
	/// Builds a one-item bundle. If the item maps to a boost, it caches that boost's deferred grant
	/// message; otherwise the message stays empty.
	/// </summary>
	public	static	MTXBundle			MakeSingleItemBundle(StoreItemID itemID, int quantity)
	{
		MTXBundle	result;
		Boost.BoostType	boostType;

		result								=	new MTXBundle();
		result.primaryOffer					=	new MTXBundleItem();
		result.primaryOffer.itemID			=	itemID;
		result.primaryOffer.quantity		=	quantity;
		
		// see if the bundle is actually a boost item
		boostType							=	result.primaryOffer.GetItemAsBoost();

		if (boostType != Boost.BoostType.Unknown)
		{
			// Always true here, because bonusOffers is never set on a new bundle.
			if (result.IsSingleItem())
			{
				// The boost type's integer value indexes the boost manager's array.
				result._deferredGrantMessage	=	SharedManagers.boostManager.boosts[(int)boostType].GetDeferredGrantMessage();
			}
		}
		
		return result;
	}
	
	public	string		GetDeferredGrantMessage()
	{
		return _deferredGrantMessage;
	}
	
	/// <summary>
	/// Example: a primary RingOfFire x3 with one ExtraGreenPeg x3 bonus gives "RingOfFirex3,
	/// ExtraGreenPegx3".
	/// </summary>
	public override string ToString()
	{
		string				bundleAsString	=	this.primaryOffer.ToString();
		
		if (this.bonusOffers != null)
		{
			int				count		=	this.bonusOffers.Length;

			for (int i = 0; i < count; i++)
			{
				bundleAsString		+=	", "+this.bonusOffers[i].ToString();
			}
		}

		return bundleAsString;
	}
}
