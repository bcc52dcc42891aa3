/*
 * Main-menu prompt that offers a Facebook login: its texts are localised on Start, and both
 * buttons play the select sound and hide the panel's own object, with Connect first starting the
 * login through the FacebookControllerMini on that object.
 */
using BackgroundJobs;
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    public class FacebookConnectPanel : MonoBehaviour
    {
        public Text TitleTxt, DescriptionTxt;

        private static FacebookConnectPanel _instance;

        public static FacebookConnectPanel GetInstance()
        {
            if (_instance == null)
            {
                // The found instance is kept, so only the first call searches the scene.
                _instance = FindObjectOfType<FacebookConnectPanel>();
            }

            return _instance;
        }

        private void Start()
        {
            SetText();
        }

        public void SetText()
        {
            Loc.SetTextMedium(this.TitleTxt, "menu_fb_title", string.Empty, string.Empty);
            Loc.SetTextMedium(this.DescriptionTxt, "menu_fb_detail", string.Empty, string.Empty);
        }

        public void OnClickNotNow()
        {
            SoundController.GetInstance().PlayOnce(SoundController.SOUND_SELECT);
            gameObject.SetActive(false);
        }

        public void OnClickConnect()
        {
            SoundController.GetInstance().PlayOnce(SoundController.SOUND_SELECT);
            // The login call is made before the object is deactivated, and the component is
            // expected on this same GameObject.
            gameObject.GetComponent<FacebookControllerMini>().FBlogin();
            gameObject.SetActive(false);
        }
    }
}
