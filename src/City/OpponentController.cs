/*
 * Drives an AI car along waypoints using wheel colliders. Each physics step it picks a target,
 * syncs the tyre meshes, casts obstacle rays and side rays, then advances a frame counter. Targets
 * come first from the WayPoints array and afterwards from waypoint triggers, which pick a random
 * successor and may flash a turn indicator. The frame counter is shared state: forward rays only
 * count on multiples of 10 and side rays run on multiples of 20, and any avoidance sets it to 19
 * so the next step rechecks. Steering, torque and brake values are written straight onto the first
 * two wheel colliders.
 */
using System.Collections;
using UnityEngine;

namespace City
{
    public class OpponentController : MonoBehaviour
    {
        /// <summary>
        /// Slot 0 is overwritten with each target a waypoint trigger picks, so whenever
        /// CurrentPoint is 0 the distance is measured to that target.
        /// </summary>
        public Transform[] WayPoints;
        public int CurrentPoint;
        /// <summary>
        /// Needs at least four entries: 0 and 1 are steered and driven, 2 and 3 are read for rpm,
        /// and Tyres must match them index for index.
        /// </summary>
        public WheelCollider[] Wc;
        public Transform[] Tyres;
        /// <summary>
        /// Index 0 is flashed for left turns and index 1 for right turns.
        /// </summary>
        public Transform[] Indicators;
        public Material IndicatorOnMat;
        public Material IndicatorOffMat;
        public Transform LeftRayPoint;
        public Transform RightRayPoint;
        public Transform SideLeftRayPoint;
        public Transform SideRightRayPoint;

        /// <summary>
        /// Distance to WayPoints[CurrentPoint], refreshed at the start of each physics step and
        /// used by Accelerate to decide on braking and double torque.
        /// </summary>
        private float _distance;
        private Vector3 _wcPos;
        private Quaternion _wcRot;
        private Transform _nextPoint;
        /// <summary>
        /// Written by Accelerate, SlowBrake, QuickBrake and the normal-driving branch, but only
        /// Accelerate copies it onto the wheel colliders.
        /// </summary>
        private float _brakeForce;
        private Rigidbody _rb;

        /// <summary>
        /// A target counts as reached within this many units, but this is only tested while no
        /// target is held (see GetNextWayPoint).
        /// </summary>
        public float ReachDistance = 1;

        [SerializeField]
        private float _rayLength = 10f;
        [SerializeField]
        private float _motorForce = 350;
        [SerializeField]
        private float _steerAngle = 40f;


        /// <summary>
        /// Values run from 0 to 41; forward rays count on multiples of 10 and side checks run on
        /// multiples of 20.
        /// </summary>
        private int _frameCounter = 1;
        private void Start()
        {
            _rb = gameObject.GetComponent<Rigidbody>();
            // Lowering the centre of mass 0.75 units below the body's origin makes the car harder
            // to tip in turns.
            _rb.centerOfMass = new Vector3(0, -0.75f, 0);

            // Integer Random.Range excludes 20, so each car starts at 1 to 19, which spreads
            // different cars' ray checks over different steps.
            _frameCounter = Random.Range(1, 20);
            QuickStart();
        }

        private void FixedUpdate()
        {
            // Order matters: _nextPoint is chosen before CheckRayHit may call Steer on it, and the
            // counter advances only after both checks have read it.
            GetNextWayPoint();
            UpdateTyreMovement();
            CheckRayHit();
            CheckSides();
            IncrementFrameCounter();
        }

        private void UpdateTyreMovement()
        {
            // Copies each collider's simulated pose onto its visible tyre mesh, so the wheels turn
            // and compress with the physics.
            for (int i = 0; i < 4; i++)
            {
                Wc[i].GetWorldPose(out _wcPos, out _wcRot);
                Tyres[i].position = _wcPos;
                Tyres[i].rotation = _wcRot;
            }
        }

        private void IncrementFrameCounter()
        {
            // Wraps after 41, so a full cycle is 42 steps; setting _frameCounter to 19 elsewhere
            // makes the next step 20, which triggers a side check.
            _frameCounter = _frameCounter > 40 ? 0 : _frameCounter + 1;
        }


        private void Steer()
        {
            // Rear wheel rpm above zero means rolling forward; when reversing, the sign flips so
            // the car still turns toward the target.
            var dir = Wc[3].rpm > 0 ? 1 : -1;
            var angle = _steerAngle * dir;
            var tempPos = transform.InverseTransformPoint(_nextPoint.position);
            // Normalizing the target's local offset leaves x in -1..1. For example, a target at
            // local (3, 0, 4) gives x = 0.6 and, moving forward with the default 40, a steer of 24
            // degrees.
            var relativeVector = tempPos / tempPos.magnitude;
            var newSteer = angle * relativeVector.x;
            Wc[0].steerAngle = Wc[1].steerAngle = newSteer;
        }

        private void Accelerate()
        {
            // Near the target and fast, the brake is a quarter of the torque set on the previous
            // step; for example, 350 gives 87.5.
            if (_distance < 5f && Wc[0].rpm > 100)
            {
                _brakeForce = Wc[0].motorTorque * 0.25f;

            }
            else
            {
                _brakeForce = 0;
            }
            // Far from the waypoint and below 100 rpm, the front wheels get double torque.
            Wc[0].motorTorque = Wc[1].motorTorque = _distance > 5f && Wc[0].rpm < 100 ? _motorForce * 2 : _motorForce;
            Wc[0].brakeTorque = Wc[1].brakeTorque = _brakeForce;
        }


        private void CalculateDistance()
        {
            _distance = Vector3.Distance(WayPoints[CurrentPoint].position, transform.position);
        }

        /// <summary>
        /// Picks a target only while none is held. On the first step it takes
        /// WayPoints[CurrentPoint], advancing and wrapping to 0 if that point is already within
        /// ReachDistance. After that, _nextPoint is replaced only by OnTriggerEnter.
        /// </summary>
        private void GetNextWayPoint()
        {
            CalculateDistance();

            if (_nextPoint == null)
            {
                if (_distance <= ReachDistance)
                {
                    CurrentPoint++;
                }


                if (CurrentPoint >= WayPoints.Length)
                {
                    CurrentPoint = 0;
                }

                _nextPoint = WayPoints[CurrentPoint];
            }

        }

        private void OnTriggerEnter(Collider c)
        {
            if (c.gameObject.CompareTag("WayPoint"))
            {
                var nextWayPoints = c.gameObject.GetComponent<NextWayPointSelection>().NextWayPoints;
                // Integer Random.Range excludes the upper bound, so every successor listed on the
                // trigger can be chosen, each with equal chance.
                _nextPoint = nextWayPoints[Random.Range(0, nextWayPoints.Length)];
                WayPoints[0] = _nextPoint;
                var junction = c.gameObject.GetComponent<NextWayPointSelection>().Junction;
                if (junction)
                {
                    // A target more than 5 units to the right in local space lights Indicators[1],
                    // and more than 5 to the left lights Indicators[0]; targets nearer straight
                    // ahead show no indicator.
                    if (transform.InverseTransformPoint(_nextPoint.position).x > 5f)
                        StartCoroutine(Blinker(Indicators[1]));
                    else if(transform.InverseTransformPoint(_nextPoint.position).x < -5f)
                        StartCoroutine(Blinker(Indicators[0]));
                }
            }
            if (c.gameObject.CompareTag("SetDirection"))
            {
                print("set dir");
                // Snaps the car onto the trigger's x and z and its yaw, keeping its own height,
                // pitch and roll, so it leaves facing the trigger's direction.
                transform.position = new Vector3(c.transform.position.x, transform.position.y, c.transform.position.z);
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, c.transform.localEulerAngles.y,
                    transform.localEulerAngles.z);
            }

        }

        private IEnumerator Blinker(Transform t)
        {

            // Five on/off cycles of half a second each keep the indicator flashing for five
            // seconds.
            for (int i = 0; i < 5; i++)
            {
                t.GetComponent<Renderer>().material = IndicatorOnMat;
                yield return new WaitForSeconds(0.5f);
                t.GetComponent<Renderer>().material = IndicatorOffMat;
                yield return new WaitForSeconds(0.5f);
            }

        }

        private void CheckRayHit()
        {

            var leftDir = LeftRayPoint.forward;
            var rightDir = RightRayPoint.forward;
            var leftPos = LeftRayPoint.position;
            var rightPos = RightRayPoint.position;
      
            // A hit counts only on steps where the counter is a multiple of 10. On other steps
            // both flags are false, so control falls through to the stall check or normal driving.
            var isLeftHit = Physics.Raycast(leftPos, leftDir, out var leftHit, _rayLength) && _frameCounter % 10 == 0;
            var isRightHit = Physics.Raycast(rightPos, rightDir, out var rightHit, _rayLength) && _frameCounter % 10 == 0;

            if (_frameCounter % 10 == 0)
            {
                Debug.DrawRay(leftPos, leftDir * _rayLength, Color.blue);
                Debug.DrawRay(rightPos, rightDir * _rayLength, Color.red);
            }

            // A blocking hit is one tagged Vehicle or OutOfTrack; if the colliders hit carry
            // neither tag, this branch does nothing this step.
            if (isLeftHit && isRightHit)
            {
                Debug.DrawRay(leftPos, leftDir * _rayLength, Color.blue);
                Debug.DrawRay(rightPos, rightDir * _rayLength, Color.red);
                if (leftHit.collider.CompareTag("Vehicle") || leftHit.collider.CompareTag("OutOfTrack"))
                {
                    if (rightHit.collider.CompareTag("Vehicle") || rightHit.collider.CompareTag("OutOfTrack"))
                    {
                        _frameCounter = 19;
                        // Vehicles on both rays get the hard brake, anything else the slow one.
                        if (leftHit.collider.CompareTag("Vehicle") && rightHit.collider.CompareTag("Vehicle"))
                            StartCoroutine(QuickBrake());
                        else
                            StartCoroutine(SlowBrake());
                        if (Wc[3].rpm < 0)
                        {
                            Wc[0].steerAngle = Wc[1].steerAngle = 0;
                        }
                        // Negative torque on the front wheels backs the car away; steering is
                        // zeroed only when it is already rolling backward.
                        Wc[0].motorTorque = Wc[1].motorTorque = -190;
                    }
                }
            }
            else if (isLeftHit)
            {
                Debug.DrawRay(leftPos, leftDir * _rayLength, Color.blue);
                // With an obstacle ahead on the left, CheckLeftSide also runs, and the car steers
                // right by 25 degrees while the front wheel still turns above 5 rpm.
                if (leftHit.collider.CompareTag("Vehicle") || leftHit.collider.CompareTag("OutOfTrack"))
                {
                    _frameCounter = 19;
                    CheckLeftSide();
                    if (Wc[0].rpm > 5)
                    {
                        Wc[0].steerAngle = Wc[1].steerAngle = 25;
                    }
                }
            }
            else if (isRightHit)
            {
                Debug.DrawRay(rightPos, rightDir * _rayLength, Color.red);
                if (rightHit.collider.CompareTag("Vehicle") || rightHit.collider.CompareTag("OutOfTrack"))
                {
                    _frameCounter = 19;
                    CheckRightSide();
                    if (Wc[0].rpm > 5)
                    {
                        Wc[0].steerAngle = Wc[1].steerAngle = -25;
                    }
                }
            }
            else if (Wc[0].rpm < 5 && Wc[2].rpm > -10)
            {
                Wc[0].motorTorque = Wc[1].motorTorque = -130;
            }

            else
            {
                // Normal driving: the brake is cleared first, then Accelerate decides whether to
                // brake near the target.
                _brakeForce = 0;
                Steer();
                Accelerate();
            }
        }

        private void CheckSides()
        {
            if (_frameCounter % 20 == 0)
            {
                CheckLeftSide();
                CheckRightSide();
            }
        }

        /// <summary>
        /// The side ray reaches 1.25 times the forward ray, 12.5 units with the default 10. A
        /// blocking hit resets the counter to 19 and steers right by 25 degrees only while the car
        /// rolls forward.
        /// </summary>
        private void CheckLeftSide()
        {

            var raySpawnPos = SideLeftRayPoint.transform.position;
            Debug.DrawRay(raySpawnPos, SideLeftRayPoint.forward * _rayLength * 1.25f, Color.green);
            if (Physics.Raycast(raySpawnPos, SideLeftRayPoint.forward, out var sideRay, _rayLength * 1.25f))
            {
                if (sideRay.collider.CompareTag("Vehicle") || sideRay.collider.CompareTag("OutOfTrack"))
                {
                    _frameCounter = 19;
                    if (Wc[3].rpm > 0)
                    {
                        Wc[0].steerAngle = Wc[1].steerAngle = 25;
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of CheckLeftSide, steering left by 25 degrees instead.
        /// </summary>
        private void CheckRightSide()
        {

            var raySpawnPos = SideRightRayPoint.transform.position;
            Debug.DrawRay(raySpawnPos, SideRightRayPoint.forward * _rayLength * 1.25f, Color.green);
            if (Physics.Raycast(raySpawnPos, SideRightRayPoint.forward, out var sideRay, _rayLength * 1.25f))
            {
                if (sideRay.collider.CompareTag("Vehicle") || sideRay.collider.CompareTag("OutOfTrack"))
                {
                    _frameCounter = 19;
                    if (Wc[3].rpm > 0)
                    {
                        Wc[0].steerAngle = Wc[1].steerAngle = -25;
                    }
                }
            }
        }

        private void QuickStart()
        {
            //rear wheel acceleration
            Wc[3].motorTorque = Wc[2].motorTorque = 250;
            Wc[3].motorTorque = Wc[2].motorTorque = 0;
        }

        /// <summary>
        /// Holds three times the motor force as the brake value for one second, 1050 with the
        /// default 350, then clears it.
        /// </summary>
        IEnumerator SlowBrake()
        {
            _brakeForce = _motorForce * 3f;
            yield return new WaitForSeconds(1);
            _brakeForce = 0;
        }

        /// <summary>
        /// Holds a fixed brake value of 10000 for three seconds, then clears it.
        /// </summary>
        private IEnumerator QuickBrake()
        {
            _brakeForce = 10000;
            yield return new WaitForSeconds(3f);
            _brakeForce = 0;
        }


    }
}
