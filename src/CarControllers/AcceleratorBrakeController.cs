/*
 * Turns on-screen pedal presses and the Up Arrow and Space keys into static TouchAcc and
 * TouchBrake flags for other code to read, tilting each pedal as visual feedback. Start stores the
 * instance, registers pointer-down and pointer-up handlers on both pedals and records pedal
 * positions. Pressing the accelerator while GearController reports gear 0 starts a gear tutorial
 * animation. Releasing it starts GearController's coroutine that stops that tutorial.
 */
using Common;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CarControllers
{
    public class AcceleratorBrakeController : MonoBehaviour
    {
        private static AcceleratorBrakeController _instance;

        public GameObject AccPedal;
        public GameObject BrakePedal;

        public static bool TouchAcc;
        public static bool TouchBrake;
        
        private Vector3 _accLeftPos;
        private Vector3 _accRightPos;

        public static AcceleratorBrakeController GetInstance()
        {
            return _instance == null ? FindObjectOfType<AcceleratorBrakeController>() : _instance;
        }
        void Start ()
        {
            _instance = this;
            InitializeAccPedalEvents();
            InitializeBrakePedalEvents();
            _accLeftPos = AccPedal.transform.position;
            // Mirrors the brake pedal's x across the screen width, keeping y and z; an x of 100 on
            // a 1920-wide screen gives 1820.
            _accRightPos = new Vector3(Screen.width - BrakePedal.transform.position.x, BrakePedal.transform.position.y,
                BrakePedal.transform.position.z);
        }
        
        void Update ()
        {
            // keyboard control
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Keys reuse the pointer handlers with a null event, which none of the four
                // handlers reads.
                AccPedalPress(null);
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                BrakePedalPress(null);
            }
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                AccPedalRelease(null);
            }
            if (Input.GetKeyUp(KeyCode.Space))
            {
                BrakePedalRelease(null);
            }
        }
        
        public void AccPedalPress(BaseEventData eventData)
        {
            // Lerps from 25 toward 0 by dt * 5, so the x rotation is set just below 25, not to 0;
            // a 0.02 s frame gives 22.5. Setting eulerAngles also zeroes y and z.
            AccPedal.transform.eulerAngles = new Vector3(Mathf.Lerp(25, 0, Time.deltaTime * 5), 0, 0);
            TouchAcc = true;
            // The tutorial bool is set only at gear 0: "PlayGearRTut" on level "lev_b2", and
            // "PlayGear1Tut" otherwise.
            if (GearController.CurrentGear == 0)
            {
                GearController.GetInstance().GearTutAnimation.SetBool(Settings.GetCurrentLevel() == "lev_b2"
                    ? "PlayGearRTut"
                    : "PlayGear1Tut", true);
            }
        }
        
        public void AccPedalRelease(BaseEventData eventData)
        {
            // The same lerp in reverse, so a 0.02 s frame gives an x rotation of 2.5.
            AccPedal.transform.eulerAngles = new Vector3(Mathf.Lerp(0, 25, Time.deltaTime * 5), 0, 0);
            TouchAcc = false;
            // Runs on every release, whatever the gear. The coroutine runs on this component, so
            // it is bound to this object's lifetime.
            StartCoroutine(GearController.GetInstance().StopGearTut());
        }
        
        private void InitializeAccPedalEvents()
        {
            // Reuses or adds an EventTrigger on the pedal and appends only pointer-down and
            // pointer-up entries, so press and release are the only pointer events that reach the
            // handlers.
            EventTrigger eventTrigger = AccPedal.GetComponent<EventTrigger>();

            if (eventTrigger == null)
            {
                eventTrigger = AccPedal.AddComponent<EventTrigger>();
            }

            if (eventTrigger.triggers == null)
            {
                eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> call = AccPedalPress;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            call = AccPedalRelease;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);
        }
        
        public void BrakePedalPress(BaseEventData eventData)
        {
            TouchBrake = true;
            // The brake snaps straight to 25 and back to 0 with no interpolation, unlike the
            // accelerator.
            BrakePedal.transform.eulerAngles = new Vector3(25, 0, 0);
        }

        public void BrakePedalRelease(BaseEventData eventData)
        {
            TouchBrake = false;
            BrakePedal.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        
        private void InitializeBrakePedalEvents()
        {
            EventTrigger eventTrigger = BrakePedal.GetComponent<EventTrigger>();

            if (eventTrigger == null)
            {
                eventTrigger = BrakePedal.AddComponent<EventTrigger>();
            }

            if (eventTrigger.triggers == null)
            {
                eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> call = BrakePedalPress;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            call = BrakePedalRelease;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);
        }

        public void ShowIndicatorOnBrake()
        {
            // Passes the brake pedal and fixed arguments to InstructionController's up-down hint.
            GameStates.InstructionController.GetInstance().ShowHintUpDownOn(BrakePedal, 0, 2, 0f, 0f);
        }
    }
}
