/*
 * Controls the main menu screen. On start it shows the first-run language dialog when needed,
 * restores time scale, refreshes vehicle progress, icons, sound and ads, and decides whether to
 * offer the connect, feedback and update prompts. Other menu scripts reach it through GetInstance
 * to redraw icons after changing a preference. Update routes the back key through open panels in a
 * fixed priority. FixedUpdate spins a sync icon while the Downloading pref is 1. ResetSettings
 * wipes all PlayerPrefs and reruns the same setup.
 */
using Common;
using Firebase.Messaging;
using LitJson;
using OfflineAds.Scripts;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MainMenu
{
    public class MainMenuController1 : MonoBehaviour
    {
        public Text MainTitleText;
        public Text MoreGamesText;
        public Text ModeTrialText;
        public Text ModeMcqText;
        public Text ModeSignText;
        public Text UpdateNotifText;
        public Text FeedbackNotifText;
        public Text FeedbackButtonText;
        public Text FeedbackDetailText;
        public Text FeedbackNotNowText;
        public Button MusicToggleButton;
        public Button SoundToggleButton;
        public Button LanguageToggleButton;
        public Button QualityToggleButton;
        public Button GenderToggleButton;
        public Sprite FlagEnImg;
        public Sprite FlagNpImg;
        public Sprite FlagInImg;
        public Sprite SoundOnImg;
        public Sprite SoundOffImg;
        public Sprite MusicOnImg;
        public Sprite MusicOffImg;
        public Sprite LowIcon;
        public Sprite HighIcon;
        public Sprite MediumIcon;
        public Sprite MaleIcon;
        public Sprite FemaleIcon;

        public GameObject FacebookPanel;
        public GameObject ExitPanel;
        public GameObject UpdatePanel;
        public GameObject InfoPanel;
        public GameObject VehicleSelectionPanel;
        public GameObject FeedbackPanel;

        public GameObject UpdateNotifButton;
        public GameObject FeedbackNotifButton;
        public GameObject LanguageSelectionPanel;

        private static MainMenuController1 _instance;
        public GameObject SyncPanel;
        public Image SyncImage;

        private string _jUrlImage;
        private string _jUrlNoImage;
        private string _jUrlLongQa;
        private string _jstringNoImg;
        private string _jstringImage;
        private string _jstringLongQa;
        private JsonData _jData;
        private float _fileVersion;

        /// <summary>
        /// Returns the cached instance. Before Awake has set it, this searches the scene on every
        /// call without storing the result.
        /// </summary>
        public static MainMenuController1 GetInstance()
        {
            return _instance == null ? FindObjectOfType<MainMenuController1>() : _instance;
        }


        void Awake()
        {
            if (_instance == null)
                _instance = this;
            else if (_instance != this)
                Destroy(_instance);

            BackgroundJobs.SoundController.GetInstance().EngineSoundSource.Stop();  // in case this is where we return from
            BackgroundJobs.SoundController.GetInstance().GameSoundSource.Stop();
        }

        void Update()
        {
            // GetKeyDown is true for one rendered frame, so it is polled here, not per physics step.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                EscapePressed();
            }
        }

        void FixedUpdate()
        {
            // The Downloading pref is set elsewhere and polled once per physics step. Each step
            // turns the icon 5 degrees clockwise about its own position, so its speed follows the
            // fixed timestep rate.
            if (PlayerPrefs.GetInt("Downloading", 0) == 1)
            {
                SyncImage.enabled = true;
                SyncImage.transform.RotateAround(SyncImage.transform.position, Vector3.forward, -5.0f);
            }
            else
            {
                SyncImage.enabled = false;
            }
        }

        void Start()
        {
            // The dialog is shown before _init, so the menu behind it is fully set up. The
            // dialog's confirm handler later calls UpdateIcons again with the chosen language.
            DisplayLanguageSelectionDialog();


            _init();
        }

        private void _init()
        {
            SyncPanel.SetActive(false);
            SyncImage.enabled = false;
            // Restores normal time in case a scene left time scaled. At a scale of 0, FixedUpdate
            // would not run and the sync icon would not spin.
            Time.timeScale = 1;
            // Vehicle progress and texts are refreshed before UpdateIcons, which also refreshes
            // those texts again through UpdateLanguageIcon.
            VehicleSelectionController.GetInstance().UpdateProgressBar();
            VehicleSelectionController.GetInstance().UpdateText();
            UpdateIcons();
            BackgroundJobs.AdsController.GetInstance().HideBanner();
            BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_LEVELMENU_BG);
            AdjustFacebookConnectPanelVisibility();
            _askFeedback();
            _checkUpdate();
        }

        private void DisplayLanguageSelectionDialog()
        {
            // FirstRunPrivacy stays 0 until a language is saved in the dialog. Until then, every
            // menu start shows the dialog and subscribes again to the "Installed" messaging topic
            // without waiting for the returned task.
            if (PlayerPrefs.GetInt("FirstRunPrivacy", 0) == 0)
            {
                LanguageSelectionPanel.SetActive(true);
                FirebaseMessaging.SubscribeAsync("Installed");
            }
            else
            {
                LanguageSelectionPanel.SetActive(false);
            }
        }

        private void _askFeedback()
        {
            // Needs internet and no earlier feedback, and then either more than 3 levels unlocked
            // for any vehicle or a written-test high score above 10.
            FeedbackNotifButton.SetActive(Util.IsInternetAvailable() && PlayerPrefs.GetInt("ppFeedbackGiven", 0) == 0
                                          && (Settings.GetUnlockedLevelFor("lev_b") > 3 ||
                                              Settings.GetUnlockedLevelFor("lev_a") > 3 ||
                                              Settings.GetUnlockedLevelFor("lev_k") > 3
                                              || PlayerPrefs.GetInt("HiScoreMCQ", 0) > 10));
        }

        public void OnClickShowFeedbackWindow()
        {
            FeedbackNotifButton.SetActive(false);
            FeedbackPanel.SetActive(true);
        }

        private void _checkUpdate()
        {
            // Visibility is set before the version check coroutine starts, so it reflects what
            // ShouldShowUpdatePrompt reports at this moment, not that check's outcome.
            UpdateNotifButton.SetActive(Util.ShouldShowUpdatePrompt());
            StartCoroutine(Util.CheckForNewVersion());
        }

        public void OnClickShowUpdateInfo()
        {
            UpdateNotifButton.SetActive(false);
            UpdatePanel.SetActive(true);
        }

        private void AdjustFacebookConnectPanelVisibility()
        {
            // The connect panel is offered only when not connected and some network is reachable.
            // It appears at most once per session: a session flag is set on the first offer, so
            // later menu visits in the same run keep it hidden.
            var isConnected = PlayerPrefs.GetInt("FacebookConnected", 0) == 1;
            if (!isConnected && Application.internetReachability != NetworkReachability.NotReachable)
            {
                FacebookPanel.SetActive(!SessionStore.FacebookConnectShown);
                SessionStore.FacebookConnectShown = true;
            }
            else
            {
                FacebookPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Reads each preference from PlayerPrefs and pushes it both to its icon and to the system
        /// it drives: sound and music go to the sound controller, and quality goes to
        /// QualitySettings.
        /// </summary>
        public void UpdateIcons()
        {
            UpdateLanguageIcon(PreferencesController.GetLang());

            var isSoundOn = PreferencesController.IsSoundOn();
            UpdateSoundIcon(isSoundOn);
            BackgroundJobs.SoundController.GetInstance().SetSound(isSoundOn);

            var isMusicOn = PreferencesController.IsMusicOn();
            UpdateMusicIcon(isMusicOn);
            BackgroundJobs.SoundController.GetInstance().SetMusic(isMusicOn);

            UpdateQualityIcon(PreferencesController.GetQuality());
            // SetQualityLevel re-reads the saved name. After ResetSettings, GetQuality falls back
            // to "Low", so both the icon and the applied tier become Low.
            PreferencesController.SetQualityLevel();

            UpdateGenderIcon(Settings.IsMale());
        }

        public void UpdateQualityIcon(string quality)
        {

            // Any name other than Low or High, including Medium or another tier, shows the medium
            // icon.
            QualityToggleButton.GetComponent<Image>().sprite = quality.Equals("Low") ? LowIcon :
                quality.Equals("High") ? HighIcon : MediumIcon;
        }


        public void UpdateSoundIcon(bool on)
        {
            SoundToggleButton.GetComponent<Image>().sprite = !on ? SoundOffImg : SoundOnImg;
        }

        public void UpdateMusicIcon(bool on)
        {
            MusicToggleButton.GetComponent<Image>().sprite = !on ? MusicOffImg : MusicOnImg;
        }

        public void UpdateLanguageIcon(string lang)
        {
            // Loc fills these texts in the current language, which callers set before calling
            // here. The lang argument itself only chooses the flag.
            Common.Loc.SetTextLarge(MainTitleText, "menu_title");
            Common.Loc.SetTextSmall(MoreGamesText, "menu_more_games");
            Common.Loc.SetTextLarge(ModeTrialText, "driving_test");
            Common.Loc.SetTextLarge(ModeSignText, "signs_test");
            Common.Loc.SetTextLarge(ModeMcqText, "written_test");
            Common.Loc.SetTextSmall(FeedbackNotifText, "menu_feedback_send");
            Common.Loc.SetTextSmall(UpdateNotifText, "menu_update_button");
            Common.Loc.SetTextMedium(FeedbackButtonText, "menu_feedback_send");
            Common.Loc.SetTextMedium(FeedbackNotNowText, "menu_feedback_later");
            Common.Loc.SetTextMedium(FeedbackDetailText, "menu_feedback_detail");

            // Nepali shows the Nepal flag and any other value, Hindi included, the India flag.
            LanguageToggleButton.GetComponent<Image>().sprite = lang == "e" ? FlagEnImg : lang == "n" ? FlagNpImg : FlagInImg;
            // The vehicle panel texts are refreshed here too, so every language change reaches
            // them through this method.
            VehicleSelectionController.GetInstance().UpdateText();
        }


        public void UpdateGenderIcon(bool isMale)
        {
            GenderToggleButton.GetComponent<Image>().sprite = isMale ? MaleIcon : FemaleIcon;
        }

        public void ShowInfo()
        {
            // In debug builds, opening the info panel also shows an interstitial ad.
            if (Debug.isDebugBuild)
                BackgroundJobs.AdsController.GetInstance().ShowInterstitalAd();
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_POPUP);
            InfoPanel.SetActive(true);
        }

        public void HideInfo()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            InfoPanel.SetActive(false);
        }

        public void OnClickVelronoLogo()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            Application.OpenURL("https://studio.example?from=android_driving_game");
        }

        public void OnClickMoreGames()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            Application.OpenURL("https://play.google.com/store/search?q=pub%3A%20Velrono%20Games&c=apps");
        }

        public void OnClickModeTrial()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            // Trial mode stays in this scene and opens vehicle selection; the two test modes load
            // the WrittenTest scene instead.
            VehicleSelectionPanel.SetActive(true);
        }

        public void OnClickModeSigns()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            // TestMode is static and set before the scene load, so the WrittenTest scene can read
            // which test to run.
            _QA.WrittenTestController.TestMode = _QA.WrittenTestController.Sign;
            UnityEngine.SceneManagement.SceneManager.LoadScene("WrittenTest");
        }

        public void OnClickModeMcq()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_SELECT);
            _QA.WrittenTestController.TestMode = _QA.WrittenTestController.Mcq;
            UnityEngine.SceneManagement.SceneManager.LoadScene("WrittenTest");
        }


        void EscapePressed()
        {
            // The back key closes the first open panel in this order: install card, update,
            // connect, info. Only when none of them is open does it show or hide the exit
            // confirmation. Example: with update and info both open, one press closes update and a
            // second press closes info.
            if (LocalAds.Instance.InstallCard.activeInHierarchy)
            {
                LocalAds.Instance.InstallCard.SetActive(false);
            }
            else if (UpdatePanel.activeInHierarchy)
            {
                UpdatePanel.SetActive(false);
            }
            else if (FacebookPanel.activeInHierarchy)
            {
                FacebookPanel.SetActive(false);
            }
            else if (InfoPanel.activeInHierarchy)
            {
                InfoPanel.SetActive(false);
            }
            else if (!ExitPanel.activeInHierarchy)
            {
                ExitConfirmation.GetInstance().Show();
            }
            else
            {
                ExitConfirmation.GetInstance().Hide();
            }
        }

        /// <summary>
        /// DeleteAll also clears FirstRunPrivacy, ppFeedbackGiven and the language. The language
        /// dialog is not shown again here, because only Start calls DisplayLanguageSelectionDialog,
        /// and the session flag keeps the connect panel hidden if it was already offered this run.
        /// </summary>
        public void ResetSettings()
        {
            PlayerPrefs.DeleteAll();
            _init();
        }
    }
}
