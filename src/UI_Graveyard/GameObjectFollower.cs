/*
 * Eases this object toward a target each physics step by a tweenSpeed fraction of the gap on each
 * followed axis; with 0.1 and a 10-unit gap, it moves 1 unit.
 */
using UnityEngine;

public class GameObjectFollower : MonoBehaviour
{
	public GameObject objectToFollow;
	public float tweenSpeed = 0.1f;
	public bool followX = true;
	public bool followY = true;
	public bool followZ;
	
	protected virtual void FixedUpdate()
	{
		Vector3 currentLoc = new Vector3(followX ? objectToFollow.transform.position.x : transform.position.x,
		                         followY ? objectToFollow.transform.position.y : transform.position.y,
		                         followZ ? objectToFollow.transform.position.z : transform.position.z);
		transform.position = (1.0f - tweenSpeed) * transform.position + tweenSpeed * currentLoc;
	}
}
