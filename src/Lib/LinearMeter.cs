using UnityEngine;

// This is an abstract base clase for different types of linear meters like the bucket meter, grip meter,
// and score multiplier meter.
public abstract class LinearMeter : MonoBehaviour 
{
	public GameObject[] markers;	// The list of threshold markers (associated with meter thresholds).
	public GameObject clippedFill;	// The object to use for filling the meter (its texture rect gets changed in the 
									// script to hide more of the image for meter values closer to zero).
	
	protected int _lastValue;	// The last meter value that the meter was shown at.

	protected int _nActiveThresholds;	// The number of activate thresholds.
	
	/// <summary>
	/// Must be sorted ascending and hold at least two entries, because the fill always reads
	/// _thresholds[_nActiveThresholds+1].
	/// </summary>
	protected int[] _thresholds;	// The list of threshold that the meter uses (populated initially from the abstract GetThresholds()).
	
	private float _clippedFillWidth;	// The full width of the clipped fill object.
	
	private bool[] _activeMarkers;	// Boolean array representing whether a given marker is currently active.
	
	private bool _autoUpdate = true;

	// Abstract function for getting the list of thresholds.  This gets called from the first Update and 
	// the result should only be calculated once.
	public abstract int[] GetThresholds();
	
	// Abstract function for getting the current value of the meter.
	// This function should be very cheap as it will be called repeatedly in the Update function.
	public abstract int GetCurrentValue();
	
	public int activeThresholds
	{
		get
		{
			return _nActiveThresholds;
		}
	}
	
    public void SetAutoUpdate( bool autoUpdate )
    {
        _autoUpdate = autoUpdate;
    }
    
	protected virtual void Start()
	{
		// Setup:
		_lastValue = 0;
		_nActiveThresholds = 0;
        _activeMarkers = new bool[markers.Length];
		for(int i=0; i<markers.Length; i++)
		{
			_activeMarkers[i] = false;
			SetMarkerStateByIndex(i, false);
		}

		if(clippedFill != null)
		{
			// The mesh is measured with the fill at full width and only then emptied. Measured at
			// a smaller fraction, the width would come out shorter and every marker fraction would
			// rise.
			SetClippedFillFraction(1f);
			_clippedFillWidth = clippedFill.GetComponent<MeshFilter>().mesh.bounds.extents.x * 2f;
			SetClippedFillFraction(0f);
		}
	}

	/// <summary>
	/// Reset re-runs setup: all markers go off, the fill empties, and the index and last value
	/// return to 0.
	/// </summary>
	protected virtual void Reset()
	{
		Start();
	}
	
	protected virtual void SetMarkerStateByIndex(int index, bool active)
	{
	}
	
	protected virtual void Update()
	{
		// Thresholds are fetched here on the first Update, so SetMeterForValue called before that
		// has nothing to read.
		if(_thresholds == null)
		{
			_thresholds = GetThresholds();
		}
        
        if(_autoUpdate)
        {
    		int currentValue = GetCurrentValue();
    		// _lastValue starts at 0, so a current value of 0 never redraws; Start has already
    		// emptied the fill.
    		if(currentValue != _lastValue)
    		{
    			SetMeterForValue(currentValue);
    			_lastValue = currentValue;
    		}
    	}
	}
	
	protected virtual void SetClippedFillFraction(float fraction)
	{
		tk2dClippedSprite clippedSprite = clippedFill.GetComponent<tk2dClippedSprite>();
		clippedSprite.clipTopRight = new Vector2(fraction, 1.0f); 
	}
	
	/// <summary>
	/// Threshold index n takes its fill from marker n-1: the marker's local x over the full width,
	/// capped at 1. With a width of 200 and the marker at x 50, that is 0.25. The -1 for no markers
	/// makes the caller span the whole bar.
	/// </summary>
	protected virtual float GetClippedFillAmountForMarker(int index)
	{
		if(markers.Length == 0)
		{
			return -1f;
		}
		else if(index <= 0)
		{
			return 0f;
		}
		else if(index > markers.Length)
		{
			return 1f;
		}
		
		float delta = markers[index-1].transform.localPosition.x;
		float threshold = System.Math.Min(delta/_clippedFillWidth, 1f);
		return threshold;
	}

	private void ActivateAllMarkers()
	{
		for(int i=0; i<_activeMarkers.Length; i++)
		{
            if(!_activeMarkers[i])
            {
                _activeMarkers[i] = true;
                SetMarkerStateByIndex(i, true);
            }
		}
	}
	
	public void SetMeterForValue(int points)
	{
		// Check to see if the meter has maxed out
		if(points > _thresholds[_thresholds.Length-1])
		{
			_nActiveThresholds = GetNumberOfActivatedThresholds(points);
			// Activate all of the markers:
			ActivateAllMarkers();
			// Fill the clipped fill:
			SetClippedFillFraction(1f);
			return;
		}
		
		int tempNActiveThresholds = GetNumberOfActivatedThresholds(points);
		// Going down, or sitting at the last threshold, clears everything and refills from zero.
		// Markers are only ever switched on here, and index+1 would be past the end.
		if(tempNActiveThresholds < _nActiveThresholds || _nActiveThresholds >= _thresholds.Length-1)
		{
			Reset();
		}
		
		// Need to fill the meter differently depending on whether we are still between the same thresholds
		// or if the value jumped over 1 or more.
		int thresholdMin = _thresholds[_nActiveThresholds];
		int thresholdMax = _thresholds[_nActiveThresholds+1];
		
		// A jump past the next threshold is split: first fill up to it, which lights its marker,
		// then go on. Each step raises the index, so the recursion ends.
		if(points > thresholdMax)
		{
			SetMeterForValue(thresholdMax);
			SetMeterForValue(points);
			return;
		}
		
		// With thresholds 100 and 250 and 175 points, percent is 0.5, halfway between the two
		// marker fractions.
		float percent = Mathf.InverseLerp(thresholdMin, thresholdMax, points);
		
		float lowerClippedScale = GetClippedFillAmountForMarker(_nActiveThresholds);
		float upperClippedScale = GetClippedFillAmountForMarker(_nActiveThresholds+1);
		
		if(lowerClippedScale < 0f)
		{
			lowerClippedScale = 0f;
		}
		if(upperClippedScale < 0f)
		{
			upperClippedScale = 1f;
		}
		float finalClippedScale = Mathf.Lerp(lowerClippedScale, upperClippedScale, percent);

		SetClippedFillFraction(finalClippedScale);

		
		if(_nActiveThresholds != tempNActiveThresholds)
		{
            // Marker k belongs to threshold index k+1.
            if(_activeMarkers.Length > tempNActiveThresholds-1)
            {
                _activeMarkers[tempNActiveThresholds-1] = true;
            }
			SetMarkerStateByIndex(tempNActiveThresholds-1, true);
		}
		_nActiveThresholds = tempNActiveThresholds;
	}
	
	/// <summary>
	/// Returns the index of the highest threshold not above points, not a count, and 0 when points
	/// are below all of them. With {0,100,250}, 150 gives 1.
	/// </summary>
	private int GetNumberOfActivatedThresholds(int points)
	{
		int index = 0;
		for(int max=_thresholds.Length, i=0; i<max; i++)
		{
			if(_thresholds[i] > points)
			{
				break;
			}
			index = i;
		}
		
		return index;
	}
}
