/*
 * Drives the fever progress meter and its row of multiplier badges from peg touches and
 * score-manager events. When a red peg is touched, a particle wipe can travel from the peg to the
 * meter bar. The bar then moves, and the filled sprite is clipped to the new fraction of the
 * highest multiplier threshold index. Multiplier changes and snapshot restores rebuild which badge
 * is shown. While a wipe plays, _transitionInProgress is set, and both bar updates and badge
 * changes wait until it clears so the visuals change in order.
 */
using UnityEngine;
using System.Collections.Generic;

public class FeverMeter : MonoBehaviour
{
	public GameObject filledMeter;
	/// <summary>
	/// World-space width of the filled mesh. Start measures it after a short delay, so it is zero
	/// until then.
	/// </summary>
	private float _filledMeterWidth;
	public GameObject[] multipliersFull;
	public GameObject meterBar;
	public GameObject fillStartPlaceholder;
	public GameObject fillEndPlaceholder;

	/// <summary>
	/// Index into multipliersFull of the badge on show. 0 means no badge is shown.
	/// </summary>
	private int _currentMultiplierIndex;
	private int _nextMultiplierIndex = 1;
	public GameObject orangePegEffectPrefab;
	public GameObject multiplierEffectPrefab;
	/// <summary>
	/// Set from the start of a particle wipe until its duration has passed. While it is set,
	/// UpdateProgressBar and SetupMultiplier defer themselves.
	/// </summary>
	private bool _transitionInProgress;
	public bool shootParticles = true;
	/// <summary>
	/// Index, not value, of the last nonzero multiplier threshold. It is the denominator that turns
	/// an orange count into a meter fraction.
	/// </summary>
	private int _maxThreshold;
	/// <summary>
	/// Highest orange count already drawn. The bar only ever moves forward.
	/// </summary>
	private int _lastOrangeCount;
	/// <summary>
	/// Starts at -1 so the first SetupMultiplier call normally passes its no-change check.
	/// </summary>
	private int _lastMultiplier = -1;

	private tk2dClippedSprite _filledMeterSprite;
	/// <summary>
	/// Stops more than one deferred UpdateProgressBar from being queued while a wipe runs.
	/// </summary>
	private bool _waitingToUpdate = false;

	public float transitionTime = 1.0f;

	void Start()
	{
		// Deactivate all the multipliers to begin.
		int multiplierCount = multipliersFull.Length;
		for (int i = 0; i < multiplierCount; i++)
		{
			multipliersFull[i].SetActive(false);
		}

		// Red peg touches move the bar; multiplier changes and snapshot restores refresh the
		// badges.
		Managers.pegManager.OnPegTouched += OnPegTouched;
		Managers.scoreManager.OnMultiplierChanged += OnMultiplierChanged;
		Managers.serializationManager.OnStateSnapshotRestored += OnStateSnapshotRestored;
        
		if (filledMeter != null)
		{
            // After 0.03 seconds the full sprite is revealed so its mesh bounds can be measured.
            // The width is scaled by boardScale and the fill is clipped back to the start
            // placeholder. The callback uses _filledMeterSprite, which is assigned below before
            // the delay ends.
            this.InvokeAsync(0.03f, () =>
            {
                SetClippedFillFraction(1f);

                _filledMeterWidth = 2f * filledMeter.GetComponent<MeshFilter>().mesh.bounds.extents.x * Managers.boardManager.boardScale;

                SetClippedFillToMatch(fillStartPlaceholder.transform.position);
            });
		}

		SetupMultiplier();

		_maxThreshold = GetMaxThreshold();

		_filledMeterSprite = filledMeter.GetComponent<tk2dClippedSprite>();
	}

	/// <summary>
	/// Returns the index of the last nonzero threshold. Example: {0,5,10,0} gives 2, and an empty
	/// array gives 0.
	/// </summary>
	private int GetMaxThreshold()
	{
		int[] thresholds = Managers.scoreManager.GetMultiplierThresholds();
		int thresholdsLength = thresholds.Length;
		int maxThreshold = 0;
		for (int i = 0; i < thresholdsLength; i++)
		{
			if (thresholds[i] != 0)
			{
				maxThreshold = i;
			}
		}

		return maxThreshold;
	}

	/// <summary>
	/// Turns a world x into a fill fraction: distance from the meter's left edge divided by its
	/// width, clamped to 0..1. Example: a meter centred at x=10 with width 4 starts at 8, so x=9
	/// gives 0.25.
	/// </summary>
	private void SetClippedFillToMatch(Vector3 globalPosition)
	{
		float filledMeterStart = filledMeter.transform.position.x - _filledMeterWidth * 0.5f;
		float progress = globalPosition.x - filledMeterStart;
		float fill = progress / _filledMeterWidth;
		fill = Mathf.Clamp(fill, 0f, 1f);
		SetClippedFillFraction(fill);
	}

	private void SetClippedFillFraction(float fraction)
	{
		// Clips only horizontally; the height stays full.
		_filledMeterSprite.clipTopRight = new Vector2(fraction, 1f);
	}

	private void OnStateSnapshotRestored()
	{
		SetupMultiplier();
	}

	private void OnMultiplierChanged()
	{
		// Rebuilds the badges 0.1 seconds after the change.
		this.InvokeAsync(0.1f, SetupMultiplier);
	}

	/// <summary>
	/// Only red pegs count. The orange count is read from the score manager's multiplier index when
	/// the touch happens. It is captured there, so a delayed update still draws the value from the
	/// moment of the hit.
	/// </summary>
	private void OnPegTouched(Peg peg, PhysShape toucher)
	{
		if (peg.type == Peg.Type.Red)
		{
			GameObject meterBar = Managers.objectRegistry.feverMeter.meterBar;

			// Get the list of positions for the particle wipe to trace.
			List<Vector3> edges = new List<Vector3>();
			edges.Add(peg.transform.position);
			edges.Add(meterBar.transform.position);

			int currentOrangeCount = Managers.scoreManager.GetMultiplierIndex();

			if (shootParticles)
			{
				// The wipe plays over 95% of the prefab's particle duration, and the bar update
				// fires at the full duration.
				GameObject particleObj = Managers.effectManager.DoParticleWipe(orangePegEffectPrefab, edges, orangePegEffectPrefab.particleSystem.duration * 0.95f);
				_transitionInProgress = true;
				this.InvokeAsync(orangePegEffectPrefab.particleSystem.duration, () =>
				                 {
					UpdateProgressBar(currentOrangeCount);
					_transitionInProgress = false;
				});
			}
			else
			{
				UpdateProgressBar(currentOrangeCount);
			}

		}
	}

	private void UpdateProgressBar(int currentOrangeCount)
	{
		// While a wipe runs, the first call queues a retry for when the flag clears, then returns.
		// Calls made while a retry is already queued fall through and update at once. A call from
		// the wipe's completion callback still sees the flag set, so it takes the deferred path.
		if (_transitionInProgress && !_waitingToUpdate)
		{
			_waitingToUpdate = true;

			this.InvokeWhenConditionIsTrue(() =>
			                               {
				UpdateProgressBar(currentOrangeCount);
			}, () =>
			{
				return !_transitionInProgress;
			});

			return;
		}

		// Moves the bar to currentOrangeCount/_maxThreshold of the way between the start and end
		// placeholders, keeping its y and z, then clips the fill to the bar. Example: 3 of 4 puts
		// the bar 75% along. Mathf.Lerp clamps, so counts above the maximum stay at the end.
		if (_lastOrangeCount < currentOrangeCount)
		{
			float orangeTotalFraction = (float)currentOrangeCount / (float)_maxThreshold;

			Vector3 heightVector = meterBar.transform.position;
			meterBar.transform.position = new Vector3(Mathf.Lerp(fillStartPlaceholder.transform.position.x, fillEndPlaceholder.transform.position.x, orangeTotalFraction), heightVector.y, heightVector.z);
			SetClippedFillToMatch(meterBar.transform.position);

			_lastOrangeCount = currentOrangeCount;
		}

		// Cleared on both the direct path and the retry, so a later wipe can queue again.
		_waitingToUpdate = false;
	}

	/// <summary>
	/// Maps multiplier 2, 3, 5 or 10 to badge index 1 to 4. Any other value hides every badge.
	/// </summary>
	private void SetupMultiplier()
	{
		int currentMultiplier = Managers.scoreManager.GetMultiplier();

		// Don't update if we aren't changing multipliers
		if (_lastMultiplier == currentMultiplier)
		{
			return;
		}

		if (_transitionInProgress)
		{
			// When the retry runs, the multiplier may have changed again, and the no-change check
			// above runs once more.
			this.InvokeWhenConditionIsTrue(SetupMultiplier, () =>
			                               {
				return !_transitionInProgress;
			});
			return;
		}

		// Deactivate all the multipliers to begin.
		int multiplierCount = multipliersFull.Length;
		for (int i = 0; i < multiplierCount; i++)
		{
			multipliersFull[i].SetActive(false);
		}

		int prevMultipierIndex = _currentMultiplierIndex;

		// Set the indexes to the correct values based on the multiplier
		switch (currentMultiplier)
		{
		case 2:
			_currentMultiplierIndex = 1;
			_nextMultiplierIndex = 2;
			break;
		case 3:
			_currentMultiplierIndex = 2;
			_nextMultiplierIndex = 3;
			break;
		case 5:
			_currentMultiplierIndex = 3;
			_nextMultiplierIndex = 4;
			break;
		case 10:
			_currentMultiplierIndex = 4;
			_nextMultiplierIndex = -1;
			break;
		default:
			_currentMultiplierIndex = 0;
			break;
		}

		// Index 0 means no multiplier, so multipliersFull[0] is never shown. The effect plays only
		// when the badge index actually changes.
		if (_currentMultiplierIndex > 0)
		{
			GameObject multiplierObject = multipliersFull[_currentMultiplierIndex];
			multiplierObject.SetActive(true);

			if (_currentMultiplierIndex != prevMultipierIndex)
			{
				Transform trans = multiplierObject.transform;
				Managers.effectManager.PlayParticleEffect(multiplierEffectPrefab, trans.position, null, trans);
			}
		}

		// Recorded only after a full rebuild, so deferred calls still see a change.
		_lastMultiplier = currentMultiplier;
	}
}
