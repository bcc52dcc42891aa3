/*
 * Main-menu exit dialog: Show opens the panel with a popup sound and localised title, detail and
 * button texts, OnClickExit quits the application, and OnClickCancel or Hide close it.
 */
using BackgroundJobs;
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    public class ExitConfirmation : MonoBehaviour
    {
        public GameObject Panel;
        public Text 
            MessageTitle, 
            MessageText,
            ExitText;

        private static ExitConfirmation _instance;

        public static ExitConfirmation GetInstance()
        {
            if (_instance == null)
            {
                return FindObjectOfType<ExitConfirmation>();
            }


            return _instance;
        }

        void Start()
        {
            _instance = this;
        }

        public void OnClickExit()
        {
            Application.Quit();
        }

        public void OnClickCancel()
        {
            // Closes without a sound, unlike Hide, which plays the popup sound.
            Panel.SetActive(false);
        }

        public void Show()
        {
            // A panel that is already open is left alone, so repeated calls neither replay the
            // sound nor rewrite the texts.
            if (!Panel.activeSelf)
            {
                SoundController.GetInstance().PlayOnce(SoundController.SOUND_POPUP);
                Panel.SetActive(true);
                Loc.SetTextLarge(this.MessageTitle, "menu_exit_title", string.Empty, string.Empty);
                Loc.SetTextMedium(this.MessageText, "menu_exit_detail", string.Empty, string.Empty);
                // The exit button reuses the title key.
                Loc.SetTextMedium(this.ExitText, "menu_exit_title", string.Empty, string.Empty);
            }
        }

        public void Hide()
        {
            SoundController.GetInstance().PlayOnce(SoundController.SOUND_POPUP);
            Panel.SetActive(false);
        }
    }
}
