/*
 * Wraps PlayerPrefs for sound, music, language, quality and gender. Static accessors read and
 * write the prefs, with defaults of sound on, music on, English and "Low" when a key is missing.
 * The instance handlers flip or set a preference, apply it to the sound controller, Loc or
 * QualitySettings, and ask MainMenuController1 to redraw the matching icon.
 */
using UnityEngine;

namespace MainMenu
{
    public class PreferencesController : MonoBehaviour
    {
        private static PreferencesController _instance;

        public static PreferencesController GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PreferencesController>();
            }

            return _instance;
        }

        public static bool IsSoundOn()
        {
            return PlayerPrefs.GetInt("pref_sound", 1) == 1;
        }

        public static bool IsMusicOn()
        {
            return PlayerPrefs.GetInt("pref_music", 1) == 1;
        }

        public static void SetSoundOn(bool on)
        {
            PlayerPrefs.SetInt("pref_sound", on ? 1 : 0);
        }

        public static void SetMusicOn(bool on)
        {
            PlayerPrefs.SetInt("pref_music", on ? 1 : 0);
        }

        public static string GetLang()
        {
            return PlayerPrefs.GetString("pref_language", "e");
        }

        public void ToggleSound()
        {
            var isSoundOn = IsSoundOn();
            PlayerPrefs.SetInt("pref_sound", isSoundOn ? 0 : 1);
            MainMenuController1.GetInstance().UpdateSoundIcon(!isSoundOn);
            BackgroundJobs.SoundController.GetInstance().SetSound(!isSoundOn);
            // The toggle sound plays only when sound was off before, that is, right after
            // switching it on. Switching sound off is silent.
            if (!isSoundOn)
                BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
        }

        public void ToggleMusic()
        {
            // Unlike ToggleSound, the click plays before the flip. PlayContinuous then restarts
            // the menu music under the new setting.
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            var isMusicOn = IsMusicOn();
            PlayerPrefs.SetInt("pref_music", isMusicOn ? 0 : 1);
            MainMenuController1.GetInstance().UpdateMusicIcon(!isMusicOn);
            BackgroundJobs.SoundController.GetInstance().SetMusic(!isMusicOn);
            BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_LEVELMENU_BG);
        }

        /// <summary>
        /// Each language setter writes the pref and Loc, reloads the font, redraws the whole menu,
        /// then collapses the language buttons. SetHindi pairs Hindi with the Nepali font.
        /// </summary>
        public void SetEnglish()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            PlayerPrefs.SetString("pref_language", "e");
            Common.Loc.CurrentLang = "e";
            Common.Loc.CurrentFont = Common.Loc.EnFont;
            Common.Loc.LoadFont();
            MainMenuController1.GetInstance().UpdateIcons();
            LanguageBtnSlider.GetInstance().CollapseButtons();
        }

        public void SetNepali()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            PlayerPrefs.SetString("pref_language", "n");
            Common.Loc.CurrentLang = "n";
            Common.Loc.CurrentFont = Common.Loc.NpFont;
            Common.Loc.LoadFont();
            MainMenuController1.GetInstance().UpdateIcons();
            LanguageBtnSlider.GetInstance().CollapseButtons();
        }

        public void SetHindi()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            PlayerPrefs.SetString("pref_language", "h");
            Common.Loc.CurrentLang = "h";
            Common.Loc.CurrentFont = Common.Loc.NpFont;
            Common.Loc.LoadFont();
            MainMenuController1.GetInstance().UpdateIcons();
            LanguageBtnSlider.GetInstance().CollapseButtons();
        }

        public void ToggleQuality()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            var qualityLevels = QualitySettings.names;
            var qualityLevel = _getLastQualityIndex();
            // Steps to the next tier and wraps. Example: with names Low, Medium, High and "High"
            // saved, index 2 is the last one, so the next index is 0 and "Low" is saved and
            // applied.
            qualityLevel = qualityLevel >= qualityLevels.Length - 1 ? 0 : qualityLevel + 1;
            // The tier is stored by name, not index, and is mapped back to an index on every read.
            PlayerPrefs.SetString("gamequality", qualityLevels[qualityLevel]);
            QualitySettings.SetQualityLevel(qualityLevel);
            MainMenuController1.GetInstance().UpdateQualityIcon(qualityLevels[qualityLevel]);


        }

        public static void SetQualityLevel()
        {
            QualitySettings.SetQualityLevel(_getLastQualityIndex());
        }

        /// <summary>
        /// Maps the saved quality name to an index into QualitySettings.names.
        /// </summary>
        private static int _getLastQualityIndex()
        {
            var qualityLevels = QualitySettings.names;
            var quality = GetQuality();

            // These starting indexes stay in place for any of the three names the loop does not
            // find.
            int l = 0;
            int m = 1;
            int h = 2;

            for (int i = 0; i < qualityLevels.Length; i++)
            {
                if (qualityLevels[i].Equals("Low"))
                    l = i;
                else if (qualityLevels[i].Equals("Medium"))
                    m = i;
                else if (qualityLevels[i].Equals("High"))
                    h = i;
            }

            // Any other saved level keeps its own index; an unknown saved name falls back to the
            // medium index.
            var saved = System.Array.IndexOf(qualityLevels, quality);
            // Example: names Low, Medium, High, Ultra with "Ultra" saved. It matches neither Low
            // nor High, so IndexOf returns 3 and that tier is used.
            return quality.Equals(qualityLevels[l]) ? l : quality.Equals(qualityLevels[h]) ? h : saved >= 0 ? saved : m;
        }

        public static string GetQuality()
        {
            return PlayerPrefs.GetString("gamequality", "Low");
        }

        public void ToggleGender()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            // The new gender is passed straight to the icon rather than read back from Settings.
            var isMale = Common.Settings.IsMale();
            Common.Settings.SetGender(isMale ? "F" : "M");
            MainMenuController1.GetInstance().UpdateGenderIcon(!isMale);
        }
    }
}
