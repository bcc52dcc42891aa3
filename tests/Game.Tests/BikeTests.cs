/*
 * Builds bike and scooter level scenes entirely in code, then plays them by feeding pointer
 * events, keys, axes, device tilt, wheel rpm, body velocity and trigger or collision contacts.
 * Each test then asserts on what the game's controllers write back: wheel torques and steer
 * angles, lamp materials, instruction and failure texts, panels and saved preferences. Build sets
 * the PlayerPrefs a level reads, creates every object inside a Player.Build callback, then sets
 * the rider gender and runs one frame, so each test starts from a scene that has already run its
 * first frame. Swipe and Hit are the shared input helpers, and AssertFailed is the common check
 * for a mistake.
 */
using System.Linq;
using System.Reflection;
using BackgroundJobs;
using BikeScooterControllers;
using Cameras;
using Common;
using GameStates;
using TrafficLights;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The bike and scooter levels: controls, the rules of BasicBikeScooterController and the tutorial.</summary>
    public class BikeTests : Host
    {
        /// <summary>What a bike or scooter level's scene holds, as the scene file would set it.</summary>
        sealed class Level
        {
            /// <summary>
            /// References kept from Build so a test can both drive the scene's controls and inspect
            /// what the controllers changed.
            /// </summary>
            public GameObject Bike, Zone, Controls, Accelerator, BrakeGrip, BrakeLever, Handle, Indicator, Front, RiderLeg;
            public GameObject PanelFailed, PanelCompleted, PanelTrialPass, PanelInstructionComplete;
            public Button Continue;
            public Rigidbody Rb;
            public WheelCollider FrontWheel, RearWheel;
            public Renderer FrontLeft, FrontRight, TailLight, ParkingBox;
            /// <summary>
            /// Each material is a separate instance, so Assert.Same on a renderer's material tells
            /// exactly which state a controller chose, such as lamp on or off, or a green or yellow
            /// parking box.
            /// </summary>
            public Material On = new Material(), Off = new Material(), TailOn = new Material(), TailOff = new Material(), Green = new Material(), Yellow = new Material();
            public Text FailMessage, InstructionText, Speed, IntroText;
            public Image Tilt, Drag;
            public AudioSource Sfx, Engine;
            public Animator Banner;
            public GameObject[] Arrows;
            public BasicBikeScooterController Rules;
        }

        public override void Dispose()
        {
            // LearningMode, which Build turns on for any level name ending in 0, and IsTiltControl
            // are static and outlive this instance. Clearing them before the base cleanup keeps a
            // tutorial or tilt test from changing the controls and rules of the tests that run
            // after it.
            GameController.LearningMode = false;
            Settings.IsTiltControl = false;
            base.Dispose();
        }

        /// <summary>
        /// The tag matters most: Hit and the zone use it to pick which rule of the bike controller
        /// a contact reaches.
        /// </summary>
        static GameObject Go(string name, Transform parent = null, string tag = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            if (tag != null) go.tag = tag;
            return go;
        }

        /// <summary>A rider rig laid out as BikeMovement and ScooterMovementNewest read it, by child index.</summary>
        static Transform Chain(Transform parent, int length)
        {
            var first = Go("bone", parent).transform;
            var t = first;
            // Each new bone is parented to the previous one, so length 3 gives bone, bone, bone in
            // a line and returns the deepest; two .parent steps from it lead back to the first
            // bone, which is a direct child of parent.
            for (int i = 1; i < length; i++) t = Go("bone", t).transform;
            return t;
        }

        static GameObject Rig(Transform parent, out GameObject leftLeg1)
        {
            // Child order is what gets read: the root's child 0 is the mesh and child 1 is Hips;
            // Hips' child 0 is the left leg chain, child 1 the right leg chain and child 2 the
            // spine chain.
            var root = Go("Rig", parent);
            Go("mesh", root.transform);
            var hips = Go("Hips", root.transform).transform;
            // The first chain under Hips is the left leg, and its top bone is handed out so a test
            // can watch the rider's leg pose.
            leftLeg1 = Chain(hips, 3).parent.parent.gameObject;
            // The second chain under Hips is the right leg, which the handle test finds again as
            // Hips' child 1.
            Chain(hips, 3);
            var spine3 = Chain(hips, 3);
            // Three chains hang from the end of the spine chain, with lengths 4, 4 and 2, keeping
            // the child counts the movement scripts index into.
            Chain(spine3, 4); Chain(spine3, 4); Chain(spine3, 2);
            return root;
        }

        static void Clips(SoundController sound)
        {
            // Every non-public instance AudioClip field of SoundController gets a clip named after
            // the field with leading underscores removed, so a field named _whistle would yield a
            // clip named whistle. That is how AssertFailed and the level-complete test recognise a
            // played sound among OneShots by name.
            foreach (var f in typeof(SoundController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(AudioClip)))
                f.SetValue(sound, new AudioClip { name = f.Name.TrimStart('_') });
        }

        /// <summary>
        /// Concatenating with an empty string turns whatever the localisation table holds into a
        /// string, so a null entry compares as an empty string instead of failing the conversion.
        /// </summary>
        static string Said(string key) => "" + Loc.Text[key];

        static Level Build(string level, bool movement = true, bool scooter = false)
        {
            // The first five characters name the vehicle family, so lev_a1 stores lev_a; the same
            // prefix appears in the unlock keys the tests read, such as lev_a_u and lev_k_u.
            PlayerPrefs.SetString("current_vehicle", level.Substring(0, 5));
            PlayerPrefs.SetString("current_level", level);
            // Only a level name ending in 0, such as lev_a0, turns on learning mode, the tutorial
            // in which mistakes do not fail the level.
            GameController.LearningMode = level.EndsWith("0");
            var s = new Level();
            Player.Build(() =>
            {
                var sound = Make<SoundController>("Sound");
                // The one-shot sound effects are played through this source, which is where the
                // tests look for whistle and levelComplete.
                s.Sfx = sound.gameObject.AddComponent<AudioSource>();
                sound.BgMusicSource = Make<AudioSource>("Music", sound.transform);
                s.Engine = sound.EngineSoundSource = Make<AudioSource>("Engine", sound.transform);
                Clips(sound);
                Make<AdsController>("Ads");

                var cam = Make<CameraFollow>("CameraRig");
                cam.CameraPositions = new[] { Go("Cam0").transform, Go("Cam1").transform, Go("Cam2").transform };
                cam.OurCamera = Make<Camera>("Camera");

                var ui = Make<InstructionController>("Instructions");
                ui.AnimatedFingerUpDown = Go("FingerUpDown", ui.transform);
                ui.AnimatedFingerSide = Go("FingerSide", ui.transform);
                ui.Panel = Make<Image>("Banner", ui.transform).gameObject;
                s.InstructionText = ui.Text = Make<Text>("BannerText", ui.Panel.transform);
                s.Banner = ui.Animator = Make<Animator>("BannerAnimator", ui.transform);

                var states = Make<GameStateController>("GameState");
                // Every panel starts inactive, so a test can tell which window a controller opened
                // from activeSelf alone.
                GameObject Panel(string name) { var p = Go(name, states.transform); p.SetActive(false); return p; }
                s.PanelFailed = states.PanelFailed = Panel("Failed");
                s.PanelCompleted = states.PanelCompleted = Panel("Completed");
                s.PanelTrialPass = states.PanelTrialPass = Panel("TrialPass");
                s.PanelInstructionComplete = states.PanelInstructionComplete = Panel("InstructionComplete");
                states.PanelPaused = Panel("Paused");
                // The Continue button sits under the Failed panel and calls
                // OnClickContinueWithAds; Button.Click only invokes listeners while the button is
                // active and enabled, so the tap only works once the fail window is shown.
                s.Continue = states.Failed__Continue = Make<Button>("Continue", s.PanelFailed.transform);
                // Selectable.image falls back to the Image component on the same object, so code
                // that reads the button's image finds this one.
                s.Continue.gameObject.AddComponent<Image>();
                s.Continue.onClick.AddListener(states.OnClickContinueWithAds);

                var failed = Make<LevelFailedController>("FailedWindow");
                s.FailMessage = failed.MessageText = Make<Text>("Message", failed.transform);
                failed.RestartText = Make<Text>("Restart", failed.transform);
                failed.ContinueText = Make<Text>("ContinueText", failed.transform);
                failed.LevelsText = Make<Text>("Levels", failed.transform);

                var done = Make<LevelCompletedController>("CompletedWindow");
                done.BestTimeText = Make<Text>("Best", done.transform); done.LevelTimeText = Make<Text>("Time", done.transform);
                done.LevelCompleteText = Make<Text>("Title", done.transform); done.RetryBtnText = Make<Text>("Retry", done.transform);
                done.NextButtonText = Make<Text>("Next", done.transform); done.ShareBtnText = Make<Text>("Share", done.transform);
                done.Star1 = Make<Image>("S1", done.transform); done.Star2 = Make<Image>("S2", done.transform); done.Star3 = Make<Image>("S3", done.transform);

                var trial = Make<EndOfTrialScript>("TrialWindow");
                trial.PassImageEn = Make<Image>("En", trial.transform); trial.PassImageNp = Make<Image>("Np", trial.transform);
                trial.PassText = Make<Text>("Pass", trial.transform); trial.ShareText = Make<Text>("Share", trial.transform);
                trial.ExitText = Make<Text>("Exit", trial.transform); trial.LevelsBtnText = Make<Text>("LevelsBtn", trial.transform);
                trial.MainMenuBtn = Make<Button>("Home", trial.transform); trial.LevelsBtn = Make<Button>("Levels", trial.transform);

                var intro = Make<InstructionCompletedController>("IntroWindow");
                s.IntroText = intro.DetailText = Make<Text>("Detail", intro.transform);
                intro.StartText = Make<Text>("Start", intro.transform);

                var light = Make<TrafficLightController>("TrafficLight");
                // Placed far from every position the tests give the bike, zone and crossings,
                // which lie within about a hundred units of the origin.
                light.transform.position = new Vector3(1000, 0, 1000);
                light.TrafficRed = Make<Renderer>("Red", light.transform); light.TrafficYellow = Make<Renderer>("Yellow", light.transform);
                light.TrafficGreen = Make<Renderer>("Green", light.transform);
                // All six light materials are the same instance, so the light's own lamps cannot
                // be told apart; tests set TrafficLightController.CurrentLight directly instead.
                light.TrafficRedOn = light.TrafficRedOff = light.TrafficYellowOn = light.TrafficYellowOff = light.TrafficGreenOn = light.TrafficGreenOff = new Material();

                s.Controls = Go("BikeControls");
                s.Controls.AddComponent<BikeUiController>();
                var pedals = s.Controls.AddComponent<AcceleratorBrakeController>();
                s.Accelerator = (pedals.Accelerator = Make<Image>("Accelerator", s.Controls.transform)).gameObject;
                s.BrakeGrip = (pedals.LeftBrakeGrip = Make<Image>("BrakeGrip", s.Controls.transform)).gameObject;
                s.BrakeGrip.transform.position = new Vector3(200, 100, 0);
                // These are the starting positions: the handle test expects the accelerator to
                // stay at x 150 with drag steering, while the tilt test expects it moved to
                // Screen.width - 200.
                s.Accelerator.transform.position = new Vector3(150, 100, 0);
                s.BrakeLever = (pedals.LeftBrake = Make<Image>("BrakeLever", s.Controls.transform)).gameObject;
                var steering = s.Controls.AddComponent<Steering>();
                s.Handle = (steering.HandleTouchArea = Make<Image>("Handle", s.Controls.transform)).gameObject;
                var blinker = s.Controls.AddComponent<BlinkerController>();
                s.Indicator = (blinker.IndicatorSwitch = Make<Image>("IndicatorSwitch", s.Controls.transform)).gameObject;

                // Only a level name ending in 8 makes the finish an EndOfTrial zone; every other
                // level ends in a LevelComplete zone.
                s.Zone = Go("EndPoint", null, level.EndsWith("8") ? "EndOfTrial" : "LevelComplete");
                // The finish zone is a trigger at z 100, so the tests move the bike to z 98 or 97
                // before sending it the zone's contact.
                s.Zone.transform.position = new Vector3(0, 0, 100);
                s.Zone.AddComponent<BoxCollider>().isTrigger = true;
                s.ParkingBox = Make<Renderer>("ParkingBox", s.Zone.transform);

                s.Bike = Go(scooter ? "Scooter" : "Bike");
                s.Rb = s.Bike.AddComponent<Rigidbody>();
                s.FrontWheel = Make<WheelCollider>("FrontWheel", s.Bike.transform);
                s.RearWheel = Make<WheelCollider>("RearWheel", s.Bike.transform);
                s.Arrows = new[] { Go("Arrow0"), Go("Arrow1") };
                cam.LookAt = s.Bike.transform;
                var rules = s.Rules = s.Bike.AddComponent<BasicBikeScooterController>();
                rules.Wcfront = s.FrontWheel;
                rules.IndicatorFrontLeft = (s.FrontLeft = Make<Renderer>("FL", s.Bike.transform)).gameObject;
                rules.IndicatorRearLeft = Make<Renderer>("RL", s.Bike.transform).gameObject;
                rules.IndicatorFrontRight = (s.FrontRight = Make<Renderer>("FR", s.Bike.transform)).gameObject;
                rules.IndicatorRearRigt = Make<Renderer>("RR", s.Bike.transform).gameObject;
                rules.IndicatorOn = s.On; rules.IndicatorOff = s.Off;
                rules.TailLight = (s.TailLight = Make<Renderer>("Tail", s.Bike.transform)).gameObject;
                rules.TailLightOn = s.TailOn; rules.TailLightOff = s.TailOff;
                rules.GreenP = s.Green; rules.YellowP = s.Yellow; rules.ParkingBox = s.ParkingBox;
                s.Speed = rules.SpeedText4AllViews = Make<Text>("Speed", s.Controls.transform);
                s.Drag = rules.DragImage = Make<Image>("DragImg", s.Controls.transform);
                rules.DragArrowImage = Make<Image>("DragArrow", s.Controls.transform);
                s.Tilt = rules.TiltImage = Make<Image>("TiltImg", s.Controls.transform);
                rules.Arrows = s.Arrows;

                // With movement false the scene has no rider rigs and no BikeMovement or
                // ScooterMovementNewest, leaving only the rule controller and the controls.
                if (!movement) return;
                var body = Go("Body", s.Bike.transform);
                s.Front = Go("Handlebar", body.transform);
                // The girl's rig hangs directly under the bike, while the cowboy's rig sits one
                // level deeper under a CowBoy object, which is why the handle test reaches the two
                // right legs by different paths.
                var girl = Rig(s.Bike.transform, out s.RiderLeg).transform;
                var cowboy = Go("CowBoy", s.Bike.transform);
                Rig(cowboy.transform, out _);
                if (scooter)
                {
                    var m = s.Bike.AddComponent<ScooterMovementNewest>();
                    m.Scooter = body; m.ScooterContainer = s.Bike; m.Front = s.Front;
                    m.FrontTyre = Go("FT").transform; m.RearTyre = Go("RT").transform;
                    m.wc = new[] { s.FrontWheel, s.RearWheel }; m.SportyGirl = girl; m.CowBoy = cowboy.transform;
                }
                else
                {
                    var m = s.Bike.AddComponent<BikeMovement>();
                    m.Bike = body; m.BikeContainer = s.Bike; m.Front = s.Front;
                    m.FrontTyre = Go("FT").transform; m.RearTyre = Go("RT").transform;
                    m.Wc = new[] { s.FrontWheel, s.RearWheel }; m.SportyGirl = girl; m.CowBoy = cowboy.transform;
                }
            });
            // Set after the scene is created but before its first frame.
            PlayerPrefs.SetString("pref_gender", "F");
            Player.Frame();
            return s;
        }

        /// <summary>
        /// Only the x coordinate carries information. For the indicator switch, 300 to 285 (15 px)
        /// leaves it off, 300 to 275 or 270 turns it left, and 300 to 330 or 340 turns it right.
        /// With release false the pointer stays down, so the handle keeps its steering.
        /// </summary>
        static void Swipe(GameObject target, float fromX, float toX, bool release = true)
        {
            Player.Pointer(target, EventTriggerType.PointerDown, new Vector2(fromX, 0));
            Player.Pointer(target, EventTriggerType.Drag, new Vector2(toX, 0));
            if (release) Player.Pointer(target, EventTriggerType.PointerUp, new Vector2(toX, 0));
        }

        static void Hit(Level s, string tag, string name = "Trigger", Vector3 at = default)
        {
            // A fresh tagged object with a box collider stands for a scene trigger; the tag
            // selects the rule that is checked, and LegsCheck is the one case that also relies on
            // the name, under the DynamicCheckPoint tag.
            var go = Go(name, null, tag);
            go.transform.position = at;
            Player.Trigger(s.Bike, go.AddComponent<BoxCollider>());
        }

        void AssertFailed(Level s, string key)
        {
            // Covers every effect a mistake has together: no exception, the fail panel with the
            // localised message, the whistle, a kinematic body, hidden controls and exactly one
            // counted mistake.
            Assert.Null(Player.LastException);
            Assert.True(s.PanelFailed.activeSelf);
            Assert.Equal(Said(key), s.FailMessage.text);
            Assert.Contains(s.Sfx.OneShots, c => c.name == "whistle");
            Assert.True(s.Rb.isKinematic);
            Assert.False(s.Controls.activeSelf);
            Assert.Equal(1, GameStateController.Mistake);
        }

        // ---- controls ----------------------------------------------------------------------------

        [Fact]
        public void IndicatorSwitchDragSetsDirectionLampsBlinkAndTapSwitchesOff()
        {
            var s = Build("lev_a1", movement: false);

            // A 15 px drag is too short to move the switch, so no direction is set.
            Swipe(s.Indicator, 300, 285);
            Player.Frame();
            Assert.Equal(BlinkerController.None, BlinkerController.CurrentDirection);

            Swipe(s.Indicator, 300, 275);
            Player.Frame();
            Assert.Equal(BlinkerController.Left, BlinkerController.CurrentDirection);
            Assert.Same(s.On, s.FrontLeft.material);
            Assert.Same(s.Off, s.FrontRight.material);
            // The lamp alternates every half second: off after 0.5 s and back on after another 0.5
            // s.
            Player.RunSeconds(0.5f);
            Assert.Same(s.Off, s.FrontLeft.material);
            Player.RunSeconds(0.5f);
            Assert.Same(s.On, s.FrontLeft.material);

            // Switching straight from left to right turns the left lamp off at once and lights the
            // right one.
            Swipe(s.Indicator, 300, 330);
            Player.Frame();
            Assert.Equal(BlinkerController.Right, BlinkerController.CurrentDirection);
            Assert.Same(s.Off, s.FrontLeft.material);
            Assert.Same(s.On, s.FrontRight.material);

            // Pressing and releasing at the same x is a tap, which turns the indicator off; after
            // a second both lamps are confirmed off rather than caught mid-blink.
            Player.Pointer(s.Indicator, EventTriggerType.PointerDown, new Vector2(300, 0));
            Player.Pointer(s.Indicator, EventTriggerType.PointerUp, new Vector2(300, 0));
            Player.RunSeconds(1f);
            Assert.Equal(BlinkerController.None, BlinkerController.CurrentDirection);
            Assert.Same(s.Off, s.FrontRight.material);
            Assert.Same(s.Off, s.FrontLeft.material);
        }

        [Fact]
        public void GripsAndKeysDriveTheBikeWheelsAndTailLight()
        {
            var s = Build("lev_a1");
            // The engine sound is already playing after Build's single frame.
            Assert.True(s.Engine.isPlaying);

            // A press without a position is enough for a grip: the brake puts 700 on both wheels,
            // lights the tail lamp and rotates the lever by more than 5 degrees.
            Player.Pointer(s.BrakeGrip, EventTriggerType.PointerDown);
            Player.Frame();
            Assert.Same(s.TailOn, s.TailLight.material);
            Assert.Equal(700f, s.FrontWheel.brakeTorque);
            Assert.Equal(700f, s.RearWheel.brakeTorque);
            Assert.True(s.BrakeLever.transform.eulerAngles.z > 5f);
            Player.Pointer(s.BrakeGrip, EventTriggerType.PointerUp);
            Player.Frame();
            Assert.Same(s.TailOff, s.TailLight.material);
            Assert.Equal(0f, s.RearWheel.brakeTorque);
            Assert.Equal(0f, s.BrakeLever.transform.eulerAngles.z, 2);

            // The up arrow drives only the rear wheel, with 700 motor torque, and the front wheel
            // gets none.
            Input.Press(KeyCode.UpArrow);
            Player.RunFrames(2);
            Assert.Equal(700f, s.RearWheel.motorTorque);
            Assert.Equal(0f, s.FrontWheel.motorTorque);
            Input.Release(KeyCode.UpArrow);
            Player.RunFrames(2);
            Assert.Equal(0f, s.RearWheel.motorTorque);
            // Rendered frames twice as fast as physics steps: every press and release is still seen.
            Player.FrameTime = 0.01f;
            Input.Press(KeyCode.UpArrow); Player.Frame();
            Assert.True(AcceleratorBrakeController.AccPressed);
            Input.Release(KeyCode.UpArrow); Player.Frame();
            Assert.False(AcceleratorBrakeController.AccPressed);
            Player.FrameTime = 0.02f;

            // Space brakes like the grip does and lights the tail lamp.
            Input.Press(KeyCode.Space);
            Player.Frame();
            Assert.Same(s.TailOn, s.TailLight.material);

            // A front wheel turning at 100 rpm sets the bike's engine pitch to 6.5; the scooter
            // test expects 7.5 at the same rpm.
            s.FrontWheel.rpm = 100;
            Player.Frame();
            Assert.Equal(6.5f, s.Engine.pitch, 3);
        }

        [Fact]
        public void HandleDragAndKeyboardSteerTheFrontWheelAndRiderLeansIntoIt()
        {
            var s = Build("lev_a1");
            // Without the TiltControl preference, drag steering is on and the tilt image is
            // hidden.
            Assert.True(s.Drag.enabled);
            Assert.False(s.Tilt.enabled);
            Assert.Equal(150f, s.Accelerator.transform.position.x);

            // Holding the handle dragged 140 px to the right, from x 100 to x 240, gives a 67.5
            // degree steer angle, and the handlebar turns 32 × 4.5 × 0.2 = 28.8 degrees.
            Swipe(s.Handle, 100, 240, release: false);
            Player.Frame();
            Assert.Equal(67.5f, s.FrontWheel.steerAngle, 3);
            Assert.Equal(32f * 4.5f * 0.2f, s.Front.transform.localEulerAngles.y, 2);
            // Once released, the steer angle returns to under 1 degree within 30 frames.
            Player.Pointer(s.Handle, EventTriggerType.PointerUp);
            Player.RunFrames(30);
            Assert.True(Mathf.Abs(s.FrontWheel.steerAngle) < 1f);

            // A full left keyboard axis of -1 steers the front wheel to -36 degrees.
            Input.SetAxis("Horizontal", -1f);
            Player.Frame();
            Assert.Equal(-36f, s.FrontWheel.steerAngle, 2);

            // The left leg's pose and both right legs' poses are recorded while the bike is still
            // at rest, as the baseline for the checks below.
            var leg = s.RiderLeg.transform.localEulerAngles;
            // The right leg of each rig: the girl's and, one level deeper, the cowboy's.
            var rightLegs = new[] { s.RiderLeg.transform.parent.GetChild(1), s.Bike.transform.Find("CowBoy").GetChild(0).GetChild(1).GetChild(1) };
            var standing = rightLegs.Select(t => t.localEulerAngles).ToArray();
            // Moving at 5 along z for ten frames changes the girl's left leg pose.
            s.Rb.velocity = new Vector3(0, 0, 5);
            Player.RunFrames(10);
            Assert.NotEqual(leg, s.RiderLeg.transform.localEulerAngles);
            // Slowing down, both legs of both rigs ease back to the stop pose.
            s.Rb.velocity = Vector3.zero;
            Player.RunFrames(300);
            for (int i = 0; i < 2; i++) Assert.True(Vector3.Distance(standing[i], rightLegs[i].localEulerAngles) < 0.5f);
        }

        [Fact]
        public void TiltControlMovesTheAcceleratorAndSteersByTheDevice()
        {
            // The preference has to be set before Build, so the controls start in tilt mode from
            // their first frame.
            PlayerPrefs.SetInt("TiltControl", 1);
            var s = Build("lev_a1");
            Assert.True(s.Tilt.enabled);
            Assert.False(s.Drag.enabled);
            Assert.Equal(Screen.width - 200f, s.Accelerator.transform.position.x);

            // A device acceleration of 0.5 on x gives a 60 degree steer angle.
            Input.SetAcceleration(new Vector3(0.5f, 0, 0));
            Player.Frame();
            Assert.Equal(60f, s.FrontWheel.steerAngle, 2);
        }

        [Fact]
        public void ScooterAcceleratorOverridesTheBrake()
        {
            var s = Build("lev_k1", scooter: true);
            // The scooter brakes with 390 on the front wheel and 400 on the rear, lower than the
            // bike's 700.
            Player.Pointer(s.BrakeGrip, EventTriggerType.PointerDown);
            Player.Frame();
            Assert.Equal(390f, s.FrontWheel.brakeTorque);
            Assert.Equal(400f, s.RearWheel.brakeTorque);

            // Pressing the accelerator while the brake is still held drops both brake torques to 0
            // and puts 400 motor torque on the rear wheel.
            Player.Pointer(s.Accelerator, EventTriggerType.PointerDown);
            Player.Frame();
            Assert.Equal(400f, s.RearWheel.motorTorque);
            Assert.Equal(0f, s.RearWheel.brakeTorque);
            Assert.Equal(0f, s.FrontWheel.brakeTorque);

            s.FrontWheel.rpm = 100;
            Swipe(s.Handle, 100, 240, release: false);
            Player.Frame();
            Assert.Equal(7.5f, s.Engine.pitch, 3);
            Assert.Equal(67.5f, s.FrontWheel.steerAngle, 3);
        }

        // ---- rules -------------------------------------------------------------------------------

        [Theory]
        [InlineData("OutOfTrack", "m_out_of_track")]
        [InlineData("WrongWay", "m_wrong_way")]
        [InlineData("LeftIndicatorCheck", "m_bad_left_turn")]
        [InlineData("RightIndicatorCheck", "m_bad_right_turn")]
        [InlineData("NoIndicator", "m_indicator_on")]
        [InlineData("LegsCheck", "m_stopping_not_allowed")]
        [InlineData("cone", "m_cone_hit")]
        [InlineData("reverse", "m_reversing_not_allowed")]
        [InlineData("stop", "m_stopping_not_allowed")]
        [InlineData("ramp", "m_not_stopped")]
        [InlineData("red", "m_traffic_light_run")]
        [InlineData("yellow", "m_traffic_light_run")]
        public void EachMistakeOpensTheFailWindow(string what, string key)
        {
            // Each case sets up one mistake on a fresh lev_a1 scene without movement, and
            // AssertFailed then checks the same failure effects for all of them.
            var s = Build("lev_a1", movement: false);
            switch (what)
            {
                // A 40 px drag to the right turns the right indicator on, so passing a NoIndicator
                // trigger while it blinks is a mistake.
                case "NoIndicator": Swipe(s.Indicator, 300, 340); Hit(s, what); break;
                case "LegsCheck": Hit(s, "DynamicCheckPoint", "LegsCheck"); break;
                case "cone": Player.Collide(s.Bike, new Collision(Go("Cone", null, "Cone").AddComponent<BoxCollider>())); break;
                // A negative wheel rpm means the bike is rolling backwards, which is checked on
                // the next frame.
                case "reverse": s.FrontWheel.rpm = -10; Player.Frame(); break;
                case "stop":
                    // Moving at 5 along z shows 5Km/Hr and is no mistake; stopping without an
                    // allow_stop trigger is.
                    s.Rb.velocity = new Vector3(0, 0, 5); Player.Frame();
                    Assert.False(s.PanelFailed.activeSelf);
                    Assert.Equal("5Km/Hr", s.Speed.text);
                    s.Rb.velocity = Vector3.zero; Player.Frame(); break;
                case "ramp":
                    // Rolling at 1 through the whole stop section, from InsertRod and StopCheck
                    // over five frames to RemoveRod, never counts as a stop.
                    s.Rb.velocity = new Vector3(0, 0, 1);
                    Hit(s, "InsertRod"); Hit(s, "StopCheck"); Player.RunFrames(5); Hit(s, "RemoveRod"); break;
                case "red": TrafficLightController.CurrentLight = TrafficLightController.Red; Hit(s, "ZebraCrossing"); break;
                // A yellow light fails here because the crossing is 8 units away; at 3 units, as
                // in the passing test, it does not.
                case "yellow": TrafficLightController.CurrentLight = TrafficLightController.Yellow; Hit(s, "ZebraCrossing", at: new Vector3(0, 0, 8)); break;
                default: Hit(s, what); break;
            }
            AssertFailed(s, key);
        }

        [Fact]
        public void RightIndicatorRampStopAndGreenOrNearYellowLightPass()
        {
            var s = Build("lev_a1", movement: false);
            // Dragging 30 px to the left sets the left indicator, so the LeftIndicatorCheck is
            // praised with an instruction banner rather than failed.
            Swipe(s.Indicator, 300, 270);
            Hit(s, "LeftIndicatorCheck");
            Assert.Equal(Said("good_left_turn"), s.InstructionText.text);
            Assert.True(s.Banner.GetBool("showInstruction"));

            // With the indicator tapped off, a NoIndicator trigger only shows the indicator-off
            // instruction.
            Player.Pointer(s.Indicator, EventTriggerType.PointerDown);
            Player.Pointer(s.Indicator, EventTriggerType.PointerUp);
            Hit(s, "NoIndicator");
            Assert.Equal(Said("m_indicator_off"), s.InstructionText.text);

            Hit(s, "InsertRod"); Hit(s, "StopCheck");
            // One frame at 0.05 is slow enough to count as stopped in the stop section, so driving
            // on at 3 and leaving it passes.
            s.Rb.velocity = new Vector3(0, 0, 0.05f); Player.Frame();
            s.Rb.velocity = new Vector3(0, 0, 3); Player.Frame();
            Hit(s, "RemoveRod");

            TrafficLightController.CurrentLight = TrafficLightController.Green;
            Hit(s, "ZebraCrossing");
            TrafficLightController.CurrentLight = TrafficLightController.Yellow;
            Hit(s, "ZebraCrossing", at: new Vector3(0, 0, 3));
            // allow_stop permits the stop that fails the stop case of the test above.
            Hit(s, "allow_stop");
            s.Rb.velocity = Vector3.zero; Player.Frame();

            Assert.Null(Player.LastException);
            Assert.False(s.PanelFailed.activeSelf);
            Assert.Equal(0, GameStateController.Mistake);
        }

        [Fact]
        public void ArrowsStepAndContinueAfterAMistakeReturnsToTheLastCheckpoint()
        {
            var s = Build("lev_a1", movement: false);
            // Only the first arrow shows at the start; each Arrow contact hides the current one
            // and shows the next, and after the last none remain.
            Assert.True(s.Arrows[0].activeSelf);
            Assert.False(s.Arrows[1].activeSelf);
            Hit(s, "Arrow");
            Assert.False(s.Arrows[0].activeSelf);
            Assert.True(s.Arrows[1].activeSelf);
            Hit(s, "Arrow");
            Assert.False(s.Arrows[1].activeSelf);

            s.Bike.transform.position = new Vector3(0, 2, 0);
            // The checkpoint is reached at (40, 0, 60) while the bike is at height 2, and the
            // failure happens later at (70, 2, 80).
            Hit(s, "CheckPoint", at: new Vector3(40, 0, 60));
            s.Bike.transform.position = new Vector3(70, 2, 80);
            Hit(s, "OutOfTrack");
            AssertFailed(s, "m_out_of_track");

            Player.RunFrames(2);
            // Continue returns the bike to the checkpoint's x and z at height 2, turns physics and
            // the controls back on and shows the drive-forward instruction.
            s.Continue.Click();
            Player.Frame();
            Assert.Null(Player.LastException);
            Assert.False(s.PanelFailed.activeSelf);
            Assert.True(s.Controls.activeSelf);
            Assert.False(s.Rb.isKinematic);
            Assert.Equal(new Vector3(40, 2, 60), s.Bike.transform.position);
            Assert.Equal(Said("drive_forward"), s.InstructionText.text);
        }

        [Fact]
        public void StoppingInTheGreenZoneCompletesTheLevel()
        {
            // The unlock counter for lev_a starts at 1 so completing level 1 can be seen to raise
            // it to 2.
            PlayerPrefs.SetInt("lev_a_u", 1);
            var s = Build("lev_a1", movement: false);
            Player.RunSeconds(3f);
            var zone = s.Zone.GetComponent<Collider>();
            s.Bike.transform.position = new Vector3(0, 0, 98);

            // Entering the zone while still moving only turns the parking box green; the level is
            // not complete yet.
            s.Rb.velocity = new Vector3(0, 0, 1);
            Player.Trigger(s.Bike, zone);
            Player.Frame();
            Assert.Same(s.Green, s.ParkingBox.material);
            Assert.False(s.PanelCompleted.activeSelf);

            s.Rb.velocity = Vector3.zero;
            // The level completes on a Stay contact with zero velocity, that is, on stopping
            // inside the zone.
            Player.Trigger(s.Bike, zone, "Stay");
            Player.Frame();
            Assert.Null(Player.LastException);
            Assert.True(s.PanelCompleted.activeSelf);
            Assert.True(GameStateController.GameComplete);
            Assert.Equal(2, PlayerPrefs.GetInt("lev_a_u"));
            Assert.Contains(s.Sfx.OneShots, c => c.name == "levelComplete");

            // After completion, an OutOfTrack contact no longer fails the level.
            Hit(s, "OutOfTrack");
            Assert.False(s.PanelFailed.activeSelf);
        }

        [Fact]
        public void LevelEightEndsInTheTrialPassWindow()
        {
            // lev_k8 ends in 8, so its zone is tagged EndOfTrial; entering it opens the trial-pass
            // window, not the completed one, records the pass and sets the time scale to 0.
            var s = Build("lev_k8", movement: false, scooter: true);
            s.Bike.transform.position = new Vector3(0, 0, 97);
            Player.Trigger(s.Bike, s.Zone.GetComponent<Collider>());
            Player.RunFrames(5);
            Assert.Null(Player.LastException);
            Assert.True(s.PanelTrialPass.activeSelf);
            Assert.False(s.PanelCompleted.activeSelf);
            Assert.True(Settings.GetTrialPass());
            Assert.Equal(0f, Time.timeScale);
        }

        // ---- tutorial ----------------------------------------------------------------------------

        [Fact]
        public void TutorialInLearningModeWalksThroughTheControlsToTheCompleteWindow()
        {
            BikeInstructionScript tutorial = null;
            var s = Build("lev_a0");
            // The tutorial is created after the level scene so that it can reference that scene's
            // wheels and control images.
            Player.Build(() =>
            {
                tutorial = Make<BikeInstructionScript>("Tutorial");
                tutorial.wcFrontBike = s.FrontWheel;
                tutorial.wcFrontScooter = Make<WheelCollider>("ScooterWheel");
                tutorial.LeftGripImage = s.BrakeGrip.GetComponent<Image>();
                tutorial.RightGripImage = s.Accelerator.GetComponent<Image>();
                tutorial.IndicatorImage = s.Indicator.GetComponent<Image>();
                tutorial.HandleTouchArea = s.Handle.GetComponent<Image>();
                tutorial.CamImage = Make<Image>("CamButton");
            });
            // After 5.5 s the first step asks for the accelerator, and lev_a_u holds 1.
            Player.RunSeconds(5.5f);
            Assert.Equal(1, PlayerPrefs.GetInt("lev_a_u"));
            Assert.Equal(Said("press_acc"), s.InstructionText.text);

            // The accelerator stays held with the wheel at 20 rpm; each later step is given 2.5 s
            // before the next instruction is checked.
            Player.Pointer(s.Accelerator, EventTriggerType.PointerDown);
            s.FrontWheel.rpm = 20;
            Player.RunSeconds(2.5f);
            Assert.Equal(Said("drag_handle"), s.InstructionText.text);

            Swipe(s.Handle, 100, 180, release: false);
            Player.RunSeconds(2.5f);
            Player.Pointer(s.Handle, EventTriggerType.PointerUp);
            Assert.Equal(Said("drag_indicator"), s.InstructionText.text);

            Swipe(s.Indicator, 300, 340);
            Player.RunSeconds(2.5f);
            Assert.Equal(Said("tap_indicator"), s.InstructionText.text);

            Player.Pointer(s.Indicator, EventTriggerType.PointerDown);
            Player.Pointer(s.Indicator, EventTriggerType.PointerUp);
            Player.RunSeconds(2.5f);
            Assert.Equal(Said("press_brake"), s.InstructionText.text);

            // In learning mode, leaving the track does not fail the level.
            Hit(s, "OutOfTrack");
            Assert.False(s.PanelFailed.activeSelf);

            // The brake step ends when the wheel's rpm reaches 0; the accelerator is never
            // released in this test.
            s.FrontWheel.rpm = 0;
            Player.RunSeconds(2.5f);
            Assert.Equal(Said("tap_camera"), s.InstructionText.text);

            // Switching the camera finishes the tutorial: the instruction-complete window shows
            // its intro text, lev_k_u becomes 1 and CamIndex stays at 0.
            Object.FindObjectOfType<GameStateController>().OnClickSwitchCamera();
            Player.RunSeconds(2.5f);
            Assert.Null(Player.LastException);
            Assert.True(s.PanelInstructionComplete.activeSelf);
            Assert.Equal(Said("game_intro_complete"), s.IntroText.text);
            Assert.Equal(1, PlayerPrefs.GetInt("lev_k_u"));
            Assert.Equal(0, PlayerPrefs.GetInt("CamIndex"));
        }
    }
}
