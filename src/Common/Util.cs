/*
 * Static helpers: a coroutine that toggles an animator flag, a once-a-day remote version check
 * with a matching update-prompt test, an internet check, a day stamp and an in-place array
 * shuffle. The version check writes "updated_version" and a day stamp to PlayerPrefs.
 * ShouldShowUpdatePrompt later compares that stored number with "game_version". GetToday's stamp
 * drives both once-a-day checks.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Common
{
    public class Util : MonoBehaviour
    {
        /// <summary>
        /// Each cycle sets the flag, waits half the gap, then inverts it. For example a gap of 2
        /// gives 1 second per state. The flag ends each cycle as !value.
        /// </summary>
        public static IEnumerator RepeatAnimation(Animator anim, string animationName, bool value, int repeatNumber, float repeatGap)
        {
            // Runs repeatNumber cycles of about repeatGap seconds each; a count of zero or less
            // returns at once.
            for (int i = 0; i < repeatNumber; i++)
            {
                anim.SetBool(animationName, value);
                yield return new WaitForSeconds(repeatGap / 2);
                anim.SetBool(animationName, !value);
                yield return new WaitForSeconds(repeatGap / 2);
            }
        }

        /// <summary>
        /// Shows update prompt when a newer version is known and internet is available
        /// </summary>
        /// <returns> Whether to show update prompt or not </returns>
        public static bool ShouldShowUpdatePrompt()
        {
            var hasInternet = IsInternetAvailable();
            if (!hasInternet)
            {
                return false;
            }

            // Both keys default to the same number, so while neither is written the prompt stays
            // hidden; only a strictly larger remote value shows it.
            var isNewVersion = PlayerPrefs.GetInt("updated_version", 20180809) > PlayerPrefs.GetInt("game_version", 20180809);

            return isNewVersion;
        }

        public static bool IsInternetAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public static IEnumerator CheckForNewVersion()
        {
            var lastUpdatedOn = PlayerPrefs.GetInt("game_version_lastchecked", 0);
            Settings.PrintLog("Last update checked: " + lastUpdatedOn);

            Settings.PrintLog("Today is: " + GetToday());
            // Fetches at most once per day stamp. The stamp is written only after a successful
            // parse, so a failed fetch is tried again on the next call.
            if (lastUpdatedOn < GetToday())
            {
                // The using declaration disposes the request when the coroutine ends, including
                // after the early yield break.
                using var connection = new WWW(Const.RemoteGameVersion);
                yield return connection;

                if (!connection.isDone)
                {
                    yield break;
                }

                try
                {
                    // Only the first line of the response is used. int.Parse throws on any
                    // non-numeric text, and the catch writes the error to the console and leaves
                    // both keys unchanged.
                    var lines = connection.text.Split('\n');
                    var versionFromRemote = lines[0];
                    var version = int.Parse(versionFromRemote);
                    PlayerPrefs.SetInt("updated_version", version);
                    PlayerPrefs.SetInt("game_version_lastchecked", GetToday());

                    Settings.PrintLog("Version from remote: " + version);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        public static bool ShouldFetch(string key)
        {
            var hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
            if (hasInternet == false)
            {
                return false;
            }

            // In the editor the day check is skipped, so every call made with internet returns
            // true.
            if (Application.isEditor)
            {
                return true;
            }

            // Nothing here writes key, so the result changes only when something else stores a day
            // stamp under it.
            var lastFetchedOn = PlayerPrefs.GetInt(key, 0);
            return lastFetchedOn < GetToday();
        }

        //Extra
        public static int GetToday()
        {
            // Year times 1000 plus day of year, so day 45 gives year*1000 + 45. A day of year
            // never reaches 1000, so stamps still compare correctly across years.
            return DateTime.Now.Year * 1000 + DateTime.Now.DayOfYear;
        }

        static System.Random _random = new System.Random();
        public static void Shuffle<T>(T[] array)
        {
            var n = array.Length;
            for (var i = 0; i < n; i++)
            {
                // Swaps position i with a random index from i to n-1, the Fisher–Yates shuffle, so
                // with uniform random numbers every ordering is equally likely; an empty array is
                // left as is.
                var randomIndex = i + _random.Next(n - i);
                T temp = array[randomIndex];
                array[randomIndex] = array[i];
                array[i] = temp;
            }
        }
    }
}
