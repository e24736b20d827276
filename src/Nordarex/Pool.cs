using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Nordarex
{
	// Generic pool for object types that are not GameObjects or normal Components.
	// This pool does NOT manage the memory of newly created items. Therefore, it does not
	// automatically shrink when there are unused items.
	// Only use this pool for small and simple types. For GameObjects, see GOPool.
	public class Pool<T> where T : class
	{
		// Function to create a new pool item.
		private Func<T> m_createFunc;
		// Function to reset a pool item when it is deactivated.
		private Action<T> m_onReset;
		// Stack of inactive pool items.
		private Stack<T> m_inactives;
		// The current size of the pool (active and inactive items).
		private int m_curSize;
		
		// Initial pool size to instantiate. If the pool runs out of inactive items, it
		// will try to recreate more items until it reaches maxSize.
		private int m_initialSize = 3;
		// Maximum size of the pool.
		private int m_maxSize = 10;
		
		public Pool(Func<T> createFunction, Action<T> resetFunction,
				int initialSize, int maxSize = -1)
		{
			m_createFunc = createFunction;
			m_onReset = resetFunction;
			m_initialSize = initialSize;
			// The default maxSize of -1 makes the cap equal initialSize. For example, Pool(f, 3)
			// caps at 3 items and Pool(f, 3, 10) caps at 10.
			m_maxSize = Mathf.Max(maxSize, initialSize);
			InitPool();
		}
		public Pool(Func<T> createFunction, int initialSize, int maxSize = -1) :
			this(createFunction, null, initialSize, maxSize) {}
		
		// Pop a pool item from the inactive stack.
		public T Pop()
		{
			T item = null;
			// Inactive items are reused before any new one is made. When none are left and the cap
			// is reached, Pop returns null, so callers must check.
			if (m_inactives.Count > 0)
			{
				item = m_inactives.Pop();
			}
			else if (m_curSize < m_maxSize)
			{
				item = CreatePoolItem();
				m_curSize++;
			}
			
			return item;
		}
		
		// Push a pool item back to the inactive stack.
		public void Push(T item)
		{
			if (item == null)
			{
				DebugUtils.LogWarning("Item is null. Cannot add to pool.");
				return;
			}
			
			if (m_onReset != null)
			{
				// Reset runs on Push, not on Pop, so items fresh from createFunction are never
				// reset.
				m_onReset(item);
			}
			// There is no duplicate check, so an item pushed twice can be popped twice.
			m_inactives.Push(item);
		}
		
		// Initialize the pool of inactive items.
		private void InitPool()
		{
			m_inactives = new Stack<T>(m_initialSize);
			
			for (int i = 0; i < m_initialSize; i++)
			{
				T poolItem = CreatePoolItem();
				m_inactives.Push(poolItem);
				// m_curSize counts every item ever created. Push and Pop never lower it.
				m_curSize++;
			}
		}
		
		// Create a new pool item.
		private T CreatePoolItem()
		{
			T item = m_createFunc();
			return item;
		}
	}
}
