/*
 * Defines an asset that maps the SFXID and BGMID enums to clips assigned in the inspector, and
 * loads or unloads their audio data. LoadAudioResources calls Initialize and then walks the
 * dictionaries built by SetUpClipDictionaries. UnloadAudioResources and the clip getters read
 * those same dictionaries, so they depend on them having been built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Nordarex {
    [CreateAssetMenu(fileName = "CommonSounds", menuName = "CommonSounds")]
    public class CommonSounds : SoundInfoBase {

        [Header("SFX Clips")]
        public AudioClip UIButtonPressClip;

        public AudioClip HeartBeatClip;

        public AudioClip GameOverClip;

        [Header("BGM Clips")]
        public AudioClip GameBGMClip;

        // Never ever change the numeric values of these, only keep appending.
        public enum SFXID {
            UIButtonPress = 0,
            HeartBeat = 1,
            GameOver = 2,
        }

        public enum BGMID {
            GameBGM = 0,
        }

        private Dictionary<SFXID, AudioClip> m_sfxClipDictionary;
        private Dictionary<BGMID, AudioClip> m_bgmClipDictionary;

        /// <summary>
        /// Every enum value needs an entry here, or the matching getter throws for it.
        /// </summary>
        protected override void SetUpClipDictionaries() {
            m_sfxClipDictionary = new Dictionary<SFXID, UnityEngine.AudioClip>() {
                { SFXID.UIButtonPress , UIButtonPressClip },
                { SFXID.HeartBeat, HeartBeatClip },
                { SFXID.GameOver, GameOverClip },
            };

            m_bgmClipDictionary = new Dictionary<BGMID, AudioClip>() {
                { BGMID.GameBGM, GameBGMClip },
            };
        }

        public override void LoadAudioResources() {
            Initialize();

            // Calling LoadAudioData on an unassigned clip field throws
            // UnassignedReferenceException, which is logged before the game quits.
            try { // Make sure all audio clip fields on CommonSounds are assigned in inspector
                foreach (var audioClip in m_sfxClipDictionary.Values) {
                    audioClip.LoadAudioData();
                }

                foreach (var audioClip in m_bgmClipDictionary.Values) {
                    audioClip.LoadAudioData();
                }
            }
            catch (UnassignedReferenceException) {
                DebugUtils.LogError("Make sure all audio clip fields on " + GetType().ToString() + " are assigned in inspector");
                DebugUtils.Quit();
            }
        }

        public override void UnloadAudioResources() {
            foreach (var audioClip in m_sfxClipDictionary.Values) {
                audioClip.UnloadAudioData();
            }

            foreach (var audioClip in m_bgmClipDictionary.Values) {
                audioClip.UnloadAudioData();
            }
        }


        /// <summary>
        /// An id without an entry throws KeyNotFoundException; otherwise the stored clip is
        /// returned unchecked.
        /// </summary>
        public AudioClip GetSFXClip(SFXID sfxID) {
            return m_sfxClipDictionary[sfxID];
        }

        public AudioClip GetBGMClip(BGMID bgmID) {
            return m_bgmClipDictionary[bgmID];
        }
    }
}
