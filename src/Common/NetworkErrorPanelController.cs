/*
 * Runs a network-error panel. Start fills the title, body and button texts with localized strings
 * and wires both buttons. Close hides the panel and loads the level-menu scene named by the
 * serialized field. The action button hides the panel and asks the loading screen to load the
 * "Game" scene again. A helper switches device Wi-Fi through Android's WifiManager over the Java
 * bridge and returns false when that call throws.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Common
{
    public class NetworkErrorPanelController : MonoBehaviour
    {
        [SerializeField]
        private string _levelMenu = "Menu-Levels";
        public Text MessageTitleTxt;
        public Text MessageBodyTxt;
        public Text BtnTxt;
        public Button CloseBtn, ActionBtn;
        
        // Use this for initialization
        void Start()
        {
            Loc.SetTextLarge(MessageTitleTxt, "network_error_title");
            Loc.SetTextMedium(MessageBodyTxt, "network_error_body");
            Loc.SetTextMedium(BtnTxt, "retry");
            CloseBtn.onClick.AddListener(CloseMessagePanel);
            ActionBtn.onClick.AddListener(ReloadLevel);
        }

        private void CloseMessagePanel()
        {
            gameObject.SetActive(false);
            GoToLevelMenu();
        }

        private void GoToLevelMenu()
        {
            SceneManager.LoadScene(_levelMenu);
        }

        private void ReloadLevel()
        {
            gameObject.SetActive(false);
            LoadingScreenController.GetInstance().NextSceneLoader("Game");
        }

        void TurnWifiOn()
        {
            SetWifiEnabled(true);
        }
        bool SetWifiEnabled(bool enable)
        {

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using (AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                try
                {
                    using (AndroidJavaObject wifiManager = currentActivity.Call<AndroidJavaObject>("getSystemService", "wifi"))
                    {
                        // Returns the platform's own result; an exception is printed and the
                        // method falls through to false.
                        return wifiManager.Call<bool>("setWifiEnabled", enable);
                    }
                }
                catch (System.Exception e)
                {
                    print("error: " + e);
                }
            }

            return false;

        }
    }
}
