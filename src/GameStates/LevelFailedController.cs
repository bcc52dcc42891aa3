/*
 * Runs the level-failed dialog and its two exits. ShowContinueWindow freezes the vehicle, hides
 * the driving controls and sets a static waiting flag. ContinueGame resets health, mistakes and
 * timer, moves the vehicle back to the last checkpoint and undoes those steps, while RestartLevel
 * reloads the scene instead. The vehicle passed to ShowContinueWindow is kept for the later calls,
 * so continuing and the control toggling rely on that call having come first.
 */
using CarControllers;
using Common;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameStates
{
    public class LevelFailedController : MonoBehaviour
    {
        public Sprite
            ActiveSprite,
            InactiveSprite;

        public Text
            MessageText,
            RestartText,
            ContinueText,
            LevelsText;

        #region Property

        private static LevelFailedController _instance;
        private GameObject _vehicleObjectLocal;
        /// <summary>
        /// Static flag that is set while the dialog waits for a choice and cleared on continue,
        /// restart and game start.
        /// </summary>
        public static bool WaitingForUserAction;

        #endregion

        private Button _continueButton;

        public static LevelFailedController GetInstance()
        {
            if (_instance == null)
            {
                // The search result is stored, so later calls skip the scene search.
                _instance = FindObjectOfType<LevelFailedController>();
            }
            
            return _instance;
        }

        void Start()
        {
            _instance = this;
            Loc.SetTextMedium(this.RestartText, "action_restart", string.Empty, string.Empty);
            Loc.SetTextMedium(this.ContinueText, "action_continue", string.Empty, string.Empty);
            Loc.SetTextMedium(this.LevelsText, "action_levels", string.Empty, string.Empty);
        }

        public void ShowContinueWindow(Button continueButton, string errorMsg, GameObject vehicleObject)
        {
            Loc.SetTextMedium(MessageText, errorMsg, string.Empty, string.Empty);
            this._continueButton = continueButton;
            LevelFailedController.WaitingForUserAction = true;
            BasicCarControls.AllowStopAndReverse();
            GameStateController.GetInstance().PanelFailed.SetActive(true);
            // The sprite reflects the button's enabled state, which GameStateController clears
            // once a rewarded ad is started.
            this.SetContinueButtonSprite();
            // Must be stored before _displayUi, which calls RemoveRod on this object for car
            // levels.
            this._vehicleObjectLocal = vehicleObject;
            // Kinematic keeps physics from moving the vehicle while the dialog is open.
            this._vehicleObjectLocal.GetComponent<Rigidbody>().isKinematic = true;
            _displayUi(false);
            BackgroundJobs.SoundController.GetInstance().PauseEngineSound();

        }

        public void ContinueGame()
        {
            GameStateController.Mistake = 0;
            if (CollisionTriggerDetection.GetInstance() != null)
            {
                CollisionTriggerDetection.GetInstance().ResetHealth();
                CollisionTriggerDetection.GetInstance().ResetEngineSmoke();
                // The timer routine is restarted only when IsTimeOver is set.
                CollisionTriggerDetection.GetInstance().TimeLimit = CollisionTriggerDetection.GetInstance().TotalTime;   
                if (CollisionTriggerDetection.GetInstance().IsTimeOver)
                    StartCoroutine(CollisionTriggerDetection.GetInstance().UpdateTimer());
                City.CityIndicatorInfo.EnteredJunction = false;
            }
           

            LevelFailedController.WaitingForUserAction = false;
            _vehicleObjectLocal.transform.position = CheckPointUpdates.LastCheckpointPosition;
            _vehicleObjectLocal.transform.rotation = CheckPointUpdates.LastCheckpointRotation;
            // Velocity is cleared while the body is still kinematic, before physics is switched
            // back on below, so the vehicle starts from rest at the checkpoint.
            _vehicleObjectLocal.GetComponent<Rigidbody>().velocity = Vector3.zero;
            GameStateController.GetInstance().PanelFailed.SetActive(false);
            _vehicleObjectLocal.GetComponent<Rigidbody>().isKinematic = false;
            Cameras.CameraFollow.GetInstance().Revolve(false);

            InstructionController.GetInstance().ShowSuccess("drive_forward", 3);
            _displayUi(true);
            if (Settings.GetCurrentVehicle().StartsWith("lev_b") || Settings.GetCurrentVehicle().StartsWith("lev_g"))
            {
                CarControllers.BlinkersController.GetInstance().IndicatorLever.transform.localEulerAngles = Vector3.zero;
            }
            // Audio comes back one second later through ContinuePart2, which uses a scaled wait.
            StartCoroutine(this.ContinuePart2());
        }

        IEnumerator ContinuePart2()
        {
            yield return new WaitForSeconds(1f);
            BackgroundJobs.SoundController.GetInstance().ResumeBgMusic();
            BackgroundJobs.SoundController.GetInstance().ResumeEngineSound();
        }

        public void RestartLevel()
        {
            _displayUi(true);
            LevelFailedController.WaitingForUserAction = false;
            // Re-enables the button that was disabled when an ad started, and undoes a paused
            // timeScale before the reload.
            this._continueButton.enabled = true;
            Time.timeScale = 1f;
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void _displayUi(bool display)
        {
            var level = Settings.GetCurrentLevel();
            // "lev_b" and "lev_g" levels use the car UI and also remove the rod, "lev_a" and
            // "lev_k" levels use the bike UI, and any other level leaves the UI unchanged.
            if (level.StartsWith("lev_b") || level.StartsWith("lev_g")) 
            {
                CarControllers.CarUiController.GetInstance().ShowUi(display);
                this._vehicleObjectLocal.GetComponent<BasicCarControls>().RemoveRod();
            }
            else if (level.StartsWith("lev_a") || level.StartsWith("lev_k"))
            {
                BikeScooterControllers.BikeUiController.GetInstance().ShowUi(display);
            }
        }

        private void SetContinueButtonSprite()
        {
            this._continueButton.GetComponent<Image>().sprite = this._continueButton.enabled ? ActiveSprite : InactiveSprite;
        }
    }
}
