/*
 * Turns the attached Image into a button that posts a screenshot, saved earlier in the persistent
 * data folder, to the logged-in Facebook user's photos. A click starts a coroutine that logs in
 * first when needed, shows the loading image and uploads the picture. Callback then hides the
 * loading image and briefly shows the success or fail image.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class ShareScreenshotonFb : MonoBehaviour
    {
        public Image loadingImage;
        public Image successImage;
        public Image failImage;

        private Image _screenshotImage;

        private void Start()
        {
            // The Button is added at runtime; a click shares the saved screenshot.
            _screenshotImage = gameObject.GetComponent<Image>();
            _screenshotImage.gameObject.AddComponent<Button>().onClick.AddListener(() => {
                Settings.PrintLog("Clicked");
                StartCoroutine(ShareScreenshot());
            });
        }

        bool IsFbLoggedIn()
        {
            return FB.IsLoggedIn;
        }
        IEnumerator ShareScreenshot()
        {
            //Check If logged in
            //Yes proceed
            //No Log in
            if (!FB.IsLoggedIn)
            {
                BackgroundJobs.FacebookController.Instance.FBlogin();
                // Polls every frame until login succeeds; if it never does, the coroutine stays
                // suspended and nothing is uploaded.
                yield return new WaitUntil(IsFbLoggedIn);
            }
            
            loadingImage.gameObject.SetActive(true);
            var snap = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            // LoadImage replaces the texture's size and pixels with the file's, so the
            // screen-sized allocation matters only until this call; ReadAllBytes throws if the
            // file is missing.
            snap.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/screenshot1.png"));
            var screenshot = snap.EncodeToPNG();
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddBinaryData("image", screenshot, "picture.png");
            FB.API("me/photos", HttpMethod.POST, Callback, wwwForm);
            Settings.PrintLog("about to share");
            yield return new WaitForEndOfFrame();
        }

        //Facebook upload callback function
        void Callback(IGraphResult result)
        {
            // Success needs both no error and a non-null result texture; any other result shows
            // the fail image.
            if (result.Error == null && result.Texture != null)
            {
                loadingImage.gameObject.SetActive(false);
                StartCoroutine(showImage(successImage, 2));
            }
            else
            {
                loadingImage.gameObject.SetActive(false);
                StartCoroutine(showImage(failImage, 2));
            }
        }

        IEnumerator showImage(Image img, float time)
        {
            img.gameObject.SetActive(true);
            // WaitForSeconds uses scaled time, so with a time scale of 0 the image would never
            // hide.
            Time.timeScale = 1;
            yield return new WaitForSeconds(time);
            img.gameObject.SetActive(false);
        }
    }
}
