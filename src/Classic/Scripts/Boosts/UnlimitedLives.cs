/*
 * A boost that sets the persisted unlimited-lives flag. It reactivates itself when its own
 * inventory changes while that flag is off.
 */
using UnityEngine;

public class UnlimitedLives : Boost
{
	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.UnlimitedLives;
		}
	}
	
	protected override void Start() 
	{
		base.Start();
		
		// Subscribes only after base.Start has run.
		SharedManagers.boostManager.OnBoostInventoryChanged += OnBoostInventoryChanged;
	}
	
	private void OnBoostInventoryChanged(Boost.BoostType type)
	{
		// Needs at least one in stock and the flag off, so an already active flag does not trigger
		// another activation.
		if( type == Boost.BoostType.UnlimitedLives && 
		   BoostManager.GetBoostInventoryCount( Boost.BoostType.UnlimitedLives ) > 0 && 
		   PersistedDataManager.instance.GetUnlimitedLivesActive() == false )
		{
			SharedManagers.boostManager.ActivateBoost( Boost.BoostType.UnlimitedLives );
		}
	}

	#region implemented abstract members of Boost

	public override void Activate()
	{
		PersistedDataManager.instance.SetUnlimitedLivesActive(true);
	}

	#endregion
	
}
