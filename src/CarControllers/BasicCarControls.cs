/*
 * Drives a physics car through four wheel colliders and judges a driving test from the zones it
 * enters. FixedUpdate turns the shared pedal, gear, blinker and steering state from other
 * controllers into torque, brakes, light materials, engine pitch and gauge updates, then moves the
 * tyre meshes and checks the stop and reverse rules. OnTriggerEnter and OnCollisionEnter read each
 * zone's tag to arm rules, run the ramp countdown, move hints and arrows, or report a failure.
 * Every failure goes through IndicateMistake, which clears input state and opens the fail window.
 * Init caches the instance, resets the static rule flags and sets up the rigidbody.
 */
using System.Collections;
using BackgroundJobs;
using Common;
using GameStates;
using TrafficLights;
using UnityEngine;
using UnityEngine.Serialization;
using Gear = CarControllers.GearController;

namespace CarControllers
{
    public class BasicCarControls : MonoBehaviour
    {
        #region Public vars
        
        public WheelCollider[] Wheelcolliders = new WheelCollider[4];
        public Transform[] Tyres = new Transform[4];
        public Material BrakeLightOn;
        public Material BrakeLightOff;
        public Material ReverseLight;
        public Material TailLights;
        public Material IndicatorOn;
        public Material IndicatorOff;

        public Renderer BrakeLightLeft;
        public Renderer BrakeLightRight;
        public Renderer IndicatorFrontLeft;
        public Renderer IndicatorFrontRight;
        public Renderer IndicatorRearLeft;
        public Renderer IndicatorRearRight;
        public Renderer ReverseLightLeft;
        public Renderer ReverseLightRight;

        public Camera LeftViewCamera;
        public Camera RightViewCamera;

        public GameObject[] Arrows;
        /// <summary>
        /// Index of the arrow currently shown; the Arrow zone advances it and HideArrows resets it
        /// to 0.
        /// </summary>
        private int _arrowIndex;
        #endregion // Public vars

        /// <summary>
        /// Lies 0.25 below the transform origin; Init copies it to the rigidbody, and a lower
        /// center of mass makes the body less prone to roll.
        /// </summary>
        protected Vector3 CenterOfMass = new Vector3(0, -0.25f, 0);
        protected Rigidbody Rb;

        /// <summary>
        /// Only the first entry is used, as the brake torque on all four wheels while braking.
        /// </summary>
        private readonly int[] _brakeForces = {2500, 5};
        /// <summary>
        /// Motor torque per gear, indexed by CurrentGear + 1: index 0 is reverse (negative torque),
        /// index 1 is neutral (zero), and indexes 2 to 6 are gears 1 to 5, each weaker than the one
        /// before.
        /// </summary>
        private readonly int[] _motorForces = {-1600, 0, 2000, 1900, 1800, 1700, 1600};
        /// <summary>
        /// Speed cap per gear with the same CurrentGear + 1 indexing, compared against the
        /// rigidbody speed; neutral caps at 0 so the motor never pushes, and reverse allows 20.
        /// </summary>
        private readonly int[] _maxSpeeds = {20, 0, 15, 25, 35, 45, 55};
        /// <summary>
        /// Seconds left in the running ramp countdown, written by StartRampStopTimer.
        /// </summary>
        private int _rampStopTimeLeft = 5;
        public GameObject RodOnRamp;

        /// <summary>
        /// Set by a stop_on_red_yellow zone; while true, stopping on green counts as stalling.
        /// Cleared at the zebra crossing or once a stall is reported.
        /// </summary>
        private bool _shouldNotStopOnGreen;
        /// <summary>
        /// Static, so these rule flags outlive this component and are shared by every instance;
        /// Init resets both to true.
        /// </summary>
        private static bool _stopAllowed = true;
        private static bool _reverseAllowed = true;
        private string _lastCheckpointText;

        /// <summary>
        /// Cap for the current gear, refreshed at the start of every FixedUpdate and reused for
        /// engine pitch and the rpm needle.
        /// </summary>
        private float _speedLimit;

        /// <summary>
        /// Latest ramp countdown, kept so the checker zones can stop it when the car fails.
        /// </summary>
        private IEnumerator _coroutine;
        private static BasicCarControls _instance;

        public GameObject EndPointCar;
        /// <summary>
        /// True only after a full ramp countdown has run; reset when a countdown starts or the car
        /// hits the solid rod.
        /// </summary>
        private bool _carStoppedInRamp;
        /// <summary>
        /// While set and the accelerator is up, a torque of -1 (ascending) or +1 (descending)
        /// replaces the zero motor torque.
        /// </summary>
        private bool _ascending;
        private bool _descending;

        #region Getters and setters


        public static BasicCarControls GetInstance()
        {
            // The search result isn't stored, so calls made before Init search the scene each
            // time.
            return _instance == null ? FindObjectOfType<BasicCarControls>() : _instance;
        }

        public static void AllowStopAndReverse()
        {
            // Resets both static rule flags; Init calls it so a new run doesn't inherit
            // restrictions from the last.
            _stopAllowed = _reverseAllowed = true;
        }

        #endregion //Getters and setters

        private void Start()
        {
            Init();
        }

        protected void Init()
        {
            _instance = this;
            AllowStopAndReverse();
            // Undoes the pause set when the trial ends; timeScale is global and survives scene
            // reloads.
            Time.timeScale = 1;
            // Starts in neutral, where both the speed cap and the motor torque are 0.
            Gear.CurrentGear = 0;
            MirrorController.GetInstance().AdjustMirrors();

            // Virtual lights stay hidden until a ShowVirtualTrafficLights zone is entered.
            VirtualTrafficLightIndicatorScript.ShouldShow = false;

            // initialize wheels simulation-model parameters
            Wheelcolliders[0].ConfigureVehicleSubsteps(5, 5, 5);
            // Each collider runs 5 physics substeps both below and above a speed threshold of 5.
            Wheelcolliders[1].ConfigureVehicleSubsteps(5, 5, 5);
            Wheelcolliders[2].ConfigureVehicleSubsteps(5, 5, 5);
            Wheelcolliders[3].ConfigureVehicleSubsteps(5, 5, 5);

            Rb = GetComponent<Rigidbody>();
            Rb.centerOfMass = CenterOfMass;
            // Clears the mistake flag that failing zones set to 1.
            GameStateController.Mistake = 0;

            // The ramp rod starts hidden and appears only when an InsertRod zone is entered.
            RemoveRod();
            SetVehicleColor();
        }

        public void SetVehicleColor()
        {
            // Saved color indices default to 0 for cars and 1 for buses; each indexes
            // Const.ColorSet.
            Settings.ColorIndexCar = PlayerPrefs.GetInt("ColorIndexCar", 0);
            Settings.ColorIndexBus = PlayerPrefs.GetInt("ColorIndexBus", 1);

            Settings.CarColor = Const.ColorSet[Settings.ColorIndexCar];
            Settings.BusColor = Const.ColorSet[Settings.ColorIndexBus];

            // The first Renderer on this object or its children is painted. Setting sharedMaterial
            // changes the material itself, so every object using it takes the color; vehicles
            // whose id starts with lev_g get the bus color.
            var renderer = gameObject.GetComponentInChildren<Renderer>();
            renderer.sharedMaterial.color = Settings.GetCurrentVehicle().StartsWith("lev_g") ? Settings.BusColor : Settings.CarColor;
        }

        private void CheckVehicleMovement()
        {
            // Selecting reverse in a no-reverse zone fails at once; the flag is reset so the zone
            // reports only once.
            if (!_reverseAllowed && Gear.CurrentGear == -1)
            {
                IndicateMistake("m_reversing_not_allowed");
                _reverseAllowed = true;
            }

            // Wheel 2 turning under 0.75 rpm counts as stopped. Rather than failing at once, a
            // timed recheck runs, so a stop shorter than the delay is forgiven; a new recheck
            // starts each physics step the car stays stopped.
            if (!_stopAllowed && Mathf.Abs(Wheelcolliders[2].rpm) < 0.75f)
            {
                StartCoroutine(CheckStoppedTime(1));
            }

            // Stalling on green gets a two second grace before it is judged.
            if (_shouldNotStopOnGreen && TrafficLightController.CurrentLight == TrafficLightControllerTypes.GreenPosition
                && Mathf.Abs(Wheelcolliders[2].rpm) < 0.75f)
            {
                Settings.PrintLog("car is stopped.. ");
                StartCoroutine(CheckStoppedTime(2));
            }
        }

        /// <summary>
        /// Only if the wheel is still nearly still after the delay is a mistake reported. The green
        /// stall wins over the no-stop rule, and either way _stopAllowed becomes true once a stop
        /// has lasted the delay, so later rechecks stay silent until a prevent_stop zone clears it
        /// again.
        /// </summary>
        private IEnumerator CheckStoppedTime(float timeDuration)
        {
            yield return new WaitForSeconds(timeDuration);
            if (Mathf.Abs(Wheelcolliders[2].rpm) < 0.75f)
            {
                if (_shouldNotStopOnGreen && TrafficLightController.CurrentLight == TrafficLightControllerTypes.GreenPosition)
                {
                    IndicateMistake("m_traffic_light_stalled");
                    _shouldNotStopOnGreen = false;
                }
                else if (!_stopAllowed)
                {
                    IndicateMistake("m_stopping_not_allowed");
                }

                _stopAllowed = true;
            }
        }

        private void FixedUpdate()
        {
            // Change max speed by gear
            _speedLimit = _maxSpeeds[Gear.CurrentGear + 1];

            // The motor pushes only while the accelerator is held and speed is under the gear's
            // cap, e.g. gear 2 stops adding torque at 25. CurrentGear must stay within -1 to 5 for
            // the array lookups.
            if (AcceleratorBrakeController.TouchAcc && Rb.velocity.magnitude < _speedLimit)
            {
                // Pressing the accelerator cancels the brake in the same step, so the brake block
                // below sees it off.
                AcceleratorBrakeController.TouchBrake = false;
                // Mathf.Lerp clamps its factor at 1, so whenever fixedDeltaTime is 0.01 or more
                // the torque jumps straight to the gear's value. Only wheels 2 and 3 are driven.
                Wheelcolliders[2].motorTorque = Mathf.Lerp(Wheelcolliders[2].motorTorque, _motorForces[Gear.CurrentGear + 1], Time.fixedDeltaTime * 100);
                Wheelcolliders[3].motorTorque = Wheelcolliders[2].motorTorque;
            }
            else
            {
                // this is the repeated code for the ramp logic
                Wheelcolliders[2].motorTorque = _ascending ? -1 : _descending ? 1 : 0;
                Wheelcolliders[3].motorTorque = Wheelcolliders[2].motorTorque;
            }

            if (AcceleratorBrakeController.TouchBrake)
            {
                // All four wheels brake with the first brake force; the else branch sets them back
                // to zero, since a WheelCollider keeps its brake torque until it is changed.
                Wheelcolliders[3].brakeTorque = Wheelcolliders[2].brakeTorque = Wheelcolliders[1].brakeTorque = Wheelcolliders[0].brakeTorque = _brakeForces[0];
                BrakeLightLeft.GetComponent<Renderer>().material = BrakeLightOn;
                BrakeLightRight.GetComponent<Renderer>().material = BrakeLightOn;
            }
            else
            {
                Wheelcolliders[3].brakeTorque = Wheelcolliders[2].brakeTorque = Wheelcolliders[1].brakeTorque = Wheelcolliders[0].brakeTorque = 0;
                BrakeLightLeft.GetComponent<Renderer>().material = BrakeLightOff;
                BrakeLightRight.GetComponent<Renderer>().material = BrakeLightOff;
            }

            // Reverse gear swaps the tail light material for the reverse one.
            if (Gear.CurrentGear == -1)
            {
                ReverseLightLeft.GetComponent<Renderer>().material = ReverseLight;
                ReverseLightRight.GetComponent<Renderer>().material = ReverseLight;
            }
            else
            {
                ReverseLightLeft.GetComponent<Renderer>().material = TailLights;
                ReverseLightRight.GetComponent<Renderer>().material = TailLights;
            }

            // Blinker lamps copy the flash phase that BlinkersController computes, so they flash
            // with its arrows.
            if (BlinkersController.RightIndicatorLightOn)
            {
                IndicatorRearRight.GetComponent<Renderer>().material = IndicatorOn;
                IndicatorFrontRight.material = IndicatorOn;
            }
            else
            {
                IndicatorRearRight.GetComponent<Renderer>().material = IndicatorOff;
                IndicatorFrontRight.material = IndicatorOff;
            }

            if (BlinkersController.LeftIndicatorLightOn)
            {
                IndicatorRearLeft.GetComponent<Renderer>().material = IndicatorOn;
                IndicatorFrontLeft.material = IndicatorOn;
            }
            else
            {
                IndicatorRearLeft.GetComponent<Renderer>().material = IndicatorOff;
                IndicatorFrontLeft.material = IndicatorOff;
            }

            // Steering goes to wheels 2 and 3, the same pair that is driven.
            Wheelcolliders[3].steerAngle = Wheelcolliders[2].steerAngle = SteeringController.GetInstance().GetTurningAngle();

            if (Mathf.Abs(Rb.velocity.magnitude) < 1 || _speedLimit == 0)
            {
                SoundController.GetInstance().SetEngineSoundPitch(0.3f);
            }
            else
            {
                // Engine pitch rises linearly from 0.3 at rest to 0.6 at the gear's limit.
                // Example: at 10 u/s in gear 1 (limit 15), pitch is 0.3 + 3/15 = 0.5. Below 1 u/s,
                // and in neutral, where the limit is 0, the pitch stays at idle.
                SoundController.GetInstance().SetEngineSoundPitch(0.3f + (0.3f * Rb.velocity.magnitude) / _speedLimit);
            }

            // Tyre meshes follow the wheel poses after this step's forces are set, and the rule
            // checks then read the wheel rpm.
            UpdateMovement();
            CheckVehicleMovement();

            // update Ui and animations based on the car's speed and rpm
            CarUiController.GetInstance().UpdateSpeedNeedle(Rb.velocity.magnitude);
            CarUiController.GetInstance().UpdateRpmNeedle(Rb.velocity.magnitude, _speedLimit);
        }

        /// <summary>
        /// Runs the ramp countdown, and _carStoppedInRamp stays false until every second has
        /// elapsed. With 6 seconds the text shows 6, 5, 4, 3, 2, 1, one per second; after the sixth
        /// wait the flag turns true and the drive-forward prompt appears. Stopping the coroutine
        /// early leaves the flag false, which the checker zones treat as a failure.
        /// </summary>
        private IEnumerator StartRampStopTimer(int seconds)
        {
            _carStoppedInRamp = false;
            InstructionController.GetInstance().ShowWarning(string.Empty, seconds);
            for (var i = 0; i < seconds; i++)
            {
                _rampStopTimeLeft = seconds - i;
                SoundController.GetInstance().PlayOnce(3);
                InstructionController.GetInstance().SetTextWithStr(Loc.GetTimerText(_rampStopTimeLeft));
                yield return new WaitForSeconds(1);
            }

            _carStoppedInRamp = true;
            InstructionController.GetInstance().ShowNeutral("now_drive_forward", 3);
        }

        /// <summary>
        /// update info about the wheels regarding: tyre world position and tyre world rotation
        /// </summary>
        private void UpdateMovement()
        {
            Vector3 position;
            Quaternion rotation;
            // Wheelcolliders and Tyres must hold at least four entries in matching order, since
            // pose i goes to tyre i.
            for (var i = 0; i < 4; i++)
            {
                Wheelcolliders[i].GetWorldPose(out position, out rotation);
                var tyre = Tyres[i];
                tyre.position = position;
                tyre.rotation = rotation;
            }
        }

        /// <summary>
        /// Sound index 2 is the whistle played by IndicateMistake.
        /// </summary>
        private void PlayWhistle()
        {
            SoundController.GetInstance().PlayOnce(2);
        }

        /// <summary>
        /// if car passes through track's rail (colliders) it must reset vehicle position and play whistle sound
        /// </summary>
        private void OnTriggerEnter(Collider c)
        {
            // Once the trial is complete, zones are ignored. A collider carries one tag, so each
            // entry matches at most one tag branch.
            if (!GameStateController.GameComplete)
            {
                if (c.gameObject.CompareTag("EndOfTrial"))
                {
                    // Freezes the car and sets timeScale to 0, which also halts scaled-time waits;
                    // Init restores timeScale to 1.
                    GameStateController.GameComplete = true;
                    gameObject.GetComponent<Rigidbody>().isKinematic = true;
                    gameObject.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
                    Time.timeScale = 0;
                    GameStateController.GetInstance().ShowTrialCompleteWindow();
                }
                else
                {
                    if (c.gameObject.CompareTag("OutOfTrack"))
                    {
                        // Failing zones set Mistake to 1 before the fail window opens, and Init
                        // clears it.
                        GameStateController.Mistake = 1;
                        IndicateMistake("m_out_of_track");
                    }

                    if (c.gameObject.CompareTag("WrongWay"))
                    {
                        GameStateController.Mistake = 1;
                        IndicateMistake("m_wrong_way");
                    }

                    // The car must already signal left on entering this zone; otherwise the
                    // left-turn exercise is flagged in PlayerPrefs and the run fails. Signalling
                    // correctly just hides the hint.
                    if (c.gameObject.CompareTag("LeftIndicatorCheck"))
                    {
                        if (!BlinkersController.TurningLeft)
                        {
                            PlayerPrefs.SetInt("TheLeftturn", 1);
                            GameStateController.Mistake = 1;
                            IndicateMistake("m_bad_left_turn");
                        }
                        else
                        {
                            InstructionController.GetInstance().HideHint();
                        }
                    }

                    // Same rule for right turns, with its own PlayerPrefs key.
                    if (c.gameObject.CompareTag("RightIndicatorCheck"))
                    {
                        if (!BlinkersController.TurningRight)
                        {
                            PlayerPrefs.SetInt("TheRightTurn", 1);
                            GameStateController.Mistake = 1;
                            IndicateMistake("m_bad_right_turn");
                        }
                        else
                        {
                            InstructionController.GetInstance().HideHint();
                        }
                    }

                    // Signalling where none is needed only warns; it isn't a failure.
                    if (c.gameObject.CompareTag("NoIndicator"))
                    {
                        if (BlinkersController.TurningRight || BlinkersController.TurningLeft)
                        {
                            InstructionController.GetInstance().ShowDanger("m_indicator_on", 3);
                        }
                    }

                    if (c.gameObject.CompareTag("DynamicCheckPoint"))
                    {
                        // The zone object's name is the message shown, so renaming the object
                        // changes it.
                        InstructionController.GetInstance().ShowNeutral(c.gameObject.name, 3);
                    }

                    if (c.gameObject.CompareTag("CheckPoint"))
                    {
                        // Records the car's own pose, not the zone's.
                        CheckPointUpdates.SetLastCheckpoint(gameObject.transform.position, gameObject.transform.rotation);
                    }

                    // Starts the uphill stop: the rod appears, a slight negative torque holds
                    // while the pedal is up, and a 6 second countdown begins.
                    if (c.gameObject.CompareTag("InsertRod"))
                    {
                        _ascending = true;
                        Settings.PrintLog("Insert rod");
                        InsertRod();
                        _coroutine = StartRampStopTimer(6);
                        StartCoroutine(_coroutine);
                    }

                    // Reaching this zone ends the uphill hold. Wheel 0 turning backwards, or
                    // arriving before the countdown finished, fails the run and stops the
                    // countdown; both checks run independently.
                    if (c.gameObject.CompareTag("RampUpTimerChecker"))
                    {
                        if (Wheelcolliders[0].rpm < 0)
                        {
                            GameStateController.Mistake = 1;
                            IndicateMistake("m_generic");
                            StopCoroutine(_coroutine);
                        }

                        if (!_carStoppedInRamp)
                        {
                            GameStateController.Mistake = 1;
                            IndicateMistake("m_moved_early");
                            StopCoroutine(_coroutine);
                        }

                        _ascending = false;
                    }

                    if (c.gameObject.CompareTag("StopCheck"))
                    {
                        // Only an instruction; no rule is checked here.
                        InstructionController.GetInstance().ShowNeutral("ramp_down_instruction", 2);
                    }

                    // Starts the downhill stop: a slight positive torque while the pedal is up,
                    // and a 3 second countdown the car must wait out before the checker zone.
                    if (c.gameObject.CompareTag("RampDownTimerStart"))
                    {
                        _descending = true;
                        _coroutine = StartRampStopTimer(3);
                        StartCoroutine(_coroutine);
                    }

                    if (c.gameObject.CompareTag("RampDownTimerChecker"))
                    {
                        // Arriving before the downhill countdown has finished flags the ramp
                        // exercise and fails the run.
                        if (!_carStoppedInRamp)
                        {
                            PlayerPrefs.SetInt("TheRamp", 1);
                            GameStateController.Mistake = 1;
                            IndicateMistake("m_not_stopped");
                            StopCoroutine(_coroutine);
                        }
                    }

                    if (c.gameObject.CompareTag("RemoveRod"))
                    {
                        RemoveRod();
                    }

                    if (c.gameObject.CompareTag("Arrow"))
                    {
                        // Hides the current arrow and shows the next; after the last one all stay
                        // hidden and the index stays at the end, so further Arrow zones show
                        // nothing.
                        Arrows[_arrowIndex].SetActive(false);
                        if (_arrowIndex < Arrows.Length - 1)
                        {
                            _arrowIndex++;
                            Arrows[_arrowIndex].SetActive(true);
                        }
                    }

                    if (c.gameObject.CompareTag("ZebraCrossing"))
                    {
                        // Reaching the crossing ends the green-stall rule. On red the car fails;
                        // on yellow it fails only if its origin is more than 3 units from the
                        // zone's origin when it enters; green passes.
                        _shouldNotStopOnGreen = false;
                        switch (TrafficLightController.CurrentLight)
                        {
                            case TrafficLightControllerTypes.RedPosition:
                                GameStateController.Mistake = 1;
                                PlayerPrefs.SetInt("TheTrafficLights", 1);
                                IndicateMistake("m_traffic_light_run");
                                break;
                            case TrafficLightControllerTypes.YellowPosition:
                                if (Vector3.Distance(c.transform.position, gameObject.transform.position) > 3f)
                                {
                                    GameStateController.Mistake = 1;
                                    IndicateMistake("m_traffic_light_run");
                                }
                                break;
                        }
                    }

                    if (c.gameObject.CompareTag("ShowVirtualTrafficLights"))
                    {
                        VirtualTrafficLightIndicatorScript.ShouldShow = true;
                    }

                    if (c.gameObject.CompareTag("HideVirtualTrafficLights"))
                    {
                        VirtualTrafficLightIndicatorScript.ShouldShow = false;
                    }

                    // Shows the reverse-gear hint only if reverse isn't already selected.
                    if (c.gameObject.CompareTag("PointGearR") && Gear.CurrentGear != -1)
                    {
                        Gear.GetInstance().ShowGearRTutorial();
                    }

                    // Blinker hints are skipped when that side already signals.
                    if (c.gameObject.CompareTag("PointLeftIndicator") && !BlinkersController.TurningLeft)
                    {
                        BlinkersController.GetInstance().ShowHintForLeft();
                    }

                    if (c.gameObject.CompareTag("PointRightIndicator") && !BlinkersController.TurningRight)
                    {
                        BlinkersController.GetInstance().ShowHintForRight();
                    }

                    if (c.gameObject.CompareTag("SpeedBreaker"))
                    {
                        // Crossing a speed breaker above 10 units per second fails the run.
                        if (Rb.velocity.magnitude > 10)
                        {
                            GameStateController.Mistake = 1;
                            IndicateMistake("speed_breaker");
                        }
                    }

                    // Shows the first-gear hint while in neutral or reverse, gear 0 or -1.
                    if (c.gameObject.CompareTag("PointGear1") && Gear.CurrentGear <= 0)
                    {
                        Gear.GetInstance().ShowGear1Tutorial();
                    }

                    // These zones switch the static rule flags that CheckVehicleMovement enforces
                    // each physics step.
                    if (c.gameObject.CompareTag("allow_reverse"))
                    {
                        _reverseAllowed = true;
                    }

                    if (c.gameObject.CompareTag("prevent_reverse"))
                    {
                        _reverseAllowed = false;
                    }

                    if (c.gameObject.CompareTag("allow_stop"))
                    {
                        _stopAllowed = true;
                    }

                    if (c.gameObject.CompareTag("stop_on_red_yellow"))
                    {
                        // Arms the green-stall check, which stays on until the zebra crossing or a
                        // reported stall.
                        _shouldNotStopOnGreen = true;
                    }

                    if (c.gameObject.CompareTag("prevent_stop"))
                    {
                        _stopAllowed = false;
                    }

                    if (c.gameObject.CompareTag("HideEndPoint"))
                    {
                        EndPointCar.SetActive(false);
                    }

                    if (c.gameObject.CompareTag("ShowEndPoint"))
                    {
                        EndPointCar.SetActive(true);
                    }
                }
            }
        }

        private void OnCollisionEnter(Collision c)
        {
            // Collisions are checked even after the trial ends, but IndicateMistake ignores them
            // then.
            if (c.gameObject.CompareTag("Cone"))
            {
                GameStateController.Mistake = 1;
                IndicateMistake("m_cone_hit");
            }

            // Hitting the ramp rod fails the run and clears the stop flag, so a later ramp checker
            // also sees the stop as unfinished.
            if (c.gameObject.CompareTag("SolidRod"))
            {
                _carStoppedInRamp = false;
                GameStateController.Mistake = 1;
                IndicateMistake("m_generic");
            }
        }

        public void HideAllArrows()
        {
            HideArrows();
        }

        /// <summary>
        /// Restarts the arrow trail rather than only hiding it: all arrows are hidden, the first is
        /// shown again and the index returns to 0. Nothing happens when there are no arrows.
        /// </summary>
        private void HideArrows()
        {
            if (Arrows.Length > 0)
            {
                for (var i = 0; i < Arrows.Length; i++)
                {
                    Arrows[i].SetActive(false);
                }

                Arrows[0].SetActive(true);
                _arrowIndex = 0;
            }
        }

        private void InsertRod()
        {
            RodOnRamp.SetActive(true);
        }

        public void RemoveRod()
        {
            RodOnRamp.SetActive(false);
        }

        /// <summary>
        /// Reports a failure only when no fail prompt is already waiting and the trial isn't
        /// complete. It clears the static blinker, turn and pedal flags so FixedUpdate stops
        /// driving and flashing, releases steering, hides hints, instructions and the car UI,
        /// whistles, then passes the message key and this car to the fail window.
        /// </summary>
        public void IndicateMistake(string errorMsg)
        {
            if (!LevelFailedController.WaitingForUserAction && !GameStateController.GameComplete)
            {
                BlinkersController.LeftIndicatorLightOn = BlinkersController.RightIndicatorLightOn = false;
                BlinkersController.TurningLeft = BlinkersController.TurningRight = false;
                SteeringController.GetInstance().SteeringRelease(null);
                AcceleratorBrakeController.TouchAcc = AcceleratorBrakeController.TouchBrake = false;
                InstructionController.GetInstance().HideHint();
                InstructionController.GetInstance().Hide();
                CarUiController.GetInstance().gameObject.SetActive(false);
                PlayWhistle();
                GameStateController.GetInstance().ShowLevelFailWindow(errorMsg, gameObject);
            }
        }
    }
}
