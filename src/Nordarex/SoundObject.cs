/*
 * Wraps one pooled AudioSource: SoundManager assigns it a clip, a mixer group and a type, then
 * plays it. On each unpaused frame it counts playback time, and a OneShot that has passed its clip
 * length deletes itself, either returning to its pool or being destroyed.
 */
using UnityEngine;
using UnityEngine.Audio;


namespace Nordarex
{
	[RequireComponent(typeof(AudioSource))]
	public class SoundObject : MonoBehaviour
	{
		public bool IsPersistent { get { return m_isPersistent; } }
		public AudioSource AudioSource { get { return m_audioSource; } }
		public SoundType SoundType { get { return m_soundType; } }
		public PooledGO PooledGO { get { return m_pooledGO; } }
		
		private AudioSource m_audioSource;
		private PooledGO m_pooledGO;
		
		private SoundType m_soundType = SoundType.Regular;
		private bool m_isPersistent = false;
		private bool m_isPaused = false;
		private bool m_pausedBeforePauseAll = false;
		private float m_playbackTime = 0.0f;

		public void Pause(bool pauseAll = false)
		{
			m_audioSource.Pause();
			// Under pause-all, this records whether the sound was already paused, so Unpause(true)
			// leaves such a sound paused.
			m_pausedBeforePauseAll = pauseAll && m_isPaused;
			m_isPaused = true;
		}
		
		public void Unpause(bool unpauseAll = false)
		{
			if (unpauseAll && m_pausedBeforePauseAll)
			{
				return;
			}

			m_audioSource.UnPause();
			m_isPaused = false;
		}
		
		public void SetPersistent(bool isPersistent = true)
		{
			m_isPersistent = isPersistent;
		}
		
		public bool HasFinishedPlayback()
		{
		    // A looping source never finishes; otherwise a 1.5 s clip counts as finished on the
		    // first frame that pushes the counted time past 1.5.
		    return (!m_audioSource.loop && (m_playbackTime > m_audioSource.clip.length));
		}

		/// <summary>
		/// deleteAll skips notifying the manager, for use while the manager iterates its own list.
		/// </summary>
		public void Delete(bool deleteAll = false)
		{
			if (!deleteAll)
			{
				Locator.GetSoundManager().NotifySoundObjectDeletion(this);
			}

			if (m_pooledGO != null)
			{
				m_pooledGO.Despawn();
			}
			else
			{
				Destroy(gameObject);
			}
		}

		// Reset data in the pooled instance.
		public void ResetInstance()
		{
			m_isPersistent = false;
			m_isPaused = false;
			m_pausedBeforePauseAll = false;
			m_playbackTime = 0.0f;
		}

		// Called after getting the instance from the pool manager.
		public void Initialize(PooledGO pooledGO)
		{
			m_pooledGO = pooledGO;
			m_audioSource = GetComponent<AudioSource>();
		}

		// Used by sound manager for assigning an audio clip to play.
		public void AssignSound(AudioClip clip, SoundType soundType,
			AudioMixerGroup audioMixerGroup)
		{
			m_audioSource.clip = clip;
			m_soundType = soundType;

			if (m_soundType == SoundType.OneShot)
			{
				m_audioSource.loop = false;
			}
			
			m_audioSource.outputAudioMixerGroup = audioMixerGroup;
		}

		private void Update()
		{
			if (m_isPaused)
			{
				return;
			}

			UpdatePlaybackTime();
			UpdateOneShot();
		}
		
		private void UpdatePlaybackTime()
		{
			if (!HasFinishedPlayback())
			{
				m_playbackTime += Time.deltaTime;
			}
		}

		private void UpdateOneShot()
		{
			if (m_soundType == SoundType.OneShot && HasFinishedPlayback())
			{
				Delete();
			}
		}
	}
}
