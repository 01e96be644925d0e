/// <summary>
/// Coins deferred. For deferred gradation of an entitlements received
/// eg
/// purchase 100 coins which gets granted as this mechanism
/// </summary>
public class CoinsDeferred : Boost
{
	/// <summary>
	/// Amount deposited on activation; BoostManager overwrites it with the bundle's offer quantity
	/// before calling Activate.
	/// </summary>
	public long coinsToAdd = 1;
	public string deferredGrantMessage = "DeferredPurchaseCoins";
	
	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.CoinsDeferred;
		}
	}
	
	public override string GetDeferredGrantMessage()
	{
		return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
	}
	
	public override void Activate()
	{
		// Goes straight into the coin balance, not into the boost inventory.
		SharedManagers.transactionDecider.coinManager.Deposit(coinsToAdd);
	}
}
