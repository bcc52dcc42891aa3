using Common;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    /// <summary>
    /// Singleton-style panel that prompts for an app update when the scene starts.
    /// </summary>
    public class UpdateCheckerPanel : MonoBehaviour
    {
        private static UpdateCheckerPanel _instance;

        //Declare the gameobject of MessagePanel in Inspector
        public GameObject Panel;           //Panel that is shown if some update is available
        public Text UpdateTitle;           //Title of Panel
        public Text MessageText;           //Message that is shown to user
        public Text UpdateButtonText;      //Text in Update Button

        public static UpdateCheckerPanel GetInstance()
        {
            // Falls back to a scene search when asked for before Start has run and set the cached
            // instance.
            return _instance == null ? FindObjectOfType<UpdateCheckerPanel>()  : _instance;
        }

        private void Start()
        {
            // The instance is cached first, so anything the version check calls during this frame
            // can reach this panel.
            _instance = this;
            // The panel is shown before the version check begins, and Cancel only hides it again.
            Show();
            StartCoroutine(Util.CheckForNewVersion());    //check if update is available
        }


        /***
         * Update button shifts user to play store to update to newest version
         */
        public void OnClickUpdate()
        {
            Application.OpenURL(Const.RemoteAppLink);
        }

        /***
         * Cancel button hides the update panel
         */
        public void OnClickCancel()
        {
            Panel.SetActive(false);
        }

        private void Show()
        {
            // Sound index 10 is the one this panel plays on opening.
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_NOTIFICATION);
            Panel.SetActive(true);
            // Each of these calls takes a localization key plus two extra string arguments, passed
            // empty here.
            Loc.SetTextLarge(UpdateTitle, "menu_update_title", string.Empty, string.Empty);
            Loc.SetTextMedium(MessageText, "menu_update_detail", string.Empty, string.Empty);
            Loc.SetTextMedium(UpdateButtonText, "menu_update_button", string.Empty, string.Empty);
        }

    }
}
