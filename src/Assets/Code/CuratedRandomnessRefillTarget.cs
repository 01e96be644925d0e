/*
 * Lends a refill object's slot to this component, moves the object out to the level objects root
 * with an offset, then tweens it back and reparents it into that slot. DoRefillObjectTween
 * captures the object and starting pose. iTween then drives OnRefillTweenUpdate with a 0 to 1
 * value and calls OnRefillTweenComplete, which snaps the object in and notifies the manager.
 * CancelTween stops early and snaps without notifying. _transform is cached in Awake, so Awake
 * must run before any tween starts.
 */
using UnityEngine;
using System.Collections;

public class CuratedRandomnessRefillTarget : MonoBehaviour 
{
	private GameObject _refillObject;
	private Transform _refillObjectTransform;
	private Transform _transform;
	
	/// <summary>
	/// World-space pose taken after the offset is applied, so the lerp starts where the object was
	/// moved to, not from its old slot.
	/// </summary>
	private Vector3 _refillInitialPosition = Vector3.zero;
	private Quaternion _refillInitialRotation = Quaternion.identity;

	private void Awake()
	{
		_transform = transform;
	}	

	public void DoRefillObjectTween(GameObject refillObject, Vector3 startOffset, float time, float delay)
	{
		GameObject self = gameObject;
		
		// remember the present ball
		_refillObject = refillObject;
		_refillObjectTransform = refillObject.transform;

		Transform originalParent = _refillObjectTransform.parent;
		// take the ball's place under its parent
		_transform.parent = originalParent;
		_transform.localPosition =  _refillObjectTransform.localPosition;
		_transform.localRotation = _refillObjectTransform.localRotation;
		_refillObjectTransform.parent = Managers.objectRegistry.levelObjectsTransform; // move to level stuff so it's not in the monitor's tree
		// The offset is added in the local space of the level objects root, the object's new
		// parent.
		_refillObjectTransform.localPosition += startOffset;
		_refillInitialPosition = _refillObjectTransform.position;
		_refillInitialRotation = _refillObjectTransform.rotation;

		// move the ball
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("from", 0.0f);
		tweenArgs.Add("to", 1.0f);
		tweenArgs.Add("time", time);
		tweenArgs.Add("delay", delay);
		tweenArgs.Add("easetype", iTween.EaseType.easeOutExpo);
		tweenArgs.Add("onupdate", "OnRefillTweenUpdate");
		tweenArgs.Add("onupdatetarget", self);
		tweenArgs.Add("oncomplete", "OnRefillTweenComplete");
		tweenArgs.Add("oncompletetarget", self);
		iTween.ValueTo(self, tweenArgs);
	}

	private void OnRefillTweenUpdate(float value)
	{
		// Targets this component's current world pose, so the object follows if the slot's parent
		// moves. Value 0.5 lands halfway, and easeOutExpo reaches it early in the time.
		_refillObjectTransform.position = Vector3.Lerp(_refillInitialPosition, _transform.position, value);
		_refillObjectTransform.rotation = Quaternion.Lerp(_refillInitialRotation, _transform.rotation, value);
	}

	private void FinalizeTween()
	{
		// Restores the object under the slot's parent with this component's local pose, so the
		// object ends exactly in place however far the tween got.
		_refillObjectTransform.parent = _transform.parent;
		_refillObjectTransform.localPosition =_transform.localPosition;
		_refillObjectTransform.localRotation = _transform.localRotation;		
	}
	
	private void OnRefillTweenComplete()
	{
		FinalizeTween();
		Managers.curatedRandomnessManager.OnRefillTweenComplete(_refillObject, this);
	}

	public void CancelTween()
	{
		// Stopping first keeps later update callbacks from moving the object after the snap. No
		// completion callback runs, so the manager is not told.
		iTween.Stop(gameObject);
		FinalizeTween();
	}
}
