/*
 * Shows one pooled floating text label for a set time, optionally easing its position and scale,
 * then returns it to the object pool. Activate must run first on each reuse: it resets every timer
 * and tween and caches the transform the other methods use. It also restores full opacity, updates
 * the text and clamps the label horizontally inside the main camera view. SetPositionTween,
 * SetScaleTween and SetFadeOut then adjust that run, and Update counts the display time down until
 * it calls Deactivate.
 */
using UnityEngine;
using System;

public class GameTextController : MonoBehaviour
{
	[NonSerialized]
	public Transform followTransform;
	
	[NonSerialized]
	public float initialScale;
	
	private tk2dTextMesh _textMesh;
	
	private float _displayTime;
	private float _timeRemaining;
	
	private bool _tweenPosition;
	private float _positionTimeRemaining;
	private Vector3 _startPosition = Vector3.zero;
	private Vector3 _endPosition = Vector3.zero;
	private float _positionSpeed = 1.0f;
	
	public bool _tweenScale;
	private float _scaleTimeRemaining;
	public float _startScale = 1.0f;
	public float _endScale = 1.0f;
	public float _scaleSpeed = 1.0f;
	
	private float _originalZ;
	
	private ObjectPoolManager.PoolType _poolType = ObjectPoolManager.PoolType.Unknown;
	
	private Transform _transform;
	
	private float _prefabScale;
	
	private void Awake()
	{
		_textMesh = GetComponent<tk2dTextMesh>();
		_prefabScale = transform.localScale.x; // assumes scale is (x, x, 1)
	}
	
	public void Activate(string text, Vector3 position, float displayTime, ObjectPoolManager.PoolType poolType)
	{
		_transform = gameObject.transform;
		// Scale is reset from the prefab value on each activation, undoing whatever a previous
		// tween left on this pooled object.
		initialScale = _prefabScale;
		
		_poolType = poolType;
		followTransform = null;
		
		_displayTime = displayTime;
		_timeRemaining = displayTime;
		
		_startPosition = position;
		_endPosition = position;
		_tweenPosition = false;
		_positionSpeed = 1.0f;
		_positionTimeRemaining = displayTime;
		
		_startScale = initialScale;
		_endScale = initialScale;
		_tweenScale = false;
		_scaleSpeed = 1.0f;
		_scaleTimeRemaining = displayTime;
		
		gameObject.SetActive(true);
		
		_transform.localScale = new Vector3(_startScale, _startScale, 1.0f);
		_transform.position = new Vector3(_startPosition.x, _startPosition.y, _transform.position.z);
		_originalZ = _transform.position.z;

		ResetAlpha();
		
		// The mesh is rebuilt only when the text changes, and maxChars only grows, so a longer
		// string is never cut off.
		if (_textMesh.text != text)
		{
			_textMesh.text = text;
			_textMesh.maxChars = Math.Max(_textMesh.maxChars, text.Length);
			_textMesh.Commit();
		}
		EnsureTextWithinScreen(position);
	}
	
	// position parameter is the actual position being used, not _startPosition, _endPosition, etc.
	private void EnsureTextWithinScreen(Vector3 position)
	{
		// Half the rendered width is compared with the room on each side of position, right side
		// first. With the view spanning x -5 to 5, a 4-wide label at x 4 has 1 unit of room on the
		// right, less than its half width of 2, so it moves to x 3.
		float halfWidth = 0.5f * _textMesh.renderer.bounds.size.x;
		Camera camera = Camera.main;
		Vector3 upperRightPoint = camera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, camera.nearClipPlane));
		Vector3 lowerLeftPoint = camera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, camera.nearClipPlane));
		float remainingWidthOnRight = upperRightPoint.x - position.x;
		float remainingWidthOnLeft = position.x - lowerLeftPoint.x;
		
		float offsetValue = 0.0f;
		if (halfWidth > remainingWidthOnRight)
		{
			offsetValue = upperRightPoint.x - halfWidth;
			_startPosition.x = offsetValue;
			_endPosition.x = offsetValue;
		}
		else if (halfWidth > remainingWidthOnLeft)
		{
			offsetValue = lowerLeftPoint.x + halfWidth;
			_startPosition.x = offsetValue;
			_endPosition.x = offsetValue;
		}
		else
		{
			// false alarm, don't change the x value
			return;
		}
		
		// in case the caller doesn't use the _startPosition, _endPosition values
		Vector3 temp = _transform.position;
		temp.x = offsetValue;
		_transform.position = temp;
	}
	
	public void ForceZCoordinate(float z)
	{
		_transform.position = new Vector3(_transform.position.x, _transform.position.y, z);
	}
	
	public void Deactivate()
	{
		gameObject.SetActive(false);
		Managers.objectPoolManager.PutObject(_poolType, gameObject);
		_transform.position = new Vector3(_transform.position.x, _transform.position.y, _originalZ);
	}
	
	private void Update()
	{
		// Tweens run only while time remains; on the frame the time runs out, the object goes back
		// to the pool.
		_timeRemaining -= Time.deltaTime;
		if (_timeRemaining > 0.0f)
		{
			if (_tweenPosition)
			{
				TweenPosition();
			}
			
			if (_tweenScale)
			{
				TweenScale();
			}
		}
		else
		{
			Deactivate();
		}
	}
	
	public void SetPositionTween(Vector3 startPosition, Vector3 endPosition, float speed)
	{
		_tweenPosition = true;
		_startPosition = startPosition;
		_endPosition = endPosition;
		_positionSpeed = speed;
		_transform.position = new Vector3(_startPosition.x, _startPosition.y, _transform.position.z);
		EnsureTextWithinScreen(startPosition);
	}
	
	private void TweenPosition()
	{
		// Speed scales this countdown, but progress is still measured against the whole display
		// time; at speed 2 the tween ends at half the display time and then stops updating.
		_positionTimeRemaining -= Time.deltaTime * _positionSpeed;
		if (_positionTimeRemaining > 0.0f)
		{
			// Sine easing: with display time 2 and speed 1, progress is 0.5 after 1 second, giving
			// an offset of sin(pi/4), about 0.71 of the distance.
			float deltaValue = (float) Math.Sin((1.0f - _positionTimeRemaining / _displayTime) * (Math.PI * 0.5f));
			Vector3 deltaPosition = (_endPosition - _startPosition) * deltaValue;
			
			Vector3 newPosition = Vector3.zero;
			// A follow transform replaces the start point, so the offset rides along with the
			// moving target.
			if (followTransform != null)
			{
				newPosition = followTransform.position + deltaPosition;
			}
			else
			{
				newPosition = _startPosition + deltaPosition;
			}
			
			_transform.position = new Vector3(newPosition.x, newPosition.y, _transform.position.z);
		}
	}
	
	public void SetScaleTween(float startScale, float endScale, float speed)
	{
		_tweenScale = true;
		_startScale = startScale;
		_endScale = endScale;
		_scaleSpeed = speed;
		_transform.localScale = new Vector3(_startScale, _startScale, 1.0f);
	}
	
	public void SetFadeOut(float duration)
	{
		Managers.effectManager.FadeTextMesh(_textMesh, duration, false, iTween.EaseType.easeInOutSine);
	}
	
	private void ResetAlpha()
	{
		Color color = _textMesh.color;
		// Restores full opacity on both colours in case a fade from an earlier use left the pooled
		// mesh transparent.
		if (color.a < 1.0f)
		{
			color.a = 1.0f;
			_textMesh.color = color;
			color = _textMesh.color2;
			color.a = 1.0f;
			_textMesh.color2 = color;
			_textMesh.Commit();
		}
	}
	
	private void TweenScale()
	{
		_scaleTimeRemaining -= Time.deltaTime * _scaleSpeed;
		if (_scaleTimeRemaining > 0.0f)
		{
			float deltaValue = (float) Math.Sin((1.0f - _scaleTimeRemaining / _displayTime) * (Math.PI * 0.5f));
			float newScale = _startScale + (_endScale - _startScale) * deltaValue;
			_transform.localScale = new Vector3(newScale, newScale, 1.0f);
		}
	}
}
