/*
 * Drives an on-screen gear stick whose gear is kept in the static CurrentGear: 1 to 5, -1 for
 * reverse and 0 for neutral. Number keys and R set the gear directly and move the knob. Dragging
 * the knob moves it inside the gear area and sets neutral; on release it snaps to the nearest gear
 * point or back to neutral. Start must run first, because it registers the drag and release
 * handlers on the knob's EventTrigger. Each gear change through release or UpdateGearKnobPosition
 * asks MirrorController to refresh the side mirrors, which it turns on only in reverse.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CarControllers
{
    public class GearController : MonoBehaviour
    {
        public Animator GearTutAnimation;
        public RectTransform NeutralPos;
        public RectTransform Gear1Pos;
        public RectTransform Gear2Pos;
        public RectTransform Gear3Pos;
        public RectTransform Gear4Pos;
        public RectTransform Gear5Pos;
        public RectTransform GearRPos;

        public Image GearKnob;
        public Image GearBg;

        private Vector2 _gearVector2;
        private Vector2 _boxVector2;
        private float _boxW;
        private float _boxH;

        private bool _canMoveHorizontally = true;
        private bool _canMoveVertically = true;

        /// <summary>
        /// Release snaps to a gear point only if the knob is closer than this, measured in x and y
        /// screen units.
        /// </summary>
        private float _snapDistance = 50;

        private float _boxOrigX;
        private float _boxOrigY;
        private float _boxEndX;
        private float _boxEndY;

        private static GearController _instance;
        /// <summary>
        /// Static so other scripts, such as MirrorController, can read the gear without a reference
        /// to this component.
        /// </summary>
        public static int CurrentGear;
        /// <summary>
        /// Stops a second tutorial animation from starting before StopGearTut clears this flag.
        /// </summary>
        private bool _gearTutorialShowing = false;

        /// <summary>
        /// Falls back to a scene search when Start has not yet stored the instance.
        /// </summary>
        public static GearController GetInstance()
        {
            return _instance == null ? FindObjectOfType<GearController>() : _instance;
        }

        void Start ()
        {
            _instance = this;
            InitializeGearEvents();
        }

        void Update ()
        {
	        // Each key sets the gear and then places the knob; UpdateGearKnobPosition also
	        // refreshes the mirrors, so pressing R shows them.
	        if (Input.GetKeyDown(KeyCode.Alpha1))
	        {
		        CurrentGear = 1;
	            UpdateGearKnobPosition();
            }
	        if (Input.GetKeyDown(KeyCode.Alpha2))
	        {
		        CurrentGear = 2;
	            UpdateGearKnobPosition();
            }

	        if (Input.GetKeyDown(KeyCode.Alpha3))
	        {
		        CurrentGear = 3;
	            UpdateGearKnobPosition();
            }
	        if (Input.GetKeyDown(KeyCode.Alpha4))
	        {
		        CurrentGear = 4;
	            UpdateGearKnobPosition();
            }
	        if (Input.GetKeyDown(KeyCode.Alpha5))
	        {
		        CurrentGear = 5;
	            UpdateGearKnobPosition();
            }

	        if (Input.GetKeyDown(KeyCode.R))
	        {
		        CurrentGear = -1;
	            UpdateGearKnobPosition();
            }
        }

        private void InitializeGearLimits()
        {
            _gearVector2 = GearKnob.transform.position;
            _boxVector2 = GearBg.transform.position;

            _boxW = GearBg.rectTransform.rect.width;
            _boxH = GearBg.rectTransform.rect.height;

            _boxOrigX = _boxVector2.x - _boxW / 2;
            _boxOrigY = _boxVector2.y - _boxH / 2;

            _boxEndX = _boxVector2.x + _boxW / 2;
            _boxEndY = _boxVector2.y + _boxH / 2;

            // The clamp bounds come from the gear points: x runs from Gear1Pos to GearRPos and y
            // from Gear2Pos to Gear1Pos, so those points must sit at the outer corners of the
            // layout.
            _boxOrigX = Gear1Pos.position.x;
            _boxEndX = GearRPos.position.x;
            _boxOrigY = Gear2Pos.position.y;
            _boxEndY = Gear1Pos.position.y;
        }

        private void LimitGearKnobPosition()
        {
            // The bounds and the knob position are read again on every call, so this must run
            // after the drag has moved the knob.
            InitializeGearLimits();

            float newX = _gearVector2.x;
            float newY = _gearVector2.y;

            if (_gearVector2.x < _boxOrigX) { newX = _boxOrigX; }
            if (_gearVector2.y < _boxOrigY) { newY = _boxOrigY; }

            if (_gearVector2.x > _boxEndX) { newX = _boxEndX; }
            if (_gearVector2.y > _boxEndY) { newY = _boxEndY; }

            GearKnob.transform.position = new Vector2( newX, newY );
        }

        private void GearKnobDrag(BaseEventData eventData)
        {
            Vector2 mousePos = ( (PointerEventData)eventData ).position;

            if ( _canMoveHorizontally )
            {
                GearKnob.transform.position = new Vector3(mousePos.x, GearKnob.transform.position.y,
                    GearKnob.transform.position.z);
            }

            if ( _canMoveVertically )
            {
                GearKnob.transform.position = new Vector3(GearKnob.transform.position.x, mousePos.y,
                    GearKnob.transform.position.z);
            }

            // Clamping after both axes have moved keeps the knob inside the rectangle even when
            // the pointer leaves it.
            LimitGearKnobPosition();

            // While the knob is dragged the gear counts as neutral; the final gear is chosen only
            // on release, and the mirrors are not updated until then.
            CurrentGear = 0;
        }

        private void GearKnobRelease(BaseEventData eventData)
        {
		    // Points are tested in the order 1, 2, 3, 4, 5, R, so if two lie within snap distance
		    // the earlier one wins; z is ignored.
		    if (Vector2.Distance(GearKnob.transform.position, Gear1Pos.position) < _snapDistance)
		    {
                GearKnob.transform.position = Gear1Pos.transform.position;
                CurrentGear = 1;
		    }
		    else if (Vector2.Distance(GearKnob.transform.position, Gear2Pos.position) < _snapDistance)
		    {
                GearKnob.transform.position = Gear2Pos.transform.position;
			    CurrentGear = 2;
		    }
		    else if (Vector2.Distance(GearKnob.transform.position, Gear3Pos.position) < _snapDistance)
		    {
                GearKnob.transform.position = Gear3Pos.transform.position;
			    CurrentGear = 3;
		    }
		    else if (Vector2.Distance(GearKnob.transform.position, Gear4Pos.position) < _snapDistance)
		    {
                GearKnob.transform.position = Gear4Pos.transform.position;
			    CurrentGear = 4;
		    }
		    else if (Vector2.Distance(GearKnob.transform.position, Gear5Pos.position) < _snapDistance)
		    {
                GearKnob.transform.position = Gear5Pos.transform.position;
			    CurrentGear = 5;
		    }
		    else if (Vector2.Distance(GearKnob.transform.position, GearRPos.position) < _snapDistance)
		    {
                GearKnob.transform.position = GearRPos.transform.position;
			    CurrentGear = -1;
		    }
		    else
		    {
                GearKnob.transform.position = NeutralPos.transform.position;
			    CurrentGear = 0;
		    }

            // The mirrors follow the gear chosen above, for example hidden after snapping to 2 and
            // shown after snapping to R.
            MirrorController.GetInstance().AdjustMirrors();
        }
        public void UpdateGearKnobPosition()
        {
            // The mirrors read CurrentGear, so callers must set the gear before calling this.
            MirrorController.GetInstance().AdjustMirrors();

            // Any value other than 1 to 5 or -1 falls through to the neutral point.
            GearKnob.transform.position = CurrentGear == 1 ? Gear1Pos.transform.position :
                CurrentGear == 2 ? Gear2Pos.transform.position :
                CurrentGear == 3 ? Gear3Pos.transform.position :
                CurrentGear == 4 ? Gear4Pos.transform.position :
                CurrentGear == 5 ? Gear5Pos.transform.position :
                CurrentGear == -1 ? GearRPos.transform.position :
                NeutralPos.transform.position;
        }

        private void InitializeGearEvents()
        {
            // Reuses an existing EventTrigger or adds one, then appends a Drag entry and a
            // PointerUp entry wired to the handlers above.
            var gearEvents = GearKnob.gameObject.GetComponent<EventTrigger>();
            if (gearEvents == null)
            {
                gearEvents = GearKnob.gameObject.AddComponent<EventTrigger>();
            }

            if (gearEvents.triggers == null)
            {
                gearEvents.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            var entry = new EventTrigger.Entry();
            var trigger = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> call = GearKnobDrag;

            trigger.AddListener(call);
            entry.eventID = EventTriggerType.Drag;
            entry.callback = trigger;

            gearEvents.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            trigger = new EventTrigger.TriggerEvent();
            call = GearKnobRelease;

            trigger.AddListener(call);
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = trigger;

            gearEvents.triggers.Add(entry);
        }

        public void ShowGearRTutorial()
        {
            // The reverse hint plays only when the car is not already in reverse and no hint is
            // showing; the coroutine clears it after 1.5 seconds.
            if ( CurrentGear >= 0 && !_gearTutorialShowing )
            {
                _gearTutorialShowing = true;
                GetInstance().GearTutAnimation.SetBool( "PlayGearRTut", true );
                StartCoroutine(GetInstance().StopGearTut());
            }
        }

        public void ShowGear1Tutorial()
        {
            // The first-gear hint applies to any gear below 1, that is neutral or reverse.
            if ( CurrentGear < 1 && !_gearTutorialShowing )
            {
                _gearTutorialShowing = true;
                GetInstance().GearTutAnimation.SetBool( "PlayGear1Tut", true );
                StartCoroutine(GetInstance().StopGearTut());
            }
        }

        /// <summary>
        /// Clears both animator flags, whichever hint started, and then allows the next hint.
        /// </summary>
        public IEnumerator StopGearTut()
        {
            yield return new WaitForSeconds( 1.5f );
            GearTutAnimation.SetBool( "PlayGear1Tut", false );
            GearTutAnimation.SetBool( "PlayGearRTut", false );
            _gearTutorialShowing = false;
        }
    }
}
