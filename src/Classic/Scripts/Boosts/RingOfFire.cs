/*
 * A boost for normal levels, not boss battles, that turns the shooter's next ball into a fire
 * ball. Activate flags the ball, sets the peg-flame effect pool to 25 entries and subscribes to
 * peg removal. Each frame of a shot in progress, Update explodes the pegs within fireRadius and
 * plays a flame and a sound for each newly touched peg. It then hatches eggs and explodes barrels,
 * and those two actions also block the coin flip. _touchedPegs limits the flame and sound to once
 * per peg. Deactivate unflags the ball and unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

public class RingOfFire : Boost
{
	/// <summary>
	/// Pool size applied to pegEffectPoolType when the boost activates.
	/// </summary>
	const int InitialEffectPoolSize = 25;
	
	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.RingOfFire;
		}
	}

	protected Ball _boostedBall = null;
	
	public float fireRadius = 1.75f;

	public float activationDelay = 0.1f;
	
	/// <summary>
	/// With Unknown, the pool resize is skipped, but the type is still passed to
	/// PlayPooledParticleEffect.
	/// </summary>
	public ObjectPoolManager.PoolType pegEffectPoolType = ObjectPoolManager.PoolType.PegFlame;
	
	/// <summary>
	/// Pegs that have already had their flame and sound; OnPegRemoved drops pegs the peg manager
	/// removes.
	/// </summary>
	protected HashSet<Peg> _touchedPegs = new HashSet<Peg>();
	
	public override bool CanActivate()
	{
		bool result = false;
		
		// The opposite of RainbowBall, which needs an active boss battle.
		if(Managers.bossBattleManager.isBossBattleActive == false &&
		   Managers.boardManager.state == BoardManager.State.ReadyToShoot)
		{
			GameObject nextBall = Managers.objectRegistry.primaryShooter.nextBall;
			if(null != nextBall)
			{
				Ball nextBallProperties = nextBall.GetComponent<Ball>();
				result = !nextBallProperties.ringOfFireEnabled;
			}
		}
		
		return result;
	}

	public override void Activate()
	{
		// Enable fire boost in next ball
		GameObject nextBall = Managers.objectRegistry.primaryShooter.nextBall;
						
		Ball nextBallProperties = nextBall.GetComponent<Ball>();
		nextBallProperties.EnableRingOfFire(true);
		_boostedBall = nextBallProperties;
		Managers.soundManager.FireballCreated(_boostedBall.gameObject);
		SetupEffectEffectAndPegTracking();
	}
	
	protected void SetupEffectEffectAndPegTracking()
	{
		if(pegEffectPoolType != ObjectPoolManager.PoolType.Unknown)
		{
			// The pool is looked up by the enum value cast to an index.
			int poolType = (int)pegEffectPoolType;
			Managers.objectPoolManager.pools[poolType].SetPoolSize(InitialEffectPoolSize);
		}
		
		// Each Activate adds this handler once; Deactivate removes it.
		Managers.pegManager.OnPegRemoved += OnPegRemoved;
	}
	
	private void OnPegRemoved(Peg peg)
	{
		_touchedPegs.Remove(peg);
	}

	public override void Deactivate()
	{
		_boostedBall.EnableRingOfFire(false);
		_boostedBall = null;
		
		Managers.pegManager.OnPegRemoved -= OnPegRemoved;
	}

	public override bool CanDeactivate()
	{
		return (null != _boostedBall);
	}
	
	public void Update()
	{
		// If the current ball doesn't exist or is not a fire ball, abort.
		if(null == _boostedBall || !_boostedBall.ringOfFireEnabled)
		{
			return;
		}

		// We only want to check for something that is about to happen given the board is in 
		// ShotInProgress state
		if(Managers.boardManager.state != BoardManager.State.ShotInProgress)
		{
			return;
		}

		Vector3 ballPos = _boostedBall.transform.position;
		List<Peg> pegsHit = Managers.pegManager.FindPegsInRadius(ballPos, fireRadius);
		Managers.effectManager.ExplodePegs(pegsHit, activationDelay);
		int numPegsHit = pegsHit.Count;
		
		// Hit pegs with fire effect and sound, only once
		if(numPegsHit > 0)
		{
			// Any peg in range marks the ball as having affected the board, even an indestructible
			// one.
			_boostedBall.BallAffectedBoard();
			EffectManager effectManager = Managers.effectManager;
			for (int i = 0; i < numPegsHit; i++) 
			{
				Peg peg = pegsHit[i];
				// Example: a peg that stays in range for three frames gets its flame and sound
				// only on the first frame, because it is in _touchedPegs after that.
				if(!peg.isIndestructible && peg.areCollisionsEnabled && !_touchedPegs.Contains(peg))
				{
					effectManager.PlayPooledParticleEffect(pegEffectPoolType, peg.transform.position);
					Managers.soundManager.FireballHitPeg(_boostedBall.gameObject);
					_touchedPegs.Add(peg);
				}
			}
		}
		
		// Activate ice caps/crates near fireball
		List<PegglePhysicsComponent> nearbyPhysObjs = Managers.physLibManager.GetPhysicsComponentsInRadius(fireRadius, 
		                                                                                                   PegglePhysicsComponent.UnityToSexyVec(ballPos), 
		                                                                                           		   null);
		Managers.effectManager.ExplodePhysicsObjects(nearbyPhysObjs, activationDelay);
		int count = nearbyPhysObjs.Count;
		for(int i = 0; i < count; i++)
		{
			PegglePhysicsComponent obj = nearbyPhysObjs[i];
			if(obj is EggHatcher)
			{
				EggHatcher eggHatcher = obj as EggHatcher;
				if(!eggHatcher.Hatched)
				{
					eggHatcher.Hatch();
					_boostedBall.BallAffectedBoard();
					// Unlike peg hits, hatching an egg or exploding a barrel also calls
					// PreventCoinFlip.
					Managers.boardManager.PreventCoinFlip();
				}
			}
			else if(obj is ExplodingBarrel)
			{
				ExplodingBarrel barrel = obj as ExplodingBarrel;
				barrel.Explode();
				_boostedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
			}
		}
	}
}
