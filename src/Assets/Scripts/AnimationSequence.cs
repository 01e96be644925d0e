/*
 * Plays the tk2d clips named in animations one after another: Awake starts the first, each
 * AnimationCompleted callback advances the index and plays the next, and nothing more happens once
 * the array is used up.
 */
using UnityEngine;

public class AnimationSequence : MonoBehaviour
{
    public string[] animations;
    private int _currentAnimation = -1;
    private tk2dSpriteAnimator _animator = null;

    private void Awake()
    {
        _animator = GetComponent<tk2dSpriteAnimator>();
        _animator.AnimationCompleted += OnAnimationCompleted;

        PlayNextAnimation();
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        PlayNextAnimation();
    }

    private void PlayNextAnimation()
    {
        _currentAnimation++;
        if (_currentAnimation < animations.Length)
        {
            _animator.Play(animations[_currentAnimation]);
        }
    }
}
