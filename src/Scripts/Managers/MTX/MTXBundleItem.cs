/*
 * One item in a bundle, made of a store item and a quantity, that can be mapped to the boost it
 * grants.
 */
using UnityEngine;


public class MTXBundleItem
{
	public StoreItemID			itemID;
	public int					quantity;
	
	/// <summary>
	/// CrewGateA and CrewGateB both map to CrewGateDeferred. MoreLives and Coins map to deferred
	/// boost types. Any item not listed gives Unknown, which MakeSingleItemBundle treats as not a
	/// boost.
	/// </summary>
	public Boost.BoostType			GetItemAsBoost()
	{
		switch (this.itemID)
		{
		case StoreItemID.ExtraGreenPeg:
			return Boost.BoostType.ExtraGreenPegs;
			
		case StoreItemID.ExtraPurplePeg:
			return Boost.BoostType.ExtraPurplePegs;
			
		case StoreItemID.RingOfFire:
			return Boost.BoostType.RingOfFire;
			
		case StoreItemID.RainbowBall:
			return Boost.BoostType.RainbowBall;

		case StoreItemID.SuperGuide:
			return Boost.BoostType.SuperGuide;

		case StoreItemID.SuperMaster:
			return Boost.BoostType.SuperMaster;
			
		case StoreItemID.TimeBombExtender:
			return Boost.BoostType.TimeBombExtender;

		case StoreItemID.MoreBalls:
			return Boost.BoostType.ExtraBalls;

		case StoreItemID.MoreBallsPointOfLoss:
			return Boost.BoostType.ExtraBallsPointOfLoss;

		case StoreItemID.MoreLives:
			return Boost.BoostType.ExtraLivesDeferred;
			
		case StoreItemID.CrewGateA:
			return Boost.BoostType.CrewGateDeferred;
			
		case StoreItemID.CrewGateB:
			return Boost.BoostType.CrewGateDeferred;
			
		case StoreItemID.EggNet:
			return Boost.BoostType.EggNet;

		case StoreItemID.UnlimitedLives:
			return Boost.BoostType.UnlimitedLives;

		case StoreItemID.Coins:
			return Boost.BoostType.CoinsDeferred;

		case StoreItemID.BossRebattle:
			return Boost.BoostType.BossBattleRetry;

		default:
			return Boost.BoostType.Unknown;
		}
	}
	
	public override string ToString()
	{
		// Example: MoreLives with quantity 1 gives "MoreLivesx1".
		return this.itemID.ToString()+"x"+this.quantity.ToString();
	}
}
