/*
 * Detects special feats during play, such as long distances between peg hits, long slides,
 * clearing pegs, bucket catches and wall bounces, then awards points and plays effects for each
 * one. Peg touches pass through OnPegTouched and bucket free balls through OnBucketFreeBall into
 * Check methods. Each check calls AddStyleShot for score, floating text, sound and the OnStyleShot
 * event, then runs a choreography or DisplayStyleShotImage for visuals. Per-shot flags reset in
 * the OnShotSetup handler, and counters reset in OnStateChanged; the flags keep slow motion from
 * repeating within one shot. DisplayStyleShotImage keeps the timing of the last splash so that
 * overlapping splashes are queued one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StyleShotsManager : MonoBehaviour
{
	/// <summary>
	/// Base time a splash is shown when it must make way for a queued one; also the window that
	/// DisplayStyleShotImage uses to place the next splash.
	/// </summary>
	public float minDisplayStyleShotTime = 1.0f;
	/// <summary>
	/// Fraction of a splash's time spent fading out; with 1.5 s and 0.5 the fade starts at 0.75 s
	/// and lasts 0.75 s.
	/// </summary>
	public float fadeTimePercentage = 0.5f;
	/// <summary>
	/// A queued splash starts this many seconds before the previous splash's minimum display time
	/// ends.
	/// </summary>
	public float overlapStyleShotTime = 0.2f;
	public float downTweenDistance = 4.0f;
	public Color dramaticOverlayColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
	public float dramaticSaturationLevel = 1.5f;
	public float flashDuration = 0.15f;
	public Color flashColor = new Color(1.0f, 1.0f, 1.0f, 0.7f);
	/// <summary>
	/// CheckLuckyBounce awards only when a ball's time since its last bucket collision is at least
	/// this value.
	/// </summary>
	public float luckyBounceMinTime;

	/// <summary>
	/// Indexed by the number of red pegs left, clamped to the last index, so it needs at least one
	/// entry; a zero entry turns Orange Attack off.
	/// </summary>
	public int[] orangeAttackThresholds;
	/// <summary>
	/// Compared by exact equality against the ball's slide counter, so each count triggers only
	/// once as the counter passes it.
	/// </summary>
	public int extremeSlidePegCount = 12;
	public int megaExtremeSlidePegCount = 24;
	public float extremeSlideFireDuration = 1.0f;
	public float speedUpTweenDuration = 1.0f;
	/// <summary>
	/// Time scale at full slowdown: tween value 0 maps to this factor and tween value 1 maps to
	/// normal speed.
	/// </summary>
	public float slowdownFactor = 0.25f;
	public float extremeSlideTextTweenDuration = 1.25f;
	public float cameraZoomInDuration = 1.3f;
	public float cameraZoomOutDuration = 0.5f;
	public float wallSkillzDuration = 0.5f;

	public GameObject extremeSlidePrefab;
	public GameObject coolClearPrefab;
	public GameObject kickTheBucketPrefab;
	public GameObject longShotPrefab;
	public GameObject luckyBouncePrefab;
	public GameObject orangeAttackPrefab;
	public GameObject superLongShotPrefab;
	public GameObject freeBallPrefab;
	public GameObject blazeOfGloryPrefab;
	public GameObject bonusPegPrefab;
	public GameObject megaExtremeSlidePrefab;
	public GameObject doubleGuidePrefab;
	public GameObject multiballMadnessPrefab;
	public GameObject triplePlayPrefab;
	public GameObject wallSkillzPrefab;
	public GameObject freeBallFrenzyPrefab;
	public GameObject offTheWallPrefab;
	public GameObject eggBasketPrefab;
	public GameObject bejeweledPrefab;

	public GameObject slideFireEffectPrefab;
	public GameObject rainbowWipePrefab;
	public GameObject superRainbowWipePrefab;
	public GameObject shamrockSpewPrefab;
	public GameObject extremeSlideTrailEffectPrefab;
	public GameObject megaExtremeSlideTrailEffectPrefab;
	public GameObject wallSkillzTrailEffectPrefab;

	public GameObject peggleBlastPrefab;
	public GameObject peggleBlastFireworksPrefab;

	/// <summary>
	/// Raised at the end of AddStyleShot for every award, after scoring and text.
	/// </summary>
	public event System.Action<StyleShot> OnStyleShot;

	private delegate void PegListEvent(List<Peg> pegs);

	/// <summary>
	/// Minimum spacing in seconds between floating texts; closer awards are queued at multiples of
	/// this.
	/// </summary>
	private const float GameTextDelay = 1.0f / 3.0f;
	/// <summary>
	/// Number of bonus bucket blast hits that gives Peggle Blast; CheckMadSkillz also returns early
	/// at this free-ball streak.
	/// </summary>
	private const int BucketBlastThreshold = 5;

	public bool suppressOrangeAttack;
	public bool suppressCoolClear;

	public enum StyleShot
	{
		LongShot,
		DoubleLongShot,
		TripleLongShot,
		SuperLongShot,
		KickTheBucket,
		ExtremeSlide,
		OrangeAttack,
		CoolClear,
		FreeBallSkills,
		LuckyBounce,
		BossBattleBucketBonus,
		BossBattleCompleteMiss,
		BossBattleNoOrangePegs,
		PhoenixHatch,
		DropTheThing,
		DropIntoBucket,
		BlazeOfGlory,
		BonusPeg,
		MegaExtremeSlide,
		DoubleGuide,
		MultiballMadness,
		TriplePlay,
		WallSkillz,
		FreeBallFrenzy,
		OffTheWall,
		EggBasket,
		PeggleBlast
	}

	/// <summary>
	/// Red pegs hit since shot setup or since the last Orange Attack; DoOrangeAttackChoreography
	/// lights them in order.
	/// </summary>
	private List<Peg> _orangePegsHitThisBall = new List<Peg>();
	/// <summary>
	/// A negative value means no floating text has been shown yet, so the next one appears at once.
	/// </summary>
	private float _lastGameTextTime = -1.0f;

	/// <summary>
	/// Derived in Start from the wall positions; the squared values are compared to squared
	/// distances so no square root is needed.
	/// </summary>
	private float _screenWidth;
	private float _halfScreenWidth;
	private float _oneThirdScreenWidth;
	private float _oneThirdScreenWidthSquared;
	private float _twoThirdsScreenWidthSquared;

	private int _longShotCounter;
	/// <summary>
	/// Streak of consecutive shots that caught a bucket free ball; it is kept across shots only
	/// while each shot earns one.
	/// </summary>
	private int _bucketFreeBallCounter;
	private int _bucketFreeBallCounterThisShot;
	private bool _bucketFreeBallThisShot;
	/// <summary>
	/// Positive means red hits still needed, -1 means Orange Attack already fired (later red hits
	/// only play a spark), and 0 disables it.
	/// </summary>
	private int _orangeAttackThreshold;
	private int _orangePegCounter;
	private int _greenPegCounterThisShot;
	/// <summary>
	/// How many texts are currently chained behind one another; it sets the delay of the next
	/// queued text.
	/// </summary>
	private int _gameTextDelayCount;
	private bool _didOrangeAttackThisShot;
	private bool _didExtremeSlideThisShot;
	private bool _didMegaExtremeSlideThisShot;
	private bool _didSuperLongShotThisShot;
	private bool _didSlowdownThisShot;
	/// <summary>
	/// Start time and duration of the newest splash; the time can lie in the future when that
	/// splash is queued.
	/// </summary>
	private float _lastDisplayStyleShotTime;
	private float _lastDisplayStyleShotDuration;
	/// <summary>
	/// Counts bonus bucket blast hits; the award fires only on the hit that reaches the threshold
	/// exactly.
	/// </summary>
	private int _bucketBlastCount;

	// Use this for initialization
	void Start ()
	{
		BoardManager boardManager = Managers.boardManager;

		// Every detection entry point is wired here, so none of the checks run until Start has
		// run.
		Managers.pegManager.OnPegTouched += OnPegTouched;
		boardManager.OnStateChanged += OnStateChanged;
		boardManager.OnBallSlideCounterChanged += CheckExtremeSlide;
		boardManager.OnBucketFreeBall += OnBucketFreeBall;
		// Per-shot flags cleared before each shot so slowdown, darkening and zoom may happen again
		// once in the new shot.
		boardManager.OnShotSetup += delegate()
		{
			_orangePegsHitThisBall.Clear();
			_didExtremeSlideThisShot = false;
			_didMegaExtremeSlideThisShot = false;
			_didSlowdownThisShot = false;
			_didSuperLongShotThisShot = false;
			_didOrangeAttackThisShot = false;
		};
		boardManager.OnBallBurned += CheckBlazeOfGlory;


		// Both walls must exist at these scene paths; the distance between them sets every
		// distance threshold used below.
		var leftWall = GameObject.Find("/Scene Root/Level Prefabs/Wall_L");
		var rightWall = GameObject.Find("/Scene Root/Level Prefabs/Wall_R");

		// Example: walls at x = -10 and 10 give width 20, one third 6.67 (squared 44.4) and two
		// thirds 13.33 (squared 177.8).
		_screenWidth = Math.Abs(rightWall.transform.position.x - leftWall.transform.position.x);
		_halfScreenWidth = 0.5f * _screenWidth;
		_oneThirdScreenWidth = _screenWidth / 3;
		_oneThirdScreenWidthSquared = _oneThirdScreenWidth * _oneThirdScreenWidth;
		_twoThirdsScreenWidthSquared = (_screenWidth * 2 / 3) * (_screenWidth * 2 / 3);
	}

	/// <summary>
	/// Runs on every board state change, resetting the orange count and choosing the threshold from
	/// the remaining reds.
	/// </summary>
	void OnStateChanged(BoardManager.State currentState)
	{
		_longShotCounter = 0;
		_orangePegCounter = 0;

		// Example: thresholds [0, 3, 5] with 7 reds left give index min(2, 7) = 2 and threshold 5;
		// with 1 red left the threshold is 3.
		int thresholdIndex = Math.Min(orangeAttackThresholds.Length - 1, Managers.pegManager.GetNumberOfRedPegsLeft());
		_orangeAttackThreshold = orangeAttackThresholds[thresholdIndex];

		if (currentState == BoardManager.State.ShotComplete)
		{
			// A shot that ended without a bucket free ball breaks the streak; the per-shot counts
			// always restart.
			if (!_bucketFreeBallThisShot)
			{
				_bucketFreeBallCounter = 0;
			}
			_bucketFreeBallThisShot = false;
			_greenPegCounterThisShot = 0;
			_bucketFreeBallCounterThisShot = 0;
		}
	}

	void OnPegTouched(Peg peg, PhysShape toucher)
	{
		// During fever only Multiball Madness is checked; every other peg-based feat is skipped.
		if (!Managers.feverManager.IsFeverModeActive())
		{
			CheckLongShot(peg, toucher);
			CheckKickTheBucket(peg);
			CheckOrangeAttack(peg);
			CheckCoolClear(peg);
			CheckGreenCount(peg);
			CheckWallSkillz(peg, toucher);
		}

		CheckMultiballMadness(peg);
	}

	/// <summary>
	/// Measures the gap between this peg and the one this ball touched before, ignoring bucket
	/// touches; a null or non-ball toucher changes nothing.
	/// </summary>
	void CheckLongShot(Peg peg, PhysShape toucher)
	{
		if (toucher == null)
		{
			return;
		}

		var ballPhysics = toucher.GetUserData() as PegglePhysicsComponent;
		if (!(ballPhysics is Ball))
		{
			return;
		}

		var ball = (Ball)ballPhysics;
		if (ball.lastPegTouched != null && ball.lastPegTouched.type != Peg.Type.Bucket && peg.type != Peg.Type.Bucket)
		{
			var distSquared = VectorUtils.Get2DDistanceSquared(peg.transform.position, ball.lastPegTouched.transform.position);
			// Example with width 20: a gap of 8 gives 64 ≥ 44.4, a long shot; a gap of 14 gives
			// 196 ≥ 177.8, a super long shot.
			if (distSquared >= _oneThirdScreenWidthSquared)
			{
				ball.longShotCounter++;
				StyleShot longShotType = StyleShot.LongShot;
				int score = 0;
				if (distSquared >= _twoThirdsScreenWidthSquared)
				{
					longShotType = StyleShot.SuperLongShot;
					score = 50000;
					DoSuperLongShotChoreography(peg, ball);
					// Set only after the choreography call, so the first super long shot of a shot
					// sees false and gets slow motion.
					_didSuperLongShotThisShot = true;
				}
				else
				{
					// The second long shot in a row is Double and the third is Triple; a fourth or
					// later falls back to plain Long Shot.
					switch (ball.longShotCounter)
					{
						case 2:
							longShotType = StyleShot.DoubleLongShot;
							break;
						case 3:
							longShotType = StyleShot.TripleLongShot;
							break;
						default:
							longShotType = StyleShot.LongShot;
							break;
					}
					score = 25000;
					DoLongShotChoreography(peg, longShotType, score, ball);
				}

				AddStyleShot(longShotType, score, peg.transform.position, null, false);
			}
			else
			{
				ball.longShotCounter = 0;
			}
		}
		else
		{
			ball.longShotCounter = 0;
		}

		// Ball position recording starts on a non-bucket peg touch and stops on a bucket touch;
		// the long shot trail reads these recorded positions.
		if (peg.type != Peg.Type.Bucket)
		{
			ball.StartRecordingPositions();
		}
		else
		{
			ball.StopRecordingPositions();
		}
	}

	/// <summary>
	/// Awards when the last red peg is hit while a ball's last collision was the bucket; each such
	/// ball gives a separate award.
	/// </summary>
	void CheckKickTheBucket(Peg peg)
	{
		if (peg.type == Peg.Type.Red && Managers.pegManager.GetNumberOfRedPegsLeft() == 0)
		{
			var bucket = Managers.objectRegistry.bucket.GetPhysShape();
			var balls = Managers.boardManager.GetBallList();
			int count = balls.Count;
			for (int i = 0; i < count; i++)
			{
				var ball = balls[i];
				if (ball.lastCollision == bucket)
				{
					AddStyleShot(StyleShot.KickTheBucket, 25000, peg.transform.position, null, false);

					// Position captured now because the peg may be gone when the splash appears 2
					// s later.
					var position = peg.transform.position;
					this.InvokeAsync(2.0f, delegate()
					{
						DisplayStyleShotImage(kickTheBucketPrefab, StyleShot.KickTheBucket, 25000, position, 5.0f);
					});

					MetricsManager.telemetry_ss++;
				}
			}
		}
	}

	/// <summary>
	/// Awards Off The Wall when the ball's previous collision was a wall line and this peg lies
	/// more than a third of the screen width across from the wall.
	/// </summary>
	void CheckWallSkillz(Peg peg, PhysShape toucher)
	{
		if (toucher != null && peg.type != Peg.Type.Bucket)
		{
			var ballPhysics = toucher.GetUserData() as PegglePhysicsComponent;
			if (ballPhysics is Ball)
			{
				var ball = (Ball)ballPhysics;
				var lastCollision = ball.lastCollision;
				if (lastCollision != null)
				{
					var lastPhysics = lastCollision.GetUserData() as PegglePhysicsComponent;
					if (lastPhysics is LinePhysics)
					{
						var linePhysics = (LinePhysics)lastPhysics;
						if (linePhysics.isWall)
						{
							// Example with width 20: a wall at x = -10 and a peg at x = -2 give 8
							// > 6.67, so it counts.
							var xDiff = Mathf.Abs(linePhysics.transform.position.x - peg.transform.position.x);
							if (xDiff > _oneThirdScreenWidth)
							{
								AddStyleShot(StyleShot.OffTheWall, 5000, peg.transform.position);
								DoOffTheWallChoreography(peg, ball, offTheWallPrefab);
								MetricsManager.telemetry_ss++;
							}
						}
					}
				}
			}
		}
	}

	void DoOffTheWallChoreography(Peg peg, Ball ball, GameObject textPrefab)
	{
		// The recorded wall path is handed to the wipe and the ball gets a fresh list, so the next
		// wall bounce starts an empty path.
		var wallBallPositions = ball.wallBallPositions;
		ball.wallBallPositions = new List<Vector3>();

		Managers.effectManager.DoParticleWipe(wallSkillzTrailEffectPrefab, wallBallPositions, wallSkillzDuration);
		DoDramaticMoment(textPrefab, StyleShot.OffTheWall, 5000, peg.transform.position);
	}

	/// <summary>
	/// Once a mega slide happened this shot, the slide is no longer checked at all.
	/// </summary>
	void CheckExtremeSlide(Ball ball, Peg peg)
	{
		if (_didMegaExtremeSlideThisShot)
		{
			return;
		}

		if (ball.slideCounter == extremeSlidePegCount)
		{
			AddStyleShot(StyleShot.ExtremeSlide, 50000, peg.transform.position, null, false);
			DoExtremeSlideChoreography(peg, ball);
			_didExtremeSlideThisShot = true;
		}
		else if (ball.slideCounter == megaExtremeSlidePegCount)
		{
			AddStyleShot(StyleShot.MegaExtremeSlide, 50000, peg.transform.position, null, false);
			DoExtremeSlideChoreography(peg, ball);
			_didMegaExtremeSlideThisShot = true;
		}
		else if (ball.slideCounter > extremeSlidePegCount)
		{
			Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.ExtremeSlideEffect, peg.transform.position + Vector3.back * 0.2f);
		}
	}

	/// <summary>
	/// Counts green pegs per shot; the second one awards a feat chosen by the active master power,
	/// and other powers award nothing.
	/// </summary>
	void CheckGreenCount(Peg peg)
	{
		if (peg.type == Peg.Type.Green)
		{
			_greenPegCounterThisShot++;

			if (_greenPegCounterThisShot == 2)
			{
				var masterPower = Managers.masterPowersManager.currentMasterPower.masterPowerID;
				GameObject prefabToDisplay = null;
				StyleShot styleShotType = StyleShot.DoubleGuide;
				int score = 5000;
				if (masterPower == MasterPowersManager.MasterPowerID.BJORN)
				{
					prefabToDisplay = doubleGuidePrefab;
					AddStyleShot(StyleShot.DoubleGuide, 5000, peg.transform.position, null, false);
				}
				else if (masterPower == MasterPowersManager.MasterPowerID.JIMMY)
				{
					prefabToDisplay = triplePlayPrefab;
					styleShotType = StyleShot.TriplePlay;
					AddStyleShot(StyleShot.TriplePlay, 5000, peg.transform.position, null, false);
				}

				if (prefabToDisplay != null)
				{
					var position = peg.transform.position;
					MetricsManager.telemetry_ss++;
					DoDramaticMoment(prefabToDisplay, styleShotType, score, position, false, false);
				}
			}
		}
	}

	/// <summary>
	/// Runs even in fever mode; each green peg hit during fever with this master power gives an
	/// award and a splash after 2 s.
	/// </summary>
	void CheckMultiballMadness(Peg peg)
	{
		var masterPower = Managers.masterPowersManager.currentMasterPower.masterPowerID;
		if (peg.type == Peg.Type.Green && Managers.feverManager.IsFeverModeActive() && masterPower == MasterPowersManager.MasterPowerID.JIMMY)
		{
			AddStyleShot(StyleShot.MultiballMadness, 5000, peg.transform.position, null, false);

			var position = peg.transform.position;
			this.InvokeAsync(2.0f, delegate()
			{
				DisplayStyleShotImage(multiballMadnessPrefab, StyleShot.MultiballMadness, 5000, position, 5.0f);
			});
		}
	}

	void DoLongShotChoreography(Peg peg, StyleShot shot, int score, Ball ball)
	{
		// Copied so the ball's recorded list is not changed; the current position is appended so
		// the trail ends at the ball.
		List<Vector3> ballPositions = new List<Vector3>(ball.GetRecordedPositions());
		ballPositions.Add(ball.transform.position);

		if (ballPositions.Count > 0)
		{
			var rainbowWipe = DoRainbowWipe(rainbowWipePrefab, ballPositions);
			// The trail object is destroyed 3 s after its travel time ends.
			this.InvokeAsync(extremeSlideFireDuration + 3.0f, delegate()
			{
				UnityEngine.Object.Destroy(rainbowWipe);
			});
		}

		// Long shots darken the screen but never slow time.
		DoDramaticMoment(longShotPrefab, shot, score, peg.transform.position, false, true);
		MetricsManager.telemetry_ss++;
	}

	void DoSuperLongShotChoreography(Peg peg, Ball ball)
	{
		List<Vector3> ballPositions = new List<Vector3>(ball.GetRecordedPositions());
		ballPositions.Add(ball.transform.position);

		if (ballPositions.Count > 0)
		{
			var rainbowWipe = DoRainbowWipe(superRainbowWipePrefab, ballPositions);
			this.InvokeAsync(extremeSlideFireDuration + 3.0f, delegate()
			{
				UnityEngine.Object.Destroy(rainbowWipe);
			});
		}

		// Slowdown only when no super long shot happened earlier this shot, since the caller sets
		// that flag after this call.
		DoDramaticMoment(superLongShotPrefab, StyleShot.SuperLongShot, 50000, peg.transform.position, !_didSuperLongShotThisShot, true);
		MetricsManager.telemetry_ss++;
	}

	/// <summary>
	/// Creates the trail at the first position, so the list must not be empty, and moves it along
	/// all positions over the trail duration; the caller owns the result and destroys it.
	/// </summary>
	GameObject DoRainbowWipe(GameObject wipePrefab, List<Vector3> ballPositions)
	{
		var rainbowWipe = (GameObject)GameObject.Instantiate(wipePrefab, ballPositions[0], Quaternion.identity);
		rainbowWipe.particleSystem.enableEmission = true;
		rainbowWipe.SetActive(true);

		float perFrameDelta = 1.0f / Application.targetFrameRate;
		float timeSinceStart = 0.0f;

		this.InvokeWhileConditionIsTrue(delegate()
		{
			// Each frame's step is capped at one target frame's time, so a slow frame does not
			// make the trail skip ahead; at target 60 the cap is about 0.0167 s.
			timeSinceStart += Math.Min(perFrameDelta, Time.deltaTime);
			var percent = timeSinceStart / extremeSlideFireDuration;
			var position = VectorUtils.ListLerp(ballPositions, percent);
			rainbowWipe.transform.position = position;
		}, () => timeSinceStart < extremeSlideFireDuration);

		return rainbowWipe;
	}

	/// <summary>
	/// Lights the pegs of the slide one by one with fire, runs a trail along the slide path and
	/// shows the splash.
	/// </summary>
	void DoExtremeSlideChoreography(Peg peg, Ball ball)
	{
		int count = ball.pegsInSlide.Count;
		// Mega is decided by the number of pegs in the slide, not by the caller's slide counter.
		var megaExtremeSlide = count == megaExtremeSlidePegCount;

		int startIndex = 0;
		var ballPositions = ball.slidingBallPositions;
		var rainbowWipe = false;
		// For very long slides whose counter is a multiple of the slide count, only the last
		// slide-count pegs are lit, and the trail is rebuilt from their positions.
		if (count > megaExtremeSlidePegCount && ball.slideCounter % extremeSlidePegCount == 0)
		{
			startIndex = count - extremeSlidePegCount;
			ballPositions = new List<Vector3>(extremeSlidePegCount);
			rainbowWipe = true;
		}

		for (int i = startIndex; i < count; i++)
		{
			if (ball.pegsInSlide[i] == null)
			{
				continue;
			}

			// Fires spread across the trail time by index; with 12 pegs and 1 s, peg 6 fires at
			// 0.5 s.
			float delay = Mathf.Lerp(0.0f, extremeSlideFireDuration, i / (1.0f * count));
			var currentPeg = ball.pegsInSlide[i];
			var firePosition = currentPeg.transform.position;

			this.InvokeAsync(delay, delegate()
			{
				Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.ExtremeSlideEffect, firePosition + Vector3.back * 0.2f);
			});

			if (rainbowWipe)
			{
				ballPositions.Add(ball.slidingBallPositions[i]);
			}
		}

		if (ballPositions.Count > 0)
		{
			var prefab = megaExtremeSlide ? megaExtremeSlideTrailEffectPrefab : extremeSlideTrailEffectPrefab;
			var slideEffect = DoRainbowWipe(prefab, ballPositions);
			this.InvokeAsync(extremeSlideFireDuration + 3.0f, delegate()
			{
				UnityEngine.Object.Destroy(slideEffect);
			});
		}

		var prefabToDisplay = megaExtremeSlide ? megaExtremeSlidePrefab : extremeSlidePrefab;
		// Slowdown, darkening and zoom happen only for the first slide award in a shot; the caller
		// sets the flag after this call.
		DoDramaticMoment(prefabToDisplay, megaExtremeSlide ? StyleShot.MegaExtremeSlide : StyleShot.ExtremeSlide, 50000, peg.transform.position, !_didExtremeSlideThisShot, !_didExtremeSlideThisShot);

		if (!_didExtremeSlideThisShot)
		{
			DoDramaticZoom(peg);
		}

		MetricsManager.telemetry_ss++;
	}

	void DoDramaticZoom(Vector3 target)
	{
		Managers.cameraFXManager.DoCameraZoom(cameraZoomInDuration, (extremeSlideFireDuration * 0.5f), delegate() { return target; });
		this.InvokeAsync(extremeSlideFireDuration, delegate() { Managers.cameraFXManager.DoCameraZoomToDefault(cameraZoomOutDuration); });
	}

	/// <summary>
	/// The zoom target follows the peg while it exists and falls back to the position saved here
	/// once the destroyed peg compares equal to null.
	/// </summary>
	void DoDramaticZoom(Peg peg)
	{
		Vector3 savedPosition = (peg != null) ? peg.transform.position : new Vector3();
		Managers.cameraFXManager.DoCameraZoom(cameraZoomInDuration, (extremeSlideFireDuration * 0.5f), delegate() { return peg != null ? peg.transform.position : savedPosition; });
		// The zoom back to default is started after the trail duration.
		this.InvokeAsync(extremeSlideFireDuration, delegate() { Managers.cameraFXManager.DoCameraZoomToDefault(cameraZoomOutDuration); });
	}

	/// <summary>
	/// Timeline: time slows, saturation rises and the level darkens now; after the trail time the
	/// splash shows, a shake and flash follow 2 % of that time later, and everything eases back.
	/// </summary>
	void DoDramaticMoment(GameObject styleShotPrefab, StyleShot shot, int score, Vector3 styleShotImageLocation, bool doSlowdown = true, bool doDarken = true)
	{
		// Slowdown starts at most once per shot; the tween to 0 reaches full slowdown almost at
		// once, and the physics step modifier of 0 is applied with it.
		if (doSlowdown && !_didSlowdownThisShot)
		{
			_didSlowdownThisShot = true;
			DoSlowdownTween(1.0f, 0.0f, 0.01f);
			Managers.physLibManager.ApplyTimeStepModifier(0.0f);
		}

		Managers.cameraFXManager.EaseSaturation(dramaticSaturationLevel, extremeSlideFireDuration);

		if (doDarken)
		{
			Managers.cameraFXManager.ShadeLevel(extremeSlideFireDuration, dramaticOverlayColor);
		}

		this.InvokeAsync(extremeSlideFireDuration, delegate()
		{
			DisplayStyleShotImage(styleShotPrefab, shot, score, styleShotImageLocation, extremeSlideTextTweenDuration, true);

			this.InvokeAsync(extremeSlideFireDuration * 0.02f, delegate()
			{
				Managers.cameraFXManager.DoCameraShake(0.2f, 0.0f, 0.2f, 0.01f);
				Managers.cameraFXManager.Flash(flashDuration, flashColor);
			});

			if (doSlowdown)
			{
				// Speeds back up from tween value 0.3 over the speed-up duration and restores the
				// default physics step.
				DoSlowdownTween(0.3f, 1.0f, speedUpTweenDuration);
				Managers.physLibManager.UseDefaultTimeStep();
			}
			
			Managers.cameraFXManager.EaseSaturation(1.0f, 0.2f);
			if (doDarken)
			{
				Managers.cameraFXManager.UnshadeLevel(1.5f);
			}
		});
	}

	/// <summary>
	/// The iTween update callback is looked up by name on this object, so the string must match the
	/// method below.
	/// </summary>
	void DoSlowdownTween(float slowdownFrom, float slowdownTo, float time)
	{
		var valueTo = new Hashtable();
		valueTo.Add("from", slowdownFrom);
		valueTo.Add("to", slowdownTo);
		valueTo.Add("time", time);
		valueTo.Add("onupdate", "OnStyleShotSlowdownTweenUpdate");
		valueTo.Add("onupdatetarget", gameObject);

		iTween.ValueTo(gameObject, valueTo);
	}
	void OnStyleShotSlowdownTweenUpdate(float newSlowdownFactor)
	{
		// Example with factor 0.25: tween value 0 gives 0.25, 0.3 gives 0.475 and 1 gives normal
		// speed.
		Time.timeScale = Mathf.Lerp(slowdownFactor, 1.0f, newSlowdownFactor);
	}

	/// <summary>
	/// Shows a splash at once when none is active; otherwise it starts fading the newest visible
	/// splash and queues the new one at the feedback location.
	/// </summary>
	public void DisplayStyleShotImage(GameObject imagePrefab, StyleShot shot, int points, Vector3 position, float duration = 1.5f, bool moveToZero = true, float scaleFactor = 1.0f)
	{
		float currentTime = Time.time;
		// Example: last splash at 10.0 s for 1.5 s, new one at 10.3 s; fade starts at 10.5 s, the
		// new splash is set for 10.8 s, and a third at 10.4 s would queue for 11.6 s.
		float endTime = _lastDisplayStyleShotTime + _lastDisplayStyleShotDuration;

		if (currentTime < endTime)
		{
			// If two style shots happen on top of each other, display the new one
			// in the middle of the screen on top of the old one to avoid overlap
			moveToZero = false;
			position = Managers.effectManager.feedbackImageLocation;

			var activeSplashes = StyleShotSplash.activeSplashes;
			int splashCount = activeSplashes.Count;
			if (splashCount > 0)
			{
				// Start to fade out the last visible style shot
				var fadeTime = minDisplayStyleShotTime * fadeTimePercentage;
				var endGrowDuration = minDisplayStyleShotTime - fadeTime;
				var fadeStartTime = _lastDisplayStyleShotTime + endGrowDuration;
				var lastStyleShot = activeSplashes[splashCount - 1];
				if (currentTime > fadeStartTime)
				{
					lastStyleShot.FadeOut(_lastDisplayStyleShotTime + minDisplayStyleShotTime - currentTime, true, downTweenDistance);
				}
				else
				{
					lastStyleShot.DelayedFadeOut(fadeStartTime - currentTime, fadeTime, true, downTweenDistance);
				}
			}

			// Schedule the new style shot splash to display after the overlap time as delayed above
			var startTime = _lastDisplayStyleShotTime + minDisplayStyleShotTime - overlapStyleShotTime;
			_lastDisplayStyleShotTime = startTime;
			_lastDisplayStyleShotDuration = duration;

			this.InvokeAsync(startTime - currentTime, delegate()
			{
				DisplayStyleShotImageHelper(imagePrefab, shot, points, position, duration, moveToZero, scaleFactor);
			});
		}
		else
		{
			_lastDisplayStyleShotTime = currentTime;
			_lastDisplayStyleShotDuration = duration;
			DisplayStyleShotImageHelper(imagePrefab, shot, points, position, duration, moveToZero, scaleFactor);
		}
	}

	private void DisplayStyleShotImageHelper(GameObject imagePrefab, StyleShot shot, int points, Vector3 position, float duration, bool moveToZero, float scaleFactor)
	{
		// True when a later splash has already been queued past now; this splash then uses the
		// shorter minimum time and the sliding fade.
		bool useTween = Time.time < _lastDisplayStyleShotTime;
		float shotTime = useTween ? minDisplayStyleShotTime : duration;
		var styleShotSplash = Managers.effectManager.DisplayFeedbackImage(imagePrefab, position, shotTime, moveToZero, scaleFactor);
		var splash = styleShotSplash.GetComponent<StyleShotSplash>();
		if (splash != null)
		{
			splash.SetText(GetStyleShotName(shot), points);

			// Example: 1.5 s shown with 0.5 gives a fade from 0.75 s for 0.75 s.
			float fadeDuration = shotTime * fadeTimePercentage;
			float fadeStart = shotTime - fadeDuration;
			this.InvokeAsync(fadeStart, delegate()
			{
				splash.FadeOut(fadeDuration, useTween, downTweenDistance);
			});
		}
	}

	/// <summary>
	/// Counts red hits from the last state change and awards once the threshold is reached; the
	/// suppress flag skips counting as well.
	/// </summary>
	void CheckOrangeAttack(Peg peg)
	{
		if(suppressOrangeAttack)
		{
			return;
		}

		if (_orangeAttackThreshold > 0 && peg.type == Peg.Type.Red)
		{
			_orangePegCounter++;

			_orangePegsHitThisBall.Add(peg);
			if (_orangePegCounter >= _orangeAttackThreshold)
			{
				AddStyleShot(StyleShot.OrangeAttack, 50000, peg.transform.position, null, false);

				DoOrangeAttackChoreography(peg);
				// -1 marks the award as done for now, so further red hits only play the spark
				// below until the next state change resets the threshold.
				_orangeAttackThreshold = -1;
				_orangePegsHitThisBall.Clear();
				_didOrangeAttackThisShot = true;
			}
		}
		else if (_orangeAttackThreshold < 0 && peg.type == Peg.Type.Red)
		{
			var position = peg.transform.position;
			Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.OrangeAttack, position + Vector3.back * 0.2f);
		}
	}

	void DoOrangeAttackChoreography(Peg peg)
	{
		for (int i = 0; i < _orangePegsHitThisBall.Count; i++)
		{
			if (_orangePegsHitThisBall[i] == null)
			{
				continue;
			}

			// Fires start 1 s after the award and spread over the trail time by index, one for
			// each red peg hit on the way.
			float delay = 1f + Mathf.Lerp(0.0f, extremeSlideFireDuration, i / (1.0f * _orangePegsHitThisBall.Count));
			var orangePeg = _orangePegsHitThisBall[i];
			var pos = orangePeg.transform.position;

			this.InvokeAsync(delay, delegate()
			{
				// Reads the peg's current position if it still exists, otherwise the position
				// captured when it was scheduled.
				if (orangePeg != null)
				{
					pos = orangePeg.transform.position;
				}

				var firePosition = pos;
				Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.ExtremeSlideEffect, firePosition + Vector3.back * 0.2f);
			});
		}

		DoDramaticMoment(orangeAttackPrefab, StyleShot.OrangeAttack, 50000, peg.transform.position, !_didOrangeAttackThisShot, true);
		MetricsManager.telemetry_ss++;
	}

	/// <summary>
	/// Needs no reds or pegs left, at least two pegs touched this shot, and not a non-final level
	/// of a series; the splash shows at the origin after 2 s.
	/// </summary>
	void CheckCoolClear(Peg peg)
	{
		if(suppressCoolClear)
		{
			return;
		}

		var pegManager = Managers.pegManager;
		if (pegManager.GetNumberOfRedPegsLeft() == 0 && pegManager.pegsTouchedThisShot >= 2 && pegManager.GetNumberOfPegsLeft() == 0 && !SharedManagers.levelManager.isNonFinalLevelInSeries())
		{
			AddStyleShot(StyleShot.CoolClear, 50000, peg.transform.position, null, false);
			this.InvokeAsync(2f, delegate()
			{
				DisplayStyleShotImage(coolClearPrefab, StyleShot.CoolClear, 50000, Vector3.zero, 3.0f);
			});
			MetricsManager.telemetry_ss++;
		}
	}

	/// <summary>
	/// Egg Basket uses the egg prefab; any other value gets the bejeweled prefab.
	/// </summary>
	public void OnEggOrGemInBucket(StyleShot styleShot, int points)
	{
		var prefabToPlay = styleShot == StyleShot.EggBasket ? eggBasketPrefab : bejeweledPrefab;
		AddStyleShot(styleShot, points, Managers.objectRegistry.bucket.textPlacement.transform.position, null, false);
		DisplayStyleShotImage(prefabToPlay, styleShot, points, Managers.objectRegistry.bucket.textPlacement.transform.position + Vector3.up * 1.5f, 2.0f);
	}

	/// <summary>
	/// Counters are raised before the checks, so the second free ball of a shot reads 2 in
	/// CheckFreeBallFrenzy.
	/// </summary>
	void OnBucketFreeBall()
	{
		_bucketFreeBallThisShot = true;
		_bucketFreeBallCounter++;
		_bucketFreeBallCounterThisShot++;

		if (!Managers.feverManager.IsFeverModeActive())
		{
			CheckFreeBallSkills();
			CheckFreeBallFrenzy();
			CheckLuckyBounce();
		}

		CheckMadSkillz();
	}

	void CheckFreeBallSkills()
	{
		// A free ball after touching exactly one peg this shot; the standard free ball text is
		// suppressed in its place.
		if (Managers.pegManager.pegsTouchedThisShot == 1)
		{
			AddStyleShot(StyleShot.FreeBallSkills, 5000, Managers.objectRegistry.bucket.textPlacement.transform.position, null, false);
			DisplayStyleShotImage(freeBallPrefab, StyleShot.FreeBallSkills, 5000, Managers.objectRegistry.bucket.textPlacement.transform.position + Vector3.up * 1.5f, 2.0f);
			Managers.boardManager.SuppressFreeBallText();
			MetricsManager.telemetry_ss++;
		}
	}

	void CheckFreeBallFrenzy()
	{
		if (_bucketFreeBallCounterThisShot == 2)
		{
			AddStyleShot(StyleShot.FreeBallFrenzy, 5000, Managers.objectRegistry.bucket.textPlacement.transform.position, null, false);
			DisplayStyleShotImage(freeBallFrenzyPrefab, StyleShot.FreeBallFrenzy, 5000, Managers.objectRegistry.bucket.textPlacement.transform.position + Vector3.up * 1.5f, 2.0f);
			Managers.boardManager.SuppressFreeBallText();
			MetricsManager.telemetry_ss++;
		}
	}

	/// <summary>
	/// Each ball past the time limit gives its own award; score feedback is held until the splash
	/// tween time has passed since now.
	/// </summary>
	void CheckLuckyBounce()
	{
		var balls = Managers.boardManager.GetBallList();
		int count = balls.Count;
		for (int i = 0; i < count; i++)
		{
			var ball = balls[i];
			var timeSinceBucketCollision = ball.GetTimeSinceLastBucketCollision();
			if (timeSinceBucketCollision >= luckyBounceMinTime)
			{
				AddStyleShot(StyleShot.LuckyBounce, 25000, Managers.objectRegistry.bucket.textPlacement.transform.position, null, false);

				this.InvokeAsync(extremeSlideFireDuration, delegate()
				{
					Managers.effectManager.PlayParticleEffect(shamrockSpewPrefab, Managers.objectRegistry.bucket.coverSprite.transform.position, null, Managers.objectRegistry.bucket.transform, new Vector3(1.0f, 0.1f, 1.0f));
				});
				DoDramaticMoment(luckyBouncePrefab, StyleShot.LuckyBounce, 25000, Managers.objectRegistry.bucket.textPlacement.transform.position + Vector3.up * 1.5f, false, false);

				var currentTime = Time.time;
				Managers.scoreFeedbackManager.DelayFeedbackUntil(()=> Time.time - currentTime > extremeSlideTextTweenDuration);

				Managers.boardManager.SuppressFreeBallText();
				MetricsManager.telemetry_ss++;
			}
		}
	}

	/// <summary>
	/// Returns early at a streak of 10 and at the blast threshold; otherwise, in a boss battle,
	/// awards a bucket bonus if pegs were touched this shot or a zero-point miss in yellow, keeping
	/// the text's own casing.
	/// </summary>
	void CheckMadSkillz()
	{
		if (_bucketFreeBallCounter == 10)
		{
			return;
		}

		if (_bucketFreeBallCounter == BucketBlastThreshold)
		{
			return;
		}
		
		if (_bucketFreeBallCounter > 0 && Managers.bossBattleManager.isBossBattleActive && Managers.pegManager.pegsTouchedThisShot > 0)
		{
			AddStyleShot(StyleShot.BossBattleBucketBonus, 5000, Managers.objectRegistry.bucket.textPlacement.transform.position, null, true, false);
		}
		else if (_bucketFreeBallCounter > 0 && Managers.bossBattleManager.isBossBattleActive && Managers.pegManager.pegsTouchedThisShot == 0)
		{
			AddStyleShot(StyleShot.BossBattleCompleteMiss, 0, Managers.objectRegistry.bucket.textPlacement.transform.position, Color.yellow, true, false);
		}
	}

	/// <summary>
	/// Only during fever, placed where the burned ball was.
	/// </summary>
	void CheckBlazeOfGlory(Ball ball)
	{
		if (Managers.feverManager.IsFeverModeActive())
		{
			var position = ball.transform.position;
			AddStyleShot(StyleShot.BlazeOfGlory, 10000, position);
			DisplayStyleShotImage(blazeOfGloryPrefab, StyleShot.BlazeOfGlory, 10000, position);
			MetricsManager.telemetry_ss++;
		}
	}

	/// <summary>
	/// Order matters: sound, then points scaled by the boss multiplier and added to the score, then
	/// text, then the event.
	/// </summary>
	public void AddStyleShot(StyleShot styleShot, int points, Vector3 position, Color? col = null, bool displayTextAndPoints = true, bool allCaps = true)
	{
		var styleShotText = GetStyleShotName(styleShot);
		Managers.soundManager.StyleShot(styleShot);

		if (allCaps)
		{
			styleShotText = styleShotText.ToUpper();
		}

		// Truncated to an int; for example 25000 with multiplier 1.5 gives 37500.
		points = (int)(points * Managers.bossBattleManager.GetStyleShotMultiplier());
		Managers.scoreManager.AddStylePoints(points);

		if (displayTextAndPoints)
		{
			var text = styleShotText;
			// A line of points is added only when the scaled points are above zero, so zero-point
			// feats show only their name.
			if (points > 0)
			{
				text += ("\n+" + ScoreUIController.FormatScoreString(points));
			}

			var displaySeconds = Managers.objectRegistry.scoreUI.scoreDisplayTime;
			var gameTextColor = ObjectPoolManager.PoolType.GameText_FreeBall;

			GameTextController gameText = null;

			// Example: awards at 0, 0.1 and 0.2 s; the first shows at once, the second is delayed
			// 1/3 s and the third 2/3 s, since the last time is updated even for queued texts.
			if (_lastGameTextTime < 0f || Time.time - _lastGameTextTime > GameTextDelay)
			{
				gameText = Managers.gameTextManager.ActivateGameText(text, position, displaySeconds, gameTextColor);
				_gameTextDelayCount = 0;
			}
			else
			{
				_gameTextDelayCount++;
				float delay = _gameTextDelayCount * GameTextDelay;

				gameText = Managers.gameTextManager.ActivateGameTextAsync(delay, text, position, displaySeconds, gameTextColor);
			}

			_lastGameTextTime = Time.time;
			
			if(gameText != null)
			{
				// Rises one unit over 1 s while growing from zero scale.
				gameText.SetPositionTween(position, position + Vector3.up, 1.0f);
				gameText.SetScaleTween(0, gameText.initialScale, 10.0f);
			}
		}

		if (OnStyleShot != null)
		{
			OnStyleShot(styleShot);
		}
	}

	/// <summary>
	/// Maps each feat to a localization key; only some have a plural key, and values without a
	/// case, such as BonusPeg, get an unlocalized fallback string.
	/// </summary>
	public string GetStyleShotName(StyleShot shotType, bool plural = false)
	{ 
		string stringKey = null;
		switch(shotType)
		{
			case StyleShot.LongShot:
				stringKey = plural ? "StyleShotLongShotPlural" : "StyleShotLongShot";
				break;
			case StyleShot.DoubleLongShot:
				stringKey = plural ? "StyleShotDoubleLongShotPlural" : "StyleShotDoubleLongShot";
				break;
			case StyleShot.TripleLongShot:
				stringKey = plural ? "StyleShotTripleLongShotPlural" : "StyleShotTripleLongShot";
				break;
			case StyleShot.SuperLongShot:
				stringKey = plural ? "StyleShotSuperLongShotPlural" : "StyleShotSuperLongShot";
				break;
			case StyleShot.KickTheBucket:
				stringKey = plural ? "StyleShotKickTheBucketPlural" : "StyleShotKickTheBucket";
				break;
			case StyleShot.MegaExtremeSlide:
				stringKey = "StyleShotMegaExtremeSlide";
				break;
			case StyleShot.ExtremeSlide:
				stringKey = plural ? "StyleShotExtremeSlidePlural" : "StyleShotExtremeSlide";
				break;
			case StyleShot.OrangeAttack:
				stringKey = plural ? "StyleShotOrangeAttackPlural" : "StyleShotOrangeAttack";
				break;
			case StyleShot.CoolClear:
				stringKey = plural ? "StyleShotCoolClearPlural" : "StyleShotCoolClear";
				break;
			case StyleShot.FreeBallSkills:
				stringKey = "StyleShotFreeBallSkills";
				break;
			case StyleShot.FreeBallFrenzy:
				stringKey = "StyleShotFreeBallFrenzy";
				break;
			case StyleShot.LuckyBounce:
				stringKey = plural ? "StyleShotLuckyBouncePlural" : "StyleShotLuckyBounce";
				break;
			case StyleShot.PhoenixHatch:
				stringKey = plural ? "StyleShotPhoenixHatchPlural" : "StyleShotPhoenixHatch";
				break;
			case StyleShot.DropTheThing:
				stringKey = plural ? "StyleShotDropTheThingPlural" : "StyleShotDropTheThing";
				break;
			case StyleShot.DropIntoBucket:
				stringKey = "StyleShotDropIntoBucket";
				break;
			case StyleShot.BlazeOfGlory:
				stringKey = "StyleShotBlazeOfGlory";
				break;
			case StyleShot.DoubleGuide:
				stringKey = "StyleShotDoubleGuide";
				break;
			case StyleShot.MultiballMadness:
				stringKey = "StyleShotMultiballMadness";
				break;
			case StyleShot.TriplePlay:
				stringKey = "StyleShotTriplePlay";
				break;
			case StyleShot.WallSkillz:
				stringKey = "StyleShotWallSkillz";
				break;
			case StyleShot.OffTheWall:
				stringKey = "StyleShotOffTheWall";
				break;
			case StyleShot.BossBattleBucketBonus:
				stringKey = plural ? "BucketBonusPlural" : "BucketBonus";
				break;
			case StyleShot.BossBattleCompleteMiss:
				stringKey = "CompleteMiss";
				break;
			case StyleShot.BossBattleNoOrangePegs:
				stringKey = "NoOrange";
				break;
			case StyleShot.EggBasket:
				stringKey = "StyleShotEggBasket";
				break;
			case StyleShot.PeggleBlast:
				stringKey = "StyleShotPeggleBlast";
				break;
		}

		if(stringKey == null)
		{
			return "Unknown style shot: " + shotType;
		}

		return SharedManagers.localizationManager.GetLocalizedString(stringKey);
	}

	/// <summary>
	/// Peggle Blast fires on the hit that reaches the threshold, with a splash at two-thirds scale,
	/// a camera shake and fireworks under the level objects at unit scale.
	/// </summary>
	public void NotifyBonusBucketBlastHit()
	{
		_bucketBlastCount++;

		if(_bucketBlastCount == BucketBlastThreshold)
		{
			int score = 100000;
			var position = Vector3.zero;

			AddStyleShot(StyleShot.PeggleBlast, score, position);
			DisplayStyleShotImage(peggleBlastPrefab, StyleShot.PeggleBlast, score, position, 2.0f, true, 0.6666667f);

			Managers.cameraFXManager.DoCameraShake(blastShakeStartAmount, blastShakeEndAmount, blastShakeDuration);

			var fireworks = (GameObject)GameObject.Instantiate(peggleBlastFireworksPrefab);
			fireworks.transform.parent = Managers.objectRegistry.levelObjectsTransform;
			fireworks.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Start amount, end amount and duration for the camera shake on Peggle Blast.
	/// </summary>
	public float blastShakeStartAmount;
	public float blastShakeEndAmount;
	public float blastShakeDuration;
}
