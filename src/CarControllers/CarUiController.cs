/*
 * Drives the car HUD. On each physics step it counts down a 12-minute timer, shows the gear letter
 * and shows the dashboard only in first-person view. Other code calls the needle methods with the
 * current speed. GetInstance returns the instance cached in Start, or searches the scene before
 * Start has run. Start goes straight through the engine-start path: it hides the start panel and
 * starts the engine sound one second later.
 */
using System;
using System.Collections;
using BackgroundJobs;
using Cameras;
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace CarControllers
{
    public class CarUiController : MonoBehaviour
    {
        private static CarUiController _instance;
        public GameObject EngineStartPanel;
        public Image SpeedNeedle;
        public Image RpmNeedle;
        public Image DashBoardImage;

        public Text SpeedText, GameTimer, NeutralText;
        public Text EngineStartText;
        public Text SpeedTxt4AllViews;
        /// <summary>
        /// The rpm needle sweeps up to 80 degrees at full speed ratio, and the 22-degree minimum is
        /// added to every needle angle as an offset.
        /// </summary>
        private float _maxRpmAngle = 80;
        private float _minRpmAngle = 22;
        private float _stallRpmAngle = 22;
        private float _previousRpmAngle;
        private float _currentRpmAngle;
        private float _rpmAngle;

        // Timer
        private float _timeLeft;


        public static CarUiController GetInstance()
        {
            return _instance == null ? FindObjectOfType<CarUiController>() : _instance;
        }

        private void Start()
        {
            _instance = this;

            // 720 seconds is 12 minutes.
            _timeLeft = 720;


            gameObject.SetActive(true);
            Loc.SetTextLarge(EngineStartText, "i_car_engine", string.Empty,string.Empty);

            OnClickEngineStart();

            NeutralText.gameObject.SetActive(true);
        }

        private void FixedUpdate()
        {
            ShowGameTimer();

            // Gear 0 shows N, -1 shows R and any other gear shows its number.
            NeutralText.text = GearController.CurrentGear == 0 ? "N" :
                GearController.CurrentGear == -1 ? "R" : GearController.CurrentGear.ToString();

            DashBoardImage.gameObject.SetActive(CameraFollow.GetInstance().IsFirstPersonView());
        }

        public void ShowUi(bool show)
        {
            gameObject.SetActive(show);
        }

        private void ShowGameTimer()
        {
            // Time.deltaTime inside FixedUpdate is the fixed timestep, so the countdown follows
            // physics time.
            _timeLeft -= Time.deltaTime;
            GameTimer.text = Settings.FormatTime((int) _timeLeft);

            // Below 30 seconds the text turns red. Once below zero, IndicateMistake is called
            // again on every physics step, because the countdown keeps running.
            if (_timeLeft < 30)
            {
                GameTimer.GetComponent<Text>().color = Color.red;

                if (_timeLeft < 0)
                {

                    BasicCarControls.GetInstance().IndicateMistake("m_time_over");
                }
            }
        }

        public void UpdateSpeedNeedle(float speed)
        {
            // The needle turns one degree clockwise per unit of speed; for example, 60 gives a z
            // angle of -60.
            SpeedNeedle.transform.eulerAngles = new Vector3(0f, 0, -1 * Mathf.Abs(speed));
            SpeedText.text = Mathf.Abs((int) speed) + " Km/h";
            SpeedTxt4AllViews.text = SpeedText.text;
        }

        public void UpdateRpmNeedle(float speed, float speedLimit)
        {
            // Each call moves the angle a fixed share of the remaining gap. With a 0.02 s step
            // that share is 0.02 × 10 = 0.2, so 20%. When stopped or in neutral the angle decays
            // toward 0.
            if (speed == 0 || GearController.CurrentGear == 0)
                _rpmAngle = Mathf.Lerp(_rpmAngle, 0, Time.fixedDeltaTime * 10f);
            else
            {
                // Example: speed 30 with limit 60 gives a ratio of 0.5 and a target of 40 degrees.
                // After the 22-degree offset the needle sits at -62.
                float spd = Math.Abs(speed / speedLimit);
                _rpmAngle = Mathf.Lerp(_rpmAngle, _maxRpmAngle * spd, Time.fixedDeltaTime * 10f);
            }

            RpmNeedle.transform.eulerAngles = new Vector3(0f, 0, -(_rpmAngle + _minRpmAngle));
        }

        public void OnClickEngineStart()
        {
            // Both pedal touch flags are cleared before the engine starts.
            AcceleratorBrakeController.TouchAcc = AcceleratorBrakeController.TouchBrake = false;
            StartEngine();
            StartCoroutine(PlaySounds());
        }

        private void StartEngine()
        {
            EngineStartPanel.SetActive(false);
        }

        private IEnumerator PlaySounds()
        {
            yield return new WaitForSeconds(1);
            SoundController.GetInstance().PlayContinuous(5);
        }
    }
}
