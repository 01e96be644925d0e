using UnityEngine;

/// <summary>
/// Egg net.  Deploys a net beneath all the eggs when activated, and catches eggs that might fall into the net
/// </summary>
public class EggNet : Boost
{
	/// <summary>
	/// The net prefab.
	/// </summary>
	public GameObject netPrefab;
	
	/// <summary>
	/// The number of turns we protect eggs for
	/// </summary>
	public int numberOfTurns = 3;
	
	/// <summary>
	/// The net Y position.
	/// </summary>
	public float netYPosition = -8f;
	
	/// <summary>
	/// The treshold at which we consider an egg as 'caught' by the net.
	/// </summary>
	public float eggThresholdY = -5.75f;
	
	// Cached
	private GameObject _net;
	
	// How many turns remain before the net comes down
	private int _turnsRemaining;
	
	// Keep a reference to the positions of the lines in the net
	private Vector3[] _netLinePositions;
	
	// Cached
	private tk2dTextMesh _netCounter;

	public override BoostType boostType 
	{
		get
		{
			return BoostType.EggNet;
		}
	}

	public override void Activate()
	{
		// Must come first: RescueEgg calls GetClosestNetY, which reads the line positions that
		// DeployNet stores.
		DeployNet();
		
		var remainingEggs = Managers.eggHatcherObjective.GetRemainingEggs();
		var eggsCount = remainingEggs.Count;
		for (var ix = 0; ix < eggsCount; ++ix)
		{
			var egg = remainingEggs[ix];
			RescueEgg(egg);
		}
		
		// Runs after the remaining eggs have been lifted onto the net.
		Managers.eggHatcherObjective.RestoreDroppedEggs();
		
		// DestroyNet removes both handlers. CanActivate returning false while a net exists keeps
		// them from being added twice through the manager.
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		Managers.objectivesManager.OnAllObjectivesSatisfied += DestroyNet;
	}
	
	/// <summary>
	/// Rescues an egg if possible when the net is around.
	/// </summary>
	/// <param name='egg'>the egg we are trying to rescue</param>
	public void RescueEgg(EggHatcher egg)
	{
		if (egg == null || egg.Hatched)
			return;
		
		var eggPosition = egg.gameObject.transform.position;
		PDebug.Log("Egg position at " + eggPosition.y);
		// Only eggs below eggThresholdY are moved; higher eggs are left where they are.
		if (eggPosition.y < eggThresholdY)
		{			
			PDebug.Log("Catching egg");
			var circleShape = egg.GetPhysShape() as PhysShapeCircle;
			// Places the egg on the net line nearest in x, raised by its radius. The egg's shape
			// must be a PhysShapeCircle or this throws.
			eggPosition.y = GetClosestNetY(eggPosition.x) + circleShape.GetRadius();
			
			// if egg is beyond sides, pull it in
			if (eggPosition.x < Managers.objectRegistry.leftWall.transform.position.x)
			{
				eggPosition.x = Managers.objectRegistry.leftWall.transform.position.x + circleShape.GetRadius();
			}
			if (eggPosition.x > Managers.objectRegistry.rightWall.transform.position.x)
			{
				eggPosition.x = Managers.objectRegistry.rightWall.transform.position.x - circleShape.GetRadius();
			}
			
			egg.ResetPosition(eggPosition);
		}
	}

	public override bool CanActivate()
	{
		return _net == null;
	}
	
	/// <summary>
	/// Determines whether this instance is activated.
	/// </summary>
	/// <returns><c>true</c> if this instance is activated; otherwise, <c>false</c>.</returns>
	public bool IsActivated()
	{
		return _net != null;
	}

	#region Events
	void OnBoardStateChanged(BoardManager.State currentState)
	{
		if (currentState == BoardManager.State.ShotComplete)
		{
			// With numberOfTurns 3 the count starts at 4. The current shot's completion brings it
			// to 3, so the net lasts three more shots.
			--_turnsRemaining;
			if (_turnsRemaining < 1)
			{
				DestroyNet();
			}
			else
			{
				UpdateVisual();
			}
		}
	}
	#endregion
	
	void UpdateVisual()
	{
		_netCounter.text = _turnsRemaining.ToString();
		_netCounter.Commit();
	}
	
	float GetClosestNetY(float xPosition)
	{
		// Needs at least one LinePhysics child under the net, or indexing throws. On a tie, the
		// earlier line wins.
		var position = _netLinePositions[0];
		var distance = Mathf.Abs(_netLinePositions[0].x - xPosition);
		
		var netLinePositionsLength = _netLinePositions.Length;
		for (var ix = 1; ix < netLinePositionsLength; ++ix)
		{
			var p = _netLinePositions[ix];
			var d = Mathf.Abs(_netLinePositions[ix].x - xPosition);
			if (d < distance)
			{
				distance = d;
				position = p;
			}
		}
		
		return position.y;
	}
	
	void StoreLinePositions(GameObject net)
	{
		// Reads _net rather than the parameter; DeployNet assigns _net before calling this.
		var netLinePhysics = _net.GetComponentsInChildren<LinePhysics>();
		_netLinePositions = new Vector3[netLinePhysics.Length];
		for (var ix = 0; ix < netLinePhysics.Length; ++ix)
		{
			_netLinePositions[ix] = netLinePhysics[ix].transform.position;
		}
	}
	
	void DeployNet()
	{
		if (_net == null)
		{
			_net = (GameObject) Instantiate(netPrefab);
			
			// move the netter in as a child of level objects with same offsets
			var netTransform = _net.transform;
			
			var newParentTransform = Managers.objectRegistry.levelObjects.transform;
			var oldScale = netTransform.localScale;
			var oldPosition = netTransform.position;
			
			// After reparenting, scale is restored and y becomes netYPosition in the parent's
			// space. The old world x and z are reused as local values.
			netTransform.parent = newParentTransform;
			netTransform.localScale = oldScale;
			oldPosition.y = netYPosition;
			netTransform.localPosition = oldPosition;
			
			_netCounter = _net.GetComponentInChildren<tk2dTextMesh>();
			StoreLinePositions(_net);
		}
		
		// increase turns remaining count to account for the current shot
		_turnsRemaining = numberOfTurns + 1;
	}
	
	void DestroyNet()
	{
		Destroy(_net);
		// Destroy takes effect later in the frame, so the field is cleared at once for CanActivate
		// and IsActivated.
		_net = null;
		
		_netCounter = null;
		
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		Managers.objectivesManager.OnAllObjectivesSatisfied -= DestroyNet;
		
		Managers.soundManager.EggNetDestroyed();
	}
}
