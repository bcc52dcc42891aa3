/*
 * Drives a two-wheeled scooter with Unity WheelColliders and poses a rider's bones to match its
 * speed and steering. Start chooses which of two rider models is visible. Through
 * InitializeCharacters it binds both skeletons by child index and snaps them to a standing pose,
 * before any Update or FixedUpdate reads those bones. FixedUpdate turns accelerator, brake and
 * steering input from other classes into wheel torques and a steer angle, sets the engine pitch,
 * tilts the handlebar and body, and spins the tyre meshes. Every frame, Update calls
 * UpdateCharacterBody, which eases the legs between standing and riding poses by speed and blends
 * the upper body toward turn poses by the front wheel's steer angle. That steer angle is written
 * in FixedUpdate and read in Update, and it links the physics side to the pose side.
 */
using UnityEngine;

namespace BikeScooterControllers
{
    /// <summary>
    /// No method checks the public references for null, so each one must be set in the scene. Both
    /// rider models are bound and posed every frame, even though only one is shown.
    /// </summary>
    public class ScooterMovementNewest : MonoBehaviour
    {
        /// <summary>
        /// Scooter is the body that leans with steering and rpm. Front is the handlebar part that
        /// yaws with steering. ScooterContainer carries the Rigidbody, and its local roll is pulled
        /// back to zero each physics step.
        /// </summary>
        public GameObject Scooter, ScooterContainer, Front;
        /// <summary>
        /// Meshes spun about their local X axis from the collider rpm; nothing reads them back.
        /// </summary>
        public Transform FrontTyre, RearTyre;
        /// <summary>
        /// Index 0 is the front wheel: it steers, brakes at 390, and drives the engine pitch, body
        /// lean and rider turn pose. Index 1 is the rear wheel: it gets the 400 motor torque and a
        /// 400 brake. The array needs at least two entries.
        /// </summary>
        public WheelCollider[] wc;
        /// <summary>
        /// Rigidbody of ScooterContainer, cached in InitializeCharacters; its speed chooses between
        /// the riding and standing leg poses.
        /// </summary>
        private Rigidbody _rb;

        /// <summary>
        /// Written by UpdateCharacterBody from whether speed is above 2, and read at the start of
        /// the next Update, so _lerpTime follows it one frame late.
        /// </summary>
        private bool _startDriving;
        /// <summary>
        /// Changes by 0.2 per second of frame time, so from 0 it passes 1 after about five seconds
        /// of driving. The bound is checked before each step, so the last step can take it slightly
        /// past 1 or below 0.
        /// </summary>
        private float _lerpTime;

        // ---------------
        public Transform SportyGirl;
        /// <summary>
        /// Bones inside the SportyGirl model, filled by InitializeCharacters from fixed child
        /// indices; they stay null until then.
        /// </summary>
        private Transform _hips, _leftLeg1, _leftLeg2, _leftLeg3, _rightLeg1, _rightLeg2, _rightLeg3, _spine1, _spine2, _spine3, _leftCollarBone, _leftArm1, _leftArm2, _leftArm3,
            _rightCollarBone, _rightArm1, _rightArm2, _rightArm3, _neck, _head;


        /// <summary>
        /// Root of the second rider model; Start activates it only when the settings report a male
        /// rider, and activates SportyGirl otherwise.
        /// </summary>
        public Transform CowBoy;
        /// <summary>
        /// CowBoy1 is the child between the CowBoy root and its hips, one level deeper than in
        /// SportyGirl. The other fields mirror the SportyGirl bones one for one.
        /// </summary>
        private Transform CowBoy1, _bHips, _bLeftLeg1, _bLeftLeg2, _bLeftLeg3, _bRightLeg1, _bRightLeg2, _bRightLeg3, _bSpine1, _bSpine2, _bSpine3, _bLeftCollarBone, _bLeftArm1, _bLeftArm2, _bLeftArm3,
            _bRightCollarBone, _bRightArm1, _bRightArm2, _bRightArm3, _bNeck, _bHead;
        // ---------------



        // SportyGirl костяшки

        // ## Остановка
        private readonly Vector3 LeftLeg1StopAngle = new Vector3(340.82098f, 160.873f, 354.458f);
        /// <summary>
        /// All pose constants are local Euler angles in degrees. Vector3.Lerp blends the three
        /// numbers separately rather than the rotation, so 350 and -10 name the same rotation but
        /// give different paths when blended toward; the written form of each value therefore
        /// matters.
        /// </summary>
        private readonly Vector3 LeftLeg2StopAngle = new Vector3(359.68f, 3.792f, 15.664f);
        private readonly Vector3 LeftLeg3StopAngle = new Vector3(6.638f, 10.743f, 268.32f);

        private readonly Vector3 RightLeg1StopAngle = new Vector3(19.179f, 199.127f, 354.458f);
        private readonly Vector3 RightLeg2StopAngle = new Vector3(0.32f, 356.208f, 15.664f);
        private readonly Vector3 RightLeg3StopAngle = new Vector3(353.362f, 349.257f, 268.32f);

        /// <summary>
        /// The Spine1, neck and head stop angles are applied once in InitializeCharacters; no later
        /// method moves these bones.
        /// </summary>
        private readonly Vector3 Spine1StopAngle = new Vector3(0, 0, 351.53f);
        private readonly Vector3 Spine2StopAngle = new Vector3(0, 0, 359.349f);
        private readonly Vector3 Spine3StopAngle = new Vector3(0, 0, 4.372f);

        /// <summary>
        /// These upper-body stop angles are the same rotations as the driving angles below. Two are
        /// written 360 apart: LeftCollarBone x is 356.832 here against -3.168, and RightArm2 x is
        /// -18.166 against 341.834. So the straight-steering reset and a turn blend at factor zero
        /// give the same pose.
        /// </summary>
        private readonly Vector3 LeftCollarBoneStopAngle = new Vector3(356.832f, 96.754f, 6.093f);
        private readonly Vector3 LeftArm1StopAngle = new Vector3(355.256f, 47.318f, 326.164f);
        private readonly Vector3 LeftArm2StopAngle = new Vector3(18.166f, 1.924f, 306.74f);
        private readonly Vector3 LeftArm3StopAngle = new Vector3(290.521f, 343.729f, 23.331f);

        private readonly Vector3 RightCollarBoneStopAngle = new Vector3(3.168f, 263.246f, 6.093f);
        private readonly Vector3 RightArm1StopAngle = new Vector3(4.744f, 312.682f, 326.164f);
        private readonly Vector3 RightArm2StopAngle = new Vector3(-18.166f, 358.076f, 306.74f);
        private readonly Vector3 RightArm3StopAngle = new Vector3(69.479f, 16.271f, 23.331f);

        private readonly Vector3 NeckStopAngle = new Vector3(0.002f, 0.073f, 341.661f);
        private readonly Vector3 HeadStopAngle = new Vector3(0.028f, 359.933f, 11.4f);


        // ## Движение
        private readonly Vector3 LeftLeg1DrivingAngle = new Vector3(347.298f, 177.892f, 290.962f);
        /// <summary>
        /// Riding leg targets. Every leg value of both riders, stop or driving, lies between 0 and
        /// 360.
        /// </summary>
        private readonly Vector3 LeftLeg2DrivingAngle = new Vector3(359.68f, 3.792f, 87.76801f);
        private readonly Vector3 LeftLeg3DrivingAngle = new Vector3(6.636f, 10.743f, 255.644f);

        private readonly Vector3 RightLeg1DrivingAngle = new Vector3(12.702f, 182.108f, 290.962f);
        private readonly Vector3 RightLeg2DrivingAngle = new Vector3(0.32f, 356.208f, 87.76801f);
        private readonly Vector3 RightLeg3DrivingAngle = new Vector3(353.364f, 349.257f, 255.644f);

        /// <summary>
        /// Base of both turn blends for the upper body. At steer angle 0 the blend gives exactly
        /// these values, and at a magnitude of 42 or more it gives the turn angles. There are no
        /// driving angles for Spine1, neck or head.
        /// </summary>
        private readonly Vector3 Spine2DrivingAngle = new Vector3(0, 0, 359.349f);
        private readonly Vector3 Spine3DrivingAngle = new Vector3(0, 0, 4.372f);

        private readonly Vector3 LeftCollarBoneDrivingAngle = new Vector3(-3.168f, 96.754f, 6.093f);
        private readonly Vector3 LeftArm1DrivingAngle = new Vector3(355.256f, 47.318f, 326.164f);
        private readonly Vector3 LeftArm2DrivingAngle = new Vector3(18.166f, 1.924f, 306.74f);
        private readonly Vector3 LeftArm3DrivingAngle = new Vector3(290.521f, 343.729f, 23.331f);

        private readonly Vector3 RightCollarBoneDrivingAngle = new Vector3(3.168f, 263.246f, 6.093f);
        private readonly Vector3 RightArm1DrivingAngle = new Vector3(4.744f, 312.682f, 326.164f);
        private readonly Vector3 RightArm2DrivingAngle = new Vector3(341.83398f, 358.076f, 306.74f);
        private readonly Vector3 RightArm3DrivingAngle = new Vector3(69.479f, 16.271f, 23.331f);



        // ## Поворот влево
        private readonly Vector3 Spine2LeftTurnAngle = new Vector3(0, 0, 359.483f);
        /// <summary>
        /// Full left-turn pose, reached when the front steer angle is -42 or below; at -21 each
        /// component sits halfway between the driving values and these.
        /// </summary>
        private readonly Vector3 Spine3LeftTurnAngle = new Vector3(9.316f, 4.595f, 5.069f);

        private readonly Vector3 LeftCollarBoneLeftTurnAngle = new Vector3(11.314f, 96.477f, 1.95f);
        private readonly Vector3 LeftArm1LeftTurnAngle = new Vector3(366.36f, 54.982f, 355.859f);
        private readonly Vector3 LeftArm2LeftTurnAngle = new Vector3(12.108f, 2.884f, 273.515f);
        private readonly Vector3 LeftArm3LeftTurnAngle = new Vector3(313.951f, 340.22f, 4.6f);

        private readonly Vector3 RightCollarBoneLeftTurnAngle = new Vector3(3.168f, 263.246f, -1.915f);
        private readonly Vector3 RightArm1LeftTurnAngle = new Vector3(5.681f, 309.689f, 312.809f);
        private readonly Vector3 RightArm2LeftTurnAngle = new Vector3(352.275f, 357.209f, 336.404f);
        private readonly Vector3 RightArm3LeftTurnAngle = new Vector3(24.725f, 9.715f, -11.036f);



        // ## Поворот вправо
        private readonly Vector3 Spine2RightTurnAngle = new Vector3(0, 0, 359.483f);
        /// <summary>
        /// Full right-turn pose, reached at a steer angle of 42 or above. Spine2 equals the
        /// left-turn value, and Spine3 flips the sign of its first two components.
        /// </summary>
        private readonly Vector3 Spine3RightTurnAngle = new Vector3(-9.316f, -4.595f, 5.069f);

        private readonly Vector3 LeftCollarBoneRightTurnAngle = new Vector3(-34.906f, 101.357f, -7.425f);
        private readonly Vector3 LeftArm1RightTurnAngle = new Vector3(360.709f, 56.776f, 336.69598f);
        private readonly Vector3 LeftArm2RightTurnAngle = new Vector3(7.414f, -2.718f, 340.535f);
        private readonly Vector3 LeftArm3RightTurnAngle = new Vector3(329.386f, 369.687f, -10.762f);

        private readonly Vector3 RightCollarBoneRightTurnAngle = new Vector3(-11.314f, 263.523f, -1.95f);
        private readonly Vector3 RightArm1RightTurnAngle = new Vector3(-6.36f, 305.018f, 355.859f);
        private readonly Vector3 RightArm2RightTurnAngle = new Vector3(347.892f, 357.116f, 273.515f);
        private readonly Vector3 RightArm3RightTurnAngle = new Vector3(46.049f, 19.78f, 4.6f);


        // CowBoy костяшки
        // ## Остановка
        private readonly Vector3 BLeftLeg1StopAngle = new Vector3(0.000361f, 157.82f, 359.657f);
        /// <summary>
        /// CowBoy stop pose. The legs ease back to it when slow, the upper body snaps to it when
        /// steering is straight, and every bone gets it once at initialization.
        /// </summary>
        private readonly Vector3 BLeftLeg2StopAngle = new Vector3(355.836f, 11.271f, 20.019f);
        private readonly Vector3 BLeftLeg3StopAngle = new Vector3(342.056f, 16.32f, 348.158f);

        private readonly Vector3 BRightLeg1StopAngle = new Vector3(359.99f, 202.18f, 359.657f);
        private readonly Vector3 BRightLeg2StopAngle = new Vector3(4.164f, 348.729f, 20.019f);
        private readonly Vector3 BRightLeg3StopAngle = new Vector3(17.944f, 343.68f, 348.158f);

        /// <summary>
        /// As with SportyGirl, the BSpine1, BNeck and BHead stop angles are set only during
        /// initialization.
        /// </summary>
        private readonly Vector3 BSpine1StopAngle = new Vector3(0, 0, 0f);
        private readonly Vector3 BSpine2StopAngle = new Vector3(0, 0, -13.189f);
        private readonly Vector3 BSpine3StopAngle = new Vector3(0, 0, -2.809f);

        private readonly Vector3 BLeftCollarBoneStopAngle = new Vector3(1.705f, -85.48f, 160f);
        private readonly Vector3 BLeftArm1StopAngle = new Vector3(26.715f, -49.79f, 44.535f);
        private readonly Vector3 BLeftArm2StopAngle = new Vector3(9.95f, 53.195f, 60.425f);
        private readonly Vector3 BLeftArm3StopAngle = new Vector3(-86.51f, 89.252f, -95.645f);

        private readonly Vector3 BRightCollarBoneStopAngle = new Vector3(-1.705f, 85.48f, 160f);
        private readonly Vector3 BRightArm1StopAngle = new Vector3(-26.715f, 49.79f, 44.535f);
        private readonly Vector3 BRightArm2StopAngle = new Vector3(-9.95f, -53.195f, 60.425f);
        private readonly Vector3 BRightArm3StopAngle = new Vector3(86.51f, -89.252f, -95.645f);

        private readonly Vector3 BNeckStopAngle = new Vector3(0.002f, 0.073f, 6.03f);
        private readonly Vector3 BHeadStopAngle = new Vector3(0.028f, 0f, -14.728f);


        // ## Движение
        private readonly Vector3 BLeftLeg1DrivingAngle = new Vector3(0.05f, 155f, 298f);
        /// <summary>
        /// CowBoy riding leg targets, eased toward from the current leg angles while speed is above
        /// 2.
        /// </summary>
        private readonly Vector3 BLeftLeg2DrivingAngle = new Vector3(335f, 26.25f, 77.5f);
        private readonly Vector3 BLeftLeg3DrivingAngle = new Vector3(342f, 0.05f, 343.5f);

        private readonly Vector3 BRightLeg1DrivingAngle = new Vector3(359.95f, 205f, 298f);
        private readonly Vector3 BRightLeg2DrivingAngle = new Vector3(25f, 333.75f, 77.5f);
        private readonly Vector3 BRightLeg3DrivingAngle = new Vector3(18f, 359.95f, 343.5f);

        /// <summary>
        /// The CowBoy upper-body driving angles equal the stop angles number for number, so
        /// straight steering and a zero turn blend give the same pose.
        /// </summary>
        private readonly Vector3 BSpine2DrivingAngle = new Vector3(0, 0, -13.189f);
        private readonly Vector3 BSpine3DrivingAngle = new Vector3(0, 0, -2.809f);

        private readonly Vector3 BLeftCollarBoneDrivingAngle = new Vector3(1.705f, -85.48f, 160f);
        private readonly Vector3 BLeftArm1DrivingAngle = new Vector3(26.715f, -49.79f, 44.535f);
        private readonly Vector3 BLeftArm2DrivingAngle = new Vector3(9.95f, 53.195f, 60.425f);
        private readonly Vector3 BLeftArm3DrivingAngle = new Vector3(-86.51f, 89.252f, -95.645f);

        private readonly Vector3 BRightCollarBoneDrivingAngle = new Vector3(-1.705f, 85.48f, 160f);
        private readonly Vector3 BRightArm1DrivingAngle = new Vector3(-26.715f, 49.79f, 44.535f);
        private readonly Vector3 BRightArm2DrivingAngle = new Vector3(-9.95f, -53.195f, 60.425f);
        private readonly Vector3 BRightArm3DrivingAngle = new Vector3(86.51f, -89.252f, -95.645f);



        // ## Поворот влево
        private readonly Vector3 BSpine2LeftTurnAngle = new Vector3(0, 0, -13.189f);
        /// <summary>
        /// CowBoy left-turn pose, blended in from the driving angles with factor -steerAngle / 42.
        /// </summary>
        private readonly Vector3 BSpine3LeftTurnAngle = new Vector3(21.057f, -1.083f, -3.011f);

        private readonly Vector3 BLeftCollarBoneLeftTurnAngle = new Vector3(1.704f, -85.48f, 142.011f);
        private readonly Vector3 BLeftArm1LeftTurnAngle = new Vector3(39.084f, -67.354f, 35.174f);
        private readonly Vector3 BLeftArm2LeftTurnAngle = new Vector3(27.407f, 54.954f, 97.842f);
        private readonly Vector3 BLeftArm3LeftTurnAngle = new Vector3(-55.818f, 102.417f, -108.176f);

        private readonly Vector3 BRightCollarBoneLeftTurnAngle = new Vector3(-12.995f, 89.699f, 159.358f);
        private readonly Vector3 BRightArm1LeftTurnAngle = new Vector3(-16.835f, 40.376f, 54.851f);
        private readonly Vector3 BRightArm2LeftTurnAngle = new Vector3(-6.889f, -34.689f, 31.992f);
        private readonly Vector3 BRightArm3LeftTurnAngle = new Vector3(46.631f, 33.23f, 25.418f);



        // ## Поворот вправо
        private readonly Vector3 BSpine2RightTurnAngle = new Vector3(0, 0, -13.189f);
        /// <summary>
        /// Each CowBoy right-turn value is the opposite side's left-turn value with the signs of
        /// its first two components flipped. For example, BLeftArm1 here is (16.835, -40.376),
        /// against BRightArm1's left-turn (-16.835, 40.376).
        /// </summary>
        private readonly Vector3 BSpine3RightTurnAngle = new Vector3(-21.057f, 1.083f, -3.011f);

        private readonly Vector3 BLeftCollarBoneRightTurnAngle = new Vector3(12.995f, -89.699f, 159.358f);
        private readonly Vector3 BLeftArm1RightTurnAngle = new Vector3(16.835f, -40.376f, 54.851f);
        private readonly Vector3 BLeftArm2RightTurnAngle = new Vector3(6.889f, 34.689f, 31.992f);
        private readonly Vector3 BLeftArm3RightTurnAngle = new Vector3(-46.631f, -33.23f, 25.418f);

        private readonly Vector3 BRightCollarBoneRightTurnAngle = new Vector3(-1.704f, 85.48f, 142.011f);
        private readonly Vector3 BRightArm1RightTurnAngle = new Vector3(-39.084f, 67.354f, 35.174f);
        private readonly Vector3 BRightArm2RightTurnAngle = new Vector3(-27.407f, -54.954f, 97.842f);
        private readonly Vector3 BRightArm3RightTurnAngle = new Vector3(55.818f, -102.417f, -108.176f);



        private static ScooterMovementNewest Instance { get; set; }


        /// <summary>
        /// Returns Instance when it is set. Otherwise every call runs FindObjectOfType, which
        /// searches the loaded scenes for an active ScooterMovementNewest and returns null if there
        /// is none.
        /// </summary>
        public static ScooterMovementNewest GetInstance()
        {
            return Instance == null ? FindObjectOfType<ScooterMovementNewest>() : Instance;
        }

        private float _handleRestoreSpeed = 1;

        /// <summary>
        /// Runs once before the first Update and FixedUpdate of this component, so the bones and
        /// _rb those methods use are bound here.
        /// </summary>
        void Start()
        {
            // Starts the engine sound through the shared SoundController; FixedUpdate sets its
            // pitch each physics step.
            BackgroundJobs.SoundController.GetInstance().PlayContinuous(BackgroundJobs.SoundController.SOUND_SCOOTER_ENGINE);
            var male = Common.Settings.IsMale();
            // Exactly one rider model is shown; the hidden one is still bound and posed every
            // frame.
            SportyGirl.gameObject.SetActive(!male);
            CowBoy.gameObject.SetActive(male);
            InitializeCharacters();
            // Restores normal time so physics steps and the deltaTime-scaled easing run at full
            // rate.
            Time.timeScale = 1;
        }

        /// <summary>
        /// Runs once per rendered frame: it moves _lerpTime using last frame's driving flag, then
        /// re-poses the riders.
        /// </summary>
        void Update()
        {
            if (_startDriving)
            {
                if (_lerpTime < 1)
                {
                    // At 60 fps each frame adds about 0.0033.
                    _lerpTime += Time.deltaTime * 0.2f;
                }
            }
            else
            {
                if (_lerpTime > 0)
                {
                    _lerpTime -= Time.deltaTime * 0.2f;
                }
            }
            // Also refreshes _startDriving, which the branch above reads on the next frame.
            UpdateCharacterBody();
        }


        /// <summary>
        /// Runs each physics step. Throttle wins over brake, so holding both gives rear drive and
        /// no braking. The handlebar yaw is not smoothed over time: Lerp from a fixed zero gives 32
        /// * H scaled by 10 * deltaTime. At the default 0.02 s fixed step that factor is 0.2, so an
        /// H of 1 turns Front 6.4 degrees.
        /// </summary>
        void FixedUpdate()
        {
            // Rear-wheel drive only; torque drops to zero as soon as the accelerator is released.
            wc[1].motorTorque = AcceleratorBrakeController.AccPressed ? 400 : 0;
            // Braking applies only while the accelerator is up. Both wheels brake together, the
            // rear at 400 and the front at 390.
            wc[1].brakeTorque = AcceleratorBrakeController.BrakePressed && !AcceleratorBrakeController.AccPressed
                ? 400
                : 0;
            wc[0].brakeTorque = AcceleratorBrakeController.BrakePressed && !AcceleratorBrakeController.AccPressed
                ? 390
                : 0;
            // Steering.SteerAngle passes straight to the front collider; UpdateCharacterBody reads
            // it back from wc[0] to pick and scale the turn pose.
            wc[0].steerAngle = Steering.SteerAngle;

            // Pitch is 3.5 plus a twenty-fifth of the front wheel rpm: 3.5 at rest, 7.5 at 100
            // rpm. A wheel turning backward has negative rpm and lowers the pitch.
            BackgroundJobs.SoundController.GetInstance().SetEngineSoundPitch(3.5f + wc[0].rpm / 25);

            // изменение углов наклона руля
            Front.transform.localEulerAngles = Vector3.Lerp(new Vector3(0, 0, 0),
                new Vector3(0, 32 * Steering.H, 0),
                10 * Time.deltaTime);
            // The lean roll is z = 0.2 * (-30 * H * 0.005 * rpm) at the default fixed step, so H =
            // 1 at 100 rpm gives -3 degrees. It grows with rpm, flips with the steering side and
            // is zero at rest; the current x and y are kept.
            Scooter.transform.localEulerAngles = Vector3.Lerp(new Vector3(Scooter.transform.localEulerAngles.x,
                    Scooter.transform.localEulerAngles.y, 0),
                new Vector3(Scooter.transform.localEulerAngles.x, Scooter.transform.localEulerAngles.y,
                    -30 * Steering.H * 0.005f * wc[0].rpm),
                10 * Time.deltaTime);
            // t is 100 * deltaTime, so any fixed step of 0.01 s or more clamps t to 1 and sets the
            // container's roll straight to 0 while keeping x and y.
            ScooterContainer.transform.localEulerAngles = Vector3.Lerp(ScooterContainer.transform.localEulerAngles,
                new Vector3(ScooterContainer.transform.localEulerAngles.x,
                    ScooterContainer.transform.localEulerAngles.y, 0), 100 * Time.deltaTime);

            // вращение колёс + колёса
            FrontTyre.Rotate(wc[0].rpm * -0.15f, 0, 0, Space.Self);
            // Both tyres turn -0.15 degrees per rpm each step about their local X, so 100 rpm
            // gives -15 degrees per step, whatever the step length.
            RearTyre.Rotate(wc[1].rpm * -0.15f, 0, 0, Space.Self);
        }

        /// <summary>
        /// Binds both skeletons by position in the hierarchy rather than by name, then caches the
        /// Rigidbody and lowers its centre of mass. Finally it snaps every bone to its stop pose,
        /// so the first easing frames start from a known posture.
        /// </summary>
        private void InitializeCharacters()
        {
            // SportyGirl — привязка костей
            _hips = SportyGirl.transform.GetChild(1);
            // SportyGirl's hips must be child 1 of the root, with the left leg, right leg and
            // spine at children 0, 1 and 2. Each limb chains through child 0. The top spine bone
            // must hold the left collar, right collar and neck at 0, 1 and 2. Any reordering in
            // the model binds the wrong bone or makes GetChild fail.
            _leftLeg1 = _hips.transform.GetChild(0);
            _leftLeg2 = _leftLeg1.transform.GetChild(0);
            _leftLeg3 = _leftLeg2.transform.GetChild(0);
            _rightLeg1 = _hips.transform.GetChild(1);
            _rightLeg2 = _rightLeg1.transform.GetChild(0);
            _rightLeg3 = _rightLeg2.transform.GetChild(0);
            _spine1 = _hips.transform.GetChild(2);
            _spine2 = _spine1.transform.GetChild(0);
            _spine3 = _spine2.transform.GetChild(0);
            _leftCollarBone = _spine3.transform.GetChild(0);
            _leftArm1 = _leftCollarBone.transform.GetChild(0);
            _leftArm2 = _leftArm1.transform.GetChild(0);
            _leftArm3 = _leftArm2.transform.GetChild(0);
            _rightCollarBone = _spine3.transform.GetChild(1);
            _rightArm1 = _rightCollarBone.transform.GetChild(0);
            _rightArm2 = _rightArm1.transform.GetChild(0);
            _rightArm3 = _rightArm2.transform.GetChild(0);
            _neck = _spine3.transform.GetChild(2);
            _head = _neck.transform.GetChild(0);

            // CowBoy — привязка костей
            CowBoy1 = CowBoy.transform.GetChild(0);
            // CowBoy adds one level: its hips are child 1 of the root's first child, and below
            // that the indices match SportyGirl's.
            _bHips = CowBoy1.transform.GetChild(1);
            _bLeftLeg1 = _bHips.transform.GetChild(0);
            _bLeftLeg2 = _bLeftLeg1.transform.GetChild(0);
            _bLeftLeg3 = _bLeftLeg2.transform.GetChild(0);
            _bRightLeg1 = _bHips.transform.GetChild(1);
            _bRightLeg2 = _bRightLeg1.transform.GetChild(0);
            _bRightLeg3 = _bRightLeg2.transform.GetChild(0);
            _bSpine1 = _bHips.transform.GetChild(2);
            _bSpine2 = _bSpine1.transform.GetChild(0);
            _bSpine3 = _bSpine2.transform.GetChild(0);
            _bLeftCollarBone = _bSpine3.transform.GetChild(0);
            _bLeftArm1 = _bLeftCollarBone.transform.GetChild(0);
            _bLeftArm2 = _bLeftArm1.transform.GetChild(0);
            _bLeftArm3 = _bLeftArm2.transform.GetChild(0);
            _bRightCollarBone = _bSpine3.transform.GetChild(1);
            _bRightArm1 = _bRightCollarBone.transform.GetChild(0);
            _bRightArm2 = _bRightArm1.transform.GetChild(0);
            _bRightArm3 = _bRightArm2.transform.GetChild(0);
            _bNeck = _bSpine3.transform.GetChild(2);
            _bHead = _bNeck.transform.GetChild(0);

            _rb = ScooterContainer.GetComponent<Rigidbody>();
            // Puts the centre of mass 2.5 units below the Rigidbody origin in local space; a lower
            // centre of mass makes the scooter harder to tip while leaning.
            _rb.centerOfMass = new Vector3(0, -2.5f, 0);

            // Only SportyGirl's local height changes; CowBoy keeps its scene position.
            SportyGirl.transform.localPosition = new Vector3(SportyGirl.transform.localPosition.x, -0.17f, SportyGirl.transform.localPosition.z);

            // обнуление — SportyGirl
            _leftLeg1.transform.localEulerAngles = LeftLeg1StopAngle;
            _leftLeg2.transform.localEulerAngles = LeftLeg2StopAngle;
            _leftLeg3.transform.localEulerAngles = LeftLeg3StopAngle;
            _rightLeg1.transform.localEulerAngles = RightLeg1StopAngle;
            _rightLeg2.transform.localEulerAngles = RightLeg2StopAngle;
            _rightLeg3.transform.localEulerAngles = RightLeg3StopAngle;
            _spine1.transform.localEulerAngles = Spine1StopAngle;
            _spine2.transform.localEulerAngles = Spine2StopAngle;
            _spine3.transform.localEulerAngles = Spine3StopAngle;
            _leftCollarBone.transform.localEulerAngles = LeftCollarBoneStopAngle;
            _leftArm1.transform.localEulerAngles = LeftArm1StopAngle;
            _leftArm2.transform.localEulerAngles = LeftArm2StopAngle;
            _leftArm3.transform.localEulerAngles = LeftArm3StopAngle;
            _rightCollarBone.transform.localEulerAngles = RightCollarBoneStopAngle;
            _rightArm1.transform.localEulerAngles = RightArm1StopAngle;
            _rightArm2.transform.localEulerAngles = RightArm2StopAngle;
            _rightArm3.transform.localEulerAngles = RightArm3StopAngle;
            _neck.transform.localEulerAngles = NeckStopAngle;
            _head.transform.localEulerAngles = HeadStopAngle;

            // обнуление — CowBoy
            _bLeftLeg1.transform.localEulerAngles = BLeftLeg1StopAngle;
            _bLeftLeg2.transform.localEulerAngles = BLeftLeg2StopAngle;
            _bLeftLeg3.transform.localEulerAngles = BLeftLeg3StopAngle;
            _bRightLeg1.transform.localEulerAngles = BRightLeg1StopAngle;
            _bRightLeg2.transform.localEulerAngles = BRightLeg2StopAngle;
            _bRightLeg3.transform.localEulerAngles = BRightLeg3StopAngle;
            _bSpine1.transform.localEulerAngles = BSpine1StopAngle;
            _bSpine2.transform.localEulerAngles = BSpine2StopAngle;
            _bSpine3.transform.localEulerAngles = BSpine3StopAngle;
            _bLeftCollarBone.transform.localEulerAngles = BLeftCollarBoneStopAngle;
            _bLeftArm1.transform.localEulerAngles = BLeftArm1StopAngle;
            _bLeftArm2.transform.localEulerAngles = BLeftArm2StopAngle;
            _bLeftArm3.transform.localEulerAngles = BLeftArm3StopAngle;
            _bRightCollarBone.transform.localEulerAngles = BRightCollarBoneStopAngle;
            _bRightArm1.transform.localEulerAngles = BRightArm1StopAngle;
            _bRightArm2.transform.localEulerAngles = BRightArm2StopAngle;
            _bRightArm3.transform.localEulerAngles = BRightArm3StopAngle;
            _bNeck.transform.localEulerAngles = BNeckStopAngle;
            _bHead.transform.localEulerAngles = BHeadStopAngle;
        }

        /// <summary>
        /// Reads speed and the front steer angle every frame and writes bone angles for both
        /// riders. Legs ease toward a target over several frames. The upper body is recomputed each
        /// frame from steering alone, with no smoothing and whatever the speed. The order is
        /// SportyGirl legs, turn blends for both riders, CowBoy legs, then the straight-steering
        /// reset. The reset comes last, so it overrides a turn blend when the steer angle is near
        /// zero but not exactly zero.
        /// </summary>
        private void UpdateCharacterBody()
        {
            // ноги
            if (_rb.velocity.magnitude > 2)
            {
                // The threshold compares the Rigidbody speed in units per second; exactly 2 counts
                // as stopped.
                _startDriving = true;
                // SportyGirl — езда
                _leftLeg1.transform.localEulerAngles = Vector3.Lerp(_leftLeg1.transform.localEulerAngles, LeftLeg1DrivingAngle, Time.deltaTime * 2);
                // Each frame closes a fraction deltaTime * 2 of the gap from the current bone
                // angles, about 3.3% at 60 fps, so the pose approaches its target smoothly. A
                // frame time of 0.5 s or more reaches the target at once.
                _leftLeg2.transform.localEulerAngles = Vector3.Lerp(_leftLeg2.transform.localEulerAngles, LeftLeg2DrivingAngle, Time.deltaTime * 2);
                _leftLeg3.transform.localEulerAngles = Vector3.Lerp(_leftLeg3.transform.localEulerAngles, LeftLeg3DrivingAngle, Time.deltaTime * 2);
                _rightLeg1.transform.localEulerAngles = Vector3.Lerp(_rightLeg1.transform.localEulerAngles, RightLeg1DrivingAngle, Time.deltaTime * 2);
                _rightLeg2.transform.localEulerAngles = Vector3.Lerp(_rightLeg2.transform.localEulerAngles, RightLeg2DrivingAngle, Time.deltaTime * 2);
                _rightLeg3.transform.localEulerAngles = Vector3.Lerp(_rightLeg3.transform.localEulerAngles, RightLeg3DrivingAngle, Time.deltaTime * 2);
            }
            else
            {
                _startDriving = false;

                // SportyGirl — стоячка
                _leftLeg1.transform.localEulerAngles = Vector3.Lerp(_leftLeg1.transform.localEulerAngles, LeftLeg1StopAngle, Time.deltaTime * 2);
                // Same easing, back toward the stop pose, when speed is 2 or below.
                _leftLeg2.transform.localEulerAngles = Vector3.Lerp(_leftLeg2.transform.localEulerAngles, LeftLeg2StopAngle, Time.deltaTime * 2);
                _leftLeg3.transform.localEulerAngles = Vector3.Lerp(_leftLeg3.transform.localEulerAngles, LeftLeg3StopAngle, Time.deltaTime * 2);
                _rightLeg1.transform.localEulerAngles = Vector3.Lerp(_rightLeg1.transform.localEulerAngles, RightLeg1StopAngle, Time.deltaTime * 2);
                _rightLeg2.transform.localEulerAngles = Vector3.Lerp(_rightLeg2.transform.localEulerAngles, RightLeg2StopAngle, Time.deltaTime * 2);
                _rightLeg3.transform.localEulerAngles = Vector3.Lerp(_rightLeg3.transform.localEulerAngles, RightLeg3StopAngle, Time.deltaTime * 2);
            }

            // изменение поворота при вращении руля влево 
            if (wc[0].steerAngle < 0)
            {
                // SportyGirl
                _spine2.transform.localEulerAngles = Vector3.Lerp(Spine2DrivingAngle, Spine2LeftTurnAngle, -wc[0].steerAngle / 42);
                // The blend factor is -steerAngle / 42, applied from the fixed driving pose rather
                // than the current angles. A steer of -21 gives 0.5, and Lerp clamps factors above
                // 1, so steering past -42 holds the full left-turn pose.
                _spine3.transform.localEulerAngles = Vector3.Lerp(Spine3DrivingAngle, Spine3LeftTurnAngle, -wc[0].steerAngle / 42);
                _leftCollarBone.transform.localEulerAngles = Vector3.Lerp(LeftCollarBoneDrivingAngle, LeftCollarBoneLeftTurnAngle, -wc[0].steerAngle / 42);
                _leftArm1.transform.localEulerAngles = Vector3.Lerp(LeftArm1DrivingAngle, LeftArm1LeftTurnAngle, -wc[0].steerAngle / 42);
                _leftArm2.transform.localEulerAngles = Vector3.Lerp(LeftArm2DrivingAngle, LeftArm2LeftTurnAngle, -wc[0].steerAngle / 42);
                _leftArm3.transform.localEulerAngles = Vector3.Lerp(LeftArm3DrivingAngle, LeftArm3LeftTurnAngle, -wc[0].steerAngle / 42);
                _rightCollarBone.transform.localEulerAngles = Vector3.Lerp(RightCollarBoneDrivingAngle, RightCollarBoneLeftTurnAngle, -wc[0].steerAngle / 42);
                _rightArm1.transform.localEulerAngles = Vector3.Lerp(RightArm1DrivingAngle, RightArm1LeftTurnAngle, -wc[0].steerAngle / 42);
                _rightArm2.transform.localEulerAngles = Vector3.Lerp(RightArm2DrivingAngle, RightArm2LeftTurnAngle, -wc[0].steerAngle / 42);
                _rightArm3.transform.localEulerAngles = Vector3.Lerp(RightArm3DrivingAngle, RightArm3LeftTurnAngle, -wc[0].steerAngle / 42);

                // CowBoy
                _bSpine2.transform.localEulerAngles = Vector3.Lerp(BSpine2DrivingAngle, BSpine2LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                // CowBoy gets the same factor in the same frame, even while hidden.
                _bSpine3.transform.localEulerAngles = Vector3.Lerp(BSpine3DrivingAngle, BSpine3LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                _bLeftCollarBone.transform.localEulerAngles = Vector3.Lerp(BLeftCollarBoneDrivingAngle,
                    BLeftCollarBoneLeftTurnAngle, -wc[0].steerAngle / 42);
                _bLeftArm1.transform.localEulerAngles = Vector3.Lerp(BLeftArm1DrivingAngle, BLeftArm1LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                _bLeftArm2.transform.localEulerAngles = Vector3.Lerp(BLeftArm2DrivingAngle, BLeftArm2LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                _bLeftArm3.transform.localEulerAngles = Vector3.Lerp(BLeftArm3DrivingAngle, BLeftArm3LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                _bRightCollarBone.transform.localEulerAngles = Vector3.Lerp(BRightCollarBoneDrivingAngle,
                    BRightCollarBoneLeftTurnAngle, -wc[0].steerAngle / 42);
                _bRightArm1.transform.localEulerAngles = Vector3.Lerp(BRightArm1DrivingAngle, BRightArm1LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                _bRightArm2.transform.localEulerAngles = Vector3.Lerp(BRightArm2DrivingAngle, BRightArm2LeftTurnAngle,
                    -wc[0].steerAngle / 42);
                _bRightArm3.transform.localEulerAngles = Vector3.Lerp(BRightArm3DrivingAngle, BRightArm3LeftTurnAngle,
                    -wc[0].steerAngle / 42);
            }

            // изменение поворота при вращении руля вправо 
            if (wc[0].steerAngle > 0)
            {
                // SportyGirl
                _spine2.transform.localEulerAngles = Vector3.Lerp(Spine2DrivingAngle, Spine2RightTurnAngle, wc[0].steerAngle / 42);
                // Mirrors the left case with factor steerAngle / 42; a steer of 10.5 gives 0.25.
                _spine3.transform.localEulerAngles = Vector3.Lerp(Spine3DrivingAngle, Spine3RightTurnAngle, wc[0].steerAngle / 42);
                _leftCollarBone.transform.localEulerAngles = Vector3.Lerp(LeftCollarBoneDrivingAngle, LeftCollarBoneRightTurnAngle, wc[0].steerAngle / 42);
                _leftArm1.transform.localEulerAngles = Vector3.Lerp(LeftArm1DrivingAngle, LeftArm1RightTurnAngle, wc[0].steerAngle / 42);
                _leftArm2.transform.localEulerAngles = Vector3.Lerp(LeftArm2DrivingAngle, LeftArm2RightTurnAngle, wc[0].steerAngle / 42);
                _leftArm3.transform.localEulerAngles = Vector3.Lerp(LeftArm3DrivingAngle, LeftArm3RightTurnAngle, wc[0].steerAngle / 42);
                _rightCollarBone.transform.localEulerAngles = Vector3.Lerp(RightCollarBoneDrivingAngle, RightCollarBoneRightTurnAngle, wc[0].steerAngle / 42);
                _rightArm1.transform.localEulerAngles = Vector3.Lerp(RightArm1DrivingAngle, RightArm1RightTurnAngle, wc[0].steerAngle / 42);
                _rightArm2.transform.localEulerAngles = Vector3.Lerp(RightArm2DrivingAngle, RightArm2RightTurnAngle, wc[0].steerAngle / 42);
                _rightArm3.transform.localEulerAngles = Vector3.Lerp(RightArm3DrivingAngle, RightArm3RightTurnAngle, wc[0].steerAngle / 42);

                // CowBoy
                _bSpine2.transform.localEulerAngles = Vector3.Lerp(BSpine2DrivingAngle, BSpine2RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bSpine3.transform.localEulerAngles = Vector3.Lerp(BSpine3DrivingAngle, BSpine3RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bLeftCollarBone.transform.localEulerAngles = Vector3.Lerp(BLeftCollarBoneDrivingAngle,
                    BLeftCollarBoneRightTurnAngle, wc[0].steerAngle / 42);
                _bLeftArm1.transform.localEulerAngles = Vector3.Lerp(BLeftArm1DrivingAngle, BLeftArm1RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bLeftArm2.transform.localEulerAngles = Vector3.Lerp(BLeftArm2DrivingAngle, BLeftArm2RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bLeftArm3.transform.localEulerAngles = Vector3.Lerp(BLeftArm3DrivingAngle, BLeftArm3RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bRightCollarBone.transform.localEulerAngles = Vector3.Lerp(BRightCollarBoneDrivingAngle,
                    BRightCollarBoneRightTurnAngle, wc[0].steerAngle / 42);
                _bRightArm1.transform.localEulerAngles = Vector3.Lerp(BRightArm1DrivingAngle, BRightArm1RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bRightArm2.transform.localEulerAngles = Vector3.Lerp(BRightArm2DrivingAngle, BRightArm2RightTurnAngle,
                    wc[0].steerAngle / 42);
                _bRightArm3.transform.localEulerAngles = Vector3.Lerp(BRightArm3DrivingAngle, BRightArm3RightTurnAngle,
                    wc[0].steerAngle / 42);
            }


            // ноги
            if (_rb.velocity.magnitude > 2)
            {
                // Same speed test as above, so _startDriving keeps the value it had after the
                // SportyGirl block.
                _startDriving = true;
                // CowBoy — езда
                _bLeftLeg1.transform.localEulerAngles = Vector3.Lerp(_bLeftLeg1.transform.localEulerAngles, BLeftLeg1DrivingAngle, Time.deltaTime * 2);
                _bLeftLeg2.transform.localEulerAngles = Vector3.Lerp(_bLeftLeg2.transform.localEulerAngles, BLeftLeg2DrivingAngle, Time.deltaTime * 2);
                _bLeftLeg3.transform.localEulerAngles = Vector3.Lerp(_bLeftLeg3.transform.localEulerAngles, BLeftLeg3DrivingAngle, Time.deltaTime * 2);
                _bRightLeg1.transform.localEulerAngles = Vector3.Lerp(_bRightLeg1.transform.localEulerAngles, BRightLeg1DrivingAngle, Time.deltaTime * 2);
                _bRightLeg2.transform.localEulerAngles = Vector3.Lerp(_bRightLeg2.transform.localEulerAngles, BRightLeg2DrivingAngle, Time.deltaTime * 2);
                _bRightLeg3.transform.localEulerAngles = Vector3.Lerp(_bRightLeg3.transform.localEulerAngles, BRightLeg3DrivingAngle, Time.deltaTime * 2);
            }
            else
            {
                _startDriving = false;

                // CowBoy — стоячка
                _bLeftLeg1.transform.localEulerAngles = Vector3.Lerp(_bLeftLeg1.transform.localEulerAngles, BLeftLeg1StopAngle, Time.deltaTime * 2);
                // CowBoy legs ease back to the stop pose at the same rate as SportyGirl's.
                _bLeftLeg2.transform.localEulerAngles = Vector3.Lerp(_bLeftLeg2.transform.localEulerAngles, BLeftLeg2StopAngle, Time.deltaTime * 2);
                _bLeftLeg3.transform.localEulerAngles = Vector3.Lerp(_bLeftLeg3.transform.localEulerAngles, BLeftLeg3StopAngle, Time.deltaTime * 2);
                _bRightLeg1.transform.localEulerAngles = Vector3.Lerp(_bRightLeg1.transform.localEulerAngles, BRightLeg1StopAngle, Time.deltaTime * 2);
                _bRightLeg2.transform.localEulerAngles = Vector3.Lerp(_bRightLeg2.transform.localEulerAngles, BRightLeg2StopAngle, Time.deltaTime * 2);
                _bRightLeg3.transform.localEulerAngles = Vector3.Lerp(_bRightLeg3.transform.localEulerAngles, BRightLeg3StopAngle, Time.deltaTime * 2);
            }

            // руль прямо — исходная поза
            if (Mathf.Approximately(wc[0].steerAngle, 0))
            {
                // Mathf.Approximately allows only a float-epsilon difference, so any visible
                // steering keeps the turn blend and only a centred wheel takes this path. The
                // driving and stop upper-body angles are the same rotations, so switching here
                // shows no jump.
                _bSpine2.transform.localEulerAngles = BSpine2StopAngle;
                _bSpine3.transform.localEulerAngles = BSpine3StopAngle;
                _bLeftCollarBone.transform.localEulerAngles = BLeftCollarBoneStopAngle;
                _bLeftArm1.transform.localEulerAngles = BLeftArm1StopAngle;
                _bLeftArm2.transform.localEulerAngles = BLeftArm2StopAngle;
                _bLeftArm3.transform.localEulerAngles = BLeftArm3StopAngle;
                _bRightCollarBone.transform.localEulerAngles = BRightCollarBoneStopAngle;
                _bRightArm1.transform.localEulerAngles = BRightArm1StopAngle;
                _bRightArm2.transform.localEulerAngles = BRightArm2StopAngle;
                _bRightArm3.transform.localEulerAngles = BRightArm3StopAngle;

                _spine2.transform.localEulerAngles = Spine2StopAngle;
                _spine3.transform.localEulerAngles = Spine3StopAngle;
                _leftCollarBone.transform.localEulerAngles = LeftCollarBoneStopAngle;
                _leftArm1.transform.localEulerAngles = LeftArm1StopAngle;
                _leftArm2.transform.localEulerAngles = LeftArm2StopAngle;
                _leftArm3.transform.localEulerAngles = LeftArm3StopAngle;
                _rightCollarBone.transform.localEulerAngles = RightCollarBoneStopAngle;
                _rightArm1.transform.localEulerAngles = RightArm1StopAngle;
                _rightArm2.transform.localEulerAngles = RightArm2StopAngle;
                _rightArm3.transform.localEulerAngles = RightArm3StopAngle;
            }
        }
    }
}
