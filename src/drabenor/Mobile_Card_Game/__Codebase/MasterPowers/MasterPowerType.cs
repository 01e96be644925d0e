/// <summary>
/// How a master power is activated and how long it stays active (MasterPower.powerType; see MasterPower.IsActive).
/// </summary>
public enum MasterPowerType
{
	IMMEDIATE,
	ACTIVE_FOR_TURNS,
	ACTIVE_FOR_TURNS_STARTING_NEXT_SHOT,
	ACTIVE_FOR_THIS_SHOT,
	AUTO_ON_GREEN
}
