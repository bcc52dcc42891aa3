/*
 * Central state hub for a level: UI buttons and other controllers call its public methods to start
 * a run, pause and resume, and raise the completed, failed, instruction-complete and
 * trial-complete panels. Each method coordinates sound, camera, ads and the panel-specific
 * controller, which it reaches through its GetInstance accessor and hands the panel to show.
 * Static GameComplete and Mistake are read across controllers, so they are reset explicitly on
 * game start, restart and continue. Pausing works through the global Time.timeScale, which must be
 * put back to 1 before any scene reload.
 */
using Common;
using BackgroundJobs;
using BikeScooterControllers;
using CarControllers;
using Cameras;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using City;

namespace GameStates
{
    public class GameStateController : MonoBehaviour
    {
        /// <summary>
        /// Static, so it survives scene loads; only the trial-complete path sets it, and
        /// OnGameStart and OnClickRestart clear it.
        /// </summary>
        public static bool GameComplete;
        public GameObject PanelPaused;
        public GameObject PanelCompleted;
        public GameObject PanelFailed;
        public GameObject PanelInstructionComplete;
        public GameObject PanelTrialPass;
        public static int Mistake;

        public Button Failed__Continue;
        public GameObject AdLoadErrorPanel;

        /// <summary>
        /// Holds the running auto-hide routine for AdLoadErrorPanel so CloseFailedToLoadAd can stop
        /// it before its timer hides the panel.
        /// </summary>
        private System.Collections.IEnumerator _coroutine;

        private static GameStateController _instance;

        public static GameStateController GetInstance()
        {
            if (_instance == null)
            {
                return FindObjectOfType<GameStateController>();
            }

            return _instance;
        }

        void Start()
        {
            _instance = this;
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnClickPause();
            }
        }

        public void OnGameStart()
        {
            // Clearing these means a fresh run starts with no mistakes, no pending failure dialog
            // and a camera that follows instead of circling.
            Mistake = 0;
            LevelFailedController.WaitingForUserAction = false;
            AdsController.GetInstance().HideBanner();
            CameraFollow.GetInstance().Revolve(false);
            GameComplete = false;
        }

        #region Level Completed Actions

        public void OnClickSwitchCamera()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.InterfaceSounds.ButtonClick);
            CameraFollow.GetInstance().NextCamera();
        }

        /// <summary>
        /// The next level is unlocked as soon as the instructions finish, before the window
        /// appears.
        /// </summary>
        public void ShowInstructionCompleteWindow()
        {
            Settings.UnlockNextLevel();
            SoundController.GetInstance().PlayOnce((int)SoundController.GameplaySounds.CarNormal);
            InstructionCompletedController.GetInstance()
                .ShowInstructionCompleteWindow(PanelInstructionComplete);
        }

        /// <summary>
        /// The camera starts revolving and the siren starts until the player continues or restarts;
        /// error is a localisation key handed on to the failed dialog.
        /// </summary>
        public void ShowLevelFailWindow(string error, GameObject vehicleObject)
        {
            SoundController.GetInstance().PlayContinuous((int)SoundController.GameplaySounds.SirenSound);
            CameraFollow.GetInstance().Revolve(true);
            LevelFailedController.GetInstance()
                .ShowContinueWindow(Failed__Continue, error, vehicleObject);
            AdsController.GetInstance().ShowBanner();
        }

        public void ShowLevelCompleteWindow()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.GameplaySounds.CarNormal);
            ScreenshotCapture.screenshotTime = true;
            LevelCompletedController.GetInstance().DisplayLevelStat(PanelCompleted);
            AdsController.GetInstance().ShowBanner();
            SoundController.GetInstance().PauseEngineSound();
        }

        public void ShowTrialCompleteWindow()
        {
            // DisplayLevelStat saves time, best time, stars and the unlock and activates
            // PanelCompleted; hiding that panel right away leaves only the trial pass panel
            // visible while the stats are still recorded.
            LevelCompletedController.GetInstance().DisplayLevelStat(PanelCompleted);
            this.PanelCompleted.SetActive(false);
            GameComplete = true;
            SoundController.GetInstance().PauseEngineSound();
            SoundController.GetInstance().PlayOnce((int) SoundController.GameplaySounds.CarNormal);
            EndOfTrialScript.GetInstance().ShowTrialCompleteScreen(PanelTrialPass);
        }

        #endregion

        #region Level Paused Action

        public void OnClickPause()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.InterfaceSounds.MenuClick);
            LevelPausedController.GetInstance().ShowLevelPausedWindow(PanelPaused);
            // A timeScale of 0 stops FixedUpdate and scaled waits, so physics, the level clock and
            // WaitForSeconds routines stay frozen until OnClickResume sets it back to 1.
            Time.timeScale = 0f;
            AdsController.GetInstance().ShowBanner();
            SoundController.GetInstance().PauseEngineSound();
        }

        public void OnClickResume()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.InterfaceSounds.MenuClick);
            PanelPaused.gameObject.SetActive(false);
            Time.timeScale = 1f;
            SoundController.GetInstance().ResumeEngineSound();
            AdsController.GetInstance().HideBanner();
        }

        public void OnClickRestart()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.InterfaceSounds.MenuClick);
            LevelFailedController.WaitingForUserAction = false;
            // LoadScene finishes at the end of the frame, so the two resets below still run first;
            // timeScale is global and would otherwise keep the reloaded scene frozen after a
            // pause.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            GameComplete = false;
            Time.timeScale = 1f;
        }

        public void OnClickNextLevel()
        {
            LevelMenuController.ShouldAnimateUnlocked = true;
            OnClickQuit();
        }

        public void OnClickQuit()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.InterfaceSounds.MenuClick);
            SoundController.GetInstance().EngineSoundSource.Stop();
            SceneManager.LoadScene("Menu-Levels");
            // Interstitials appear only once more than three levels are unlocked; with the
            // unlocked level at 3 or below the player returns to the menu without an ad.
            if (Settings.GetUnlockedLevel() > 3)
            {
                AdsController.GetInstance().ShowInterstitalAd();
            }
        }

        public void GoToMainMenu()
        {
            SoundController.GetInstance().PlayOnce((int)SoundController.InterfaceSounds.MenuClick);
            SceneManager.LoadScene("Menu-Main");
        }

        public void OnClickContinueWithAds()
        {
            // Both audio sources are paused before the check, so they stay paused on either
            // branch.
            SoundController.GetInstance().PauseEngineSound();
            SoundController.GetInstance().BgMusicSource.Pause();

            if (!AdsController.GetInstance().IsRewardReady())
            {
                this.ShowFailedToLoadAd();
            }
            else
            {
                SoundController.GetInstance().BgMusicSource.clip = SoundController.GetInstance().ReturnBgMusic();
                // Disabling Failed__Continue makes LevelFailedController pick InactiveSprite for
                // it the next time the failed window opens; RestartLevel enables it again.
                Failed__Continue.enabled = false;
                AdsController.GetInstance().HideBanner();
                AdsController.GetInstance().ShowRewaredVideoAd();
            }

        }

        /// <summary>
        /// The error panel and its timer are closed first, then the whole check repeats, so another
        /// failure starts a fresh 3.5-second display.
        /// </summary>
        public void RetryContinueWithAds()
        {
            this.CloseFailedToLoadAd();
            this.OnClickContinueWithAds();
        }

        public void CloseFailedToLoadAd()
        {
            AdLoadErrorPanel.SetActive(false);
            this.StopCoroutine(_coroutine);
        }

        /// <summary>
        /// Expects AdLoadErrorPanel's first child to hold, in order, the title Text, the message
        /// Text and the retry Button; a different child layout breaks these lookups.
        /// </summary>
        private void ShowFailedToLoadAd()
        {
            var details = AdLoadErrorPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>();
            var message = AdLoadErrorPanel.transform.GetChild(0).GetChild(1).GetComponent<Text>();
            var okButton = AdLoadErrorPanel.transform.GetChild(0).GetChild(2).GetComponent<Button>();

            // The panel is still inactive here, so its inactive children are searched too.
            var buttonText = okButton.GetComponentInChildren<Text>(true);

            Loc.SetTextLarge(details, "ad_error_title", string.Empty, string.Empty);
            Loc.SetTextMedium(message, "ad_error_msg", string.Empty, string.Empty);
            Loc.SetTextMedium(buttonText, "ad_retry", string.Empty, string.Empty);

            // The routine shows the panel and hides it after 3.5 seconds unless
            // CloseFailedToLoadAd stops it first.
            _coroutine = DisplayObjectForTime(AdLoadErrorPanel, 3.5f);
            StartCoroutine(_coroutine);
        }

        /// <summary>
        /// The wait uses scaled time, so with timeScale at 0 the panel stays up until it is closed.
        /// </summary>
        System.Collections.IEnumerator DisplayObjectForTime(GameObject panel, float time)
        {
            print("5");
            panel.SetActive(true);
            yield return new WaitForSeconds(time);
            panel.SetActive(false);
        }

        #endregion
    }
}
