/*
 * Adds scaled frame time each Update and destroys its GameObject once the total exceeds delay.
 */
using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour {

	public float delay = 0;
	private float elapsed = 0;
	
	public void Update ()
	{
		float dt = Time.deltaTime;
		elapsed += dt;
		if (elapsed > delay)
		{
			Destroy(gameObject);
		}
	}
}
