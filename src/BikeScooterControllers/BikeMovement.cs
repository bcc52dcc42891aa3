/*
 * Drives a two-wheeled vehicle through Unity wheel colliders and poses one of two rider skeletons
 * to match its speed and steering. Start chooses which rider is visible. InitializeCharacters then
 * finds every bone by child index, lowers the body's centre of mass and puts both riders in their
 * stop pose. FixedUpdate feeds accelerator, brake and steering input into the wheel colliders and
 * moves the visual parts (handlebar, lean, tyre spin) from the same wheel readings. Update eases
 * the legs toward a riding or standing pose and sets the arms and spine from the front wheel's
 * current steer angle. The two halves are linked through the steer angle written to the front
 * wheel collider and the container Rigidbody's velocity.
 */
using UnityEngine;
using BackgroundJobs;
using Common;
using UnityEngine.UI;

namespace BikeScooterControllers
{
    /// <summary>
    /// Its static reference is set in Start and handed out by GetInstance, so the scene is expected
    /// to hold one of these components.
    /// </summary>
    public class BikeMovement : MonoBehaviour
    {
        /// <summary>
        /// Visual body that TiltBike leans about its local z axis; its current x and y angles are
        /// passed through unchanged.
        /// </summary>
        [SerializeField]
        public GameObject Bike;

        /// <summary>
        /// Must carry the Rigidbody read in InitializeCharacters; RotateBike pulls its local z
        /// angle back toward zero on every physics step.
        /// </summary>
        [SerializeField]
        public GameObject BikeContainer;

        /// <summary>
        /// Its local rotation is overwritten on every physics step with a yaw only, so any x or z
        /// angle given to it in the scene is lost.
        /// </summary>
        [SerializeField]
        public GameObject Front;

        /// <summary>
        /// Spun from Wc[0].rpm, while RearTyre is spun from Wc[1].rpm, which ties array slot 0 to
        /// the front wheel and slot 1 to the rear.
        /// </summary>
        [SerializeField]
        public Transform FrontTyre;

        [SerializeField]
        public Transform RearTyre;

        /// <summary>
        /// Taken from BikeContainer in InitializeCharacters; its speed decides between the riding
        /// and standing leg pose.
        /// </summary>
        Rigidbody _rb;

        /// <summary>
        /// Needs at least two entries: slot 0 is steered and braked, and slot 1 is driven and
        /// braked. With fewer entries, the first FixedUpdate throws.
        /// </summary>
        [SerializeField]
        public WheelCollider[] Wc;

        /// <summary>
        /// Written each frame by UpdateCharacterBody from the speed test, and read by the ramp in
        /// Update.
        /// </summary>
        bool _startDriving; 
        /// <summary>
        /// Moved by Update at 0.2 per second, toward 1 while riding and toward 0 otherwise, so a
        /// full swing takes about five seconds. The bound is tested before each step, so the value
        /// can end one step above 1 or below 0.
        /// </summary>
        float _lerpTime = 0.0f;

        /// <summary>
        /// Root of the rig shown when Settings.IsMale() is false; InitializeCharacters expects its
        /// hips at child index 1.
        /// </summary>
        [SerializeField]
        public Transform SportyGirl;

        /// <summary>
        /// This and the bone fields below are filled once by InitializeCharacters by walking child
        /// indexes, and every per-frame method relies on them being set.
        /// </summary>
        Transform _hips;

        Transform _leftLeg1;
        Transform _leftLeg2;
        Transform _leftLeg3;


        Transform _rightLeg1;
        Transform _rightLeg2;
        Transform _rightLeg3;


        Transform _spine1;
        Transform _spine2;
        Transform _spine3;


        Transform _leftCollarBone;
        Transform _leftArm1;
        Transform _leftArm2;
        Transform _leftArm3;

        Transform _rightCollarBone;
        Transform _rightArm1;
        Transform _rightArm2;
        Transform _rightArm3;


        Transform _neck;
        Transform _head;


        /// <summary>
        /// Root of the rig shown when Settings.IsMale() is true; its hips sit one level deeper, as
        /// child 1 of its child 0.
        /// </summary>
        [SerializeField]
        public Transform CowBoy;

        /// <summary>
        /// Intermediate transform between the CowBoy root and its hips, used only while the bones
        /// are looked up.
        /// </summary>
        Transform _cowBoy1;

        Transform BHips;

        Transform BLeftLeg1;
        Transform BLeftLeg2;
        Transform BLeftLeg3;

        Transform BRightLeg1;
        Transform BRightLeg2;
        Transform BRightLeg3;


        Transform BSpine1;
        Transform BSpine2;
        Transform BSpine3;


        Transform BLeftCollarBone;
        Transform BLeftArm1;
        Transform BLeftArm2;
        Transform BLeftArm3;

        Transform BRightCollarBone;
        Transform BRightArm1;
        Transform BRightArm2;
        Transform BRightArm3;


        Transform BNeck;
        Transform BHead;
       
        /// <summary>
        /// Set in Start; if several of these components run Start, the last one to run wins.
        /// </summary>
        static BikeMovement _instance;

        float _handleRestoreSpeed = 1;

        /// <summary>
        /// Local Euler angles in degrees for the female rig's standing pose. InitializeCharacters
        /// applies them once, the legs ease back to them below riding speed, and the upper body
        /// snaps to them when steering is centred. Spine1, neck and head are only ever set from
        /// this group, at start.
        /// </summary>
        private readonly Vector3 LeftLeg1StopAngle				= new Vector3(340.82098f, 160.873f, 354.458f);
        private readonly Vector3 LeftLeg2StopAngle				= new Vector3(359.68f, 3.792f, 15.664f);
        private readonly Vector3 LeftLeg3StopAngle				= new Vector3(6.638f, 10.743f, 268.32f);

        private readonly Vector3 RightLeg1StopAngle				= new Vector3(19.179f, 199.127f, 354.458f);
        private readonly Vector3 RightLeg2StopAngle				= new Vector3(0.32f, 356.208f, 15.664f);
        private readonly Vector3 RightLeg3StopAngle				= new Vector3(353.362f, 349.257f, 268.32f);

        private readonly Vector3 Spine1StopAngle				= new Vector3(0f, 0f, 340f);
        private readonly Vector3 Spine2StopAngle				= new Vector3(0f, 0f, 359.349f);
        private readonly Vector3 Spine3StopAngle				= new Vector3(0f, 0f, 4.372f);

        private readonly Vector3 LeftCollarBoneStopAngle		= new Vector3(345f, 96.754f, 3.6f);
        private readonly Vector3 LeftArm1StopAngle				= new Vector3(359.90f, 40.750f, 319.5f);
        private readonly Vector3 LeftArm2StopAngle				= new Vector3(29f, 1.925f, 324f);
        private readonly Vector3 LeftArm3StopAngle				= new Vector3(290.525f, 343.725f, 0.75f);

        private readonly Vector3 RightCollarBoneStopAngle		= new Vector3(15f, 263.246f, 3.6f);
        private readonly Vector3 RightArm1StopAngle				= new Vector3(0.10f, 319.25f, 319.5f);
        private readonly Vector3 RightArm2StopAngle				= new Vector3(-29f, 358.075f, 324f);
        private readonly Vector3 RightArm3StopAngle				= new Vector3(69.479f, 16.271f, 2.75f);

        private readonly Vector3 NeckStopAngle					= new Vector3(0.002f, 0.073f, 359.99f);
        private readonly Vector3 HeadStopAngle					= new Vector3(0.028f, 359.933f, 11.5f);




        /// <summary>
        /// Leg targets while riding, eased toward every frame once the speed passes the threshold.
        /// The legs have no turn poses, so steering never affects them.
        /// </summary>
        private readonly Vector3 LeftLeg1DrivingAngle			= new Vector3(337.5f, 177f, 296f);
        private readonly Vector3 LeftLeg2DrivingAngle			= new Vector3(359.8f, 30f, 109f);
        private readonly Vector3 LeftLeg3DrivingAngle			= new Vector3(0.200f, 0.8f, 255.65f);

        private readonly Vector3 RightLeg1DrivingAngle			= new Vector3(22.5f, 183f, 296f);
        private readonly Vector3 RightLeg2DrivingAngle			= new Vector3(0.2f, 330f, 109f);
        private readonly Vector3 RightLeg3DrivingAngle			= new Vector3(359.8f, 359.2f, 255.65f);

        /// <summary>
        /// Upper-body driving angles are the starting end of every turn blend. They hold the same
        /// values as the matching stop angles, so the upper body does not jump when steering passes
        /// through zero.
        /// </summary>
        private readonly Vector3 Spine2DrivingAngle				= new Vector3(0f, 0f, 359.349f);
        private readonly Vector3 Spine3DrivingAngle				= new Vector3(0f, 0f, 4.372f);


        private readonly Vector3 LeftCollarBoneDrivingAngle		= new Vector3(345f, 96.754f, 3.6f);
        private readonly Vector3 LeftArm1DrivingAngle			= new Vector3(359.9f, 40.750f, 319.5f);
        private readonly Vector3 LeftArm2DrivingAngle			= new Vector3(29f, 1.925f, 324f);
        private readonly Vector3 LeftArm3DrivingAngle			= new Vector3(290.525f, 343.725f, 0.75f);

        private readonly Vector3 RightCollarBoneDrivingAngle	= new Vector3(15f, 263.246f, 3.6f);
        private readonly Vector3 RightArm1DrivingAngle			= new Vector3(0.1f, 319.25f, 319.5f);
        private readonly Vector3 RightArm2DrivingAngle			= new Vector3(-29f, 358.075f, 324f);
        private readonly Vector3 RightArm3DrivingAngle			= new Vector3(69.479f, 16.271f, 2.75f);


        /// <summary>
        /// Pose reached when the steer angle is -42 or lower. Between 0 and -42 the upper body sits
        /// proportionally between the driving angles and these values.
        /// </summary>
        private readonly Vector3 Spine2LeftTurnAngle			= new Vector3(0f, 0f, 359.483f);
        private readonly Vector3 Spine3LeftTurnAngle			= new Vector3(9.316f, 4.595f, 5.069f);

        private readonly Vector3 LeftCollarBoneLeftTurnAngle	= new Vector3(362.314f, 106.477f, 1.95f);
        private readonly Vector3 LeftArm1LeftTurnAngle			= new Vector3(366.36f, 64.982f, 340.859f);
        private readonly Vector3 LeftArm2LeftTurnAngle			= new Vector3(12.108f, 0.884f, 283.515f);
        private readonly Vector3 LeftArm3LeftTurnAngle			= new Vector3(323.951f, 314.22f, -2.83f);

        private readonly Vector3 RightCollarBoneLeftTurnAngle	= new Vector3(5.168f, 258.246f, -1.915f);
        private readonly Vector3 RightArm1LeftTurnAngle			= new Vector3(5.681f, 324.689f, 302.809f);
        private readonly Vector3 RightArm2LeftTurnAngle			= new Vector3(-7.725f, 357.209f, 346.404f);
        private readonly Vector3 RightArm3LeftTurnAngle			= new Vector3(24.725f, 9.715f, -40.3f);

		/// <summary>
		/// Pose reached when the steer angle is 42 or more. Spine3 here is the left-turn value with
		/// x and y negated.
		/// </summary>
		private readonly Vector3 Spine2RightTurnAngle			= new Vector3(0f, 0f, 359.483f);
		private readonly Vector3 Spine3RightTurnAngle			= new Vector3(-9.316f, -4.595f, 5.069f);

		private readonly Vector3 LeftCollarBoneRightTurnAngle	= new Vector3(354.832f, 101.357f, -1.425f);
		private readonly Vector3 LeftArm1RightTurnAngle			= new Vector3(354.319f, 35.311f, 302.796f);
		private readonly Vector3 LeftArm2RightTurnAngle			= new Vector3(7.414f, 2.718f, 346.405f);
		private readonly Vector3 LeftArm3RightTurnAngle			= new Vector3(335.386f, 350.313f, -44f);

		private readonly Vector3 RightCollarBoneRightTurnAngle	= new Vector3(0.5f, 253.52301f, -1.95f);
		private readonly Vector3 RightArm1RightTurnAngle		= new Vector3(-6.36f, 298.6f, 354.6f);
		private readonly Vector3 RightArm2RightTurnAngle		= new Vector3(-12.108f, 403.3f, 273.515f);
		private readonly Vector3 RightArm3RightTurnAngle		= new Vector3(70f, 46f, 5.93f);


		/// <summary>
		/// Standing pose for the male rig, used in the same places as the female stop angles.
		/// Spine1 is set from it once at start and is not changed later.
		/// </summary>
		private readonly Vector3 BLeftLeg1StopAngle           = new Vector3(0.000361f, 157.82f, 359.657f);
        private readonly Vector3 BLeftLeg2StopAngle           = new Vector3(355.836f, 11.271f, 20.019f);
        private readonly Vector3 BLeftLeg3StopAngle           = new Vector3(342.056f, 16.32f, 348.158f);

        private readonly Vector3 BRightLeg1StopAngle          = new Vector3(359.99f, 202.18f, 359.657f);
        private readonly Vector3 BRightLeg2StopAngle          = new Vector3(4.164f, 348.729f, 20.019f);
        private readonly Vector3 BRightLeg3StopAngle          = new Vector3(17.944f, 343.68f, 348.158f);

        private readonly Vector3 BSpine1StopAngle             = new Vector3(0f, 0f, 0f);
        private readonly Vector3 BSpine2StopAngle             = new Vector3(0f, 0f, -13.189f);
        private readonly Vector3 BSpine3StopAngle             = new Vector3(0f, 0f, -2.809f);

        private readonly Vector3 BLeftCollarBoneStopAngle     = new Vector3(1.705f, -85.48f, 160f);
        private readonly Vector3 BLeftArm1StopAngle           = new Vector3(26.715f, -49.79f, 44.535f);
        private readonly Vector3 BLeftArm2StopAngle           = new Vector3(9.95f, 53.195f, 60.425f);
        private readonly Vector3 BLeftArm3StopAngle           = new Vector3(-86.51f, 89.252f, -95.645f);

        private readonly Vector3 BRightCollarBoneStopAngle    = new Vector3(-1.705f, 85.48f, 160f);
        private readonly Vector3 BRightArm1StopAngle          = new Vector3(-26.715f, 49.79f, 44.535f);
        private readonly Vector3 BRightArm2StopAngle          = new Vector3(-9.95f, -53.195f, 60.425f);
        private readonly Vector3 BRightArm3StopAngle          = new Vector3(86.51f, -89.252f, -95.645f);

        private readonly Vector3 BNeckStopAngle               = new Vector3(0.002f, 0.073f, 12f);
        private readonly Vector3 BHeadStopAngle               = new Vector3(0.028f, 0f, -14.728f);


        /// <summary>
        /// Male leg targets while riding. As with the female rig, the upper-body driving angles
        /// equal the matching stop angles.
        /// </summary>
        private readonly Vector3 BLeftLeg1DrivingAngle        = new Vector3(0.050f, 155f, 307f);
        private readonly Vector3 BLeftLeg2DrivingAngle        = new Vector3(335f, 26.25f, 104f);
        private readonly Vector3 BLeftLeg3DrivingAngle        = new Vector3(342f, 0.050f, 343.5f);

        private readonly Vector3 BRightLeg1DrivingAngle       = new Vector3(359.95f, 205f, 307f);
        private readonly Vector3 BRightLeg2DrivingAngle       = new Vector3(25f, 333.75f, 104f);
        private readonly Vector3 BRightLeg3DrivingAngle       = new Vector3(18f, 359.95f, 343.5f);

        private readonly Vector3 BSpine2DrivingAngle          = new Vector3(0f, 0f, -13.189f);
        private readonly Vector3 BSpine3DrivingAngle          = new Vector3(0f, 0f, -2.809f);

        private readonly Vector3 BLeftCollarBoneDrivingAngle  = new Vector3(1.705f, -85.48f, 160f);
        private readonly Vector3 BLeftArm1DrivingAngle        = new Vector3(26.715f, -49.79f, 44.535f);
        private readonly Vector3 BLeftArm2DrivingAngle        = new Vector3(9.95f, 53.195f, 60.425f);
        private readonly Vector3 BLeftArm3DrivingAngle        = new Vector3(-86.51f, 89.252f, -95.645f);

        private readonly Vector3 BRightCollarBoneDrivingAngle = new Vector3(-1.705f, 85.48f, 160f);
        private readonly Vector3 BRightArm1DrivingAngle       = new Vector3(-26.715f, 49.79f, 44.535f);
        private readonly Vector3 BRightArm2DrivingAngle       = new Vector3(-9.95f, -53.195f, 60.425f);
        private readonly Vector3 BRightArm3DrivingAngle       = new Vector3(86.51f, -89.252f, -95.645f);

        /// <summary>
        /// Male pose reached at a steer angle of -42 or lower, blended the same way as the female
        /// left-turn pose.
        /// </summary>
        private readonly Vector3 BSpine2LeftTurnAngle         = new Vector3(0f, 0f, -13.189f);
        private readonly Vector3 BSpine3LeftTurnAngle         = new Vector3(21.057f, -1.083f, -3.011f);

        private readonly Vector3 BLeftCollarBoneLeftTurnAngle = new Vector3(1.704f, -85.48f, 142.011f);
        private readonly Vector3 BLeftArm1LeftTurnAngle       = new Vector3(39.084f, -67.354f, 35.174f);
        private readonly Vector3 BLeftArm2LeftTurnAngle       = new Vector3(27.407f, 54.954f, 97.842f);
        private readonly Vector3 BLeftArm3LeftTurnAngle       = new Vector3(-55.818f, 102.417f, -108.176f);

        private readonly Vector3 BRightCollarBoneLeftTurnAngle = new Vector3(-12.995f, 89.699f, 159.358f);
        private readonly Vector3 BRightArm1LeftTurnAngle = new Vector3(-16.835f, 40.376f, 54.851f);
        private readonly Vector3 BRightArm2LeftTurnAngle = new Vector3(-6.889f, -34.689f, 31.992f);
        private readonly Vector3 BRightArm3LeftTurnAngle = new Vector3(46.631f, 33.23f, 25.418f);

        /// <summary>
        /// Male pose reached at a steer angle of 42 or more. Each value here is the opposite-side
        /// left-turn value with x and y negated and z kept, so edits must change both sets together
        /// to stay symmetric.
        /// </summary>
        private readonly Vector3 BSpine2RightTurnAngle = new Vector3(0f, 0f, -13.189f);
        private readonly Vector3 BSpine3RightTurnAngle = new Vector3(-21.057f, 1.083f, -3.011f);

        private readonly Vector3 BLeftCollarBoneRightTurnAngle = new Vector3(12.995f, -89.699f, 159.358f);
        private readonly Vector3 BLeftArm1RightTurnAngle = new Vector3(16.835f, -40.376f, 54.851f);
        private readonly Vector3 BLeftArm2RightTurnAngle = new Vector3(6.889f, 34.689f, 31.992f);
        private readonly Vector3 BLeftArm3RightTurnAngle = new Vector3(-46.631f, -33.23f, 25.418f);


        private readonly Vector3 BRightCollarBoneRightTurnAngle = new Vector3(-1.704f, 85.48f, 142.011f);
        private readonly Vector3 BRightArm1RightTurnAngle = new Vector3(-39.084f, 67.354f, 35.174f);
        private readonly Vector3 BRightArm2RightTurnAngle = new Vector3(-27.407f, -54.954f, 97.842f);
        private readonly Vector3 BRightArm3RightTurnAngle = new Vector3(55.818f, -102.417f, -108.176f);


        /// <summary>
        /// Returns the instance recorded in Start. Before Start, or once that object is destroyed,
        /// every call searches the scene again without caching, and the result is null when no
        /// BikeMovement exists.
        /// </summary>
        public static BikeMovement GetInstance()
        {
            if (_instance == null)
                return FindObjectOfType<BikeMovement>();

            return _instance;
        }

        /// <summary>
        /// Unity runs Start before this component's first Update and FixedUpdate, which lets those
        /// methods assume that the bone fields and _rb are already filled.
        /// </summary>
        void Start()
        {
            _instance = this;
            SoundController.GetInstance().PlayContinuous(SoundController.Sound.sportyGirlAudio);

            // Only one rig is made visible, but both are initialised and posed every frame, so
            // both hierarchies must exist even when one is hidden.
            var isMale = Settings.IsMale();
            SportyGirl.gameObject.SetActive(!isMale);
            CowBoy.gameObject.SetActive(isMale);
            InitializeCharacters();

        }

        void Update()
        {
            // Reads the flag left by the previous frame, because UpdateCharacterBody, which sets
            // it, runs after this ramp. At 60 fps each step is about 0.0167 * 0.2 = 0.0033.
            if (_startDriving)
            {
                if (_lerpTime < 1f)
                    _lerpTime += Time.deltaTime * 0.2f;
            }
            else
            {
                if (_lerpTime > 0f)
                    _lerpTime -= Time.deltaTime * 0.2f;
            }

            UpdateCharacterBody();
        }

        /// <summary>
        /// Wheel input is applied on the physics step so forces act at a fixed rate. Time.deltaTime
        /// read during this call returns the fixed step length.
        /// </summary>
        void FixedUpdate()
        {
            UpdateMovements();
        }



        /// <summary>
        /// Runs once per physics step: it sets wheel forces and steering, sets the engine pitch,
        /// then updates the handlebar, lean, roll and tyre spin from the same wheel readings.
        /// </summary>
        void UpdateMovements()
        {
            // The rear slot gets a torque of 700 while the accelerator is held and none otherwise.
            // Braking applies the same 700 to both wheels, and brake and motor torque can act
            // together if both inputs are true.
            Wc[1].motorTorque = AcceleratorBrakeController.AccPressed ? 700.0f : 0.0f;
            Wc[0].brakeTorque = AcceleratorBrakeController.BrakePressed ? 700.0f : 0.0f;
            Wc[1].brakeTorque = AcceleratorBrakeController.BrakePressed ? 700.0f : 0.0f;

            // Passed through as given. WheelCollider.steerAngle is in degrees, and its sign picks
            // the turn pose in UpdateCharacterBody.
            Wc[0].steerAngle = Steering.SteerAngle;



            // Pitch rises with front wheel speed: 0 rpm gives 1.5 and 100 rpm gives 6.5. A wheel
            // turning backwards reports negative rpm, which lowers the pitch.
            SoundController.GetInstance().SetEngineSoundPitch(1.5f + Wc[0].rpm / 20.0f);

            // The Lerp starts from zero on every call, so this is not a gradual approach: the yaw
            // is 32 * Steering.H scaled by 10 * step. At a 0.02 s step that factor is 0.2, so H =
            // 1 gives 6.4 degrees. The factor is clamped to 1 at steps of 0.1 s or longer.
            Front.transform.localEulerAngles = Vector3.Lerp(new Vector3(0f, 0f, 0f), new Vector3(0, 32.0f * Steering.H, 0), 10 * Time.deltaTime);

            TiltBike();
            RotateBike();
            // Turns by a fixed amount per physics step, so the visible spin rate depends on the
            // step length. At 100 rpm each tyre turns -15 degrees about its local x per step.
            FrontTyre.Rotate(Wc[0].rpm * -0.15f, 0, 0, Space.Self);
            RearTyre.Rotate(Wc[1].rpm * -0.15f, 0, 0, Space.Self);
        }

        /// <summary>
        /// The lean target grows with both steering and front wheel speed: H = 1 at 100 rpm gives
        /// -30 * 1 * 0.005 * 100 = -15 degrees. The blend starts from a zero z angle on every call,
        /// so at a 0.02 s step the applied lean is 0.2 of that target, -3 degrees.
        /// </summary>
        void TiltBike()
        {
            Bike.transform.localEulerAngles = Vector3.Lerp(new Vector3(Bike.transform.localEulerAngles.x, Bike.transform.localEulerAngles.y, 0f), new Vector3(Bike.transform.localEulerAngles.x, Bike.transform.localEulerAngles.y, -30.0f * Steering.H * 0.005f * Wc[0].rpm), 10 * Time.deltaTime);

        }
        /// <summary>
        /// Cancels roll on the physics body. With t = 100 * step, any step of 0.01 s or longer
        /// clamps t to 1 and sets z to exactly 0; only shorter steps leave part of the roll in
        /// place.
        /// </summary>
        void RotateBike()
        {
            BikeContainer.transform.localEulerAngles = Vector3.Lerp(BikeContainer.transform.localEulerAngles, new Vector3(BikeContainer.transform.localEulerAngles.x, BikeContainer.transform.localEulerAngles.y, 0f), 100 * Time.deltaTime);

        }

        /// <summary>
        /// Finds bones purely by child position, so reordering or inserting children in either rig
        /// picks the wrong bone or throws. Expected layout: hips children 0, 1 and 2 are left leg,
        /// right leg and spine; spine3 children 0, 1 and 2 are left collar bone, right collar bone
        /// and neck; each limb then continues through child 0.
        /// </summary>
        void InitializeCharacters()
        {
            _hips = SportyGirl.transform.GetChild(1);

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

            _cowBoy1 = CowBoy.transform.GetChild(0);
            BHips	 = _cowBoy1.transform.GetChild(1);

            BLeftLeg1 = BHips.transform.GetChild(0);
            BLeftLeg2 = BLeftLeg1.transform.GetChild(0);
            BLeftLeg3 = BLeftLeg2.transform.GetChild(0);

            BRightLeg1 = BHips.transform.GetChild(1);
            BRightLeg2 = BRightLeg1.transform.GetChild(0);
            BRightLeg3 = BRightLeg2.transform.GetChild(0);

            BSpine1 = BHips.transform.GetChild(2);
            BSpine2 = BSpine1.transform.GetChild(0);
            BSpine3 = BSpine2.transform.GetChild(0);

            BLeftCollarBone = BSpine3.transform.GetChild(0);
            BLeftArm1 = BLeftCollarBone.transform.GetChild(0);
            BLeftArm2 = BLeftArm1.transform.GetChild(0);
            BLeftArm3 = BLeftArm2.transform.GetChild(0);

            BRightCollarBone = BSpine3.transform.GetChild(1);
            BRightArm1 = BRightCollarBone.transform.GetChild(0);
            BRightArm2 = BRightArm1.transform.GetChild(0);
            BRightArm3 = BRightArm2.transform.GetChild(0);

            BNeck = BSpine3.transform.GetChild(2);
            BHead = BNeck.transform.GetChild(0);



            // BikeContainer must have a Rigidbody or the next line throws; UpdateCharacterBody
            // reads this body's velocity every frame.
            _rb = BikeContainer.GetComponent<Rigidbody>();
            // Places the centre of mass 2.5 units below the container's origin along local y,
            // which makes the body harder to tip over. Once set, Unity no longer derives it from
            // the colliders.
            _rb.centerOfMass = new Vector3(0, -2.5f, 0);



            // Only the female rig is lowered, to -0.17 in local y; the male rig keeps its scene
            // position.
            SportyGirl.transform.localPosition = new Vector3(SportyGirl.transform.localPosition.x, -0.17f, SportyGirl.transform.localPosition.z);

            // Both rigs start in the stop pose, so the leg easing begins from that pose rather
            // than the imported one.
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
            _leftArm1.transform.localEulerAngles       = LeftArm1StopAngle;
            _leftArm2.transform.localEulerAngles = LeftArm2StopAngle;
            _leftArm3.transform.localEulerAngles = LeftArm3StopAngle;

            _rightCollarBone.transform.localEulerAngles = RightCollarBoneStopAngle;
            _rightArm1.transform.localEulerAngles       = RightArm1StopAngle;
            _rightArm2.transform.localEulerAngles = RightArm2StopAngle;
            _rightArm3.transform.localEulerAngles = RightArm3StopAngle;

            _neck.transform.localEulerAngles = NeckStopAngle;
            _head.transform.localEulerAngles = HeadStopAngle;

            BLeftLeg1.transform.localEulerAngles	= BLeftLeg1StopAngle;
            BLeftLeg2.transform.localEulerAngles	= BLeftLeg2StopAngle;
            BLeftLeg3.transform.localEulerAngles	= BLeftLeg3StopAngle;

            BRightLeg1.transform.localEulerAngles	= BRightLeg1StopAngle;
            BRightLeg2.transform.localEulerAngles	= BRightLeg2StopAngle;
            BRightLeg3.transform.localEulerAngles	= BRightLeg3StopAngle;

            BSpine1.transform.localEulerAngles		= BSpine1StopAngle;
            BSpine2.transform.localEulerAngles		= BSpine2StopAngle;
            BSpine3.transform.localEulerAngles		= BSpine3StopAngle;

            BLeftCollarBone.transform.localEulerAngles = BLeftCollarBoneStopAngle;
            BLeftArm1.transform.localEulerAngles       = BLeftArm1StopAngle;
            BLeftArm2.transform.localEulerAngles	= BLeftArm2StopAngle;
            BLeftArm3.transform.localEulerAngles	= BLeftArm3StopAngle;

            BRightCollarBone.transform.localEulerAngles = BRightCollarBoneStopAngle;
            BRightArm1.transform.localEulerAngles       = BRightArm1StopAngle;
            BRightArm2.transform.localEulerAngles	= BRightArm2StopAngle;
            BRightArm3.transform.localEulerAngles	= BRightArm3StopAngle;

            BNeck.transform.localEulerAngles = BNeckStopAngle;
            BHead.transform.localEulerAngles = BHeadStopAngle;
        }

        /// <summary>
        /// Legs ease toward their target with t = 2 * frame time, which closes that share of the
        /// remaining gap each frame. At 60 fps that is about 3.3 %, so after 1.5 s roughly 95 % of
        /// the change is done. Arms and spine are not eased: they are set directly from the steer
        /// angle every frame.
        /// </summary>
        void UpdateCharacterBody()
        {
            // The threshold is 2 units per second of the container's whole velocity, including any
            // vertical part.
            if (_rb.velocity.magnitude > 2)
            {
                _startDriving = true;

                // Each Euler angle is blended as three independent numbers, not as a rotation.
                _leftLeg1.transform.localEulerAngles = Vector3.Lerp(_leftLeg1.transform.localEulerAngles, LeftLeg1DrivingAngle, Time.deltaTime * 2f);
                _leftLeg2.transform.localEulerAngles = Vector3.Lerp(_leftLeg2.transform.localEulerAngles, LeftLeg2DrivingAngle, Time.deltaTime * 2f);
                _leftLeg3.transform.localEulerAngles = Vector3.Lerp(_leftLeg3.transform.localEulerAngles, LeftLeg3DrivingAngle, Time.deltaTime * 2f);

                _rightLeg1.transform.localEulerAngles = Vector3.Lerp(_rightLeg1.transform.localEulerAngles, RightLeg1DrivingAngle, Time.deltaTime * 2f);
                _rightLeg2.transform.localEulerAngles = Vector3.Lerp(_rightLeg2.transform.localEulerAngles, RightLeg2DrivingAngle, Time.deltaTime * 2f);
                _rightLeg3.transform.localEulerAngles = Vector3.Lerp(_rightLeg3.transform.localEulerAngles, RightLeg3DrivingAngle, Time.deltaTime * 2f);
            }
            else
            {
                _startDriving = false;

                _leftLeg1.transform.localEulerAngles = Vector3.Lerp(_leftLeg1.transform.localEulerAngles, LeftLeg1StopAngle, Time.deltaTime * 2f);
                _leftLeg2.transform.localEulerAngles = Vector3.Lerp(_leftLeg2.transform.localEulerAngles, LeftLeg2StopAngle, Time.deltaTime * 2f);
                _leftLeg3.transform.localEulerAngles = Vector3.Lerp(_leftLeg3.transform.localEulerAngles, LeftLeg3StopAngle, Time.deltaTime * 2f);
                _rightLeg1.transform.localEulerAngles = Vector3.Lerp(_rightLeg1.transform.localEulerAngles, RightLeg1StopAngle, Time.deltaTime * 2f);
                _rightLeg2.transform.localEulerAngles = Vector3.Lerp(_rightLeg2.transform.localEulerAngles, RightLeg2StopAngle, Time.deltaTime * 2f);
                _rightLeg3.transform.localEulerAngles = Vector3.Lerp(_rightLeg3.transform.localEulerAngles, RightLeg3StopAngle, Time.deltaTime * 2f);
            }

            // A negative steer angle picks the left-turn pose with t = -steer / 42, so -21 gives
            // 0.5, halfway between the driving and left-turn angles. Vector3.Lerp clamps anything
            // past -42 to the full pose.
            if (Wc[0].steerAngle < 0)
            {
                // The blend is rebuilt from two fixed endpoints each frame, so the current bone
                // rotation never feeds back into the result.
                _spine2.transform.localEulerAngles = Vector3.Lerp(Spine2DrivingAngle, Spine2LeftTurnAngle, -Wc[0].steerAngle / 42f);
                _spine3.transform.localEulerAngles = Vector3.Lerp(Spine3DrivingAngle, Spine3LeftTurnAngle, -Wc[0].steerAngle / 42f);


                _leftCollarBone.transform.localEulerAngles = Vector3.Lerp(LeftCollarBoneDrivingAngle, LeftCollarBoneLeftTurnAngle, -Wc[0].steerAngle / 42f);
                _leftArm1.transform.localEulerAngles = Vector3.Lerp(LeftArm1DrivingAngle, LeftArm1LeftTurnAngle, -Wc[0].steerAngle / 42f);
                _leftArm2.transform.localEulerAngles = Vector3.Lerp(LeftArm2DrivingAngle, LeftArm2LeftTurnAngle, -Wc[0].steerAngle / 42f);
                _leftArm3.transform.localEulerAngles = Vector3.Lerp(LeftArm3DrivingAngle, LeftArm3LeftTurnAngle, -Wc[0].steerAngle / 42f);

                _rightCollarBone.transform.localEulerAngles = Vector3.Lerp(RightCollarBoneDrivingAngle, RightCollarBoneLeftTurnAngle, -Wc[0].steerAngle / 42f);
                _rightArm1.transform.localEulerAngles = Vector3.Lerp(RightArm1DrivingAngle, RightArm1LeftTurnAngle, -Wc[0].steerAngle / 42f);
                _rightArm2.transform.localEulerAngles = Vector3.Lerp(RightArm2DrivingAngle, RightArm2LeftTurnAngle, -Wc[0].steerAngle / 42f);
                _rightArm3.transform.localEulerAngles = Vector3.Lerp(RightArm3DrivingAngle, RightArm3LeftTurnAngle, -Wc[0].steerAngle / 42f);
            }

            // Mirrors the left case for positive angles: a steer of 10.5 gives t = 0.25.
            if (Wc[0].steerAngle > 0)
            {
                _spine2.transform.localEulerAngles = Vector3.Lerp(Spine2DrivingAngle, Spine2RightTurnAngle, Wc[0].steerAngle / 42f);
                _spine3.transform.localEulerAngles = Vector3.Lerp(Spine3DrivingAngle, Spine3RightTurnAngle, Wc[0].steerAngle / 42f);


                _leftCollarBone.transform.localEulerAngles = Vector3.Lerp(LeftCollarBoneDrivingAngle, LeftCollarBoneRightTurnAngle, Wc[0].steerAngle / 42f);
                _leftArm1.transform.localEulerAngles = Vector3.Lerp(LeftArm1DrivingAngle, LeftArm1RightTurnAngle, Wc[0].steerAngle / 42f);
                _leftArm2.transform.localEulerAngles = Vector3.Lerp(LeftArm2DrivingAngle, LeftArm2RightTurnAngle, Wc[0].steerAngle / 42f);
                _leftArm3.transform.localEulerAngles = Vector3.Lerp(LeftArm3DrivingAngle, LeftArm3RightTurnAngle, Wc[0].steerAngle / 42f);

                _rightCollarBone.transform.localEulerAngles = Vector3.Lerp(RightCollarBoneDrivingAngle, RightCollarBoneRightTurnAngle, Wc[0].steerAngle / 42f);
                _rightArm1.transform.localEulerAngles = Vector3.Lerp(RightArm1DrivingAngle, RightArm1RightTurnAngle, Wc[0].steerAngle / 42f);
                _rightArm2.transform.localEulerAngles = Vector3.Lerp(RightArm2DrivingAngle, RightArm2RightTurnAngle, Wc[0].steerAngle / 42f);
                _rightArm3.transform.localEulerAngles = Vector3.Lerp(RightArm3DrivingAngle, RightArm3RightTurnAngle, Wc[0].steerAngle / 42f);
            }


            // The male rig repeats the same speed test and writes the same flag value, so both
            // rigs switch leg targets on the same frame.
            if (_rb.velocity.magnitude > 2)
            {
                _startDriving = true;

                BLeftLeg1.transform.localEulerAngles = Vector3.Lerp(BLeftLeg1.transform.localEulerAngles, BLeftLeg1DrivingAngle, Time.deltaTime * 2);
                BLeftLeg2.transform.localEulerAngles = Vector3.Lerp(BLeftLeg2.transform.localEulerAngles, BLeftLeg2DrivingAngle, Time.deltaTime * 2);
                BLeftLeg3.transform.localEulerAngles = Vector3.Lerp(BLeftLeg3.transform.localEulerAngles, BLeftLeg3DrivingAngle, Time.deltaTime * 2);

                BRightLeg1.transform.localEulerAngles = Vector3.Lerp(BRightLeg1.transform.localEulerAngles, BRightLeg1DrivingAngle, Time.deltaTime * 2);
                BRightLeg2.transform.localEulerAngles = Vector3.Lerp(BRightLeg2.transform.localEulerAngles, BRightLeg2DrivingAngle, Time.deltaTime * 2);
                BRightLeg3.transform.localEulerAngles = Vector3.Lerp(BRightLeg3.transform.localEulerAngles, BRightLeg3DrivingAngle, Time.deltaTime * 2);
            }
            else
            {
                _startDriving = false;

                BLeftLeg1.transform.localEulerAngles = Vector3.Lerp(BLeftLeg1.transform.localEulerAngles, BLeftLeg1StopAngle, Time.deltaTime * 2);
                BLeftLeg2.transform.localEulerAngles = Vector3.Lerp(BLeftLeg2.transform.localEulerAngles, BLeftLeg2StopAngle, Time.deltaTime * 2);
                BLeftLeg3.transform.localEulerAngles = Vector3.Lerp(BLeftLeg3.transform.localEulerAngles, BLeftLeg3StopAngle, Time.deltaTime * 2);
                BRightLeg1.transform.localEulerAngles = Vector3.Lerp(BRightLeg1.transform.localEulerAngles, BRightLeg1StopAngle, Time.deltaTime * 2);
                BRightLeg2.transform.localEulerAngles = Vector3.Lerp(BRightLeg2.transform.localEulerAngles, BRightLeg2StopAngle, Time.deltaTime * 2);
                BRightLeg3.transform.localEulerAngles = Vector3.Lerp(BRightLeg3.transform.localEulerAngles, BRightLeg3StopAngle, Time.deltaTime * 2);
            }

            // Same steer blend as the female rig, over the same 42-degree range.
            if (Wc[0].steerAngle < 0)
            {
                BSpine2.transform.localEulerAngles       = Vector3.Lerp(BSpine2DrivingAngle, BSpine2LeftTurnAngle, -Wc[0].steerAngle / 42f);
                BSpine3.transform.localEulerAngles       = Vector3.Lerp(BSpine3DrivingAngle, BSpine3LeftTurnAngle, -Wc[0].steerAngle / 42f);

                BLeftCollarBone.transform.localEulerAngles = Vector3.Lerp(BLeftCollarBoneDrivingAngle, BLeftCollarBoneLeftTurnAngle, -Wc[0].steerAngle / 42f);
                BLeftArm1.transform.localEulerAngles       = Vector3.Lerp(BLeftArm1DrivingAngle, BLeftArm1LeftTurnAngle, -Wc[0].steerAngle / 42f);
                BLeftArm2.transform.localEulerAngles       = Vector3.Lerp(BLeftArm2DrivingAngle, BLeftArm2LeftTurnAngle, -Wc[0].steerAngle / 42f);
                BLeftArm3.transform.localEulerAngles       = Vector3.Lerp(BLeftArm3DrivingAngle, BLeftArm3LeftTurnAngle, -Wc[0].steerAngle / 42f);

                BRightCollarBone.transform.localEulerAngles = Vector3.Lerp(BRightCollarBoneDrivingAngle, BRightCollarBoneLeftTurnAngle, -Wc[0].steerAngle / 42f);
                BRightArm1.transform.localEulerAngles       = Vector3.Lerp(BRightArm1DrivingAngle, BRightArm1LeftTurnAngle, -Wc[0].steerAngle / 42f);
                BRightArm2.transform.localEulerAngles       = Vector3.Lerp(BRightArm2DrivingAngle, BRightArm2LeftTurnAngle, -Wc[0].steerAngle / 42f);
                BRightArm3.transform.localEulerAngles       = Vector3.Lerp(BRightArm3DrivingAngle, BRightArm3LeftTurnAngle, -Wc[0].steerAngle / 42f);
            }

            if (Wc[0].steerAngle > 0)
            {
                BSpine2.transform.localEulerAngles       = Vector3.Lerp(BSpine2DrivingAngle, BSpine2RightTurnAngle, Wc[0].steerAngle / 42f);
                BSpine3.transform.localEulerAngles       = Vector3.Lerp(BSpine3DrivingAngle, BSpine3RightTurnAngle, Wc[0].steerAngle / 42f);

                BLeftCollarBone.transform.localEulerAngles = Vector3.Lerp(BLeftCollarBoneDrivingAngle, BLeftCollarBoneRightTurnAngle, Wc[0].steerAngle / 42f);
                BLeftArm1.transform.localEulerAngles       = Vector3.Lerp(BLeftArm1DrivingAngle, BLeftArm1RightTurnAngle, Wc[0].steerAngle / 42f);
                BLeftArm2.transform.localEulerAngles       = Vector3.Lerp(BLeftArm2DrivingAngle, BLeftArm2RightTurnAngle, Wc[0].steerAngle / 42f);
                BLeftArm3.transform.localEulerAngles       = Vector3.Lerp(BLeftArm3DrivingAngle, BLeftArm3RightTurnAngle, Wc[0].steerAngle / 42f);

                BRightCollarBone.transform.localEulerAngles = Vector3.Lerp(BRightCollarBoneDrivingAngle, BRightCollarBoneRightTurnAngle, Wc[0].steerAngle / 42f);
                BRightArm1.transform.localEulerAngles       = Vector3.Lerp(BRightArm1DrivingAngle, BRightArm1RightTurnAngle, Wc[0].steerAngle / 42f);
                BRightArm2.transform.localEulerAngles       = Vector3.Lerp(BRightArm2DrivingAngle, BRightArm2RightTurnAngle, Wc[0].steerAngle / 42f);
                BRightArm3.transform.localEulerAngles       = Vector3.Lerp(BRightArm3DrivingAngle, BRightArm3RightTurnAngle, Wc[0].steerAngle / 42f);
            }

            // When steering is centred neither turn branch runs, so this restores the upper body
            // of both rigs. Mathf.Approximately against 0 accepts only values extremely close to
            // zero. The stop angles applied here equal the driving angles, which are the t = 0 end
            // of each blend, so the handover from a turn is seamless.
            if (Mathf.Approximately(Wc[0].steerAngle, 0f))
            {
                BSpine2.transform.localEulerAngles		= BSpine2StopAngle;
                BSpine3.transform.localEulerAngles		= BSpine3StopAngle;

                BLeftCollarBone.transform.localEulerAngles = BLeftCollarBoneStopAngle;
                BLeftArm1.transform.localEulerAngles	   = BLeftArm1StopAngle;
                BLeftArm2.transform.localEulerAngles	   = BLeftArm2StopAngle;
                BLeftArm3.transform.localEulerAngles	   = BLeftArm3StopAngle;

                BRightCollarBone.transform.localEulerAngles = BRightCollarBoneStopAngle;
                BRightArm1.transform.localEulerAngles		= BRightArm1StopAngle;
                BRightArm2.transform.localEulerAngles		= BRightArm2StopAngle;
                BRightArm3.transform.localEulerAngles		= BRightArm3StopAngle;

                // The female upper body is restored after the male one; the two rigs share no
                // transforms, so the order has no effect.
                _spine2.transform.localEulerAngles		= Spine2StopAngle;
                _spine3.transform.localEulerAngles		= Spine3StopAngle;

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
