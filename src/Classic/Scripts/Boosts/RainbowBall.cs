/*
 * A boost for boss battles that turns the shooter's next ball into a rainbow ball while the
 * player, not the boss, holds the shooter. Activate flags that ball and stores it in _boostedBall.
 * Each frame of a shot in progress, Update explodes the pegs and physics objects within fireRadius
 * of the ball, hatches eggs and explodes barrels, as long as the ball's ringOfFireEnabled flag
 * stays set. Deactivate turns the effect off and forgets the ball; CanDeactivate only allows this
 * while a ball is held.
 */
using UnityEngine;
using System.Collections.Generic;

public class RainbowBall : Boost
{
	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.RainbowBall;
		}
	}

	/// <summary>
	/// Passed to EnableRainbowBall, and used as the search radius for pegs and physics objects on
	/// every frame.
	/// </summary>
	public float fireRadius = 1.75f;

	/// <summary>
	/// Delay handed to both ExplodePegs and ExplodePhysicsObjects.
	/// </summary>
	public float activationDelay = 0.1f;

	/// <summary>
	/// Null means no ball is boosted, and Update then does nothing.
	/// </summary>
	Ball _boostedBall = null;

	public override bool CanActivate()
	{
		bool result = false;

		BossBattleManager bossBattleManager = Managers.bossBattleManager;
		
		if(bossBattleManager.isBossBattleActive &&
		   bossBattleManager.isBossControllingShooter == false &&
		   Managers.boardManager.state == BoardManager.State.ReadyToShoot)
		{
			GameObject nextBall = Managers.objectRegistry.primaryShooter.nextBall;
			if(null != nextBall)
			{
				Ball nextBallProperties = nextBall.GetComponent<Ball>();
				// False when the next ball is already flagged, so the boost cannot stack on one
				// ball.
				result = !nextBallProperties.ringOfFireEnabled;
			}
		}

		return result;
	}

	public override bool CanDeactivate()
	{
		return null != _boostedBall;
	}

	public override void Activate()
	{
		// Enable rainbow boost in next ball
		GameObject nextBall = Managers.objectRegistry.primaryShooter.nextBall;
		
		// Relies on CanActivate having found a next ball; a null ball would throw here.
		Ball nextBallProperties = nextBall.GetComponent<Ball>();
		nextBallProperties.EnableRainbowBall(true, fireRadius);
		_boostedBall = nextBallProperties;
		Managers.soundManager.RainbowBallCreated(_boostedBall.gameObject);
	}

	public override void Deactivate()
	{
		// Relies on CanDeactivate: _boostedBall must be non-null.
		_boostedBall.EnableRainbowBall(false, 0);
		_boostedBall = null;
	}

	public void Update()
	{
		// If the current ball doesn't exist or is not a rainbow ball, abort.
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
		// Runs on every frame of the shot, so a peg still in range can be found again on later
		// frames.
		List<Peg> pegsHit = Managers.pegManager.FindPegsInRadius(ballPos, fireRadius);
		Managers.effectManager.ExplodePegs(pegsHit, activationDelay);
		
		// One sound call for each peg found this frame; an empty list plays none.
		for (int i = 0; i < pegsHit.Count; i++) 
		{
			Managers.soundManager.RainbowBallHitPeg(_boostedBall.gameObject);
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
			// Only eggs and barrels get handling beyond ExplodePhysicsObjects.
			if(obj is EggHatcher)
			{
				EggHatcher eggHatcher = obj as EggHatcher;
				if(!eggHatcher.Hatched)
				{
					eggHatcher.Hatch();
				}
			}
			else if(obj is ExplodingBarrel)
			{
				ExplodingBarrel barrel = obj as ExplodingBarrel;
				barrel.Explode();
			}
		}
	}
}
