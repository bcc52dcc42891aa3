/*
 * Turns pointer drags on a UI steering wheel image into a wheel angle clamped to ±350 degrees,
 * which GetTurningAngle scales into a steering angle. Press, drag and release handlers registered
 * in Start update the angle and the static hold and release flags. FixedUpdate rotates the image
 * and, while the wheel is not held, springs it back to the centre. A horn button plays a sound
 * through SoundController.
 */
using BackgroundJobs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CarControllers
{
	public class SteeringController : MonoBehaviour
	{
		public Animator SteeringTutorial;

		/// <summary>
		/// The steering angle reached at full wheel lock of 350 degrees.
		/// </summary>
		public float SteerAngle;
		public static float TouchSteer;


		public Image SteeringWheelImage;
		public Image SteeringTutorialFinger;

		private float _wheelAngle;
		private float _wheelAngleAdditive;
		private float _wheelResetSpeed = 300;

		private float _wheelAnglePrev;
		private Vector2 _wheelCentre;

		public static bool WheelReleased;
		public static bool WheelDragged;
		public static bool WheelBeingHeld;


		// Use this for initialization
		void Start()
		{
			_instance = this;
			InitializeSteeringEvents();

			// The centre is captured once in Start, so moving the wheel image later would offset
			// every angle measurement.
			_wheelCentre = new Vector2(
				SteeringWheelImage.transform.position.x,
				SteeringWheelImage.transform.position.y);
		}

		public float GetTurningAngle()
		{
			// Maps the wheel linearly onto SteerAngle: with SteerAngle 30 and the wheel at 175
			// degrees, 175 * 30 / 350 gives 15.
			return _wheelAngle * SteerAngle / 350f + _wheelAngleAdditive * SteerAngle;
		}

		public void ShowTutorial( bool show )
		{
			SteeringTutorialFinger.gameObject.SetActive( show );
		    SteeringTutorial.enabled = show;
		}

		private static SteeringController _instance;

		public static SteeringController GetInstance()
		{
			return _instance == null ? FindObjectOfType<SteeringController>() : _instance;
		}

		private void FixedUpdate()
		{
			// rotate UI wheel!
			SteeringWheelImage.transform.eulerAngles = new Vector3(0, 0, -1) * _wheelAngle;

			// Runs once per release: it moves TouchSteer a deltaTime fraction of the way toward
			// zero, then clears the flag.
			if( WheelReleased )
			{
				TouchSteer = Mathf.Lerp( TouchSteer, 0, Time.deltaTime );
				WheelReleased = false;
			}

			if( !WheelBeingHeld ) // if the wheel is released
			{
				if( !Mathf.Approximately( 0f, _wheelAngle ) ) // if the wheel isn't aligned with the car
				{
					// At 300 degrees per second and a 0.02 second step the wheel returns 6 degrees
					// per step; a wheel at 4 degrees snaps to 0 instead of overshooting.
					float delta_reset_speed = _wheelResetSpeed*Time.deltaTime;

					if( Mathf.Abs( delta_reset_speed ) > Mathf.Abs( _wheelAngle ) ) // it only allows the wheel to be reset up to its current angle
						_wheelAngle = 0; // align the wheel with the car immediately (never exceeds the wheel angle, cos it sets to 0)

					// reset the wheel to its aligned position
					else if( _wheelAngle > 0 )
						_wheelAngle -= delta_reset_speed;
					else
						_wheelAngle += delta_reset_speed;
				}
			}
		}

		public void SteeringTouch(BaseEventData eventData)
		{
			WheelBeingHeld = true;

			Vector2 touchPos = ( (PointerEventData)eventData ).position;

			// The press fires on InitializePotentialDrag, before any Drag, so the first drag
			// measures its change from this angle.
			_wheelAnglePrev = Vector2.Angle( Vector2.up, touchPos - _wheelCentre );
		}

		public void SteeringDrag(BaseEventData eventData)
		{
			WheelReleased = false;
			WheelDragged = true;

			Vector2 touchPos = ( (PointerEventData)eventData ).position;

			// Vector2.Angle is unsigned, from 0 to 180 degrees away from straight up, so the
			// direction of a change depends on which half of the wheel the pointer is in.
			float angle = Vector2.Angle( Vector2.up, touchPos - _wheelCentre );

			// Pointers within 20 units of the centre are ignored because the angle swings sharply
			// there; the previous angle is still updated below.
			if( Vector2.Distance( touchPos, _wheelCentre ) > 20 )
			{
				// On the right half a growing angle means clockwise motion, so it adds; on the
				// left half the same growth is anticlockwise, so it subtracts. Example: moving
				// from 90 to 100 degrees on the right adds 10.
				if( touchPos.x > _wheelCentre.x ) // right half of screen
					_wheelAngle += ( angle - _wheelAnglePrev );
				else // left half of screen
					_wheelAngle -= ( angle - _wheelAnglePrev );
			}

			_wheelAngle = Mathf.Clamp( _wheelAngle, -350, 350 );

			_wheelAnglePrev = angle;
		}

		public void SteeringRelease(BaseEventData eventData)
		{
			// Ending the hold lets FixedUpdate start returning the wheel to the centre.
			WheelBeingHeld = false;
			WheelReleased = true;
			WheelDragged = false;
		}

		private void InitializeSteeringEvents()
		{
			var steeringEvents = SteeringWheelImage.gameObject.GetComponent< EventTrigger>();
			if (steeringEvents == null)
			{
				steeringEvents = SteeringWheelImage.gameObject.AddComponent< EventTrigger>();
			}

			if (steeringEvents.triggers == null)
			{
				steeringEvents.triggers = new System.Collections.Generic.List< EventTrigger.Entry>();
			}

			var entry = new EventTrigger.Entry();
			var trigger = new EventTrigger.TriggerEvent();
			UnityEngine.Events.UnityAction<BaseEventData> call = SteeringTouch;

			trigger.AddListener(call);
			entry.eventID = EventTriggerType.InitializePotentialDrag;
			entry.callback = trigger;

			steeringEvents.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			trigger = new EventTrigger.TriggerEvent();
			call = SteeringDrag;

			trigger.AddListener(call);
			entry.eventID = EventTriggerType.Drag;
			entry.callback = trigger;

			steeringEvents.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			trigger = new EventTrigger.TriggerEvent();
			call = SteeringRelease;

			trigger.AddListener(call);
			entry.eventID = EventTriggerType.PointerUp;
			entry.callback = trigger;

			steeringEvents.triggers.Add(entry);
		}

		public void OnPointerDownHorn()
		{
			SoundController.GetInstance().PlayOnce(6);
		}
	}
}
