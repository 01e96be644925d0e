/*
 * Shows the current objective as a banner that slides in over a shaded level and slides out again.
 * Show fills in the description, an optional boss-series counter and the objective icon, shades
 * the level, starts the slide-in and schedules Dismiss after autoDismissTime. A tap that ends
 * after minimumTimeOnScreen dismisses it sooner. Dismiss does its work at most once: it
 * unsubscribes the tap handler, unshades the level, slides the banner off and raises OnDismiss,
 * and the object destroys itself when the slide-out tween completes.
 */
using UnityEngine;
using System;
using System.Collections;

public class ObjectiveBanner : MonoBehaviour
{
	private const string BossBattleTextFormat = "BossBattleTextFormatID";

	public event Action OnDismiss;
	
	public iTween.EaseType easeInType;
	public iTween.EaseType easeOutType;
	
	public float minimumTimeOnScreen = 1f; // minimum time this banner is on screen before tap can make it leave
	public float slideInTime = 0.5f;
	public float slideOutTime = 1f;
	public float autoDismissTime = 1.5f;
	
	public UI2DSprite icon;
	public UILabel text;
	public UILabel bossBattleText;
	
	public Color shadeColor = new Color(0,0,0, 0.5f);
	
	public void Show()
	{
		TouchScript.Gestures.TapGesture tap = this.GetComponent<TouchScript.Gestures.TapGesture>();
		tap.StateChanged += OnTapGesture;
		
		_startTime = Time.time;
		
		text.text = Managers.objectivesManager.GetObjectiveDescriptionForDisplay();
		
		LevelManager levelManager = SharedManagers.levelManager;
		if(levelManager.isLevelInSeries())
		{
			// Throw current/max boss level on display.
			bossBattleText.gameObject.SetActive(true);
			string format = SharedManagers.localizationManager.GetLocalizedString(BossBattleTextFormat);
			// The series index is zero-based, so index 2 of a 5-level series fills the format with
			// 3 and 5.
			bossBattleText.text = string.Format(format, (levelManager.GetLevelSeriesIndex() + 1), levelManager.GetSeriesLevelCount());
		}
		
		Sprite objectiveIcon = Managers.objectivesManager.GetObjectiveIconForDisplay();
		icon.sprite2D = objectiveIcon;
		Rect textureRect = objectiveIcon.textureRect;
		icon.aspectRatio = textureRect.width/textureRect.height;
		
		// Always adjust in the longer dimension, so size is same regardless of aspect ratio.
		if (textureRect.width > textureRect.height)
		{
			// A 200x100 texture gives an aspect of 2, so the width is kept and the height becomes
			// width/2; a tall texture keeps its height and scales its width instead.
			icon.SetDimensions(icon.width, (int)(icon.width / icon.aspectRatio));
		}
		else
		{
			icon.SetDimensions((int)(icon.height * icon.aspectRatio), icon.height);
		}
		
		Managers.cameraFXManager.ShadeLevel(slideInTime, shadeColor);
		
		DoSlideIn(gameObject);
		
		// This runs whether or not the banner was tapped, and the _dismissed guard in Dismiss
		// turns the second call into a no-op.
		this.InvokeAsync(autoDismissTime, Dismiss);
	}
	
	public void Dismiss()
	{
		// We might try to dismiss this several times, so make sure we only actually dismiss once.
		if (_dismissed)
		{
			return;
		}
		_dismissed = true;
		
		TouchScript.Gestures.TapGesture tap = this.GetComponent<TouchScript.Gestures.TapGesture>();
		tap.StateChanged -= OnTapGesture;
		
		Managers.cameraFXManager.UnshadeLevel(0.5f);
		
		DoSlideOut(gameObject);
		if (OnDismiss != null)
		{
			OnDismiss();
		}
	}

	private bool _dismissed = false;
	private float _startTime;
	private Vector3 _startPosition;
	
	private void DoSlideOut(GameObject target)
	{
		float dist = 20f;
		
		float _time = 1f;
		Hashtable args = new Hashtable();
		// Slides the banner along x by 20 units times boardScale, and the oncomplete callback
		// destroys the object when the tween ends.
		args.Add("x", dist*Managers.boardManager.boardScale);
		args.Add("time", slideOutTime);
		args.Add("easetype", easeOutType);
		args.Add("oncomplete", "OnSlideOutComplete");
		args.Add("oncompletetarget", target);
		
		iTween.MoveBy(target, args);
	}
	private void OnSlideOutComplete()
	{
		Destroy(gameObject);
	}
	private void DoSlideIn(GameObject target)
	{
		float dist = 20f;
		Vector3 pos = target.transform.localPosition;
		pos.x -= dist;
		target.transform.localPosition = pos;
		
		float _time = 1f;

		Hashtable args = new Hashtable();
		args.Add("x", dist*Managers.boardManager.boardScale);
		args.Add("time", slideInTime);
		args.Add("easetype", easeInType);
		
		iTween.MoveBy(target, args);
	}
	
	private void OnTapGesture(object sender, TouchScript.Events.GestureStateChangeEventArgs args)
	{
		if (args.State == TouchScript.Gestures.Gesture.GestureState.Ended)
		{
			// With the default values, a tap ending at 0.8s is ignored and the auto-dismiss still
			// fires at 1.5s, while a tap ending at 1.2s dismisses early.
			if (Time.time - _startTime > minimumTimeOnScreen)
			{
				Dismiss();
			}
		}
	}
}
