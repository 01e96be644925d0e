using UnityEngine;

/// <summary>
/// Base class for tappable map items. Subclasses supply the tk2dUIItem and the click action.
/// </summary>
public class MetaMapClickable : MonoBehaviour {
	
	private tk2dUIItem _uiItem;
	private int _pressFrame = 0;
	private Vector2 _pressLocation = Vector2.zero;
	private int _lastClickedFrame = -1;

	protected virtual void Awake()
	{
		_uiItem = GetUIItem();
		_uiItem.OnClick += OnClick;
		_uiItem.OnDown += OnDown;
		_uiItem.OnRelease += OnRelease;
	}
	
	void OnClick()
	{
		// Multi-touch such as a pinch never counts as a click.
		if(Input.touches.Length > 1)
		{
			return;
		}

		int deltaFramesFromLastClick = Time.frameCount - _lastClickedFrame;
		// A click within 5 frames of the last one is dropped, so OnClick and OnRelease together
		// run ProcessClick only once.
		if(deltaFramesFromLastClick > 5)
		{
			_lastClickedFrame = Time.frameCount;
			ProcessClick();
		}
	}
	
	protected virtual tk2dUIItem GetUIItem()
	{
		return null;
	}

	public virtual void ProcessClick()
	{
	}

	private void OnDown()
	{
		if(_uiItem != null)
		{
			_pressLocation = _uiItem.Touch.position;
		}
		_pressFrame = Time.frameCount;
	}

	private void OnRelease()
	{
		Vector2 releaseLocation = Vector2.one;
		if(_uiItem != null)
		{
			releaseLocation = _uiItem.Touch.position;
		}

		int releaseFrame = Time.frameCount;

		// this works around lost click events (seen in 2.0 on android iphone seems to be using the ok approach but fires too many events - so need to disambiguate
		if(((releaseLocation - _pressLocation).magnitude < 0.01f) && ((releaseFrame - _pressFrame) == 1))
		{
			OnClick();
		}
	}
}
