/// <summary>
/// What a store bundle holds. The names are those of the server's bundle contents ("MoreLives:5").
/// </summary>
public enum StoreItemID
{
	Unknown,
	MoreLives,
	UnlimitedLives,
	Coins,
	MoreBalls,
	MoreBallsPointOfLoss,
	ExtraGreenPeg,
	ExtraPurplePeg,
	SuperMaster,
	SuperGuide,
	RainbowBall,
	RingOfFire,
	TimeBombExtender,
	EggNet,
	BossRebattle,
	CrewGateA,
	CrewGateB,
}
