/*
 * Returns a pooled GameObject to its recorded GOPool through ParentPool's Despawn.
 */
using UnityEngine;


namespace Nordarex
{
	public class PooledGO : MonoBehaviour
	{
		public GOPool ParentPool { get; set; }

		public void Despawn()
		{
			ParentPool.Despawn(this);
		}
	}
}
