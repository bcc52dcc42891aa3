using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace _Splash
{
    public class SplashController : MonoBehaviour
    {
        public Text CopyrightTextField;

        [Tooltip("Reference to image with filled (horizontal) attribute enabled")]
        public Image LoadingBar;

        public string CompanyName;

        void Start()
        {
            Application.targetFrameRate = 60;
            CopyrightTextField.text = "© " + DateTime.Now.Year + " " + CompanyName;
            LoadingBar.fillAmount = 0;
            StartCoroutine(SceneLoader());
        }

        IEnumerator SceneLoader()
        {
            yield return new WaitForSeconds(2.0f);
            AsyncOperation operation =
                SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);

            while (!operation.isDone)
            {
                // The bar is updated once per frame and is not set again after isDone becomes
                // true.
                LoadingBar.fillAmount = operation.progress;
                yield return null;
            }
        }
    }
}
