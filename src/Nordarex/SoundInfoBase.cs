using UnityEngine;


namespace Nordarex
{
	// Base class for sound info ScriptableObjects.
	// Stores AudioClips to be played; only one copy should be allocated
	// in memory for every AudioClip.
	// AudioClips must be stored in Unity's Resources folder.
	public abstract class SoundInfoBase : ScriptableObject
	{
		protected bool m_isInitialized = false;

		public abstract void LoadAudioResources();
		public abstract void UnloadAudioResources();
		protected abstract void SetUpClipDictionaries();

		protected virtual void OnEnable()
		{
			// Every enable clears the flag, so Initialize rebuilds the clip dictionaries after the
			// asset is reloaded.
			m_isInitialized = false;
		}
		
		protected virtual void Initialize()
		{
			// This guard keeps the dictionaries built only once per enable.
			if (m_isInitialized)
			{
				return;
			}
		
			SetUpClipDictionaries();

			m_isInitialized = true;
		}
	}
}
