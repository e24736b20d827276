using UnityEngine;

using System;
using System.Collections.Generic;

namespace Nordarex
{
	// Pool of GameObjects built on Pool<T>. Items are inactive copies of the prefab under this
	// pool's GameObject; each has a PooledGO that despawns it back here.
	public class GOPool : MonoBehaviour
	{
		private Pool<PooledGO> m_pool;
		private GameObject m_prefab;
		private string m_itemName;
		// Runs once for every new copy.
		private Action<PooledGO> m_onCreate;
		// Runs on every despawn, before the item is deactivated.
		private Action<PooledGO> m_onReset;
		private List<PooledGO> m_items = new List<PooledGO>();

		public void Initialize(GameObject prefab, int initialSize, int maxSize,
			Action<PooledGO> onCreate = null, Action<PooledGO> onReset = null, string name = null)
		{
			m_prefab = prefab;
			m_itemName = name ?? prefab.name;
			m_onCreate = onCreate;
			m_onReset = onReset;
			m_pool = new Pool<PooledGO>(CreateItem, ResetItem, initialSize, maxSize);
		}

		// Returns the activated item, or null once the pool is at its cap.
		public GameObject Spawn()
		{
			PooledGO item = m_pool != null ? m_pool.Pop() : null;
			if (item == null)
			{
				return null;
			}

			item.gameObject.SetActive(true);
			return item.gameObject;
		}

		public void Despawn(PooledGO item)
		{
			m_pool.Push(item);
		}

		// Frees all items; the pool spawns nothing after this.
		public void Clear()
		{
			foreach (PooledGO item in m_items)
			{
				Destroy(item.gameObject);
			}
			m_items.Clear();
			m_pool = null;
		}

		private PooledGO CreateItem()
		{
			GameObject go = Instantiate(m_prefab);
			go.SetActive(false);
			go.name = m_itemName;
			go.transform.SetParent(transform, false);

			PooledGO pooledGO = go.AddComponentNoDupe<PooledGO>();
			pooledGO.ParentPool = this;
			m_items.Add(pooledGO);

			if (m_onCreate != null)
			{
				m_onCreate(pooledGO);
			}
			return pooledGO;
		}

		private void ResetItem(PooledGO item)
		{
			if (m_onReset != null)
			{
				m_onReset(item);
			}
			item.gameObject.SetActive(false);
		}
	}
}
