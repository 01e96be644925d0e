/*
 * During a shot where the power is active, the bucket shows a custom sprite at setup, and firing
 * the ball sends a scream along the guide path: every physics object within half of screamWidth of
 * each path segment is hit. Physics is then frozen and time slowed. After the scream prefab's
 * return-to-pool delay, time is restored, the shooter's guide gets a sonic effect and a screen
 * crack fades out. The slowdown and the crack fade are iTween ValueTo tweens that call methods on
 * this GameObject by name, so those method names must not change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SonicScream : MasterPower {
	private const float SCREAM_DURATION = 0.5f;
	
	public GameObject screamPrefab;
	public GameObject screenCrackPrefab;
	public float screamWidth = 1.3f;
	public float ballShotEffectDuration = 3.0f;
	public GuideParams ballShotGuideParams;
	public float screenCrackDuration = 2.0f;

	public float hiddenBucketMicrophoneYPosition;
	
	tk2dTiledSprite _screenCrackSprite;
	
	public override void OnShotSetup () {
		
		base.OnShotSetup();
		
		// Shots without the power get the bucket's normal sprite back. Active shots switch to the
		// custom sprite.
		if( !_activeDuringThisShot ) {
			GetBucket().RestoreOriginalSprite();
		} else {
		
			Bucket bucket = GetBucket();
			bucket.ShowCustomSprite( null );
			
			Managers.soundManager.BatrinaBreathGuide();
			
			Vector3 bucketPosition = bucket.transform.position;
			// A bucket below floorY is hidden, so the custom sprite is placed at the fixed
			// hiddenBucketMicrophoneYPosition height, keeping the bucket's x.
			if( bucketPosition.y < Managers.boardManager.floorY ) {
				bucketPosition.y = hiddenBucketMicrophoneYPosition;
				bucket.masterPowerCustomSprite.transform.position = bucketPosition;
			}
			
		}
	}
	
	public override void OnBallShot(bool fromPrimaryShooter) {
		
		base.OnBallShot(fromPrimaryShooter);
		
		// Returning here skips the scream, the time freeze and the screen crack entirely,
		// including during fever mode.
		if( !_activeDuringThisShot || Managers.feverManager.IsFeverModeActive()) {
			return;
		}

		GetBucket().RestoreOriginalSprite();
		
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		Vector3 startPosition = shooter.firePoint.transform.position;
		
		Vector3 endPosition = Managers.objectRegistry.bucket.transform.position;
		// This applies the same hidden-bucket height as OnShotSetup, so the scream ends where the
		// custom sprite was placed.
		if( endPosition.y < Managers.boardManager.floorY ) {
			endPosition.y = hiddenBucketMicrophoneYPosition;
		}
		
		// get the last part of the guide when this effect is activated to determine path of the scream
		// (including reflections)
		
		if ( shooter.GetCollisionPoints().Count > 0 ) {
			// With a guide collision point, the scream is two segments: from the fire point to the
			// first collision, then from there to the bucket.
			Vector3 collisionPointOne = shooter.GetCollisionPoints()[0].ToUnityVec();;
			DoScream(startPosition, collisionPointOne, screamWidth);
			DoScream( collisionPointOne, endPosition, screamWidth );
		} else {
			
			List<SexyVector2> simulationPath = shooter.GetSimulationPath();
			int simulationCount = simulationPath.Count;
			
			if( simulationCount > 0 ) {
			
				// Without collision points, only one segment is drawn, ending at the last
				// simulated path point; no segment reaches the bucket.
				Vector3 collisionPointOne = simulationPath[simulationCount-1].ToUnityVec();

				DoScream( startPosition, collisionPointOne, screamWidth ); 
				
			} else {
				
				// delay the activation because there's no known collision point yet.
				
				ActivateForAdditionalTurns(1);
			}
		}
		
		// The scream prefab's pool delay also sets how long time stays frozen. The freeze below
		// runs even when no scream segment was drawn.
		ReturnToPoolAfterDelay returnTo = screamPrefab.GetComponent<ReturnToPoolAfterDelay>();
		float delay = returnTo.delay;

		// do lowering the time factor
		
				
		Color color = new Color( 0.1f, 0.1f, 0.1f, 0.5f);
		Managers.cameraFXManager.ShadeLevel(0.1f, color);
			
		// A factor of 0 maps to a timeScale of 0.25 almost at once, while the zero time step
		// modifier stops physics from advancing.
		DoSlowdownTween( 1.0f, 0.0f, 0.01f );
		Managers.physLibManager.ApplyTimeStepModifier(0.0f);

		this.InvokeAsync( delay, 
			() => {
				// The tween from 0.3 to 1 raises timeScale from Lerp(0.25, 1, 0.3) = 0.475 back to
				// 1.0 over one second.
				DoSlowdownTween( 0.3f, 1.0f, 1.0f );
				Managers.physLibManager.UseDefaultTimeStep();
				
				Managers.cameraFXManager.UnshadeLevel(0.1f);
				
				shooter.gameObject.GetComponent<GuideRenderer>().ActivateSonicBallShot( ballShotEffectDuration );
				
				this.DoScreenCrack();
			});
	}
	
	/// <summary>
	/// Shapes whose user data is not a PegglePhysicsComponent are ignored.
	/// </summary>
	private void DoScream( Vector3 startPosition, Vector3 endPosition, float sonicScreamWidth ) {
		
		// The endpoints and each object's position all use z = -1, so the distance test measures
		// only x and y.
		Vector3 from = new Vector3( startPosition.x, startPosition.y, -1.0f );
		Vector3 to = new Vector3( endPosition.x, endPosition.y, -1.0f );
		
		float length = Vector3.Distance(from, to );
		
		Vector3 center = Vector3.Lerp( from, to, 0.5f );
		
		// instead of a prefab, use physLib to find all the pegs in the way, and activate them.
	
		float effectiveLineWidth = sonicScreamWidth / 2.0f;		// half width since its from the center of the peg.
		
		Vector3 position = new Vector3();
		
		PhysWorld physWorld = Managers.physLibManager.GetWorld();
		// The loop walks a copy of the active shapes that is taken before any object is activated.
		List<PhysShape> physShapes = new List<PhysShape>(physWorld.GetActiveShapes());
		int count = physShapes.Count;
		for( int i=0; i < count; ++i) {
			
			PhysShape shape = physShapes[i];
			
			PegglePhysicsComponent physicsComponent = shape.GetUserData() as PegglePhysicsComponent;
			if( physicsComponent != null ) {

				position.Set( physicsComponent.transform.position.x, physicsComponent.transform.position.y, -1.0f );
				float radius = effectiveLineWidth;
				// Non-peg circles widen the hit radius by their own radius minus
				// radiusReductionForAreaEffects. For example, width 1.3 gives 0.65, and a 0.5
				// radius with a 0.1 reduction gives 1.05. Pegs and polygons use only the half
				// width.
				if( shape is PhysShapeCircle && !(physicsComponent is Peg) ) {
					radius += (shape as PhysShapeCircle).GetRadius() - physicsComponent.radiusReductionForAreaEffects;
				}
			
				if( distancePointLine( position, from, to ) <= radius ) {
				
					EggHatcher eggHatcher = physicsComponent as EggHatcher;
					ExplodingBarrel explodingBarrel = physicsComponent as ExplodingBarrel;
					FirePit firePit = physicsComponent as FirePit;
				
					// The special actions run only on an unhatched egg, an unexploded barrel or a
					// fire pit with a kill limit. Anything else, including an already hatched egg,
					// falls through to OnCollision.
					if( eggHatcher != null && !eggHatcher.Hatched ) {
						eggHatcher.Hatch();
					} else if( explodingBarrel != null && !explodingBarrel.Exploded ) {
						explodingBarrel.Explode();
					} else if( firePit != null && firePit.hasKillLimit ) {
						firePit.Extinguish();
					} else {
						physicsComponent.OnCollision(null);
					
						// Together with the call above, a peg receives three collisions.
						if (physicsComponent is Peg) {
							// additional clickang
							physicsComponent.OnCollision(null);
							physicsComponent.OnCollision(null);
						}
					}
					
				}
				
			}
		}
	}
	
	/// <summary>
	/// Returns the distance from the point to the nearest point on the segment, not on the infinite
	/// line.
	/// </summary>
	private float distancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
		return Vector3.Magnitude( projectPointLine(point, lineStart, lineEnd) - point);
	}
	
	private Vector3 projectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
		Vector3 v = point - lineStart;
		Vector3 u = lineEnd - lineStart;
		float uMagnitude = u.magnitude;
		
		Vector3 n = u;
		// For a zero-length segment, n stays zero, so the projection is lineStart and the distance
		// is measured to that point.
		if ( uMagnitude > float.Epsilon ) {
			n /= uMagnitude;
		}
		
		// The clamp keeps the projection on the segment. For a segment from (0,0) to (4,0) and the
		// point (6,1), the dot product is 6, clamped to 4, giving (4,0) and a distance of 1.
		float projectedPointLength = Mathf.Clamp(Vector3.Dot(n,v), 0, uMagnitude);
	
		return lineStart + n * projectedPointLength;
	}
	
	private void DoSlowdownTween( float slowdownFrom, float slowdownTo, float time ) {

		Hashtable arguments = new Hashtable();
		arguments.Add("from", slowdownFrom);
		arguments.Add("to", slowdownTo );
		arguments.Add("time", time );
		arguments.Add("onupdate", "OnScreamSlowdownTweenUpdate");
		// iTween calls OnScreamSlowdownTweenUpdate by name on this GameObject every frame of the
		// tween.
		arguments.Add("onupdatetarget", gameObject );
	
		iTween.ValueTo( gameObject, arguments );
	}
	
	void OnScreamSlowdownTweenUpdate( float newSlowdownFactor ) {
		
		const float lerpMinValue = 0.25f;
		const float lerpMaxValue = 1.0f;
		
		// 1.0 means non-slowdown, and 0 mean maximum slowdown. But in order to avoid the complexity
		// of setting the time step to 0, which would prevent the time step from ever recovering,
		// the minimum is 0.25 instead.
		Time.timeScale = Mathf.Lerp( lerpMinValue, lerpMaxValue, newSlowdownFactor );
	}

	private void DoScreenCrack() {
		
		const string tweenName = "screenCrackFade";
		// Stopping the named tween first lets a new crack restart the fade instead of running two
		// fades at once.
		iTween.StopByName( tweenName );
		
		// The crack sprite is created once, parented under the level objects and reused on later
		// screams.
		if( _screenCrackSprite == null ) { 
			GameObject instance = (GameObject)(GameObject.Instantiate(screenCrackPrefab));
			Transform parentTransform = Managers.objectRegistry.levelObjectsTransform;
			Transform instanceTransform = instance.transform;
			instanceTransform.parent = parentTransform;
			instanceTransform.localPosition = screenCrackPrefab.transform.localPosition;
			_screenCrackSprite = instance.GetComponent<tk2dTiledSprite>();
		}
			
		_screenCrackSprite.gameObject.SetActive(true);
		
		Hashtable args = new Hashtable();
        args.Add( "name", tweenName );
        args.Add("from", 1.0f);
        args.Add("to", 0.0f );
        args.Add("time", screenCrackDuration );
        args.Add("onupdate", "OnScreenCrackFadeUpdate");
        args.Add("onupdatetarget", gameObject );
		args.Add("oncomplete", "OnScreenCrackFadeComplete");
		args.Add("oncompletetarget", gameObject );
		
		// The fade drives alpha from 1 to 0 over screenCrackDuration, then
		// OnScreenCrackFadeComplete runs.
		iTween.ValueTo( gameObject, args );
		
		
	}
		
	void OnScreenCrackFadeUpdate( float alpha ) {
		
		Color color = _screenCrackSprite.color;
		color.a = alpha;
		_screenCrackSprite.color = color;
	}
	
	void OnScreenCrackFadeComplete( ) {
		// Hiding the crack here is undone by SetActive(true) on the next DoScreenCrack.
		_screenCrackSprite.gameObject.SetActive(false);
		
	}
	
}
