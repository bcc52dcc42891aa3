/*
 * Turns keyboard axis, device tilt or a horizontal drag on an on-screen handle area into a shared
 * steering value each physics step. Pointer handlers wired in Start set the touch flags and handle
 * angle, and FixedUpdate reads them to choose a source for H. A drag wins over tilt, and tilt over
 * keyboard. The result is published as SteerAngle = H * 15 through static fields.
 */
using System;
using BikeScooterControllers;
using Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BikeScooterControllers
{
    public class Steering : MonoBehaviour
    {
        public static float SteerAngle;
        public static float H;
        public Image HandleTouchArea;
        private float _handleAngle = 0.0f;
        private bool _handleDrag = false;
        private Vector2 _startPos;
        private bool _handleAreaActive;
        private bool _handleAreaDragged;
        private static Steering _instance;

        public static Steering GetInstance()
        {
            // Falls back to a scene search until Start has stored the instance.
            return _instance != null ? _instance : FindObjectOfType<Steering>();
        }
        void Start ()
        {
            _instance = this;
            InitializeHandleTouchArea();
        }

        void FixedUpdate()
        {
            if (!_handleAreaActive)
            {
                // A dead zone of 0.01 treats a near-idle axis as released and lets H ease back
                // toward zero.
                if (Math.Abs(Input.GetAxis ("Horizontal")) < 0.01f)
                {
                    H = Mathf.Lerp(H, 0.0f, Time.deltaTime * 10F);
                }
                else
                {
                    // Scaled by the step time, so at a 0.02 s step a full axis gives H = 3.
                    H = Input.GetAxis ("Horizontal") * Time.deltaTime  * 150.0f;
                }
            }

            if (_handleAreaDragged)
            {
                // Maps the clamped ±35 handle angle onto ±4.5; an angle of 30 gives H ≈ 3.86 and
                // SteerAngle ≈ 57.9.
                H = 4.5f * _handleAngle / 35.0f;
            }
            else if (Settings.IsTiltControl)
            {
                // Tilt replaces the keyboard value. An acceleration.x of 0.5 gives H = 5, and the
                // clamp caps SteerAngle at ±108.75.
                H = Mathf.Clamp(Input.acceleration.x * 10f, -7.25f, 7.25f);
            }

            if (!_handleAreaDragged && !_handleAreaActive)
            {
                // Runs after the keyboard or tilt value is set, so that value is also reduced in
                // the same step. At a 0.02 s step the lerp factor is 0.2, so H = 3 becomes 2.4 and
                // SteerAngle becomes 36.
                H = Mathf.Lerp(H, 0.0f, Time.deltaTime * 10F);
            }
            SteerAngle = H * 15.0f;
        }
        
        public void HandleAreaTouch(BaseEventData eventData)
        {
            _handleAreaActive = true;
            _startPos = ((PointerEventData)eventData).position;
        }
        
        public void HandleAreaDrag(BaseEventData eventData)
        {
            _handleAreaDragged = true;
            Vector2 curPos = ((PointerEventData)eventData).position; // mouse position
            // Dragging right of the touch start gives a positive angle; a start x of 100 and a
            // current x of 220 give 30.
            _handleAngle = ( _startPos.x - curPos.x ) * -0.25f;
            _handleAngle = Mathf.Clamp(_handleAngle, -35f, 35f);
        }
        
        public void HandleAreaRelease(BaseEventData eventData)
        {
            // Clearing both flags hands H back to keyboard or tilt, and FixedUpdate's decay then
            // pulls it toward zero.
            _handleAreaActive = false;
            _handleAreaDragged = false;
        }
        
        private void InitializeHandleTouchArea()
        {
            // Reuses an EventTrigger already on the handle area, or adds one, and appends down,
            // drag and up entries to its list; HandleTouchArea must be assigned before Start.
            EventTrigger eventTrigger = HandleTouchArea.gameObject.GetComponent<EventTrigger>();

            if (eventTrigger == null)
            {
                eventTrigger = HandleTouchArea.gameObject.AddComponent<EventTrigger>();
            }

            if (eventTrigger.triggers == null)
            {
                eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> call = HandleAreaTouch;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            call = HandleAreaDrag;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.Drag;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            call = HandleAreaRelease;
            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = trigger;
            eventTrigger.triggers.Add(entry);
        }
    }
}
