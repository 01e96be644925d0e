/*
 * Shows an explosion's radius on screen: the object starts at zero scale, grows linearly to the
 * given radius, then destroys itself after a hang time.
 */
using UnityEngine;
using System.Collections;

public class DebugExplosion : MonoBehaviour
{
	private float _hangTime;

	private void Start()
	{
		transform.localScale = Vector3.zero;
	}

	public void StartExplosion(float radius, float time, float delay, float destructionDelay)
	{
		_hangTime = destructionDelay;
		var args = new Hashtable();
		args.Add("scale", new Vector3(radius, radius, radius));
		args.Add("time", time);
		args.Add("delay", delay);
		args.Add("easetype", iTween.EaseType.linear);
		args.Add("oncompletetarget", gameObject);
		args.Add("oncomplete", "ExplosionComplete");
		iTween.ScaleTo(gameObject, args);
	}

	private void ExplosionComplete()
	{
		// _hangTime is set in StartExplosion, so destruction waits destructionDelay seconds after
		// the scale tween completes.
		this.InvokeAsync(_hangTime, () => Destroy(gameObject));
	}
}
