using UnityEngine;

using System.Collections.Generic;

namespace Nordarex
{
	public static class PoolUtils
	{
		private const int DefaultCountPerPrefabType = 10;
		
		// NOTE: This function should not be called every frame.
		// Create or recreate all item pools. Old pools are removed/deactivated first.
		// resourcePoolSize:
		//		The total number of items to pre-allocate. If set to 0, will allocate
		//		DefaultCountPerPrefabType * prefabs.Count.
		// maxSizeFactor:
		//		The maximum capacity of the resource pool relative to the initial
		//		pre-allocation size. Used to determine the maximum size of a pool.
		// rootGO:
		//		If not null, the item pools will be children of this GameObject.
		//		Otherwise, a new item pool GameObject will be created.
		// spawnRatios:
		//		List of relative spawnRates of the items, by prefab index. For example:
		//		(2, 1): the first item spawns twice more than the second item.
		//		Using null will mean equal amounts of spawnRate for all items.
		public static void InitItemPools(List<GameObject> prefabs, ref List<GOPool> poolList,
			int resourcePoolSize = 0, float maxSizeFactor = 2.0f,
			GameObject rootGO = null, List<int> spawnRatios = null)
		{
			// Old pools are torn down before any early return, so passing null or empty prefabs
			// just clears the list.
			if (poolList != null && poolList.Count > 0)
			{
				// Frees all items in the pool.
				foreach (GOPool pool in poolList)
				{
					pool.Clear();
				}
				poolList.Clear();
			}
			
			if (prefabs == null) { return; }
			
			int numPrefabs = prefabs.Count;
			if (numPrefabs == 0) { return; }
			
			// Only exactly 0 selects the default. For example, 3 prefabs give 30 items in total.
			if (resourcePoolSize == 0)
			{
				resourcePoolSize = DefaultCountPerPrefabType * numPrefabs;
			}
			
			if (rootGO == null)
			{
				// The generated root is named after the first prefab.
				rootGO = new GameObject(prefabs[0].name + "_ObjectPool");
			}

			if (poolList == null)
			{
				poolList = new List<GOPool>(numPrefabs);
			}
			
			// Compute total spawn ratio.
			int totalSpawnRatio = 0;
			if (spawnRatios != null)
			{
				foreach (int ratio in spawnRatios)
				{
					totalSpawnRatio += ratio;
				}
			}
			
			for (int i = 0; i < numPrefabs; i++)
			{
				int initialPoolSize = 0;
				
				// spawnRatios is indexed by prefab index, so it needs at least numPrefabs entries.
				// The total sums every entry.
				if (spawnRatios != null && totalSpawnRatio != 0)
				{
					// Calculate initialPoolSize using the relative ratio for this item.
					initialPoolSize = Mathf.CeilToInt(
						spawnRatios[i] / (float)totalSpawnRatio * resourcePoolSize
					);
				}
				else
				{
					// Ratios are all equal; divide the resource pool size by number of items.
					initialPoolSize = Mathf.CeilToInt(resourcePoolSize / (float)numPrefabs);
				}
				
				// Every pool is a separate component on the same root GameObject.
				GOPool pool = rootGO.AddComponent<GOPool>();
				// The max size is ceil(initial * factor). For example, 10 with 2.0 gives 20.
				pool.Initialize(prefabs[i],
					initialPoolSize,
					Mathf.CeilToInt(initialPoolSize * maxSizeFactor)
				);
				poolList.Add(pool);
			}
			
			poolList.TrimExcess();
		}
		
		// Deactivate all the members in the input list.
		public static void DeactivatePoolMemberList(List<PooledGO> poolMemberList)
		{
			foreach (PooledGO item in poolMemberList)
			{
				item.Despawn();
			}
		}
	}
}
