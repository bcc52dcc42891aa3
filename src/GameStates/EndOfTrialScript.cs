/*
 * Drives the end-of-trial panel. On Start it registers itself as the shared instance, picks the
 * action button by vehicle, fills four labels through Loc, and shows either the English or the
 * non-English pass image. Showing the panel records a trial pass for the current vehicle, which
 * Settings.GetTrialPass reads later.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameStates
{
    public class EndOfTrialScript : MonoBehaviour
    {
        [SerializeField]
        public Image PassImageEn;
        [SerializeField]
        public Image PassImageNp;
        public Text PassText;
        public Text ShareText;
        public Text ExitText;
        public Text LevelsBtnText;

        private static EndOfTrialScript _instance;
        public Button MainMenuBtn;
        public Button LevelsBtn;

        public static EndOfTrialScript GetInstance()
        {
            // Until Start has run, this falls back to a scene search, which returns null when no
            // instance exists.
            return _instance != null ? _instance : FindObjectOfType<EndOfTrialScript>();
        }
        // Use this for initialization
        void Start()
        {
            _instance = this;
            SetActionBtn();
            Loc.SetTextMedium(PassText, "game_trial_complete", string.Empty, string.Empty);
            Loc.SetTextMedium(ShareText, "action_share_achievement", string.Empty, string.Empty);
            Loc.SetTextMedium(ExitText, "menu_back_home", string.Empty, string.Empty);
            Loc.SetTextMedium(LevelsBtnText, "action_next_level", string.Empty, string.Empty);

            var eng = Loc.IsCurrentFontEnglish();
            // An English font shows the English image; any other font shows the Nepali one.
            PassImageEn.enabled = eng;
            PassImageNp.enabled = !eng;
        }

        public void ShowTrialCompleteScreen(GameObject panel)
        {
            panel.SetActive(true);
            Settings.SetTrialPass(Settings.GetCurrentVehicle());
        }

        private void SetActionBtn()
        {
            // Vehicles with the "lev_b" prefix get the levels button, and all others get the
            // main-menu button instead.
            if (Settings.GetCurrentVehicle().StartsWith("lev_b"))
            {
                MainMenuBtn.gameObject.SetActive(false);
                LevelsBtn.gameObject.SetActive(true);
            }
            else
            {
                MainMenuBtn.gameObject.SetActive(true);
                LevelsBtn.gameObject.SetActive(false);
            }
        }
    }
}
