/*
 * Opens the pause panel it is given, localises its three labels and picks the control toggle for
 * the vehicle type. Vehicles starting with "lev_b" or "lev_g" get the colour toggle; all others
 * get the tilt toggle, and the bike or scooter controller reapplies its steering setting.
 * GameStateController calls it from OnClickPause.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameStates
{
    public class LevelPausedController : MonoBehaviour
    {
        public Text
            ResumeText,
            RestartText,
            LevelsText;

        public Button
            TiltToggleBtn,
            ColorToggleBtn;

        private static LevelPausedController _instance;

        /// <summary>
        /// Until Start has run, each call falls back to an uncached scene search.
        /// </summary>
        public static LevelPausedController GetInstance()
        {
            if (_instance == null)
            {
                return FindObjectOfType<LevelPausedController>();
            }

            return _instance;
        }

        // Use this for initialization
        void Start()
        {
            _instance = this;
        }

        public void ShowLevelPausedWindow(GameObject obj)
        {
            obj.SetActive(true);
            Loc.SetTextLarge(ResumeText, "action_resume", string.Empty, string.Empty);
            Loc.SetTextLarge(RestartText, "action_restart", string.Empty, string.Empty);
            Loc.SetTextLarge(LevelsText, "action_levels", string.Empty, string.Empty);

            if (Settings.GetCurrentVehicle().StartsWith("lev_b") || Settings.GetCurrentVehicle().StartsWith("lev_g"))
            {
                TiltToggleBtn.gameObject.SetActive(false);
                ColorToggleBtn.gameObject.SetActive(true);
            }
            else
            {
                ColorToggleBtn.gameObject.SetActive(false);
                TiltToggleBtn.gameObject.SetActive(true);
                BikeScooterControllers.BasicBikeScooterController.GetInstance().SetSteerControl();
            }

        }

     
    }
}
