/// <summary>
/// Crew gate deferred. For deferred gradation of an entitlements received
/// </summary>
public class CrewGateDeferred : Boost
{
	public string deferredGrantMessage = "DeferredPurchaseCrewGate";
	
	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.CrewGateDeferred;
		}
	}
	
	/// <summary>
	/// Only the localized message is supplied by this class.
	/// </summary>
	public override string GetDeferredGrantMessage()
	{
		return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
	}
	
	/// <summary>
	/// Activation grants nothing here, so consuming this boost has no in-game effect.
	/// </summary>
	public override void Activate()
	{
		// 	Do nothing!
	}
}
