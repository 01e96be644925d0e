/// <summary>
/// Extra balls at point of loss. For deferred gradation of an entitlements received
/// eg
/// purchase 1000 coins and 3 balls which gets granted as this mechanism
/// </summary>
public class ExtraBallsPointOfLoss : Boost
{
	/// <summary>
	/// Used by Activate both for the board's ball count and for the shooter's remaining balls.
	/// </summary>
	public int ballsToAdd = 3; // Amount of extra balls the boost grants
	public string deferredGrantMessage = "DeferredPurchaseMoreBalls";
	
	public override Boost.BoostType boostType 
	{
		get
		{
			return BoostType.ExtraBallsPointOfLoss;
		}
	}
	
	public override string GetDeferredGrantMessage()
	{
		return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
	}

	public override void Activate()
	{
		// Both counters are raised by ballsToAdd; changing only one would leave the board and the
		// shooter disagreeing on the ball count.
		Managers.boardManager.AlterBallCount(ballsToAdd);
		
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		for (int i = 0; i < ballsToAdd; i++)
		{
			shooter.IncrementRemainingBalls();
		}
	}
	
	/// <summary>
	/// Used for Boosts not available in the Curated Randomness Tests
	/// </summary>
	public override bool CanActivate()
	{
		return PersistedDataManager.instance.GetExtraBallBoostEnabled();
	}
}
