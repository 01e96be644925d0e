/*
 * Plays sound events in step with the legacy Animation component on this object. Each frame it
 * finds which listed clip is playing and, when that changes, sends the old clip's stop event and
 * the new clip's start event through the shared sound manager. Index i in animationNames pairs
 * with index i in both event-name lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationAudioTriggers : MonoBehaviour
{
	// An animation's index into this list is synced to index into the startAnimationEventNames and stopAnimationEventNames lists
	public List<string> animationNames;
	public List<string> startAnimationEventNames;
	public List<string> stopAnimationEventNames;

	/// <summary>
	/// -1 means no listed clip is being tracked.
	/// </summary>
	private int _currentAnimationIndex = -1;
	private int _animationCount;
	private Animation _animation;
	private SoundManager _soundManager;


	void Start()
	{
		_animationCount = animationNames.Count;
		_animation = this.gameObject.GetComponent<Animation>();
		_soundManager = Managers.soundManager;

		if ((_animationCount != startAnimationEventNames.Count) && (_animationCount != stopAnimationEventNames.Count))
			throw new Exception("startAnimationEventNames and stopAnimationEventNames must have the same number of members as animationNames");
	}


	void Update ()
	{	
		for ( int i = 0; i < _animationCount; ++i )
		{
			if (_animation.IsPlaying(animationNames[i]))
			{
				if (_currentAnimationIndex != i)
				{
					if (_currentAnimationIndex != -1)
					{
						_soundManager.PlayAnimationEvent(stopAnimationEventNames[_currentAnimationIndex], this.gameObject);
					}

					_currentAnimationIndex = i;
					_soundManager.PlayAnimationEvent(startAnimationEventNames[i], this.gameObject);
					// Returning here allows at most one switch per frame; clips later in the list
					// are checked on the next frame.
					return;
				}
			}
			else if (_currentAnimationIndex == i)
			{
				_soundManager.PlayAnimationEvent(stopAnimationEventNames[i], this.gameObject);
				_currentAnimationIndex = -1;
			}
		}
	}
}
