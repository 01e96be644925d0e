/*
 * Activating this boost will extend current time bombs by a constant number of turns, if any are 
 * present.
 */

public class TimeBombExtender : Boost
{
	public int turnsToAdd;

	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.TimeBombExtender;
		}
	}
	
	#region implemented abstract members of Boost

	public override bool CanActivate()
	{
		return true; // Can always be activated, even if no time bombs are present.
	}
	
	public override void Activate()
	{
		Managers.timeBombManager.AddTurnsToBombs(turnsToAdd);
		// The snapshot is taken after the turns are added, so it holds the extended counts.
		Managers.boardManager.MakeASnapShot();
	}
	
	#endregion
}
