/// <summary>
/// Extra purple pegs.  Adds one to the purple pegs count when activated
/// </summary>
public class ExtraPurplePegs : Boost
{
	public override BoostType boostType 
	{
		get
		{
			return BoostType.ExtraPurplePegs;
		}
	}

	public override void Activate()
	{
		Managers.pegManager.purplePegsCount++;
	}
	
	/// <summary>
	/// Used for Boosts not available in the Curated Randomness Tests
	/// </summary>
	public override bool CanActivate()
	{
		// Offered only on boards that already have purple pegs; a count of zero disables the
		// boost.
		return Managers.pegManager.purplePegsCount > 0;
	}
}
