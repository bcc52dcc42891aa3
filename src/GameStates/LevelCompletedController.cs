/*
 * Tracks the level's play time and turns it into the completion screen: elapsed time, best time, a
 * 0–3 star rating and the next-level unlock are computed and saved through Settings, then shown on
 * the panel GameStateController hands to DisplayLevelStat. It also shares the result to Facebook:
 * it logs in first if needed, posts a feed link whose query carries category, level, stars, time,
 * progress and gender, and reacts to the share result by showing a fail or success image for two
 * seconds.
 */
using BackgroundJobs;
using City;
using Cameras;
using Common;
using GameStates;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using Facebook.Unity;
using System;

namespace GameStates
{
    public class LevelCompletedController : MonoBehaviour
    {
        public Text 
            BestTimeText,
            LevelTimeText,
            LevelCompleteText,
            RetryBtnText,
            NextButtonText,
            ShareBtnText;

        public Image 
            Star1, 
            Star2, 
            Star3,
            LoadingImage,
            FailImage,
            SuccessImage;

        /// <summary>
        /// Seconds since Start, advanced only in FixedUpdate, so it stops while timeScale is 0.
        /// </summary>
        private float _clock;
        private int _levelStars;
        private string _levelTimeFormatted;
        private string _bestTimeFormatted;

        #region Property
        private static LevelCompletedController _instance;

        public static LevelCompletedController GetInstance()
        {
            if (_instance == null)
            {
                return FindObjectOfType<LevelCompletedController>();
            }

            return _instance;
        }
        #endregion

        void Start()
        {
            _instance = this;
            _clock = 0f;

            Common.Loc.SetTextMedium(this.LevelCompleteText, "game_level_complete", string.Empty, string.Empty);
            Common.Loc.SetTextLarge(this.ShareBtnText, "action_share_achievement", string.Empty, string.Empty);
            Common.Loc.SetTextMedium(this.RetryBtnText, "action_retry", string.Empty, string.Empty);
            Common.Loc.SetTextMedium(this.NextButtonText, "action_next_level", string.Empty, string.Empty);
        }

        void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so each call adds one
            // physics step of scaled time.
            _clock += Time.deltaTime;
        }

        public void DisplayLevelStat(GameObject levelStatPanel)
        {
            // The calculation must come before UpdateStats, which reads the fields it fills.
            CalculateLevelTime();
            UpdateStats();
            levelStatPanel.SetActive(true);
        }

        public void CalculateLevelTime()
        {
            // The clock is truncated and reduced by 2 seconds; e.g. 47.8 seconds becomes 45.
            var levelTime = (int) _clock - 2;
            int bestTime;
            // Only a lower time replaces a stored best; the first completion stores its own time.
            if (Settings.HasBestTimeForThisLevel())
            {
                bestTime = Settings.GetBestTimeForCurrentLevel();
                if (levelTime < bestTime)
                {
                    Settings.SaveBestTimeForCurrentLevel(levelTime);
                    bestTime = levelTime;
                }
            }
            else
            {
                bestTime = levelTime;
                Settings.SaveBestTimeForCurrentLevel(levelTime);
            }

            _levelTimeFormatted = Settings.FormatTime(levelTime);
            _bestTimeFormatted = Settings.FormatTime(bestTime);
            // Stars follow the best time, not this run's, so a slow replay does not lower them;
            // SetStars also saves them.
            SetStars(bestTime);
            Settings.UnlockNextLevel();
        }

        public void SetStars(int time)
        {
            var levelTimes = StarsManager.StarTime(Settings.GetCurrentLevel());
            // levelTimes holds the upper limits for three, two and one star; with limits {60, 90,
            // 120}, a best of 75 gives 2 stars and 130 gives 0.
            _levelStars = time <= levelTimes[0] ? 3 : time <= levelTimes[1] ? 2 : time <= levelTimes[2] ? 1 : 0;
            Settings.SaveStarsForCurrentLevel(_levelStars);
        }

        private void UpdateStats()
        {
            Star1.enabled = _levelStars >= 1;
            Star2.enabled = _levelStars >= 2;
            Star3.enabled = _levelStars >= 3;

            LevelTimeText.text = _levelTimeFormatted;
            BestTimeText.text = "Best: " + _bestTimeFormatted;
        }

        private static bool IsFbLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        private string GetApiLink()
        {
            string vehicle = Settings.GetCurrentVehicle();
            // Strips the vehicle prefix from the level id, e.g. "lev_b12" with vehicle "lev_b"
            // leaves "12".
            string level = Settings.GetCurrentLevel().Replace(vehicle, string.Empty);
            string category = Settings.GetCategory(vehicle);
    
            float progress = GetProgress();
            string gender = Settings.GetGender();

            string link = $"https://games.example/api/nepal-driving-test/level-complete/?category={category}&level={level}&stars={_levelStars}&time={_levelTimeFormatted}&progress={progress}&gender={gender}";

            Settings.PrintLog(link);
            return link;
        }

        public void OnClickFacebookShare()
        {
             StartCoroutine(ShareLinkOnFacebook());
        }

        private IEnumerator ShareLinkOnFacebook()
        {
            if (!FB.IsLoggedIn)
            {
                FacebookController.Instance.FBlogin();
                // WaitUntil checks IsFbLoggedIn each frame, so the share starts only after login
                // has completed.
                yield return new WaitUntil(IsFbLoggedIn);                   
            }

            ShareFeed();

        }

        private static IEnumerator ShowImage(Image img, float time)
        {
            img.gameObject.SetActive(true);
            // Forces timeScale to 1 so the scaled wait below can run out and the image is hidden
            // again.
            Time.timeScale = 1f;
            yield return new WaitForSeconds(time);
            img.gameObject.SetActive(false);
        }
#region FaceBook

        private void ShareFeed()
        {
            FB.FeedShare(
                   link: new Uri(this.GetApiLink()),
                   mediaSource: string.Empty,
                 linkName: "this is the title for screenshot share",
                 linkCaption: "this is the caption for screenshot",
                 linkDescription: "this is the link description for screenshot",
                picture: null,
                callback: ShareCallback
               );
        }

        private void ShareCallback(IResult result)
        {
            // Cancelled and error results both show FailImage; a result with neither and no raw
            // response changes nothing.
            if (result.Cancelled)
            {
                Settings.PrintLog("Share cancelled");
                LoadingImage.gameObject.SetActive(false);
                StartCoroutine(ShowImage(FailImage, 2));
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                Settings.PrintLog("Error on share");
                LoadingImage.gameObject.SetActive(false);
                StartCoroutine(ShowImage(FailImage, 2));

            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                Settings.PrintLog("Success on share");
                LoadingImage.gameObject.SetActive(false);
                StartCoroutine(ShowImage(SuccessImage, 2));
            }
        }

#endregion

        /// <summary>
        /// Each unlocked level past the first counts 3%, capped at 100; passing the trial forces
        /// 100.
        /// </summary>
        private static float GetProgress()
        {
            // With unlocked level 10 the progress is 9 × 3 = 27; with 40 it would be 117, clipped
            // to 100.
            var unlockedLevel = Settings.GetUnlockedLevel() - 1;
            var progress = unlockedLevel * 3f;

            if (Settings.GetTrialPass())
            {
                progress = 100f;
            }

            return Math.Min(100f, progress);
        }
    }

}
