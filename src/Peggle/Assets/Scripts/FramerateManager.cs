using System;
using UnityEngine;

/// <summary>
/// Averages per-frame rates over windows of windowLength seconds, only while "Show framerate" is
/// on.
/// </summary>
public class FramerateManager : MonoBehaviour
{
	#region Events

	// Updated periodically with new averaged framerates during runtime.
	// Event happens once every windowLength seconds.
	public event Action OnAverageFramerateUpdated;

	#endregion // Events

	#region Public Inspector Properties

	public float windowLength;

	#endregion // Public Inspector Properties

	#region Private Member Data

	private float _averageFramerate;
	private int _accumulatedFrames;
	private float _accumulatedTime;
	private float _accumulatedFramerate;
	private bool _enabled;

	#endregion // Private Member Data

	#region Public Properties

	public float averageFramerate
	{
		get { return _averageFramerate; }
	}

	#endregion // Public Properties

	#region Methods

	private void Start()
	{
		Preferences.OnPreferenceSet += OnPreferenceSet;
		_enabled = Preferences.GetPreference("Show framerate");
		if (_enabled)
		{
			Reset();
		}
	}

	private void OnPreferenceSet(string key, bool value)
	{
		if (key == "Show framerate")
		{
			bool previousValue = _enabled;
			_enabled = value;
			if (_enabled != previousValue)
			{
				// Resets on either toggle direction, so each enabled period starts a fresh window.
				Reset();
			}
		}
	}

	private void Reset()
	{
		_accumulatedFrames = 0;
		_accumulatedTime = 0;
		_accumulatedFramerate = 0f;
	}

	// Update is called once per frame
	private void Update()
	{
		if (_enabled)
		{
			// Update framerate accumulation
			_accumulatedFrames += 1;
			float deltaTime = Time.deltaTime;
			_accumulatedTime += deltaTime;
			// deltaTime is scaled, so timeScale / deltaTime gives real frames per second. Example:
			// timeScale 0.5 and deltaTime 1/120 give 60.
			_accumulatedFramerate += Time.timeScale / deltaTime;

			// If time period has elapsed then update time accumulated framerate and fire event
			if (_accumulatedTime >= windowLength) {
				// This is the mean of per-frame rates, not frame count divided by elapsed time.
				_averageFramerate = _accumulatedFramerate / _accumulatedFrames;
				Reset();

				// Notify framerate window has elapsed
				if (OnAverageFramerateUpdated != null) {
					OnAverageFramerateUpdated();
				}
			}
		}
	}

	#endregion // Methods
}
