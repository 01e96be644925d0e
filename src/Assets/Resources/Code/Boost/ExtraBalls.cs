/// <summary>
/// Extra balls in play.  Adds 3 extra balls while active
/// </summary>
public class ExtraBalls : Boost
{
	public int amountToAdd = 3; // Amount of extra balls the boost grants

	public override BoostType boostType 
	{
		get
		{
			return BoostType.ExtraBalls;
		}
	}
	
	public override void Activate()
	{
		// The board's ball count and the shooter's remaining balls are raised separately by the
		// same amount, so they stay in step.
		Managers.boardManager.AlterBallCount(amountToAdd);
		
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		for (int i = 0; i < amountToAdd; i++)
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
