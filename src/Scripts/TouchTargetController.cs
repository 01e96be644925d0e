/*
 * Turns touch gestures into aiming and shooting for the active shooter. A press records the start
 * point, each pan step rotates the shooter by the angle the finger swept around it scaled by a
 * motion multiplier, and a tap fires. Pan distance is accumulated between frames and added once
 * per Update to a moving average. That average slows aiming when the finger moves slowly, and the
 * length of the simulated path reduces it further. IsTouched reports whether a touch is in
 * progress.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Events;

public class TouchTargetController : MonoBehaviour
{
	public int movingAveragePeriod = 10;
	public float deceleratedMultiplier = 0.1f;
	public float nonDeceleratedMultiplier = 3f;
	public float oneOverDecelerationThreshold = 10;
	
	public float superLongPathMultiplier = 0.1f;
	public float shortPathLength = 20.0f;
	public float superLongPathLength = 80.0f;

	private List<Gesture> _gestures = new List<Gesture>();
	private Vector2 lastTarget;
	private Vector2 currentTarget;
	private Vector2 lastPanPoint;
	private MovingAverage movingAverage;
	//accumulates pan motion since the last frame
	private float accumulatedMotion;
	private bool _isTouched;

	public bool IsTouched()
	{
		return _isTouched;
	}

	void Update()
	{
		// Created lazily because either Update or GetMotionLevel may run first.
		if (movingAverage == null)
		{
			movingAverage = new MovingAverage(movingAveragePeriod);
		}
		
		movingAverage.AddSample (accumulatedMotion);
		accumulatedMotion = 0.0f;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		//For whatever reason, when we pause the game we miss touch up events.. probably has to do with
		//the fact that the stage manager is paused.
		if ( pauseStatus )
		{
			_isTouched = false;
		}
		// Gestures are disabled while paused and re-enabled on resume.
		bool value = !pauseStatus;
		for (int g = 0, gcount = _gestures.Count; g < gcount; g++)
		{
			_gestures[g].enabled = value;
		}
	}

	public float GetMotionLevel()
	{
		if (movingAverage == null)
		{
			movingAverage = new MovingAverage(movingAveragePeriod);
		}
		return movingAverage.GetAverage();
	}

	float GetMotionMultiplier()
	{
		float multiplier = 1.0f;
		
		// With the defaults 0.1, 3 and 10, an average of 0 gives 3 × lerp(0.033, 1, 0) = 0.1, an
		// average of 0.05 gives 3 × 0.517 ≈ 1.55, and an average of 0.1 or more gives 3, because
		// Lerp clamps its t.
		if (Preferences.Should("Decelerate on slow pan"))
		{
			//--the value should start at its minimum if our average is zero, and then take more and more of the each input
			//--the one over the nonDecleration threshold dictates how many samples it takes to get to where

			//--added the "nondec/dec" to make it actually the inverse
			multiplier = nonDeceleratedMultiplier * Mathf.Lerp (deceleratedMultiplier / nonDeceleratedMultiplier, 1.0f, oneOverDecelerationThreshold * movingAverage.GetAverage());
			
			List<SexyVector2> simPath = Managers.objectRegistry.activeShooter.GetSimulationPath();
			
			if (simPath != null)
			{
				int lineLength = simPath.Count;
				// A slow pan gives a multiplier below 0.5, which clamps t to 0 and yields
				// superLongPathMultiplier. A multiplier of 1.5 or more yields 1, which means no
				// reduction.
				float superLongPathValue = Mathf.Lerp(superLongPathMultiplier, 1.0f, multiplier - 0.5f);
				// Paths of shortPathLength or fewer points leave the multiplier unchanged. For
				// example, with multiplier 0.1 and 50 points, t is 0.5 and lerp(1, 0.1, 0.5) =
				// 0.55, so the result is 0.055.
				float superLongMultiplier = Mathf.Lerp(1, superLongPathValue, (lineLength - shortPathLength)/(superLongPathLength-shortPathLength));

				multiplier *= superLongMultiplier;
			}
		}
		
		return multiplier;
	}
	
	// Use this for initialization
	void Start ()
	{
		PressGesture pressGesture = GetComponent<PressGesture>();
		pressGesture.StateChanged += PressStateChanged;

		PanGesture panGesture = GetComponent<PanGesture>();
		panGesture.StateChanged += PanStateChanged;

		TapGesture tapGesture = GetComponent<TapGesture>();
		tapGesture.StateChanged += OnTapGesture;

		ReleaseGesture releaseGesture = GetComponent<ReleaseGesture>();
		releaseGesture.StateChanged += ReleaseStateChanged;

		_gestures.Add(pressGesture);
		_gestures.Add(panGesture);
		_gestures.Add(tapGesture);
		_gestures.Add(releaseGesture);
	
		currentTarget = Camera.main.WorldToScreenPoint(Vector2.zero);
	}

	private void OnTapGesture(object sender, GestureStateChangeEventArgs args)
	{
		if (args.State == Gesture.GestureState.Recognized)
		{
			Managers.objectRegistry.activeShooter.Shoot();
			// A tap fires and ends the touch.
			_isTouched = false;
		}
	} 

	private void PressStateChanged(object sender, GestureStateChangeEventArgs args)
	{
		if (args.State == Gesture.GestureState.Recognized)
		{
			PressGesture gesture = (PressGesture) sender;

			// Stores the world point of the first touch so the first pan step measures its angle
			// from there.
			lastPanPoint = Camera.main.ScreenToWorldPoint(gesture.ActiveTouches[0].Position);
			_isTouched = true;
		}
	}

	private void PanStateChanged(object sender, GestureStateChangeEventArgs args)
	{
		// Panning is ignored while fever mode is active.
		if (args.State == Gesture.GestureState.Changed && !Managers.feverManager.IsFeverModeActive())
		{
			PanGesture gesture = (PanGesture) sender;
			Vector2 screenTarget = gesture.ActiveTouches[0].Position;
			Vector2 newPanPos = Camera.main.ScreenToWorldPoint(screenTarget);
			Shooter s = Managers.objectRegistry.activeShooter;
		    Vector2 shooterPos = new Vector2(s.transform.position.x, s.transform.position.y);
			// The angle is scaled by the multiplier, while the raw world distance feeds the motion
			// average, so slowing the aim does not slow the average.
			float angle = GetMotionMultiplier() * VectorUtils.GetAngleChangeDegrees(lastPanPoint, newPanPos, shooterPos);
			accumulatedMotion += (newPanPos - lastPanPoint).magnitude;
			lastPanPoint = newPanPos;
			
			s.Rotate(angle, true);
			_isTouched = true;
		}
	}

	private void ReleaseStateChanged(object sender, GestureStateChangeEventArgs args)
	{
		if (args.State == Gesture.GestureState.Recognized)
		{
			_isTouched = false;
		}
	}
}
