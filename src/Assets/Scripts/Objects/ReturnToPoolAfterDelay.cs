using UnityEngine;

/// <summary>Gives its pooled object back to the ObjectPoolManager when it has been out for delay seconds.</summary>
public class ReturnToPoolAfterDelay : MonoBehaviour {

	public float delay = 0;

	// Set by the ObjectPoolManager when it hands the object out.
	[HideInInspector]
	public ObjectPoolManager.PoolType poolType = ObjectPoolManager.PoolType.Unknown;

	private float elapsed = 0;

	void OnEnable()
	{
		elapsed = 0;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed > delay)
		{
			Managers.objectPoolManager.PutObject(poolType, gameObject);
		}
	}
}
