/*
 * Abstract base giving subclasses a protected SoundManager field to hold.
 */
using UnityEngine;

namespace Nordarex
{
	public abstract class SoundPlayerBase
	{
		protected SoundManager m_soundManager;
	}
}
