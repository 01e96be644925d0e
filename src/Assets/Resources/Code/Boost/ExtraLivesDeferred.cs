/// <summary>
/// Extra lives deferred. For deferred gradation of an entitlements received
/// eg
/// purchase 10 extra lives which gets granted as this mechanism
/// </summary>
public class ExtraLivesDeferred : Boost
{
	public string deferredGrantMessage = "DeferredPurchaseExtraLives";
	
	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.ExtraLivesDeferred;
		}
	}
	
	public override string GetDeferredGrantMessage()
	{
		return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
	}
	
	public override void Activate()
	{
		// Always grants the full maximum, whatever the current count; NaN is passed as AddLives'
		// float argument.
		int maxLives = LifeManager.CalculateMaxLives();
		LifeManager.instance.AddLives(maxLives, float.NaN);
	}
}
