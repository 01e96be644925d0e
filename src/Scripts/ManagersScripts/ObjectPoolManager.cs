using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reusable effect and game text objects: one pool per PoolType (pools[(int)type]), each made from its prefab.
/// GetObject hands out an idle instance (or a new one) at a place; PutObject takes it back.
/// </summary>
public class ObjectPoolManager : MonoBehaviour
{
	public enum PoolType
	{
		Unknown,
		BluePegPulse,
		RedPegPulse,
		PurplePegPulse,
		GreenPegPulseAdd,
		GreenPegPulseRemove,
		PegBlueExplosion,
		PegDropEffect,
		PegFlame,
		SpiderWeb,
		ScorchMark,
		SlimeHit,
		CannonSmoke,
		ExplodingBarrel,
		ExtremeSlideEffect,
		OrangeAttack,
		ObjectiveComplete,
		FeverFireworksEffect,
		GameText_Score,
		GameText_PurplePeg,
		GameText_GreenPeg,
		GameText_FreeBall,
		GameText_LastBall,
		GameText_TotalMiss,
		GameText_CoinFlip,
		GameText_YourTurn,
		GameText_PlayerTurn,
		GameText_BossPhaseStarted,
	}

	[Serializable]
	public class ObjectPool
	{
		public GameObject prefab;

		[NonSerialized] public Transform home;
		private List<GameObject> _idle = new List<GameObject>();
		private int _created = 0;

		/// <summary>Makes sure the pool holds at least this many instances.</summary>
		public void SetPoolSize(int size)
		{
			while (_created < size && prefab != null)
			{
				Put(Create());
			}
		}

		public GameObject Take()
		{
			while (_idle.Count > 0)
			{
				GameObject instance = _idle[_idle.Count - 1];
				_idle.RemoveAt(_idle.Count - 1);
				if (instance != null)
				{
					return instance;
				}
				_created--;		// destroyed while idle
			}
			return (prefab != null) ? Create() : null;
		}

		public void Put(GameObject instance)
		{
			instance.SetActive(false);
			instance.transform.parent = home;
			if (!_idle.Contains(instance))
			{
				_idle.Add(instance);
			}
		}

		private GameObject Create()
		{
			GameObject instance = (GameObject)UnityEngine.Object.Instantiate(prefab);
			instance.name = prefab.name;
			_created++;
			return instance;
		}
	}

	public ObjectPool[] pools;

	void Awake()
	{
		// One pool per type; types the scene gives no prefab get an empty pool.
		int typeCount = Enum.GetValues(typeof(PoolType)).Length;
		ObjectPool[] allPools = new ObjectPool[typeCount];
		for (int i = 0; i < typeCount; i++)
		{
			allPools[i] = (pools != null && i < pools.Length && pools[i] != null) ? pools[i] : new ObjectPool();
			allPools[i].home = transform;
		}
		pools = allPools;
	}

	public GameObject GetObject(PoolType type, Vector3 position, Quaternion rotation)
	{
		GameObject instance = pools[(int)type].Take();
		if (instance == null)
		{
			PDebug.LogError("<ObjectPoolManager> No prefab for pool " + type);
			return null;
		}

		ReturnToPoolAfterDelay returnToPool = instance.GetComponent<ReturnToPoolAfterDelay>();
		if (returnToPool != null)
		{
			returnToPool.poolType = type;
		}

		Transform instanceTransform = instance.transform;
		instanceTransform.position = position;
		instanceTransform.rotation = rotation;
		instance.SetActive(true);
		return instance;
	}

	public void PutObject(PoolType type, GameObject instance)
	{
		if (instance != null)
		{
			pools[(int)type].Put(instance);
		}
	}
}
