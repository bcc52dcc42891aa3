/*
 * Keeps game preferences and progress in PlayerPrefs under string keys built from a vehicle prefix
 * such as "lev_b" and a level number, and also holds static values that live only while the app
 * runs. The current vehicle and current level are stored as separate keys. Several methods without
 * a vehicle argument read the current vehicle first and then delegate to their "For" variant.
 * Level numbers are recovered by stripping the vehicle prefix from the level name and parsing what
 * is left, so the two keys must agree. Unlocking a level also moves the Firebase messaging topic
 * subscription to the newest unlocked level.
 */
using System;
using UnityEngine;

namespace Common
{
    public class Settings : MonoBehaviour
    {
        /// <summary>
        /// Static and never written to PlayerPrefs, so these values are shared by every scene and
        /// instance but return to their defaults each time the app launches.
        /// </summary>
        public static bool IsTiltControl;
        public static Color CarColor;
        public static Color BusColor;
        public static int ColorIndexCar;
        public static int ColorIndexBus;

        /// <summary>
        /// Both panels must be assigned in the Inspector, because Start hides them and a missing
        /// reference throws there.
        /// </summary>
        public GameObject HelpScreenImg;
        public GameObject AboutPanel;

        private void Start()
        {
            // Writes the language only when none is stored, so a language chosen later is not
            // overwritten on each scene load.
            if (!PlayerPrefs.HasKey("pref_language"))
            {
                PlayerPrefs.SetString("pref_language", "e");
            }

            HideHelpScreen();
            HideAbout();
        }

        /// <summary>
        /// Static so any class can log through it; output appears only in development builds or the
        /// editor, so release builds print nothing.
        /// </summary>
        public static void PrintLog(string log)
        {
            if (Debug.isDebugBuild || Application.isEditor)
            {
                print(log);
            }
        }

        public void ShowHelpScreen()
        {
            HelpScreenImg.SetActive(true);
        }

        public void HideHelpScreen()
        {
            HelpScreenImg.SetActive(false);
        }

        public void ShowAbout()
        {
            AboutPanel.SetActive(true);
        }

        public void HideAbout()
        {
            AboutPanel.SetActive(false);
        }

        #region Vehicle methods

        public static string GetCurrentVehicle()
        {
            return PlayerPrefs.GetString("current_vehicle", "lev_b");
        }

        public static void SetCurrentVehicle(string vehicle)
        {
            PlayerPrefs.SetString("current_vehicle", vehicle);
        }

        #endregion

        #region Level methods

        public static string GetCurrentLevel()
        {
            // Falls back to "lev_b1", level 1 of the default vehicle, when no level has been
            // stored yet.
            return PlayerPrefs.GetString("current_level", "lev_b1");
        }

        public static void SetCurrentLevelFor(string vehicle, int level)
        {
            // The level name is the vehicle prefix followed by the number: vehicle "lev_b" with
            // level 3 gives "lev_b3".
            PlayerPrefs.SetString("current_level", vehicle + level);
        }

        public static void SetCurrentLevel(int level)
        {
            var vehicle = GetCurrentVehicle();
            SetCurrentLevelFor(vehicle, level);
        }

        public static int GetUnlockedLevelFor(string vehicle)
        {
            // The unlocked count for each vehicle is stored under "<vehicle>_u", for example
            // "lev_b_u", and reads as 0 when never set.
            return PlayerPrefs.GetInt(vehicle + "_u", 0);
        }

        public static int GetUnlockedLevel()
        {
            var vehicle = GetCurrentVehicle();
            return GetUnlockedLevelFor(vehicle);
        }

        public static void UnlockNextLevel()
        {
            var vehicle = GetCurrentVehicle();
            var level = GetCurrentLevel();
            UnlockNextLevelFor(vehicle, level);
        }

        public static void UnlockNextLevelFor(string vehicle, string level)
        {
            // Strips the vehicle prefix to get the number, so "lev_b3" minus "lev_b" gives 3. A
            // level of another vehicle, such as "lev_a3", keeps its letters and int.Parse throws
            // FormatException.
            var playedLevelNumber = int.Parse(level.Replace(vehicle, string.Empty));
            var unlockedLevelNumber = GetUnlockedLevelFor(vehicle);
            // Only finishing the newest unlocked level raises the count. With 3 unlocked, playing
            // level 3 stores 4, while replaying level 2 changes nothing.
            if (playedLevelNumber == unlockedLevelNumber)
            {
                PlayerPrefs.SetInt(vehicle + "_u", unlockedLevelNumber + 1);

                Firebase.Messaging.FirebaseMessaging.UnsubscribeAsync(vehicle + playedLevelNumber);
            }

            // The subscribed topic is the newest unlocked level's. These async calls are not
            // awaited, so failures are not seen here.
            Firebase.Messaging.FirebaseMessaging.UnsubscribeAsync("Installed");
            // Reads the count back after any write, so in the example above the new topic is
            // "lev_b4".
            Firebase.Messaging.FirebaseMessaging.SubscribeAsync(vehicle + GetUnlockedLevelFor(vehicle));
        }

        public static int GetCurrentLevelNumber()
        {
            var vehicle = GetCurrentVehicle();
            var level = GetCurrentLevel();
            // Throws FormatException when the current level does not begin with the current
            // vehicle's prefix.
            return int.Parse(level.Replace(vehicle, string.Empty));
        }

        public static int IncrementCurrentLevel()
        {
            var levelNumber = GetCurrentLevelNumber();
            SetCurrentLevelFor(GetCurrentVehicle(), levelNumber + 1);
            // Stores and returns the next number without checking it against the unlocked count or
            // the last level.
            return levelNumber + 1;
        }

        public static string GetCategory(string level)
        {
            // Prefixes are tested in the order A, K, G; any other name, including an unknown one,
            // counts as "B".
            return level.StartsWith("lev_a") ? "A" : level.StartsWith("lev_k") ? "K" : level.StartsWith("lev_g") ? "G" : "B";
        }

        #endregion

        public static float GetProgressFor(string vehicle)
        {
            var unlockedLevel = GetUnlockedLevelFor(vehicle);
            // Vehicles starting with "lev_b" or "lev_g" divide by 11 and all others by 9. For
            // example, 5 unlocked out of 11 gives 0.4545, which rounds to 0.45, and 12 gives 1.09,
            // which is capped at 1.
            var divisor = vehicle.StartsWith("lev_b") ? 11f : vehicle.StartsWith("lev_g") ? 11f : 9f;
            var progress = unlockedLevel * 1.0f / divisor;
            return (float)Math.Min(Math.Round(progress, 2), 1);
        }

        public static void SetTrialPass(string vehicle)
        {
            // Stored as 1 under "<vehicle>_pass"; GetTrialPassFor treats any other value, or no
            // value, as false.
            PlayerPrefs.SetInt(vehicle + "_pass", 1);
        }

        public static bool GetTrialPassFor(string vehicle)
        {
            return PlayerPrefs.GetInt(vehicle + "_pass", 0) == 1;
        }

        public static bool GetTrialPass()
        {
            var vehicle = GetCurrentVehicle();
            return GetTrialPassFor(vehicle);
        }

        public static bool IsLastLevel()
        {
            var level = GetCurrentLevel();
            var vehicle = GetCurrentVehicle();

            PrintLog("Is last level for " + level);

            var isLastLevel = false;
            // The category comes from the level's prefix, but the number comes from stripping the
            // vehicle's prefix. Levels A and K end at 8, B and G end at 10, and any other prefix
            // gives false.
            if (level.StartsWith("lev_a"))
            {
                isLastLevel = int.Parse(level.Replace(vehicle, string.Empty)) == 8;
            }
            else if (level.StartsWith("lev_k"))
            {
                isLastLevel = int.Parse(level.Replace(vehicle, string.Empty)) == 8;
            }
            else if (level.StartsWith("lev_b"))
            {
                isLastLevel = int.Parse(level.Replace(vehicle, string.Empty)) == 10;
            }
            else if (level.StartsWith("lev_g"))
            {
                isLastLevel = int.Parse(level.Replace(vehicle, string.Empty)) == 10;
            }

            return isLastLevel;
        }

        public static bool HasBestTimeForThisLevel()
        {
            // HasKey is needed because GetInt returns 0 for a missing key, and that cannot be told
            // apart from a stored time of 0.
            var key = GetCurrentLevel() + "_b";
            return PlayerPrefs.HasKey(key);
        }

        public static int GetBestTimeForCurrentLevel()
        {
            var key = GetCurrentLevel() + "_b";
            // Returns 0 when no best time is stored, so call HasBestTimeForThisLevel first.
            return PlayerPrefs.GetInt(key);
        }

        public static void SaveBestTimeForCurrentLevel(int time)
        {
            var key = GetCurrentLevel() + "_b";
            PlayerPrefs.SetInt(key, time);
        }

        public static string GetLevelName(string vehicle, int level)
        {
            return vehicle + level;
        }

        public static int GetStarsForLevel(string levelName)
        {
            // Stars are stored under "<level>_s", and a level never saved reads as 0.
            return PlayerPrefs.GetInt(levelName + "_s");
        }

        public static int GetStarsFor(string vehicle, int level)
        {
            // Uses the same key as GetLevelName(vehicle, level) plus "_s".
            return PlayerPrefs.GetInt(vehicle + level + "_s");
        }

        public static void SaveStarsForCurrentLevel(int stars)
        {
            var key = GetCurrentLevel() + "_s";
            PlayerPrefs.SetInt(key, stars);
        }

        #region Gender

        public static string GetGender()
        {
            return PlayerPrefs.GetString("pref_gender", "M");
        }

        public static void SetGender(string gender)
        {
            PlayerPrefs.SetString("pref_gender", gender);
        }

        public static bool IsMale()
        {
            // An unset value defaults to male; any stored value other than "M" counts as not male.
            return PlayerPrefs.GetString("pref_gender", "M") == "M";
        }

        #endregion

        public static string FormatTime(int time)
        {
            // Splits whole seconds into zero-padded minutes and seconds, so 125 gives "02:05"; at
            // 6000 seconds or more the minutes take three digits.
            var min = time / 60;
            var sec = time % 60;
            return (min < 10 ? "0" : string.Empty) + min + ":" + (sec < 10 ? "0" : string.Empty) + sec;
        }
    }
}
