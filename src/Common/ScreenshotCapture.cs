using UnityEngine;

namespace Common
{
    /// <summary>
    /// Saves the screen to persistentDataPath/screenshot1.png at the end of the frame in which
    /// screenshotTime is set, for ShareScreenshotonFb to upload.
    /// </summary>
    public class ScreenshotCapture : MonoBehaviour
    {
        public static bool screenshotTime;

        private void LateUpdate()
        {
            if (screenshotTime)
            {
                screenshotTime = false;
                ScreenCapture.CaptureScreenshot(Application.persistentDataPath + "/screenshot1.png");
            }
        }
    }
}
