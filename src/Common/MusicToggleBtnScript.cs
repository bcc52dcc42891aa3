/*
 * Toggles background music from a button. Start reads the saved setting through the preferences
 * controller and shows the matching icon. Each click plays a toggle sound, flips the flag, saves
 * it, swaps the icons and passes the new state to the shared sound controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class MusicToggleBtnScript : MonoBehaviour
    {
        public Image MusicOnIcon;

        public Image MusicOffIcon;

        private Button _musicToggleBtn;

        private bool _isMusicOn;

        // Use this for initialization
        void Start()
        {
            _musicToggleBtn = GetComponent<Button>();
            _isMusicOn = MainMenu.PreferencesController.IsMusicOn();
            _musicToggleBtn.onClick.AddListener(ToggleMusic);
            SetMusicIcon();
        }

        private void ToggleMusic()
        {
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_TOGGLE);
            bool wasMusicOn = _isMusicOn;
            _isMusicOn = !_isMusicOn;
            // Saves the new state, since wasMusicOn still holds the old one; e.g. music on before
            // the click stores 0.
            PlayerPrefs.SetInt("pref_music", wasMusicOn ? 0 : 1);
            SetMusicIcon();
            BackgroundJobs.SoundController.GetInstance().SetMusic(!wasMusicOn);
            // The level-menu music is restarted after the music setting has been applied.
            BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_LEVELMENU_BG);
        }

        private void SetMusicIcon()
        {
            MusicOnIcon.enabled = _isMusicOn;
            MusicOffIcon.enabled = !_isMusicOn;
        }
    }
}
