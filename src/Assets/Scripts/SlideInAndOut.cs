/*
 * Moves and rotates this object between its own starting pose and the pose of slideTo using
 * iTween, and keeps it hidden while it is not shown. The first SlideIn records the start and
 * target positions and z angles, and every later slide reuses those recorded values. SlideOut
 * tweens back to the recorded start, then runs the stored callback and deactivates the object once
 * the move finishes. SlideOut therefore relies on at least one earlier SlideIn having recorded the
 * start pose.
 */
using UnityEngine;
using System;

public class SlideInAndOut : MonoBehaviour {

    // Designer viables
    public GameObject slideTo;
    public float slideInTime;
    public float slideOutTime;

    // Helper variables
    private Vector3 _startPosition;
    private Vector3 _targetPosition;

    private float _startRotation;
    private float _targetRotation;

    private bool _firstSlide = true;
    private Action _slideOutCompleteCallback;

    private void Start() {
        // The object starts hidden; SlideIn activates it again.
        gameObject.SetActive(false);
    }

    public void SlideIn(bool useTween=true) {
        Transform thisTransform = transform;
        Transform targetTransform = slideTo.transform;

        // Poses are captured only on the first slide, so the object slides back to where it first
        // sat, not to wherever it was when SlideIn was called later.
        _startPosition = _firstSlide ? thisTransform.position : _startPosition;
        _targetPosition = _firstSlide ? targetTransform.position : _targetPosition;

        _startRotation = _firstSlide ? thisTransform.rotation.eulerAngles.z : _startRotation;
        _targetRotation = _firstSlide ? targetTransform.rotation.eulerAngles.z : _targetRotation;

        _firstSlide = false;

        gameObject.SetActive(true);
        if (useTween) {
            iTween.MoveTo(gameObject, iTween.Hash("position", _targetPosition, "time", slideInTime, "easetype", iTween.EaseType.easeInOutQuad));
            iTween.RotateTo(gameObject, new Vector3(0, 0, _targetRotation), slideInTime);
        } else {
            thisTransform.position = _targetPosition;
            Vector3 thisRotation = thisTransform.rotation.eulerAngles;
            // Unlike the tweened branch, this takes z from slideTo's current rotation rather than
            // the recorded one, and it keeps this object's own x and y angles.
            thisRotation.z = targetTransform.rotation.eulerAngles.z;
            thisTransform.rotation = Quaternion.Euler(thisRotation);
        }
    }

    public void SlideOut(Action callback) {
        _slideOutCompleteCallback = callback;
        // iTween sends the SlideOutComplete message to this gameObject when the move ends; the
        // rotation tween has no callback, so completion follows the move alone.
        iTween.MoveTo(gameObject, iTween.Hash("position", _startPosition, "time", slideOutTime, "easetype", iTween.EaseType.easeInOutQuad,
                                              "oncomplete", "SlideOutComplete", "oncompletetarget", gameObject));
        iTween.RotateTo(gameObject, new Vector3(0, 0, _startRotation), slideOutTime);
    }

    private void SlideOutComplete() {
        // The callback runs before deactivation, and only when one was given.
        if (_slideOutCompleteCallback != null) {
            _slideOutCompleteCallback();
        }
        gameObject.SetActive(false);
    }
}
