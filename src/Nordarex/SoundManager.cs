/*
 * Plays audio through pooled SoundObjects: each play call spawns one from a GOPool, routes it to
 * the BGM or SFX mixer group, and records it in m_activeSoundObjects so that pause, unpause and
 * bulk delete can reach it. Initialize must run first: it loads the mixer, builds the pool with
 * its create and reset callbacks, and loads CommonSounds for the ID overloads. LateInitialize then
 * applies the volumes saved in GameData. One gameplay BGM is kept in m_bgm, and Update advances
 * its fade each frame.
 */
using UnityEngine;
using UnityEngine.Audio;

using System;
using System.Collections.Generic;

namespace Nordarex
{
	public class SoundManager : MonoBehaviour
	{
		/// <summary>
		/// A volume counts as muted when the stored SFX or BGM volume is approximately this value,
		/// which is the same number the volume setters pass to the mixer.
		/// </summary>
		public const float MutedVolume = -80.0f;
		public const float NormalVolume = 1.0f;
		
		/// <summary>
		/// Gameplay BGM object owned by PlayGameBGM; it is null until the first call and goes back
		/// to null when a different clip replaces it.
		/// </summary>
		private SoundObject m_bgm;
		/// <summary>
		/// Clip that m_bgm was started with; PlayGameBGM compares against it to choose between
		/// replaying the same object and replacing it.
		/// </summary>
		private AudioClip m_curBGM;
		
		private float m_bgmFadeTime;
		/// <summary>
		/// Target volume of the last fade-out; a fade-in starts from it, so before any fade-out a
		/// fade-in rises from 0.
		/// </summary>
		private float m_fadeOutVolume;
		private float m_timeSinceBGMFadeStart;

		private enum BGMFadeState
		{
			FadedIn,
			FadedOut,
			FadingIn,
			FadingOut
		}
		/// <summary>
		/// Starts as FadedIn, the enum's first value, so FadeInGameBGM does nothing until a
		/// fade-out has been requested.
		/// </summary>
		private BGMFadeState m_bgmFadeState;

		protected bool m_isInitialized;
		
		private AudioMixer m_masterMixer;
		private AudioMixerGroup m_sfxMixerGroup;
		private AudioMixerGroup m_bgmMixerGroup;
		
		private const string MasterMixerPath = "Sound/MasterMixer";
		private const string MasterVolumeParamName = "MasterVolume";
		private const string SFXMixerGroupName = "SFX";
		private const string BGMMixerGroupName = "BGM";
		private const string SFXVolumeParamName = "SFXVolume";
		private const string BGMVolumeParamName = "BGMVolume";
		
		private GOPool m_soundObjectPool;
		private const string SoundObjectTemplatePath = "Sound/SoundObjectTemplate";
		private const string SoundObjectName = "SoundObject";
		
		private CommonSounds m_commonSounds;
		private const string CommonSoundsPath = "Sound/CommonSounds";
		
		protected bool m_isPauseAll = false;
		/// <summary>
		/// Every object made by CreateSoundObject is added here; entries leave through
		/// NotifySoundObjectDeletion or DeleteAllSoundObjects.
		/// </summary>
		private List<SoundObject> m_activeSoundObjects = new List<SoundObject>();
		
		// Sound object pool constants.
		private int m_initSoundCount = 30;
		private int m_maxSoundCount = 40;
		
		public virtual void PlayOneShot(AudioClip clip, Vector3 pos = new Vector3())
		{
			PlayOneShotInternal(clip, pos);
		}
		
		/// <summary>
		/// SoundObject deletes only OneShot sounds when they end, so the caller keeps this returned
		/// object and must Delete it.
		/// </summary>
		public virtual SoundObject PlaySFX(AudioClip clip)
		{
			SoundObject soundObject = CreateSoundObject(clip, SoundType.Regular);
			soundObject.AudioSource.Play();
			return soundObject;
		}
		
		public virtual SoundObject PlayBGM(AudioClip clip, bool setPersistent = false)
		{
			SoundObject soundObject = CreateSoundObject(clip, SoundType.BGM, setPersistent);
			soundObject.AudioSource.Play();
			return soundObject;
		}
		
		/// <summary>
		/// The ID overloads look clips up in m_commonSounds, which exists only after Initialize has
		/// run.
		/// </summary>
		public void PlayOneShot(CommonSounds.SFXID oneShotID,
			Vector3 pos = new Vector3())
		{
			PlayOneShot(m_commonSounds.GetSFXClip(oneShotID), pos);
		}
		
		public SoundObject PlaySFX(CommonSounds.SFXID sfxID)
		{
			return PlaySFX(m_commonSounds.GetSFXClip(sfxID));
		}
		
		public SoundObject PlayBGM(CommonSounds.BGMID bgmID, bool setPersistent = false)
		{
			return PlayBGM(m_commonSounds.GetBGMClip(bgmID), setPersistent);
		}

		public AudioClip GetSFXClip(CommonSounds.SFXID sfxID)
		{
			return m_commonSounds.GetSFXClip(sfxID);
		}
		
		public AudioClip GetBGMClip(CommonSounds.BGMID bgmID)
		{
			return m_commonSounds.GetBGMClip(bgmID);
		}

		public virtual void PauseAllSounds(bool includeBGM)
		{
			// pauseAll is passed as true so each object records whether it was already paused.
			foreach (SoundObject soundObject in m_activeSoundObjects)
			{
				if (!includeBGM && soundObject.SoundType == SoundType.BGM)
				{
					continue;
				}

				soundObject.Pause(true);
			}

			m_isPauseAll = true;
		}

		public virtual void UnpauseAllSounds()
		{
			foreach (SoundObject soundObject in m_activeSoundObjects)
			{
				// Unpause is called with its default argument, so every tracked object resumes,
				// BGM included, whatever includeBGM was when pausing.
				soundObject.Unpause();
			}

			m_isPauseAll = false;
		}

		// Called by sound objects when they have finished playing, allowing
		// SoundManager to clean up.
		public virtual void NotifySoundObjectDeletion(SoundObject soundObject)
		{
			if (m_activeSoundObjects.Contains(soundObject))
			{
				m_activeSoundObjects.Remove(soundObject);
			}
		}

		public virtual void DeleteAllSoundObjects(bool includePersistent = true)
		{
			foreach (SoundObject soundObject in m_activeSoundObjects)
			{
				if (!includePersistent && soundObject.IsPersistent)
				{
					continue;
				}

				// Passing deleteAll as true keeps each object from calling
				// NotifySoundObjectDeletion, which would remove entries during this foreach and
				// make the enumerator throw. The RemoveAll predicate matches the skip test, so
				// persistent objects stay listed when includePersistent is false.
				soundObject.Delete(true);
			}
			// The deleted objects leave the list once the loop is done.
			m_activeSoundObjects.RemoveAll(so => includePersistent || !so.IsPersistent);
		}

		public bool IsPauseAll { get { return m_isPauseAll; } }
		
		public void SetMasterVolume(float volume)
		{
			// The value goes unchanged to the mixer's exposed parameter and is saved in GameData,
			// which the volume properties read back.
			m_masterMixer.SetFloat(MasterVolumeParamName, volume);
			GameData.MasterVolume = volume;
		}
		
		public void SetSFXVolume(float volume)
		{
			m_masterMixer.SetFloat(SFXVolumeParamName, volume);
			GameData.SFXVolume = volume;
		}
		
		public void SetBGMVolume(float volume)
		{
			m_masterMixer.SetFloat(BGMVolumeParamName, volume);
			GameData.BGMVolume = volume;
		}
		
		public float MasterVolume { get { return GameData.MasterVolume; } }
		public float SFXVolume { get { return GameData.SFXVolume; } }
		public float BGMVolume { get { return GameData.BGMVolume; } }
		
		public bool AreSFXMuted()
		{
			return Mathf.Approximately(GameData.SFXVolume, MutedVolume);
		}
		
		public bool AreBGMMuted()
		{
			return Mathf.Approximately(GameData.BGMVolume, MutedVolume);
		}
		
		private void Update()
		{
			if (!m_isInitialized)
			{
				return;
			}

			UpdateBGMFade();
		}

		protected SoundObject PlayOneShotInternal(AudioClip clip, Vector3 pos)
		{
			SoundObject soundObject = CreateSoundObject(clip, SoundType.OneShot);
			// Position is set before Play; as a OneShot, the object deletes itself once its clip
			// has played through.
			soundObject.transform.position = pos;
			soundObject.AudioSource.Play();
			return soundObject;
		}

		private SoundObject CreateSoundObject(AudioClip clip, SoundType soundType,
			bool isPersistent = false)
		{
			GameObject soundGO = m_soundObjectPool.Spawn();
			SoundObject soundObject = soundGO.GetComponent<SoundObject>();
			
			AudioMixerGroup mixerGroup;
			switch (soundType)
			{
			case SoundType.Regular:
			case SoundType.OneShot:
			default:
			{
				mixerGroup = m_sfxMixerGroup;
				break;
			}
			case SoundType.BGM:
			{
				mixerGroup = m_bgmMixerGroup;
				break;
			}
			}

			soundObject.AssignSound(clip, soundType, mixerGroup);
			soundObject.SetPersistent(isPersistent);
			m_activeSoundObjects.Add(soundObject);
			return soundObject;
		}

		public bool IsBGMFadedOut { get { return m_bgmFadeState == BGMFadeState.FadedOut; } }
		public bool IsBGMFadedIn { get { return m_bgmFadeState == BGMFadeState.FadedIn; } }
		public bool IsBGMNull { get { return m_bgm == null; } }

		// Play a BGM that is part of the gameplay.
		// if unloadPrevious is true, unload stored previous BGM if it is not the
		// same as the new BGM.
		public void PlayGameBGM(AudioClip bgmClip, bool unloadPrevious)
		{
			// The new BGM takes the volume the current one had: a BGM faded to 0.2 hands 0.2 to
			// its replacement. With no current BGM, it starts at the stored BGMVolume.
			float curVolume = BGMVolume;

			if (m_bgm != null)
			{
				curVolume = m_bgm.AudioSource.volume;

				if (bgmClip != m_curBGM)
				{
					if (unloadPrevious)
					{
						// Releases only the outgoing clip's sample data, while that clip is still
						// on the source and before Delete.
						m_bgm.AudioSource.clip.UnloadAudioData();
					}

					// Delete with no argument notifies the manager, so the old object also leaves
					// m_activeSoundObjects.
					m_bgm.Delete();
					m_bgm = null;
				}
			}
			
			if (m_bgm == null)
			{
				// Marked persistent so that DeleteAllSoundObjects(false) leaves it playing.
				m_bgm = PlayBGM(bgmClip, true);
				m_curBGM = bgmClip;
			}
			else
			{
				m_bgm.AudioSource.Play();
			}

			m_bgm.AudioSource.volume = curVolume;
		}

		public void StopGameBGM()
		{
			if (m_bgm != null)
			{
				m_bgm.AudioSource.Stop();
			}
		}

		public void PauseGameBGM()
		{
			if (m_bgm != null)
			{
				m_bgm.Pause();
			}
		}

		public void UnpauseGameBGM()
		{
			if (m_bgm != null)
			{
				m_bgm.Unpause();
			}
		}
		
		public void FadeOutGameBGM(float fadeOutFactor, float fadeTime)
		{
			if (m_bgmFadeState == BGMFadeState.FadedOut)
			{
				return;
			}
			
			// With BGMVolume 0.8 and factor 0.25, the target is 0.2; a call while already FadedOut
			// is ignored.
			m_fadeOutVolume = BGMVolume * fadeOutFactor;
			m_bgmFadeTime = fadeTime;
			m_bgmFadeState = BGMFadeState.FadingOut;
		}

		public void FadeInGameBGM(float fadeTime)
		{
			if (m_bgmFadeState == BGMFadeState.FadedIn)
			{
				return;
			}
			
			m_bgmFadeTime = fadeTime;
			m_bgmFadeState = BGMFadeState.FadingIn;
		}
		
		private void UpdateBGMFade()
		{
			if (m_bgm == null)
			{
				return;
			}
			
			switch (m_bgmFadeState)
			{
			case BGMFadeState.FadingIn:
				m_timeSinceBGMFadeStart += Time.deltaTime;
				m_bgm.AudioSource.volume = Mathf.Lerp(
					m_fadeOutVolume, BGMVolume, m_timeSinceBGMFadeStart / m_bgmFadeTime
				);

				// Past fadeTime, the volume snaps to the exact end value and the timer resets for
				// the next fade; a fadeTime of 0 completes on the first frame that advances time.
				if (m_timeSinceBGMFadeStart > m_bgmFadeTime)
				{
					m_timeSinceBGMFadeStart = 0.0f;
					m_bgm.AudioSource.volume = BGMVolume;
					m_bgmFadeState = BGMFadeState.FadedIn;
				}
				break;
			case BGMFadeState.FadingOut:
				m_timeSinceBGMFadeStart += Time.deltaTime;
				// Elapsed divided by fadeTime drives Lerp, which clamps it to 1; with BGMVolume
				// 0.8, a target of 0.2 and fadeTime 2, one second in gives 0.5.
				m_bgm.AudioSource.volume = Mathf.Lerp(
					BGMVolume, m_fadeOutVolume, m_timeSinceBGMFadeStart / m_bgmFadeTime
				);

				if (m_timeSinceBGMFadeStart > m_bgmFadeTime)
				{
					m_timeSinceBGMFadeStart = 0.0f;
					m_bgm.AudioSource.volume = m_fadeOutVolume;
					m_bgmFadeState = BGMFadeState.FadedOut;
				}
				break;
			}
		}

		/// <summary>
		/// Each helper as written returns true, so m_isInitialized is set unless a helper throws;
		/// until then, Update and IsInitialized checks keep the manager inactive.
		/// </summary>
		public virtual bool Initialize()
		{
			if (!InitMixers()) { return false; }
		
			if (!InitSoundPool()) { return false; }

			if (!InitCommonSounds()) { return false; }

			m_isInitialized = true;
			return true;
		}
		
		/// <summary>
		/// Must follow Initialize, which loads m_masterMixer, so that the saved GameData volumes
		/// can be applied to the mixer.
		/// </summary>
		public virtual bool LateInitialize()
		{
			SetMasterVolume(GameData.MasterVolume);
			SetSFXVolume(GameData.SFXVolume);
			SetBGMVolume(GameData.BGMVolume);
			return true;
		}

		private bool InitMixers()
		{
			m_masterMixer = Resources.Load<AudioMixer>(MasterMixerPath);
			DebugUtils.AssertIsNotNull(m_masterMixer,
				"Master AudioMixer not found at " + MasterMixerPath);

			// Takes the first group whose path matches the name.
			m_sfxMixerGroup = m_masterMixer.FindMatchingGroups(SFXMixerGroupName)[0];
			DebugUtils.AssertIsNotNull(m_sfxMixerGroup,
				"SFX AudioMixerGroup not found in Master AudioMixer");

			m_bgmMixerGroup = m_masterMixer.FindMatchingGroups(BGMMixerGroupName)[0];
			DebugUtils.AssertIsNotNull(m_bgmMixerGroup,
				"BGM AudioMixerGroup not found in Master AudioMixer");
			
			return true;
		}
		
		private bool InitSoundPool()
		{
			GameObject soundObjectTemplate = Resources.Load<GameObject>(SoundObjectTemplatePath);
			DebugUtils.AssertIsNotNull(soundObjectTemplate,
				"Sound object template not found at " + SoundObjectTemplatePath);

			// The pool is a component on this manager's GameObject; it calls OnCreateSoundObject
			// for new items and OnResetSoundObject for returned ones.
			m_soundObjectPool = gameObject.AddComponent<GOPool>();
			m_soundObjectPool.Initialize(soundObjectTemplate,
				m_initSoundCount, m_maxSoundCount,
				OnCreateSoundObject, OnResetSoundObject, SoundObjectName);
			return true;
		}
		
		private bool InitCommonSounds()
		{
			m_commonSounds = Resources.Load<CommonSounds>(CommonSoundsPath);
			DebugUtils.AssertIsNotNull(m_commonSounds,
				"CommonSounds not found at " + CommonSoundsPath);

			m_commonSounds.LoadAudioResources();

			return true;
		}
		
		// Called by the sound object pool for initializing a new item.
		private void OnCreateSoundObject(PooledGO pooledGO)
		{
			SoundObject soundObject = pooledGO.gameObject.AddComponentNoDupe<SoundObject>();
			// Binding the PooledGO lets SoundObject.Delete return this item to the pool instead of
			// destroying it.
			soundObject.Initialize(pooledGO);
		}
		
		// Called by the sound object pool for resetting an old item.
		private void OnResetSoundObject(PooledGO pooledGO)
		{
			SoundObject soundObject = pooledGO.GetComponent<SoundObject>();
			soundObject.ResetInstance();
			// Clearing the clip and mixer group means a reused item carries nothing over from its
			// last use.
			soundObject.AudioSource.clip = null;
			soundObject.AudioSource.outputAudioMixerGroup = null;
		}
		
		public virtual void SetSoundPlayer(SoundPlayerBase soundPlayer)
		{
			Locator.ProvideSoundPlayer(soundPlayer);
		}

		public virtual bool IsInitialized { get { return m_isInitialized; } }
	}
}
