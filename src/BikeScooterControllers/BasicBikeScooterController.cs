/*
 * Enforces the riding rules of a lesson for one bike or scooter. Physics callbacks watch speed,
 * distance to the finishing zone, the front wheel and trigger zones, and every broken rule goes
 * through IndicateMistake, which outside learning mode freezes the vehicle and opens the fail
 * window. Start resets shared game state (time scale, mistake count, pedals, last checkpoint) and
 * picks the finishing zone, which FixedUpdate and IndicateMistake both rely on. Entering or
 * staying in the finishing zone starts a coroutine that completes the level once the vehicle
 * stands still inside it with no mistakes. LateUpdate copies the blinker and brake state onto the
 * lamp materials every frame.
 */
using System.Collections;
using Common;
using GameStates;
using UnityEngine;
using UnityEngine.UI;

namespace BikeScooterControllers
{
    public class BasicBikeScooterController : MonoBehaviour
    {
        public Image DragArrowImage;
        public Image DragImage;
        public Image TiltImage;

        public const float LegUpDownSpeed = 2f;

        public WheelCollider Wcfront;

        public GameObject IndicatorRearLeft, IndicatorRearRigt, IndicatorFrontLeft, IndicatorFrontRight;
        public Material IndicatorOff, IndicatorOn;

        public GameObject TailLight;
        public Material TailLightOff, TailLightOn;

        public Material YellowP, GreenP;
        public Renderer ParkingBox;
        public Text SpeedText4AllViews;

        /// <summary>
        /// Finishing zone found by tag in Start; its position is the centre of the 7.5-unit radius
        /// where stopping is allowed, and its child renderer turns yellow on a mistake.
        /// </summary>
        private GameObject _greenZone;
        private bool _indicatorLeftOn, _indicatorRightOn;
        /// <summary>
        /// True while the rider may stand still; FixedUpdate clears it once the vehicle is moving,
        /// and stopping while it is false counts as a mistake.
        /// </summary>
        private bool _legsSupport = true;
        private Rigidbody _rb;
        /// <summary>
        /// _rampStop is set between an InsertRod or RampCheck2 trigger and the RemoveRod trigger;
        /// _stopped records whether speed fell under 0.1 during that stretch.
        /// </summary>
        private bool _rampStop, _stopped;
        /// <summary>
        /// Latest completion coroutine started, kept so IndicateMistake can stop it; each new start
        /// overwrites the reference.
        /// </summary>
        private IEnumerator _checkLevelComplete;

        public GameObject[] Arrows;
        /// <summary>
        /// Index into Arrows of the one guide arrow currently shown.
        /// </summary>
        private int _arrowIndex;

        private static BasicBikeScooterController _instance;

        public static BasicBikeScooterController GetInstance()
        {
            // Falls back to a scene search when Start has not yet stored the instance, so callers
            // can reach it before Start runs.
            return _instance == null ? FindObjectOfType<BasicBikeScooterController>() : _instance;
        }

        private void Start()
        {
            _instance = this;
            Time.timeScale = 1;
            GameStateController.Mistake = 0;
            GameStateController.GameComplete = false;
            _rb = gameObject.GetComponent<Rigidbody>();
            // When the level identifier equals the vehicle identifier with 8 appended, the finish
            // is the end-of-trial zone; otherwise it is the level-complete zone.
            _greenZone = GameObject.FindGameObjectWithTag(
                Settings.GetCurrentLevel() == Settings.GetCurrentVehicle() + 8 ? "EndOfTrial" : "LevelComplete");

            InstructionController.GetInstance().ShowNeutral("i_follow_instructions", 3);
            HideArrows();
            _rampStop = false;
            _stopped = false;
            // Seeds the last checkpoint with the starting pose, so it holds a value before any
            // CheckPoint trigger is entered.
            CheckPointUpdates.LastCheckpointPosition = gameObject.transform.position;
            CheckPointUpdates.LastCheckpointRotation = gameObject.transform.rotation;
            AcceleratorBrakeController.AccPressed = AcceleratorBrakeController.BrakePressed = false;
            TrafficLights.VirtualTrafficLightIndicatorScript.ShouldShow = false;
            SetSteerControl();
        }

        private void LateUpdate()
        {
            if (_rampStop)
            {
                // Stopping only counts inside a ramp stretch; one frame under 0.1 sets _stopped,
                // and it stays set until a StopCheck trigger clears it.
                if (_rb.velocity.magnitude < 0.1)
                {
                    _stopped = true;
                }
            }

            BlinkIndicators();
            UpdateBrakeLights();
        }

        private void HighlightParkingZone(bool highlight)
        {
            ParkingBox.material = highlight ? GreenP : YellowP;
        }

        private void FixedUpdate()
        {
            // Legs come up once speed exceeds 2 while farther than 7.5 units from the finish and
            // not on a ramp stretch.
            if (_legsSupport)
            {
                if (_rb.velocity.magnitude > 2
                    && Vector3.Distance(gameObject.transform.position, _greenZone.transform.position) > 7.5f &&
                    !_rampStop)
                {
                    _legsSupport = false;
                }
            }

            if (!_legsSupport)
            {
                // Dropping under 2 with legs up lowers them again; it is a mistake only away from
                // the finish, off ramps, and while no mistake has been counted. For example,
                // slowing to 1.5 at 20 units from the zone fails the level, while the same at 5
                // units does not.
                if (_rb.velocity.magnitude < 2)
                {
                    if (Vector3.Distance(gameObject.transform.position, _greenZone.transform.position) < 7.5f ||
                        _rampStop)
                    {
                        _legsSupport = true;
                    }
                    else
                    {
                        _legsSupport = true;

                        if (GameStateController.Mistake == 0)
                        {
                            IndicateMistake("m_stopping_not_allowed");
                        }
                    }
                }
            }

            // Runs after the checks above, so every step spent near a light that is not green
            // keeps the legs down and skips the next step's stop check, letting the rider wait at
            // red or yellow.
            if (TrafficLights.TrafficLightController.GetInstance().IsNear(gameObject) &&
                TrafficLights.TrafficLightController.CurrentLight != TrafficLights.TrafficLightController.Green)
            {
                _legsSupport = true;
            }

            // Negative front-wheel rpm means rolling backwards; the margin of 7.5 tolerates a
            // small roll-back before it counts as reversing.
            if (Wcfront.rpm < -7.5)
            {
                IndicateMistake("m_reversing_not_allowed");
            }

            // The speed magnitude is truncated, so 3.9 shows as "3Km/Hr".
            SpeedText4AllViews.text = (int)_rb.velocity.magnitude + "Km/Hr";
        }


        /// <summary>
        /// Reads the blinker state every frame instead of keeping its own, so the lamps follow
        /// BlinkerController whatever changes it.
        /// </summary>
        private void BlinkIndicators()
        {
            //left indicator
            IndicatorFrontLeft.GetComponent<Renderer>().material = BlinkerController.LeftOn ? IndicatorOn : IndicatorOff;
            IndicatorRearLeft.GetComponent<Renderer>().material = BlinkerController.LeftOn ? IndicatorOn : IndicatorOff;
            IndicatorFrontRight.GetComponent<Renderer>().material =
                BlinkerController.RightOn ? IndicatorOn : IndicatorOff;
            IndicatorRearRigt.GetComponent<Renderer>().material = BlinkerController.RightOn ? IndicatorOn : IndicatorOff;
        }

        public void UpdateBrakeLights()
        {
            TailLight.GetComponent<Renderer>().material = AcceleratorBrakeController.BrakePressed
                ? TailLightOn
                : TailLightOff;
        }

        private void HideArrows()
        {
            // An empty array skips everything; otherwise every arrow is hidden and only the first
            // is shown, restarting the sequence at index 0.
            if (Arrows.Length > 0)
            {
                for (var a = 0; a < Arrows.Length; a++)
                {
                    Arrows[a].SetActive(false);
                }

                Arrows[0].SetActive(true);
                _arrowIndex = 0;
            }
        }

        /// <summary>
        /// Acts only if the vehicle is already nearly still (under 0.15) when the coroutine starts.
        /// It then polls every 0.5 s until the vehicle is within 7.5 units of the zone, and, if no
        /// mistake has been counted, marks the game complete, freezes the body and shows the
        /// level-complete window.
        /// </summary>
        private IEnumerator CheckBikeLevelComplete(GameObject c)
        {
            if (!GameStateController.GameComplete)
            {
                if (_rb.velocity.magnitude < 0.15f)
                {
                    while (Vector3.Distance(c.transform.position, gameObject.transform.position) > 7.5f)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }

                    if (GameStateController.Mistake < 1)
                    {
                        ScreenshotCapture.screenshotTime = true;
                        GameStateController.GameComplete = true;
                        gameObject.GetComponent<Rigidbody>().isKinematic = true;
                        gameObject.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 0f);
                        GameStateController.GetInstance().ShowLevelCompleteWindow();
                        yield return new WaitForSeconds(0.05f);
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence as CheckBikeLevelComplete, but with a stricter stillness limit of 0.05 and
        /// the trial window, and time scale is set to 0 afterwards, which pauses everything driven
        /// by scaled time.
        /// </summary>
        private IEnumerator CheckBikeTrialComplete(GameObject c)
        {
            if (!GameStateController.GameComplete)
            {
                if (_rb.velocity.magnitude < 0.05f)
                {
                    while (Vector3.Distance(c.transform.position, gameObject.transform.position) > 7.5f)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }

                    if (GameStateController.Mistake < 1)
                    {
                        ScreenshotCapture.screenshotTime = true;
                        GameStateController.GameComplete = true;
                        gameObject.GetComponent<Rigidbody>().isKinematic = true;
                        gameObject.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 0f);
                        GameStateController.GetInstance().ShowTrialCompleteWindow();
                        yield return new WaitForSeconds(0.05f);
                        Time.timeScale = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Runs every physics step while inside a zone, so a rider who enters moving and stops
        /// later still gets a check started once speed drops. Each call starts a new coroutine, and
        /// the field keeps only the latest one.
        /// </summary>
        private void OnTriggerStay(Collider c)
        {
            if (c.gameObject.CompareTag("LevelComplete"))
            {
                _legsSupport = true;
                _checkLevelComplete = CheckBikeLevelComplete(c.gameObject);
                // Level number 8 swaps in the trial check inside a level-complete zone; the
                // coroutine created just before is dropped without being started.
                if (Settings.GetCurrentLevelNumber() == 8)
                {
                    _checkLevelComplete = CheckBikeTrialComplete(c.gameObject);
                }

                StartCoroutine(_checkLevelComplete);
            }

            if (c.gameObject.CompareTag("EndOfTrial"))
            {
                _legsSupport = true;
                _checkLevelComplete = CheckBikeTrialComplete(c.gameObject);
                StartCoroutine(_checkLevelComplete);
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            // After completion, no trigger can add instructions or mistakes.
            if (GameStateController.GameComplete)
                return;

            if (c.gameObject.CompareTag("DynamicCheckPoint"))
            {
                // The LegsCheck zone fails a rider nearly stopped (under 0.1) on entry and
                // returns, so no other tag check runs for it.
                if (c.gameObject.name == "LegsCheck")
                {
                    if (_rb.velocity.magnitude < 0.1)
                    {
                        IndicateMistake("m_stopping_not_allowed");
                    }

                    return;
                }

                InstructionController.GetInstance().ShowNeutral(c.gameObject.name, 3);
            }

            if (c.CompareTag("CheckPoint"))
            {
                // Combines the checkpoint's ground position with the vehicle's own height, so the
                // stored point is not at the trigger's height.
                CheckPointUpdates.LastCheckpointPosition = new Vector3(c.gameObject.transform.position.x,
                    gameObject.transform.position.y, c.gameObject.transform.position.z);
                CheckPointUpdates.LastCheckpointRotation = c.gameObject.transform.rotation;
            }

            if (c.gameObject.CompareTag("OutOfTrack"))
            {
                IndicateMistake("m_out_of_track");
            }

            if (c.gameObject.CompareTag("WrongWay"))
            {
                IndicateMistake("m_wrong_way");
            }

            if (c.gameObject.CompareTag("LevelComplete"))
            {
                // The zone turns green on entry; IndicateMistake recolours the finishing zone
                // yellow.
                HighlightParkingZone(true);
                _legsSupport = true;
                _checkLevelComplete = CheckBikeLevelComplete(c.gameObject);
                StartCoroutine(_checkLevelComplete);
            }

            if (c.gameObject.CompareTag("LeftIndicatorCheck"))
            {
                if (BlinkerController.CurrentDirection == BlinkerController.Left)
                {
                    InstructionController.GetInstance().ShowSuccess("good_left_turn", 2);
                }
                else
                {
                    IndicateMistake("m_bad_left_turn");
                }
            }

            if (c.gameObject.CompareTag("RightIndicatorCheck"))
            {
                if (BlinkerController.CurrentDirection == BlinkerController.Right)
                {
                    InstructionController.GetInstance().ShowSuccess("good_right_turn", 2);
                }
                else
                {
                    IndicateMistake("m_bad_right_turn");
                }
            }

            if (c.gameObject.CompareTag("NoIndicator"))
            {
                if (BlinkerController.CurrentDirection != BlinkerController.None)
                {
                    IndicateMistake("m_indicator_on");
                }
                else
                {
                    InstructionController.GetInstance().ShowSuccess("m_indicator_off", 2);
                }
            }

            if (c.gameObject.CompareTag("Arrow"))
            {
                // Hides the arrow just reached and shows the next one; after the last arrow none
                // is visible and the index stays at the end.
                Arrows[_arrowIndex].SetActive(false);
                if (_arrowIndex < Arrows.Length - 1)
                {
                    _arrowIndex++;
                    Arrows[_arrowIndex].SetActive(true);
                }
            }


            // Ramp stretch: the rider must stop (see LateUpdate) before reaching RemoveRod, or it
            // counts as a mistake.
            if (c.gameObject.CompareTag("InsertRod") || c.gameObject.CompareTag("RampCheck2"))
            {
                _rampStop = true;
            }

            if (c.gameObject.CompareTag("RemoveRod"))
            {
                _rampStop = false;
                if (!_stopped)
                {
                    IndicateMistake("m_not_stopped");
                }
            }

            // Clears _stopped so an earlier stop cannot satisfy a later ramp.
            if (c.gameObject.CompareTag("StopCheck"))
            {
                _stopped = false;
            }

            if (c.gameObject.CompareTag("ZebraCrossing"))
            {
                // Red at entry is always a mistake; yellow is a mistake only when the crossing's
                // centre is more than 5 units from the vehicle at entry.
                if (TrafficLights.TrafficLightController.CurrentLight == TrafficLights.TrafficLightController.Red)
                {
                    IndicateMistake("m_traffic_light_run");
                }

                if (TrafficLights.TrafficLightController.CurrentLight == TrafficLights.TrafficLightController.Yellow &&
                    Vector3.Distance(c.transform.position, gameObject.transform.position) > 5)
                {
                    IndicateMistake("m_traffic_light_run");
                }
            }

            if (c.gameObject.CompareTag("ShowVirtualTrafficLights"))
            {
                TrafficLights.VirtualTrafficLightIndicatorScript.ShouldShow = true;
            }

            if (c.gameObject.CompareTag("HideVirtualTrafficLights"))
            {
                TrafficLights.VirtualTrafficLightIndicatorScript.ShouldShow = false;
            }

            if (c.gameObject.CompareTag("EndOfTrial"))
            {
                HighlightParkingZone(true);
                _legsSupport = true;
                _checkLevelComplete = CheckBikeTrialComplete(c.gameObject);
                StartCoroutine(_checkLevelComplete);
            }

            if (c.gameObject.CompareTag("allow_stop"))
            {
                _legsSupport = true;
            }
        }

        private void OnCollisionEnter(Collision c)
        {
            // Cone hits come from physical collisions, not triggers, so cones are detected only
            // through non-trigger colliders.
            if (c.gameObject.CompareTag("Cone"))
            {
                {
                    IndicateMistake("m_cone_hit");
                }
            }
        }

        private void IndicateMistake(string errMsg)
        {
            // Learning mode ignores every mistake, so none of the effects below happen.
            if (GameController.LearningMode)
                return;

            _greenZone.GetComponentInChildren<Renderer>().material.color = Color.yellow;
            // Stopping the stored coroutine keeps a pending completion check from finishing the
            // level after the failure.
            if (_checkLevelComplete != null)
                StopCoroutine(_checkLevelComplete);
            // Releasing both pedals and freezing the body as kinematic halts the vehicle before
            // the fail window opens. Raising Mistake above 0 also blocks the completion checks and
            // the repeated stop check in FixedUpdate.
            AcceleratorBrakeController.AccPressed = AcceleratorBrakeController.BrakePressed = false;
            InstructionController.GetInstance().HideHint();
            InstructionController.GetInstance().Hide();
            _legsSupport = true;
            BackgroundJobs.SoundController.GetInstance().PlayOnce(BackgroundJobs.SoundController.SOUND_WHISTLE);
            GameStateController.Mistake++;
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            GameStates.GameStateController.GetInstance().ShowLevelFailWindow(errMsg, gameObject);
        }

        /// <summary>
        /// Public so it can be called again to apply a changed preference.
        /// </summary>
        public void SetSteerControl()
        {
            // A stored nonzero TiltControl value selects tilt steering; a missing key defaults to
            // 0, which means drag steering.
            Settings.IsTiltControl = PlayerPrefs.GetInt("TiltControl", 0) != 0;

            if (Settings.IsTiltControl)
                EnableTilt();
            else
                EnableDrag();

            AcceleratorBrakeController.GetInstance().UpdateAcceleratorPosition();
        }

        /// <summary>
        /// Drag mode shows the drag handle and its arrow; tilt mode shows only the tilt image.
        /// </summary>
        private void EnableDrag()
        {
            Settings.IsTiltControl = false;
            DragImage.enabled = true;
            TiltImage.enabled = false;
            DragArrowImage.enabled = true;
        }

        private void EnableTilt()
        {
            Settings.IsTiltControl = true;
            DragImage.enabled = false;
            TiltImage.enabled = true;
            DragArrowImage.enabled = false;
        }
    }
}
