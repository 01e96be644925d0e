using UnityEngine;

/// <summary>
/// Pyro ball.
/// Allows the user to use a ball that lights the surrounding pegs on fire upon contact
/// </summary>
public class PyroBall : RingOfFire
{
	/// <summary>
	/// Picks which radius and ball effect UpdateBallSize copies into the inherited fireRadius.
	/// </summary>
	public enum PyroBallSize
	{
		SMALL,
		MEDIUM,
		LARGE
	}
	
	/// <summary>
	/// Default after firing Sprite Name
	/// </summary>
	public string ballSpriteName;
	
	/// <summary>
	/// Ball Counter Sprite name
	/// </summary>
	public string ballCounterSpriteName;
	
	/// <summary>
	/// Ball Tube Sprite name
	/// </summary>
	public string ballTubeSpriteName;

	/// <summary>
	/// Effect attached to the balls in the tube
	/// </summary>
	public GameObject ballTubeFXPrefab;
	
	/// <summary>
	/// Ball size
	/// </summary>
	public PyroBallSize ballSize = PyroBallSize.LARGE;
	
	/// <summary>
	/// Effect on the ball for small size
	/// </summary>	
	public GameObject smallBallFXPrefab;
	
	/// <summary>
	/// Fire radius for small size
	/// </summary>
	public float smallFireRadius = 0.5f;
	
	/// <summary>
	/// Effect on the ball for medium size
	/// </summary>
	public GameObject mediumBallFXPrefab;
	
	/// <summary>
	/// Fire radius for medium size
	/// </summary>
	public float mediumFireRadius = 1f;
	
	/// <summary>
	/// Effect on the ball for large size
	/// </summary>
	public GameObject largeBallFXPrefab;

	/// <summary>
	/// Fire radius for large size
	/// </summary>
	public float largeFireRadius = 1.5f;
	
	private GameObject _ballFXPrefab;
	
	public override BoostType boostType 
	{
		get
		{
			return BoostType.PyroBall;
		}
	}
	
	public override void Activate()
	{
		// Must run before OnBoardStateChanged, which hands _ballFXPrefab to the ball.
		UpdateBallSize();
		
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		// Called at once so a ball already waiting in ReadyToShoot is converted without waiting
		// for the next state change.
		OnBoardStateChanged(Managers.boardManager.state);
		
		var shooter = Managers.objectRegistry.primaryShooter;
		
		// Replace ball sprites with pyroball
		// Also attach the visual FX to this ball
		foreach (GameObject ball in shooter.balls)
		{
			ball.GetComponent<tk2dSprite>().SetSprite(ballSpriteName);
			
			var fxObj = (GameObject) Instantiate(ballTubeFXPrefab);
			var fxTransform = fxObj.transform;
			var ballTransform = ball.transform;
			// Keeps the effect's own z so it keeps its draw depth while following the ball in x
			// and y.
			var fxPos = new Vector3(ballTransform.position.x, ballTransform.position.y, fxTransform.position.z);
			fxTransform.position = fxPos;
			
			// set this as a child of the ball!
			fxTransform.parent = ballTransform;
		}
		
		// Replace UI
		shooter.ballCounterBgSprite.SetSprite(ballCounterSpriteName);
		shooter.ballTubeSprite.SetSprite(ballTubeSpriteName);
		
		SetupEffectEffectAndPegTracking();
	}
	
	private void UpdateBallSize()
	{
		// An enum value outside the three cases leaves fireRadius and _ballFXPrefab unchanged.
		switch (this.ballSize) {
			case PyroBallSize.SMALL:
				fireRadius = smallFireRadius;
				_ballFXPrefab = smallBallFXPrefab;
				break;
			case PyroBallSize.MEDIUM:
				fireRadius = mediumFireRadius;
				_ballFXPrefab = mediumBallFXPrefab;
				break;
			case PyroBallSize.LARGE:
				fireRadius = largeFireRadius;
				_ballFXPrefab = largeBallFXPrefab;
				break;
		}
	}
	
	/// <summary>
	/// Used for Boosts not available in the Curated Randomness Tests
	/// </summary>
	public override bool CanActivate()
    {
        // True so that we can disable it otherwise we won't have the same Counter total
        return true;
    }
    
    /// <summary>
    /// Because this is false, DeactivateBoost never refunds a PyroBall once it is active.
    /// </summary>
    public override bool CanDeactivate()
    {
    	// PyroBall is permanent when activated
    	return false;
    }
	
	private void OnBoardStateChanged(BoardManager.State currentState)
	{
		if (currentState == BoardManager.State.ReadyToShoot)
		{
			var shooter = Managers.objectRegistry.primaryShooter;
			var ballObject = shooter.nextBall;
			if (ballObject != null)
			{
				var bossBattleManager = Managers.bossBattleManager;
				// Shots the boss controls are not turned into pyro balls.
				if (bossBattleManager.isBossBattleActive && bossBattleManager.isBossControllingShooter)
				{
					return;
				}
				
				var ball = ballObject.GetComponent<Ball>();
				
				ball.EnableRingOfFire(true, _ballFXPrefab);
				ball.EnableTrailRenderer(false);
				ball.SetBallSprite(ballSpriteName);
				_boostedBall = ball;
			}
			else if (shooter.balls.Length > 0)
			{
				// If there's no nextball, the shooter might not have gotten around
				// to turning on pyroball mode, so try again after a delay...
				this.InvokeWhenConditionIsTrue(() => {
					// Re-runs with the captured state once nextBall exists, not with the board's
					// state at that moment.
					OnBoardStateChanged(currentState);
				}, () => Managers.objectRegistry.primaryShooter.nextBall != null);
			}
		}
	}
}
