/// <summary>
/// When activated, switches on super-master mode in the master powers manager.
/// </summary>
public class SuperMaster : Boost
{
	#region implemented abstract members of Boost

	public override BoostType boostType
	{
		get
		{
			return BoostType.SuperMaster;
		}
	}
	
	public override void Activate()
	{
		Managers.masterPowersManager.SetSuperMasterEnabled( true );
	}
	
	#endregion

}
