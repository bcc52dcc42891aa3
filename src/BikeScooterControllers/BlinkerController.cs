/*
 * Turns touches on the indicator switch image into a turn direction and a blinking pair of flags.
 * Start resets the static state and wires PointerDown, Drag and PointerUp entries onto an
 * EventTrigger on the switch. A sideways drag of at least 20 pixels sets left or right, and a
 * release without such a drag clears the direction. Update toggles the set direction's flag every
 * half second, while the other flag stays false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BikeScooterControllers
{
    /// <summary>
    /// The indicator switch on the bike and scooter screen: a drag to the left or right sets that
    /// direction, a tap switches it off. LeftOn and RightOn blink while a direction is set.
    /// </summary>
    public class BlinkerController : MonoBehaviour
    {
        /// <summary>
        /// The signs match a drag's horizontal distance: negative to the left, positive to the
        /// right.
        /// </summary>
        public const int Left = -1;
        public const int Right = 1;
        public const int None = 0;

        /// <summary>
        /// Static, so other scripts read the direction and the blink flags without a reference;
        /// Start resets them.
        /// </summary>
        public static int CurrentDirection;
        public static bool LeftOn;
        public static bool RightOn;

        public Image IndicatorSwitch;

        private const float BlinkInterval = 0.5f;
        private const float DragDistance = 20f;
        private Vector2 _touchPosition;
        private bool _dragged;
        private float _blinkTime;

        private void Start()
        {
            CurrentDirection = None;
            LeftOn = false;
            RightOn = false;

            // An EventTrigger already on the switch is reused, and the three entries are added to
            // its list.
            var eventTrigger = IndicatorSwitch.gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = IndicatorSwitch.gameObject.AddComponent<EventTrigger>();
            }

            AddEntry(eventTrigger, EventTriggerType.PointerDown, OnSwitchTouch);
            AddEntry(eventTrigger, EventTriggerType.Drag, OnSwitchDrag);
            AddEntry(eventTrigger, EventTriggerType.PointerUp, OnSwitchRelease);
        }

        private static void AddEntry(EventTrigger eventTrigger, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> call)
        {
            var entry = new EventTrigger.Entry { eventID = type, callback = new EventTrigger.TriggerEvent() };
            entry.callback.AddListener(call);
            eventTrigger.triggers.Add(entry);
        }

        private void OnSwitchTouch(BaseEventData eventData)
        {
            _touchPosition = ((PointerEventData)eventData).position;
            _dragged = false;
        }

        private void OnSwitchDrag(BaseEventData eventData)
        {
            // Example: a touch at x 100 dragged to 85 gives -15, under 20, so nothing changes;
            // dragged to 75 it gives -25 and sets Left.
            var distance = ((PointerEventData)eventData).position.x - _touchPosition.x;
            if (Mathf.Abs(distance) >= DragDistance)
            {
                SetDirection(distance < 0 ? Left : Right);
                _dragged = true;
            }
        }

        private void OnSwitchRelease(BaseEventData eventData)
        {
            // A release after a drag keeps the direction; only a tap with no 20-pixel drag clears
            // it.
            if (!_dragged)
            {
                SetDirection(None);
            }
        }

        private void SetDirection(int direction)
        {
            // Repeated drag events in the same direction return here, so the blink timer is not
            // restarted on every move.
            if (CurrentDirection == direction)
            {
                return;
            }

            CurrentDirection = direction;
            LeftOn = direction == Left;
            RightOn = direction == Right;
            _blinkTime = 0;
        }

        private void Update()
        {
            if (CurrentDirection == None)
            {
                return;
            }

            _blinkTime += Time.deltaTime;
            if (_blinkTime >= BlinkInterval)
            {
                _blinkTime = 0;
                // Only the flag of the set direction toggles, and the other is forced false; with
                // Right set, RightOn is true at once, false after 0.5 s and true again after 1 s.
                LeftOn = CurrentDirection == Left && !LeftOn;
                RightOn = CurrentDirection == Right && !RightOn;
            }
        }
    }
}
