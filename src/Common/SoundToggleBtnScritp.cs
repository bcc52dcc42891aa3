/*
 * Keeps a sound toggle button, its two icons and the "pref_sound" preference in step. Start reads
 * the preference, which defaults to on, and shows the matching icon. Each click flips the state,
 * saves it and passes it to SoundController.
 */
using BackgroundJobs;
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class SoundToggleBtnScritp : MonoBehaviour
    {
        public Image SoundOnIcon;
        public Image SoundOffIcon;

        private Button _soundToggleBtn;
        private bool _isSoundOn;

        private void Start()
        {
            _soundToggleBtn = GetComponent<Button>();
            _isSoundOn = PlayerPrefs.GetInt("pref_sound", 1) == 1;

            _soundToggleBtn.onClick.AddListener(ToggleSound);
            SetSoundIcon();
        }

        private void ToggleSound()
        {
            var wasSoundOn = _isSoundOn;
            _isSoundOn = !_isSoundOn;
            SetSoundIcon();

            PlayerPrefs.SetInt("pref_sound", wasSoundOn ? 0 : 1);
            SoundController.GetInstance().SetSound(!wasSoundOn);
            // The confirming sound plays only when sound is being turned on, after SetSound has
            // enabled it, so it can be heard.
            if (!wasSoundOn)
            {
                SoundController.GetInstance().PlayOnce(SoundController.SOUND_TOGGLE);
            }
        }

        private void SetSoundIcon()
        {
            SoundOnIcon.enabled = _isSoundOn;
            SoundOffIcon.enabled = !_isSoundOn;
        }
    }
}
