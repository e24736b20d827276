/*
 * Keeps player settings and progress in static GameData fields and moves them to and from
 * EncryptedPlayerPrefs under the names in SaveDataKeys. Initialize subscribes to the main object's
 * first-run and game-updated events and passes the encryption keys to EncryptedPlayerPrefs; Load
 * fills GameData from storage and Save writes it back. The shared, restored-purchases,
 * removed-ads, rated, first-run and bundle-version values bypass GameData and are read and written
 * straight to storage by their own get and set methods.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Each name is the storage key for one saved value; changing a string stops this code from reading
/// values saved under the old name.
/// </summary>
public static class SaveDataKeys
{ 
    public static readonly string MasterVolumeKey = "MasterVolume";
    public static readonly string SFXVolumeKey = "SFXVolume";
    public static readonly string BGMVolumeKey = "BGMVolume";

    public static readonly string TopScoreKey = "TopScore";
    public static readonly string RoundsPlayedKey = "RoundsPlayed";

    public static readonly string DateLastPlayedKey = "DateLastPlayed";
    public static readonly string IntrusiveAdCountTodayKey = "IntrusiveAdCountToday";

    public static readonly string HasSharedOnFacebookKey = "HasSharedOnFacebook";
    public static readonly string HasRestoredPurchasesKey = "HasRestoredPurchases";
    public static readonly string HasRemovedAdsKey = "HasRemovedAds";
    public static readonly string HasRatedGameKey = "HasRatedGame";

    public static readonly string IsFirstRunKey = "IsFirstRun";
    public static readonly string BundleVersionKey = "BundleVersion";
}

/// <summary>
/// In-memory copy of the values that Save and Load move; GameData itself never touches storage.
/// </summary>
public static class GameData
{
    public static float MasterVolume;
    public static float SFXVolume;
    public static float BGMVolume;

    // 0 = no top score
    public static int TopScore;
    public static int RoundsPlayed;

    public static string DateLastPlayed;
    public static int IntrusiveAdCountToday;

    // resetting
    public static void Reset()
    {
        // Reset sets volumes to full (1) and counters to zero; it does not clear the flags or the
        // bundle version, which live only in storage.
        MasterVolume = 1f;
        SFXVolume = 1f;
        BGMVolume = 1f;

        TopScore = 0;
        RoundsPlayed = 0;

        DateLastPlayed = String.Empty;
        IntrusiveAdCountToday = 0;
    }
}

namespace Nordarex
{
    // manages player preferences/prefs
    public class GameDataManager : DataManagerBase
    {
        public GameDataManager()
        {
        }

        public override bool Initialize()
        {
            // attach this to first run
            Locator.GetMain().FirstRun += OnFirstRun;
            Locator.GetMain().GameUpdated += OnGameUpdated;

            // The keys are passed to SetKeys before m_isInitialized is set, and every read and
            // write in this class goes through EncryptedPlayerPrefs afterwards.
            string[] keys = new string[5] { "KEY_PLACEHOLDER_1", "KEY_PLACEHOLDER_2", "KEY_PLACEHOLDER_3", "KEY_PLACEHOLDER_4", "KEY_PLACEHOLDER_5" };
            EncryptedPlayerPrefs.SetKeys(keys);

            m_isInitialized = true;
            return true;
        }

        /// <summary>
        /// Writes every GameData field under its key, then calls EncryptedPlayerPrefs.Save once; it
        /// returns true on every path.
        /// </summary>
        public override bool Save()
        {
            EncryptedPlayerPrefs.SetFloat(SaveDataKeys.MasterVolumeKey, GameData.MasterVolume);
            EncryptedPlayerPrefs.SetFloat(SaveDataKeys.SFXVolumeKey, GameData.SFXVolume);
            EncryptedPlayerPrefs.SetFloat(SaveDataKeys.BGMVolumeKey, GameData.BGMVolume);

            EncryptedPlayerPrefs.SetInt(SaveDataKeys.TopScoreKey, GameData.TopScore);
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.RoundsPlayedKey, GameData.RoundsPlayed);

            EncryptedPlayerPrefs.SetString(SaveDataKeys.DateLastPlayedKey, GameData.DateLastPlayed);
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.IntrusiveAdCountTodayKey, GameData.IntrusiveAdCountToday);

            EncryptedPlayerPrefs.Save();
            return true;
        }

        /// <summary>
        /// Reads the same seven keys that Save writes, overwriting all GameData fields, and returns
        /// true on every path; EncryptedPlayerPrefs decides what a missing key yields.
        /// </summary>
        public override bool Load()
        {
            GameData.MasterVolume = EncryptedPlayerPrefs.GetFloat(SaveDataKeys.MasterVolumeKey);
            GameData.SFXVolume = EncryptedPlayerPrefs.GetFloat(SaveDataKeys.SFXVolumeKey);
            GameData.BGMVolume = EncryptedPlayerPrefs.GetFloat(SaveDataKeys.BGMVolumeKey);

            GameData.TopScore = EncryptedPlayerPrefs.GetInt(SaveDataKeys.TopScoreKey);
            GameData.RoundsPlayed = EncryptedPlayerPrefs.GetInt(SaveDataKeys.RoundsPlayedKey);

            GameData.DateLastPlayed = EncryptedPlayerPrefs.GetString(SaveDataKeys.DateLastPlayedKey);
            GameData.IntrusiveAdCountToday = EncryptedPlayerPrefs.GetInt(SaveDataKeys.IntrusiveAdCountTodayKey);

            return true;
        }
            
        /// <summary>
        /// Resets the player preferences.
        /// </summary>
        public void ResetGameData()
        {
            // Reset must come before Save so that the defaults, not the old values, are written.
            GameData.Reset();
            Save();
        }

        // --------------------------------------------
       
        private void OnFirstRun(object sender, EventArgs e)
        {
            // After the defaults are saved, this records BuildInfo.BundleVersion, so
            // GetBundleVersion returns the version that ran first until SetBundleVersion is called
            // again.
            ResetGameData();
            SetBundleVersion(BuildInfo.BundleVersion);
        }

        /// <summary>
        /// Checks IsFirstRunKey
        /// </summary>
        /// <returns><c>true</c>, if first run was gotten, <c>false</c> otherwise.</returns>
        public bool GetFirstRun ()
        {
            // Only a stored 0 counts as a first run; once SetFirstRun writes 1, this returns
            // false.
            return EncryptedPlayerPrefs.GetInt(SaveDataKeys.IsFirstRunKey) == 0; // 0 means it's true
        }

        /// <summary>
        /// Sets the first run so that it becomes 1.
        /// </summary>
        public void SetFirstRun ()
        {
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.IsFirstRunKey, 1); // 1 means it's false, i.e. already ran at least once
        }

        // --------------------------------------------

        private void OnGameUpdated(object sender, EventArgs e)
        {
            // Clearing the flag makes GetRatedGame return false after each game update.
            SetRatedGame(false); // set it false and the rate game dialog will show up again
        }

        // --------------------------------------------

        public bool GetSharedOnFacebook()
        {
            // Each get/set pair below stores its flag as 1, and each get returns true only for
            // exactly 1; only SetRatedGame can write 0, so the other flags cannot be cleared here.
            return EncryptedPlayerPrefs.GetInt(SaveDataKeys.HasSharedOnFacebookKey) == 1; 
        }

        public void SetSharedOnFacebook()
        {
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.HasSharedOnFacebookKey, 1); 
        }

        // --------------------------------------------

        public bool GetRestoredPurchases()
        {
            return EncryptedPlayerPrefs.GetInt(SaveDataKeys.HasRestoredPurchasesKey) == 1; 
        }

        public void SetRestoredPurchases()
        {
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.HasRestoredPurchasesKey, 1); 
        }

        // --------------------------------------------

        public bool GetRemovedAds()
        {
            return EncryptedPlayerPrefs.GetInt(SaveDataKeys.HasRemovedAdsKey) == 1; 
        }

        public void SetRemovedAds()
        {
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.HasRemovedAdsKey, 1); 
        }

        // --------------------------------------------

        public bool GetRatedGame()
        {
            return EncryptedPlayerPrefs.GetInt(SaveDataKeys.HasRatedGameKey) == 1; 
        }

        public void SetRatedGame(bool ratedGame)
        {
            EncryptedPlayerPrefs.SetInt(SaveDataKeys.HasRatedGameKey, ratedGame ? 1 : 0); 
        }

        // --------------------------------------------

        public float GetBundleVersion()
        {
            // The bundle version is stored as a float, written by OnFirstRun from
            // BuildInfo.BundleVersion.
            return EncryptedPlayerPrefs.GetFloat(SaveDataKeys.BundleVersionKey); 
        }

        public void SetBundleVersion(float bundleVersion)
        {
            EncryptedPlayerPrefs.SetFloat(SaveDataKeys.BundleVersionKey, bundleVersion); 
        }
    }
}
