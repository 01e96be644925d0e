// Types of Boosts

// BossBattle Retries

public class BossBattleRetry : Boost
{
	/// <summary>
	/// Number of RainbowBall boosts added to inventory on each activation.
	/// </summary>
	public int RainbowBallAmount;
	public override BoostType boostType
	{
		get
		{
			return BoostType.BossBattleRetry;
		}
	}

	public override void Activate()
	{
		// Adds to the RainbowBall count in the shared Boosts inventory category instead of
		// applying an effect directly.
		PersistedDataManager.instance.ModifyInventoryItemCount (BoostManager.BoostInventoryCategory, BoostType.RainbowBall.ToString(), RainbowBallAmount);
	}
}
