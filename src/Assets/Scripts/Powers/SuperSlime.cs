/*
 * Turns the primary shooter's ball into a slime ball. When the power will be active next shot,
 * OnShotEnd swaps in slimeBallPrefab and subscribes OnPegHit to peg touches; OnShotSetup enables
 * slime on the next ball and changes the guide hit visuals; OnBallShot puts the original prefab
 * and guide back. During a shot, Update hits everything within slimeRadius of the ball. Each peg
 * is slimed at most once per shot through _pegsWithSlime, getting residue, a drip and an effect,
 * and each slimed peg scales the ball's velocity. OnShotEnd clears this per-shot state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuperSlime : MasterPower {
	private const ObjectPoolManager.PoolType _hitEffectPoolType = ObjectPoolManager.PoolType.SlimeHit;
	private const int _hitEffectPoolSize = 10;
	private const int _radiusToGraphicScaleFactor = 4;

	public GameObject slimeDropPrefab;
	public GameObject slimeResiduePrefab;
	public GameObject slimeBallPrefab;
	public Vector3 customGuideHitScale;
	public float slimeRadius;
	public float simulationRadius;
	public int numberOfHitsByBall = 4;
	public float velocityMultiplierPerHit;	
	public float slimeWobbleTime;
	public Vector3 slimeWobbleAmount;

	private List<Peg> _pegsWithSlime =  new List<Peg>() ;
	private GameObject _originalBallPrefab;
	private bool _isSlimeWobbling;
	private Ball _slimedBall;
	private string _newGuideHitSpriteName;
	private tk2dSpriteCollectionData _newGuideHitSpriteCollection;

	private void Start() {

		var shooter = Managers.objectRegistry.primaryShooter;
		// The original prefab cached here is what OnBallShot restores. The slime ball's sprite
		// becomes the guide hit sprite.
		this._originalBallPrefab = shooter.ballPrefab;

		var sprite = this.slimeBallPrefab.GetComponent<tk2dSprite>();
		this._newGuideHitSpriteName = sprite.CurrentSprite.name;
		this._newGuideHitSpriteCollection = sprite.Collection;
	}

	public override void OnShotSetup() {
		base.OnShotSetup();

		if(this._activeDuringThisShot) {
			var shooter = Managers.objectRegistry.primaryShooter;
			var ball = shooter.nextBall.GetComponent<Ball>();
			// The next ball is kept as _slimedBall so that Update and the velocity changes act on
			// it after it is fired.
			this._slimedBall = ball;
			this._isSlimeWobbling = false;

			ball.EnableSuperSlime(true, this.slimeRadius, this.simulationRadius);
			shooter.SetGuideHitSprite(this._newGuideHitSpriteName, this._newGuideHitSpriteCollection);
			shooter.SetGuideHitScale(this.customGuideHitScale);

			shooter.guideHitSlimeFX.SetActive(true);

			var pool = Managers.objectPoolManager.pools[(int)_hitEffectPoolType];
			// The slime hit particle pool used by SlimePeg is sized to 10 entries.
			pool.SetPoolSize(_hitEffectPoolSize);

			Managers.soundManager.ShelldonGoopGuide(true);
		}
	}

	public override void OnBallShot(bool fromPrimaryShooter) {
		base.OnBallShot(fromPrimaryShooter);

		if(this._activeDuringThisShot) {
			var shooter = Managers.objectRegistry.primaryShooter;
			// By this point the slime ball has been fired, so the shooter goes back to normal
			// balls and guide visuals.
			shooter.ballPrefab = this._originalBallPrefab;
			shooter.SetGuideHitSprite(null, null);
			shooter.guideHitSlimeFX.SetActive(false);
			Managers.soundManager.ShelldonGoopGuide(false);
		}
	}

	public override void OnShotEnd() {

		base.OnShotEnd();

		this._pegsWithSlime.Clear();
		this._slimedBall = null;

		var pegManager = Managers.pegManager;
		pegManager.ResetIndestructibleTouchedState();

		var shooter = Managers.objectRegistry.primaryShooter;
		// The handler is subscribed when the next shot will be active. It is removed only when
		// this shot was active and the next will not be.
		if(WillBeActiveDuringNextShot()) {
			shooter.ballPrefab = this.slimeBallPrefab;
			pegManager.OnPegTouched += OnPegHit;
		} else if( _activeDuringThisShot ) {
			pegManager.OnPegTouched -= OnPegHit;
		}
	}

	public void Update() {
		// Slime hits run only while an active shot is in progress and the stored ball still has
		// slime enabled.
		if(
			!this._activeDuringThisShot 
			|| this._slimedBall == null
			|| !this._slimedBall.slimeEnabled
			|| Managers.boardManager.state != BoardManager.State.ShotInProgress
		) {
			return;
		}

		HitObjectsInSlimeRadius();
	}

	private void HitSpecialCasePhysicsObjects(List<PegglePhysicsComponent> physObjects) {
		int count = physObjects.Count;
		for(int i=0; i < count; ++i) {
			PegglePhysicsComponent physComp = physObjects[ i ];
			EggHatcher eggHatcher = physComp as EggHatcher;
			ExplodingBarrel explodingBarrel = physComp as ExplodingBarrel;
			FirePit firePit = physComp as FirePit;
			
			// Each special object marks the ball as having affected the board and prevents the
			// coin flip. Eggs and barrels trigger only once, while a fire pit is extinguished on
			// every call.
			if( eggHatcher != null && !eggHatcher.Hatched ) {
				eggHatcher.Hatch();
				this._slimedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
			} else if( explodingBarrel != null && !explodingBarrel.Exploded ) {
				explodingBarrel.Explode();
				this._slimedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
			} else if( firePit != null) {
				firePit.Extinguish();
				this._slimedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
			}
		}
	}

	private void HitObjectsInSlimeRadius() {

		Vector3 ballPosition = this._slimedBall.transform.position;
		// The z coordinate is zeroed so that the radius queries work in the board plane.
		ballPosition.z = 0.0f;

		List<Peg> pegsWithinRadius = Managers.pegManager.FindAllPegsInRadius(ballPosition, this.slimeRadius);
		List<PegglePhysicsComponent> physicsComponentsInRadius = Managers.physLibManager.GetPhysicsComponentsInRadius(this.slimeRadius, PegglePhysicsComponent.UnityToSexyVec(ballPosition), null);

		Managers.effectManager.ExplodePhysicsObjects(physicsComponentsInRadius, -1.0f);
		HitSpecialCasePhysicsObjects(physicsComponentsInRadius);

		List<Peg> indestructibleBricks = Managers.pegManager.FindIndestructibleBricksInRadius(ballPosition, this.slimeRadius);
		ProcessIndestructibleBricks(indestructibleBricks);

		// Indestructible bricks count toward affecting the board and starting the wobble, but only
		// pegs get the repeated collisions below.
		int pegCount = pegsWithinRadius.Count + indestructibleBricks.Count;
		if(pegCount > 0) {
			this._slimedBall.BallAffectedBoard();
			pegCount = pegsWithinRadius.Count;
			for(int i=0; i < pegCount; ++i) {
				Peg peg = pegsWithinRadius[i];
				// Each peg gets up to numberOfHitsByBall collisions (4 by default) and stops once
				// it is touched, so a peg touched on the first hit takes one call.
				for(int collisionCount = 0; collisionCount < this.numberOfHitsByBall; ++collisionCount) {
					peg.OnCollision(null);
					if(peg.IsTouched()) {
						break;
					}
				}
				OnPegHit(peg, this._slimedBall.GetPhysShape());
			}

			// The looping wobble starts once per slimed ball, and OnShotSetup resets the flag.
			if(!this._isSlimeWobbling) {
				Hashtable args = new Hashtable();
				args.Add( "amount", this.slimeWobbleAmount );
				args.Add( "time", this.slimeWobbleTime );
				args.Add("looptype", iTween.LoopType.loop);
				iTween.ShakeScale( this._slimedBall.slimeBallFX, args );
				this._isSlimeWobbling = true;
			}
		}
	}

	private void ProcessIndestructibleBricks(List<Peg> indestructibleBrickList) {
		int count = indestructibleBrickList.Count;
		for(int i=0; i < count; ++i) {
			// Bricks are forced into the touched state, then go through the same slime path as
			// pegs.
			indestructibleBrickList[i].ForceTouchedState(true);
			OnPegHit(indestructibleBrickList[i], this._slimedBall.GetPhysShape());
		}
	}

	private void OnPegHit(Peg peg, PhysShape toucher) {
		if(this._activeDuringThisShot && Managers.boardManager.state == BoardManager.State.ShotInProgress && toucher != null) {

			object userData = toucher.GetUserData();
			Ball ball = userData as Ball;
			// Touches from fever balls and from slime drops never slime a peg. Other toucher types
			// pass this check.
			if(ball != null && ball.isFeverBall || userData is SlimeDrop) {
				return;
			}
			
			// Pegs already slimed this shot, or with collisions disabled, are skipped.
			if(!this._pegsWithSlime.Contains(peg) && peg.areCollisionsEnabled) {
				SlimePeg(peg);
				AdjustBallVelocity();

				Managers.soundManager.ShelldonSlimeBallHit(peg, toucher, peg.IsArmored);
			}
		}
	}

	private void AdjustBallVelocity() {
		if(this._slimedBall != null) {
			PhysShape physShape = this._slimedBall.GetPhysShape();
			SexyVector2 velocity = physShape.GetVelocity();
			// Each newly slimed peg multiplies the speed again. With a multiplier of 0.9, three
			// pegs leave 0.9³ = 0.729 of the original speed.
			physShape.SetVelocity(velocity * this.velocityMultiplierPerHit);
		}
	}

	private void SlimePeg(Peg peg) {
		this._pegsWithSlime.Add(peg);

		GameObject slimeTemplate = this.slimeResiduePrefab;
		GameObject slimeResidue = (GameObject)GameObject.Instantiate(slimeTemplate);
		// Parenting the residue at the peg's local origin makes it follow the peg.
		slimeResidue.transform.parent = peg.transform;
		slimeResidue.transform.localPosition = Vector3.zero;

		CreateDrip( peg );

		Transform pegTransform = peg.gameObject.transform;
		Managers.effectManager.PlayPooledParticleEffect(_hitEffectPoolType, pegTransform.position, null, pegTransform);
	}

	private void CreateDrip( Peg peg ) {
		GameObject template = this.slimeDropPrefab;
		GameObject drip = (GameObject)GameObject.Instantiate(template);
		drip.transform.parent = Managers.objectRegistry.levelObjects.transform;
		
		SlimeDrop slimeDrop = drip.GetComponent<SlimeDrop>();
		Vector3 pegPosition = peg.transform.position;

		SphereCollider sphereCollider = drip.GetComponent<SphereCollider>();

		slimeDrop.anchorPeg = peg;

		// Move the drip to the peg's point of contact. 
		pegPosition.y = pegPosition.y - sphereCollider.radius - peg.size.y;	// move down's toward's the peg's visible body
		
		// For some reason, giving the drip the same Z position as the peg does not work.  It will always be to the
		// back of the peg.
		pegPosition.z = this.slimeDropPrefab.transform.position.z;

		drip.transform.position = pegPosition;
		
		// The anchor peg is set before StartDrip is called.
		slimeDrop.StartDrip();

		Managers.soundManager.ShelldonSlimeDrip(peg.gameObject);
	}
}
