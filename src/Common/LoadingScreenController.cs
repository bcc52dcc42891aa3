/*
 * Drives the loading scene. Start resets the bar and then takes one of two paths: it loads
 * SceneNametoLoad asynchronously while copying the load progress into the bar, or, when the
 * network condition fails, it fills the bar to a random point and shows a message panel. Update
 * turns the bar value into a whole-number percentage on each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Common
{
    public class LoadingScreenController : MonoBehaviour
    {
        public Image        LoadingIcon;
        public Slider       LoadingBar;
        public Text         LoadingPercentage;

        public static Sprite  LevelIcon;
        public GameObject     MessagePanel;

        public static string    SceneNametoLoad = "Game";

		static LoadingScreenController _instance;

		/// <summary>
		/// The first call finds an instance in the scene and caches it for later calls.
		/// </summary>
		public static LoadingScreenController GetInstance()
		{
			if (_instance == null)
				_instance = FindObjectOfType<LoadingScreenController> ();

			return _instance;
		}
		
        void Start ()
        {
            MessagePanel.SetActive(false);
            LoadingBar.value = 0;
            NextSceneLoader(SceneNametoLoad);

            if (LevelIcon != null) LoadingIcon.sprite = LevelIcon;
        }

        void Update()
        {
            // The cast truncates, so a bar value of 0.456 shows as 45%.
            int intProgress = (int) (LoadingBar.value * 100);
            LoadingPercentage.text = intProgress + "%";
        }

        public void NextSceneLoader(string sceneName)
        {
            // Loading goes ahead when online, when the current level number is below 6, or when it
            // is below the unlocked level. For example, offline on level 7 with level 7 unlocked
            // shows the error, but with level 8 unlocked it loads.
            if (Application.internetReachability != NetworkReachability.NotReachable || Settings.GetCurrentLevelNumber() < 6 || Settings.GetCurrentLevelNumber() < Settings.GetUnlockedLevel())
            {
                StartCoroutine(SceneLoader(sceneName));
            }
            else
            {
                StartCoroutine(DisplayNetworkError());
            }
        }

        IEnumerator SceneLoader(string scene)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(scene);
            while (!operation.isDone)
            {
                LoadingBar.value = operation.progress;
                yield return null;
            }
        }

        IEnumerator DisplayNetworkError()
        {
            yield return new WaitForSeconds(0.1f);

            // The bar rises by 0.01 every 0.01 s until it reaches a random stop between 0.45 and
            // 0.85, and then the message panel appears.
            float end   = Random.Range(0.45f, 0.85f);
            float value = 0f;

            while (value < end)
            {
                LoadingBar.value = value;
                value += 0.01f;
                yield return new WaitForSeconds(0.01f);
            }

            MessagePanel.SetActive(true);
        }
    }
}
