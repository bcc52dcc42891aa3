/*
 * Turns the on-screen accelerator and brake buttons, and the Up arrow and Space keys, into the
 * static flags AccPressed and BrakePressed that other scripts read. Start registers pointer-down
 * and pointer-up handlers on both buttons at run time and fetches the vehicle controller, which
 * each brake change asks to update its brake lights. Each frame Update polls the keys and eases
 * the brake lever image toward its pressed or released angle. The accelerator button sits at its
 * scene position or at a mirrored right-side position, depending on the tilt-control setting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Common;

namespace BikeScooterControllers
{
    //Class Used to Control the Accleration and Brake
    public class AcceleratorBrakeController : MonoBehaviour
    {

        //Variables Settings
        public static bool AccPressed,
              BrakePressed;
        public Image Accelerator, LeftBrakeGrip, LeftBrake;
        Vector3 _accLeftPosition, _accRightPosition;
        BasicBikeScooterController _vehicleController;

        private static AcceleratorBrakeController _instance;//Instance of this class

        /// <summary>
        /// Unlike the instance set in Start, a scene search result here is not stored, so calls
        /// made before Start search every time.
        /// </summary>
        public static AcceleratorBrakeController GetInstance()
        {
            if (_instance != null)
                return _instance;
            else
                return FindObjectOfType<AcceleratorBrakeController>();

        }

        void Start()
        {
            _instance = this;
            InitializeAccEvents();
            InitializeBrakeEvents();
            // Must be set before any brake handler runs, since both call it; Update does not run
            // before Start, so key presses cannot come first.
            _vehicleController = BasicBikeScooterController.GetInstance();
            // Static flags keep their values across scene loads, so they are cleared on every
            // start.
            BrakePressed = false;
            AccPressed = false;
            _accLeftPosition = Accelerator.gameObject.transform.position;
            // Mirrors the brake grip horizontally across the screen: on a 1920-pixel-wide screen
            // with the grip at x 200, the right position is x 1720 at the grip's height and depth.
            _accRightPosition = new Vector3(Screen.width - LeftBrakeGrip.gameObject.transform.position.x, LeftBrakeGrip.gameObject.transform.position.y, LeftBrakeGrip.gameObject.transform.position.z);

            UpdateAcceleratorPosition();
        }

        /// <summary>
        /// Public, so callers can re-apply it after Settings.IsTiltControl changes; tilt control
        /// puts the accelerator on the right, otherwise it returns to its starting position.
        /// </summary>
        public void UpdateAcceleratorPosition()
        {
            if (Settings.IsTiltControl)
            {
                Accelerator.gameObject.transform.position = _accRightPosition;
            }
            else
            {
                Accelerator.gameObject.transform.position = _accLeftPosition;
            }
        }

        void Update()
        {//Get Input From Keyboard
            // Keys call the same handlers as the buttons, passing null event data, which the
            // handlers never read.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                AccPress(null);
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                BrakePress(null);
            }
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                AccRelease(null);
            }
            if (Input.GetKeyUp(KeyCode.Space))
            {
                BrakeRelease(null);
            }

            AnimateBrakeGrip();
        }

        public void AccPress(BaseEventData eventData)
        {
            AccPressed = true;
        }

        public  void AccRelease(BaseEventData eventData)
        {
            AccPressed = false;
        }

        /// <summary>
        /// Keeps any existing EventTrigger and its entries and appends two more, so each call adds
        /// another pair of handlers; Start is the only caller.
        /// </summary>
        void InitializeAccEvents()
        {
            EventTrigger eventTrigger = Accelerator.gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = Accelerator.gameObject.AddComponent<EventTrigger>();
            }
            if (eventTrigger.triggers == null)
            {
                eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> callback = new UnityEngine.Events.UnityAction<BaseEventData>(AccPress);
            trigger.AddListener(callback);
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            callback = new UnityEngine.Events.UnityAction<BaseEventData>(AccRelease);
            trigger.AddListener(callback);
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);
        }

        public void BrakePress(BaseEventData eventData)
        {
            BrakePressed = true;
            // Brake lights are refreshed on both press and release so they follow the flag.
            _vehicleController.UpdateBrakeLights();
        }

        public void BrakeRelease(BaseEventData eventData)
        {
            BrakePressed = false;
            _vehicleController.UpdateBrakeLights();
        }

        void InitializeBrakeEvents()
        {
            EventTrigger eventTrigger = LeftBrakeGrip.gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = LeftBrakeGrip.gameObject.AddComponent<EventTrigger>();
            }
            if (eventTrigger.triggers == null)
            {
                eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> callback = new UnityEngine.Events.UnityAction<BaseEventData>(BrakePress);
            trigger.AddListener(callback);
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            callback = new UnityEngine.Events.UnityAction<BaseEventData>(BrakeRelease);
            trigger.AddListener(callback);
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);
        }

        void AnimateBrakeGrip()
        {
            // The lever eases toward 0 degrees at factor 50 on release and toward 30 at factor 20
            // while braking; at 60 fps the press factor is about 0.33, covering a third of the
            // remaining angle per frame, and since Vector3.Lerp clamps factors above 1, release
            // snaps back at once below 50 fps.
            if (!BrakePressed)
            {
                LeftBrake.transform.eulerAngles = Vector3.Lerp(LeftBrake.transform.eulerAngles,
                                                               new Vector3(0, 0, 0), Time.deltaTime * 50);
            }
            else
            {
                LeftBrake.transform.eulerAngles = Vector3.Lerp(LeftBrake.transform.eulerAngles,
                                                                new Vector3(0, 0, 30), Time.deltaTime * 20);
            }
        }
    }
}
