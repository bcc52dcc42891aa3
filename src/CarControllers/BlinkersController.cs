/*
 * Turns drags on an on-screen indicator lever into left and right turn signals, and flashes them.
 * Start wires pointer-down, drag and pointer-up handlers onto the lever: a drag upward selects
 * left, a drag downward selects right, and the release leaves the lever tilted to match. The
 * static turning and light flags are shared with the car controller, which reads them for lamp
 * materials and turn checks and clears them when a mistake is reported. FixedUpdate flashes the
 * active side and keeps starting auto-off checks that cancel the signal when the steering isn't
 * turned that way.
 */
using BackgroundJobs;
using Common;
using GameStates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CarControllers
{
    public class BlinkersController : MonoBehaviour
    {
        #region Public vars
        
        /// <summary>
        /// Set by the lever and read by BasicCarControls for turn checks; cleared by Start, the
        /// auto-off checks and IndicateMistake.
        /// </summary>
        public static bool TurningLeft;
        public static bool TurningRight;
        /// <summary>
        /// Flash phase, true during the lit half of each blink; the car copies it to its lamps.
        /// </summary>
        public static bool LeftIndicatorLightOn;
        public static bool RightIndicatorLightOn;
        public GameObject LeftBlinkerArrow;
        public GameObject RightBlinkerArrow;
        public GameObject IndicatorTouchPosition;
        public Image IndicatorLever;
        #endregion // Public vars

        /// <summary>
        /// Where the current touch began, in pointer screen coordinates.
        /// </summary>
        private Vector2 _indicatorTouchPosition;
        /// <summary>
        /// Lever position captured at Start; a drag must pass it as well as the touch point to
        /// select a side.
        /// </summary>
        private Vector2 _indicatorLeverPosition;
        /// <summary>
        /// Signal state when the touch began; a drag toward the opposite side then only cancels
        /// that signal instead of switching over.
        /// </summary>
        private bool _lastLeftOn;
        private bool _lastRightOn;

        private static BlinkersController _instance;
        /// <summary>
        /// Its wheel 2 steer angle decides when a signal is cancelled automatically.
        /// </summary>
        private BasicCarControls _car;

        #region Getters and setters


        public static BlinkersController GetInstance()
        {
            // Returns the cached instance or, before Start runs, a scene search whose result isn't
            // stored.
            return _instance == null ? FindObjectOfType<BlinkersController>() : _instance;
        }

        #endregion //Getters and setters

        private void Start()
        {
            _instance = this;
            _car = BasicCarControls.GetInstance();
            LeftBlinkerArrow.SetActive(false);
            RightBlinkerArrow.SetActive(false);
            TurningLeft = false;
            TurningRight = false;

            _indicatorLeverPosition = new Vector2(IndicatorLever.transform.position.x, IndicatorLever.transform.position.y);
            InitializeIndicatorEvents();
        }

        private void OnIndicatorLeverTouch(BaseEventData eventData)
        {
            _indicatorTouchPosition = ((PointerEventData)eventData).position;
            // Stopping by name works because FixedUpdate starts these coroutines by name; it
            // cancels every pending auto-off so the new gesture isn't undone.
            StopCoroutine(nameof(AutoLeftIndicatorOff));
            StopCoroutine(nameof(AutoRightIndicatorOff));
            _lastLeftOn = TurningLeft;
            _lastRightOn = TurningRight;
        }

        private void OnIndicatorLeverDrag(BaseEventData eventData)
        {
            var position = ((PointerEventData)eventData).position;
            // Moving upward past both points selects left. Example: if right was on at touch time,
            // dragging up clears right but leaves left off, and the lever keeps its tilt until the
            // release sets it to 0.
            if (position.y > _indicatorTouchPosition.y && position.y > _indicatorLeverPosition.y)
            {
                if (!_lastRightOn)
                {
                    TurningLeft = true;
                    IndicatorLever.transform.eulerAngles = new Vector3(0, 0, 10);
                }
                TurningRight = false;
            }
            else if (position.y < _indicatorTouchPosition.y && position.y < _indicatorLeverPosition.y)
            {
                if (!_lastLeftOn)
                {
                    TurningRight = true;
                    IndicatorLever.transform.eulerAngles = new Vector3(0, 0, -10);
                }
                TurningLeft = false;
            }
            else
            {
                // Between the two points, both signals clear and the lever levels out.
                TurningLeft = false;
                TurningRight = false;
                IndicatorLever.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }

        private void OnIndicatorLeverRelease(BaseEventData eventData)
        {
            // The release only sets the lever tilt from the signal the drag chose: +10 degrees for
            // left, -10 for right, 0 for none.
            if (TurningLeft)
            {
                IndicatorLever.transform.eulerAngles = new Vector3(0, 0, 10);
            }
            else if (TurningRight)
            {
                IndicatorLever.transform.eulerAngles = new Vector3(0, 0, -10);
            }
            else
            {
                IndicatorLever.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }

        public void ShowHintForLeft()
        {
            // The left and right hints use the same target and differ only in the second argument.
            InstructionController.GetInstance().ShowHintUpDownOn(IndicatorTouchPosition, 1, 2);
        }

        public void ShowHintForRight()
        {
            InstructionController.GetInstance().ShowHintUpDownOn(IndicatorTouchPosition, 0, 2);
        }

        private void InitializeIndicatorEvents()
        {
            // Reuses an existing EventTrigger or adds one, and appends entries instead of
            // replacing them, so running this twice would call each handler twice.
            var eventTrigger = IndicatorLever.gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = IndicatorLever.gameObject.AddComponent<EventTrigger>();
            }
            if (eventTrigger.triggers == null)
            {
                eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            var eventEntry = new EventTrigger.Entry();
            var call = new EventTrigger.TriggerEvent();
            call.AddListener(OnIndicatorLeverTouch);
            eventEntry.eventID = EventTriggerType.PointerDown;
            eventEntry.callback = call;
            eventTrigger.triggers.Add(eventEntry);

            eventEntry = new EventTrigger.Entry();
            call = new EventTrigger.TriggerEvent();
            call.AddListener(OnIndicatorLeverDrag);
            eventEntry.eventID = EventTriggerType.Drag;
            eventEntry.callback = call;
            eventTrigger.triggers.Add(eventEntry);

            eventEntry = new EventTrigger.Entry();
            call = new EventTrigger.TriggerEvent();
            call.AddListener(OnIndicatorLeverRelease);
            eventEntry.eventID = EventTriggerType.PointerUp;
            eventEntry.callback = call;
            eventTrigger.triggers.Add(eventEntry);
        }
        
        /// <summary>
        /// Waits 3 seconds; if wheel 2 isn't steered left by more than 0.5 degrees at that moment
        /// (WheelCollider steer angles are negative for left), waits 3 more and clears both signals
        /// without checking again. Example: steering straight at 3 seconds cancels the signal at 6.
        /// </summary>
        private System.Collections.IEnumerator AutoLeftIndicatorOff()
        {
            yield return new WaitForSeconds(3);
            if (_car.Wheelcolliders[2].steerAngle > -0.5f)
            {
                yield return new WaitForSeconds(3);
                TurningLeft = false;
                TurningRight = false;
                IndicatorLever.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }

        private System.Collections.IEnumerator AutoRightIndicatorOff()
        {
            yield return new WaitForSeconds(3);
            // Mirrors the left check: cancels unless wheel 2 is steered right beyond 0.5 degrees.
            if (_car.Wheelcolliders[2].steerAngle < 0.5f)
            {
                yield return new WaitForSeconds(3);
                TurningLeft = false;
                TurningRight = false;
                IndicatorLever.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }

        private void FixedUpdate()
        {
            if (TurningLeft)
            {
                // PingPong of twice the time rises from 0 to 1 and falls back once a second, so
                // the lamp is lit while it is above 0.5: at 0.3 s t is 0.6 and the lamp is lit, at
                // 0.1 s t is 0.2 and it is dark. At exactly 0.5 neither branch runs and the state
                // holds.
                var t = Mathf.PingPong(Time.time * 2, 1.0f);
                if (t > 0.5f)
                {
                    LeftIndicatorLightOn = true;
                    LeftBlinkerArrow.SetActive(true);
                    SoundController.GetInstance().PlayOnce(3);
                }
                if (t < 0.5f)
                {
                    LeftIndicatorLightOn = false;
                    LeftBlinkerArrow.SetActive(false);
                    SoundController.GetInstance().PlayOnce(4);
                }
                // Another auto-off check starts every step the signal is on; touching the lever
                // stops all of them.
                StartCoroutine(nameof(AutoLeftIndicatorOff));
            }
            else
            {
                // When not signalling, the lamp and arrow are forced off every step.
                LeftIndicatorLightOn = false;
                LeftBlinkerArrow.SetActive(false);
            }

            if (TurningRight)
            {
                var t = Mathf.PingPong(Time.time * 2, 1.0f);
                if (t > 0.5f)
                {
                    RightIndicatorLightOn = true;
                    RightBlinkerArrow.SetActive(true);
                    SoundController.GetInstance().PlayOnce(3);
                }
                if (t < 0.5f)
                {
                    RightIndicatorLightOn = false;
                    RightBlinkerArrow.SetActive(false);
                    SoundController.GetInstance().PlayOnce(4);
                }
                StartCoroutine(nameof(AutoRightIndicatorOff));
            }
            else
            {
                RightIndicatorLightOn = false;
                RightBlinkerArrow.SetActive(false);
            }
        }
    }
}
