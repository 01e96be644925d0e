using System.Collections.Generic;
using TouchScript.Events;
using TouchScript.Gestures;
using UnityEngine;

/// <summary>
/// Pans the map vertically within limits, with momentum after release and an overscroll indicator
/// while a drag is held at an edge.
/// </summary>
public class MetaMapBackgroundController : MonoBehaviour
{
	private const float DoubleTapTime = 1.0f / 3.0f;
	/// <summary>
	/// Momentum stops once the per-frame motion falls below this.
	/// </summary>
	private const float MinDeltaY = 0.025f;

	public GameObject mapRoot;
	public float initialScale = 1;
	public float overscrollIndicatorScale = 3;
	
	private float _scaleFactor = 1;
	private float _minScaleFactor = 1;
	private Vector3 _size = Vector3.zero;
	private Vector3 _scaledSize = Vector3.zero;
	private Rect _constraint = new Rect();
	private Vector3 _cameraSize = Vector3.zero;
	private BoxCollider _boxCollider;
	private bool _hasMomentum = false;
	private float _lastTapTime = -1;
	private float _lastDeltaY = 0;
	private float _unclampedY = 0;
	private Vector3 _lastPressPosition = Vector3.zero;
	private List<Vector3> _boundsList = new List<Vector3>();
	
	public float motionDecay = 0.7f;

	private void Start ()
	{
		_boxCollider = GetComponent<BoxCollider>();
		_size = _boxCollider.size;
		// The first bounds are from the backgroundQuad, the rest will be from metamapObjects we add in via ApplyNewMetamapBounds()
		_boundsList.Add(_size);
		
		_cameraSize = new Vector3(Camera.main.orthographicSize * 2 * Camera.main.aspect, Camera.main.orthographicSize * 2, 0); 
		// The smallest scale still fills the camera width. For example, a 10-wide view on a
		// 20-wide map gives a minimum of 0.5.
		_minScaleFactor = _cameraSize.x / _size.x;
		SetScaleFactor(initialScale, Vector3.zero);
		
		mapRoot.transform.localPosition = Vector3.zero;
		
		GetComponent<PanGesture>().StateChanged += OnPanStateChanged;
	}
	
	private void Update()
	{
		if(_hasMomentum)
		{
			// The motion shrinks by motionDecay each frame. At 0.7 a delta of 1 drops under 0.025
			// after 11 frames, and the decay depends on frame rate.
			float motionY = _lastDeltaY * motionDecay;
			if(Mathf.Abs(motionY) < MinDeltaY)
			{
				_lastDeltaY = 0;
				_hasMomentum = false;
			}
			else
			{
				Vector3 newPosition = mapRoot.transform.localPosition;
				SetMapRootY(newPosition.y + motionY);
				_lastDeltaY = motionY;
			}
		}
	}

	private void SetScaleFactor(float scaleFactor, Vector3 center)
	{
		// Calculate the scale contribution
		Vector3 centerOffset = center - mapRoot.transform.position;
		centerOffset = new Vector3(centerOffset.x, centerOffset.y, 0);
		// Shifts the root so the point under center stays put. Going from scale 1 to 0.5 moves it
		// by half of centerOffset.
		Vector3 scaleOffset = (1 - scaleFactor / _scaleFactor) * centerOffset;
		
		// Now set the scale
		_scaleFactor = Mathf.Clamp(scaleFactor, _minScaleFactor, 1);
		_scaledSize = _size * _scaleFactor;
		
		// And set bounds constraints so we don't scroll past the edges
		Vector3 halfOverhang = (_scaledSize - _cameraSize) * 0.5f;
		float newY = _boxCollider.center.y * _scaleFactor; // this prevents unwanted margins, we don't need to center the map vertically
		_constraint.xMin = -halfOverhang.x;
		_constraint.xMax = halfOverhang.x;
		// The top limit uses only the base map height, so added bounds extend the scroll range
		// downward.
		_constraint.yMax = (_boundsList[0].y * _scaleFactor - _cameraSize.y) * 0.5f - newY; // use the size of the base map image
		_constraint.yMin = _constraint.yMax - (halfOverhang.y * 2);
		
		Debug.DrawLine(mapRoot.transform.position, mapRoot.transform.position + scaleOffset, Color.blue, 10);
		
		// Apply the change to the map root
		mapRoot.transform.localScale = new Vector3(_scaleFactor, _scaleFactor, 1);
		Vector3 newPosition = mapRoot.transform.position + scaleOffset;
		SetMapRootY(newPosition.y); // now apply clamped translation to the map root
	}
	
	private float SetMapRootY(float newY)
	{
		Vector3 newPosition = mapRoot.transform.position;
		// All Y motion passes through this clamp, so the root stays between yMin and yMax.
		newPosition.y = Mathf.Clamp(newY, _constraint.yMin, _constraint.yMax);
		mapRoot.transform.position = newPosition;
		return newPosition.y;
	}
	
	public void OnPanStateChanged(object sender, GestureStateChangeEventArgs e)
	{
		PanGesture panGesture = (PanGesture) sender;

		if(e.State == Gesture.GestureState.Changed && panGesture.ActiveTouches.Count >= 1)
		{
			ApplyPan(panGesture);
			// Dragging cancels any momentum still running.
			_hasMomentum = false;
		}
		else if(e.State == Gesture.GestureState.Ended)
		{
			_hasMomentum = true;
			_unclampedY = mapRoot.transform.localPosition.y; // Overscroll indicator stuff
			MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha(0, 0);
		}
	}
	
	private void ApplyPan(PanGesture panGesture)
	{
		TouchPoint activeTouch = panGesture.ActiveTouches[0];
		Vector3 newPosition = Camera.main.ScreenToWorldPoint(activeTouch.Position);
		Vector3 oldPosition = Camera.main.ScreenToWorldPoint(activeTouch.PreviousPosition);
		Vector3 mapPosition = mapRoot.transform.localPosition;
		
		float deltaY = newPosition.y - oldPosition.y;
		_lastDeltaY = deltaY;
		float oldY = SetMapRootY(mapPosition.y + deltaY); // sets the new Y value & also returns the applied Y value
		// This is where the root would go on one more step of the same delta. Outside the limits
		// means the drag is pinned at an edge.
		float newY = oldY + deltaY; // now we calculate the new post clamp Y value for overscroll indicator stuff

		// These values are used to determine the intensity of the overscroll indicator while still within the grid during momentum
		// Yes that means we let the momentum carry the indicator all the way back to the edge (deltaY is how far the pan went, newY is the new post momentum clamp value)
		// It's hard to measure exactly how far it would have gone had it not hit the edge...
		
		if(!_hasMomentum && (newY > _constraint.yMax || newY < _constraint.yMin))
		{
			// Overscroll indicator stuff
			_unclampedY += deltaY; // adds up the pan distance while we clamp to the edge
			float diffY = oldY - _unclampedY;
			if(newY > _constraint.yMax)
			{
				// The alpha reaches 1 after overscrollIndicatorScale world units of overscroll,
				// which is 3 by default.
				float overscrollAlpha = Mathf.Min(1, (diffY * -1) / overscrollIndicatorScale);
				MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha(0, overscrollAlpha);
			}
			else if(newY < _constraint.yMin)
			{
				float overscrollAlpha = Mathf.Min(1, diffY / overscrollIndicatorScale);
				MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha(overscrollAlpha, 0);
			}
		}
		else
		{
			MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha(0, 0);
		}
	}

	public void FocusOnNode(MetaMapClickable mapNode)
	{
		Vector3 nodePosition = mapNode.transform.position;
		Vector3 backgroundPosition = mapRoot.transform.localPosition;
		Vector3 offset = backgroundPosition - nodePosition;

		_unclampedY = SetMapRootY(offset.y);
	}
	
	public void ApplyNewMetamapBounds(GameObject metamapObject)
	{
		BoxCollider metamapCollider = metamapObject.GetComponent<BoxCollider>();
		if(metamapCollider != null)
		{
			_boundsList.Add(metamapCollider.size);
			
			// Height is rebuilt each time from the base height plus every added collider's height.
			// Width stays the base width.
			_size = _boundsList[0]; // start with the size of the base map image
			float oldY = _size.y;
			int boundsCount = _boundsList.Count;
			for(int i = 1; i < boundsCount; i++)
			{
				_size.y += _boundsList[i].y;
			}
			
			_boxCollider.size = _size;
			
			Vector3 newCenter = _boxCollider.center;
			newCenter.y += (_size.y - oldY) * 0.5f;
			_boxCollider.center = newCenter;
			
			// Reapplies the current scale so the limits match the new size.
			SetScaleFactor(_scaleFactor, mapRoot.transform.position);
		}
	}
}
