/*
 * Runs the mode window for one vehicle, read once at Start: lev_k is titled scooter, lev_a bike,
 * and anything else car. Showing the window fills the progress ring and colours it for that
 * vehicle. Instruction resets that vehicle's current level to 0 and loads the loading screen,
 * while Levels opens the level menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Common;

namespace MainMenu
{
    public class ModeSelectionController : MonoBehaviour
    {
        private static ModeSelectionController _instance;
        /// <summary>
        /// Set only in Start, so a vehicle chosen after this object started is not seen until the
        /// scene loads again.
        /// </summary>
        private string _currentVehicle;
        public GameObject ModeSelectionPanel;

        public Text TitleText;
        public Text LearnText;
        public Text PracticeText;

        public UnityEngine.UI.Image ProgressRing;

        public static ModeSelectionController GetInstance()
        {
            return _instance == null ? FindObjectOfType<ModeSelectionController>() : _instance;
        }


        void Awake()
        {
            // Every Awake overwrites the instance, so the last one awakened is the one returned.
            _instance = this;
        }

        private void Start()
        {
            _currentVehicle = Common.Settings.GetCurrentVehicle();
            Common.Loc.SetTextMedium(TitleText, _currentVehicle.Equals("lev_k") ? "dm_title_scooter" : _currentVehicle.Equals("lev_a") ? "dm_title_bike" : "dm_title_car");
            Common.Loc.SetTextMedium(PracticeText, "written_test");
            Common.Loc.SetTextMedium(LearnText, "driving_test");

        }

        public void ShowModeSelectionWindow()
        {
            ModeSelectionPanel.SetActive(true);
            // GetProgressFor is already the 0..1 share of levels unlocked, as the vehicle rings use it.
            ProgressRing.fillAmount = Common.Settings.GetProgressFor(_currentVehicle);
            // Same three-way vehicle test as Start. The title is set again here, alongside the
            // ring colour.
            if (_currentVehicle.Equals("lev_k"))
            {
                Common.Loc.SetTextMedium(TitleText, "dm_title_scooter");
                ProgressRing.color = Common.Const.RingColorScooter;
            }
            else if (_currentVehicle.Equals("lev_a"))
            {
                Common.Loc.SetTextMedium(TitleText, "dm_title_bike");
                ProgressRing.color = Common.Const.RingColorBike;
            }
            else
            {
                Common.Loc.SetTextMedium(TitleText, "dm_title_car");
                ProgressRing.color = Common.Const.RingColorCar;
            }
        }

        public void OnClickInstruction()
        {
            // Matches by prefix, so any key not starting with lev_a or lev_k resets lev_b, the
            // car.
            if (_currentVehicle.StartsWith("lev_a"))
            {
                Common.Settings.SetCurrentLevelFor("lev_a", 0); //  always start with level 0 (tutorial)
                SceneManager.LoadScene("LoadingScreen");
            }
            else if (_currentVehicle.StartsWith("lev_k"))
            {
                Common.Settings.SetCurrentLevelFor("lev_k", 0); //  always start with level 0 (tutorial)
                SceneManager.LoadScene("LoadingScreen");
            }
            else
            {
                Common.Settings.SetCurrentLevelFor("lev_b", 0); //  always start with level 0 (tutorial)
                SceneManager.LoadScene("LoadingScreen");
            }
        }

        public void OnClickLevels()
        {
            SceneManager.LoadScene("Menu-Levels");
        }

        public void OnClickClose()
        {
            ModeSelectionPanel.SetActive(false);
        }
    }
}
