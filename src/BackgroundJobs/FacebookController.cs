using Facebook.Unity;
using UnityEngine;

namespace BackgroundJobs
{
    /// <summary>
    /// Starts the Facebook SDK and logs the player in; a successful login is saved as
    /// FacebookConnected, which the main menu reads.
    /// </summary>
    public class FacebookController : MonoBehaviour
    {
        public static FacebookController Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            if (!FB.IsInitialized)
            {
                FB.Init(FB.ActivateApp);
            }
            else
            {
                FB.ActivateApp();
            }
        }

        public void FBlogin()
        {
            FB.LogInWithReadPermissions(new[] { "public_profile" }, AuthCallback);
        }

        private static void AuthCallback(ILoginResult result)
        {
            if (FB.IsLoggedIn)
            {
                PlayerPrefs.SetInt("FacebookConnected", 1);
            }
            else
            {
                Common.Settings.PrintLog("Facebook login failed: " + result.Error);
            }
        }
    }
}
