using System.Linq;
using System.Reflection;
using BackgroundJobs;
using Cameras;
using CarControllers;
using Common;
using GameStates;
using TrafficLights;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The car level's objects, built as the Game scene would hold them.</summary>
    public abstract class CarHost : Host
    {
        /// <summary>
        /// The Sound object doubles as the effects source, so Heard reads its one-shot list while
        /// Engine and Music hold the looping clips.
        /// </summary>
        protected AudioSource Effects, Engine, Music;
        protected GameStateController States;
        /// <summary>
        /// References to objects created inside the scene builder; they stay null until StartLevel
        /// has run the builder.
        /// </summary>
        protected GameObject Failed, Completed, InstrDone, TrialPass, Rod, EndPoint, LeftFrame, RightFrame, LeftArrow, RightArrow, EnginePanel, Acc, Brake, Horn;
        protected Text FailMessage, InstrText, IntroDetail, Timer, Speed, GearLetter;
        protected Image Panel, Knob, WheelImg, Lever, SpeedNeedle;
        protected Animator InstrAnim, GearTut;
        protected BasicCarControls Car;
        protected Rigidbody Rb;
        protected WheelCollider[] Wheels;
        protected Renderer Body, BrakeLight;
        /// <summary>
        /// Kept as a field so tests can check with Assert.Same that this exact material is on the
        /// brake light while braking.
        /// </summary>
        protected Material BrakeOn = new Material { name = "brakeOn" };
        protected GameObject[] Arrows;
        protected MirrorController Mirrors;
        protected LevelFailedController FailedCtl;
        protected CameraFollow Cam;
        /// <summary>
        /// Entry positions follow the order in the trailing note: index 0 is neutral, 1 to 5 are
        /// the forward gears and 6 is reverse.
        /// </summary>
        protected RectTransform[] GearPos; // N 1 2 3 4 5 R

        protected static Text Tx(string n) => Make<Text>(n);
        protected static Image Im(string n) => Make<Image>(n);
        protected static GameObject Go(string n) => new GameObject(n);
        protected static AudioClip Clip(string name) => new AudioClip { name = name };
        /// <summary>
        /// Writes an instance field by name through reflection, reaching private serialized fields
        /// such as the sound clips. GetField only searches the object's runtime type, so private
        /// fields declared in a base class are not found, and a missing name makes SetValue run on
        /// null and throw.
        /// </summary>
        protected static void Set(object o, string field, object v) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v);
        /// <summary>
        /// Matches by clip name because clips are created by Clip with the field name minus its
        /// leading underscore, for example "_soundHorn" becomes "soundHorn"; null entries are
        /// skipped.
        /// </summary>
        protected bool Heard(string clip) => Effects.OneShots.Any(c => c != null && c.name == clip);

        /// <summary>
        /// Places a UI component at a screen position so pointer coordinates in the tests line up
        /// with it; the steering, lever and gear logic read these positions.
        /// </summary>
        static T Ui<T>(string name, Vector3 pos) where T : Component
        {
            var c = Make<T>(name);
            c.transform.position = pos;
            return c;
        }

        /// <summary>
        /// The collider's object gets the tag as both its name and its tag, since the car's rules
        /// react to the tag of the zone they touch. Each call makes a new collider, so entering the
        /// same tag twice uses two separate zones.
        /// </summary>
        protected static Collider Zone(string tag, Vector3 pos = default)
        {
            var c = Make<BoxCollider>(tag);
            c.gameObject.tag = tag;
            c.transform.position = pos;
            return c;
        }

        /// <summary>Touches the indicator lever, drags it to the height y and lets go.</summary>
        protected void MoveLever(float y, bool release = true)
        {
            // The press always starts at the lever's own centre (1100, 200), so the drag height
            // alone decides the direction: 260 is above the centre and 140 below.
            Player.Pointer(Lever.gameObject, EventTriggerType.PointerDown, new Vector2(1100, 200));
            Player.Pointer(Lever.gameObject, EventTriggerType.Drag, new Vector2(1100, y));
            // Passing false keeps the finger down, which the tests use to hold the indicator on
            // while doing something else.
            if (release) Player.Pointer(Lever.gameObject, EventTriggerType.PointerUp);
        }

        /// <summary>Touches the top of the steering wheel and drags to the side at x.</summary>
        protected void Steer(float x)
        {
            // Grabs the wheel at (640, 300), straight above its centre at (640, 100); a drag to x
            // = 840 at the centre's height is a quarter turn to the right, and x = 440 is a
            // quarter turn to the left.
            Player.Pointer(WheelImg.gameObject, EventTriggerType.InitializePotentialDrag, new Vector2(640, 300));
            Player.Pointer(WheelImg.gameObject, EventTriggerType.Drag, new Vector2(x, 100));
        }

        /// <summary>
        /// Reports the car touching a fresh zone with the given tag, placed at pos, which several
        /// rules use to measure distance.
        /// </summary>
        protected void Enter(string tag, Vector3 pos = default) => Player.Trigger(Car.gameObject, Zone(tag, pos));

        /// <summary>Builds the car level and runs its first frame.</summary>
        protected void StartLevel(System.Action extra = null)
        {
            // These statics survive from one test to the next, so they must be reset before the
            // scene is built or a previous test's state would leak in.
            GameStateController.GameComplete = false; GameStateController.Mistake = 0;
            LevelFailedController.WaitingForUserAction = false;
            BlinkersController.TurningLeft = BlinkersController.TurningRight = false;
            AcceleratorBrakeController.TouchAcc = AcceleratorBrakeController.TouchBrake = false;
            SteeringController.WheelBeingHeld = SteeringController.WheelReleased = false;
            // Every level starts on green; the traffic light tests wait from here for the light
            // they need.
            TrafficLightController.CurrentLight = TrafficLightController.Green;
            CameraFollow.Index = 0;
            // The builder runs when the scene loads, so every object below exists before
            // Player.Start triggers the controllers' own start-up code.
            Player.AddScene("Game", () =>
            {
                var sound = Make<AudioSource>("Sound");
                Effects = sound;
                Engine = Make<AudioSource>("Engine"); Music = Make<AudioSource>("Music");
                var sc = sound.gameObject.AddComponent<SoundController>();
                sc.EngineSoundSource = Engine; sc.BgMusicSource = Music;
                // Each name is a private clip field on SoundController; the clip gets the same
                // name without the underscore so Heard and the music checks can recognise it.
                foreach (var f in new[] { "_whistle", "_tik", "_tok", "_engineCar", "_soundHorn", "_bgLevelFail", "_levelComplete", "_notification", "_select", "_toggle" })
                    Set(sc, f, Clip(f.TrimStart('_')));
                Make<AdsController>("Ads");

                Car = Make<BasicCarControls>("Car");
                Rb = Car.gameObject.AddComponent<Rigidbody>();
                Body = Car.gameObject.AddComponent<MeshRenderer>();
                // Wheels 0 and 1 are the front pair and 2 and 3 the rear; the tests expect motor
                // torque on 2 and 3 and steering angle on 2 and 3 as well.
                Wheels = Enumerable.Range(0, 4).Select(i => Make<WheelCollider>("Wheel" + i, Car.transform)).ToArray();
                Car.Wheelcolliders = Wheels;
                Car.Tyres = Enumerable.Range(0, 4).Select(i => Go("Tyre" + i).transform).ToArray();
                Renderer R(string n) => Make<MeshRenderer>(n, Car.transform);
                BrakeLight = R("BrakeL");
                Car.BrakeLightLeft = BrakeLight; Car.BrakeLightRight = R("BrakeR");
                Car.IndicatorFrontLeft = R("IFL"); Car.IndicatorFrontRight = R("IFR"); Car.IndicatorRearLeft = R("IRL"); Car.IndicatorRearRight = R("IRR");
                Car.ReverseLightLeft = R("RevL"); Car.ReverseLightRight = R("RevR");
                Car.BrakeLightOn = BrakeOn; Car.BrakeLightOff = new Material { name = "brakeOff" };
                Car.LeftViewCamera = Make<Camera>("LeftCam"); Car.RightViewCamera = Make<Camera>("RightCam");
                Rod = Go("Rod"); EndPoint = Go("EndPoint");
                Car.RodOnRamp = Rod; Car.EndPointCar = EndPoint;
                // Only the first arrow starts visible; ArrowsAdvanceAndTheLastStaysHidden relies
                // on this to see the next arrow appear on each Arrow zone.
                Arrows = new[] { Go("A0"), Go("A1"), Go("A2") };
                Arrows[1].SetActive(false); Arrows[2].SetActive(false);
                Car.Arrows = Arrows;

                Cam = Make<CameraFollow>("CamRig");
                Cam.CameraPositions = new[] { Go("P0").transform, Go("P1").transform, Go("P2").transform };
                Cam.OurCamera = Make<Camera>("Main"); Cam.LookAt = Car.transform;

                States = Make<GameStateController>("States");
                Failed = Go("Failed"); Completed = Go("Completed"); InstrDone = Go("InstrDone"); TrialPass = Go("TrialPass");
                // All result panels start hidden, so a panel that later becomes active proves
                // which outcome the level reached.
                foreach (var p in new[] { Failed, Completed, InstrDone, TrialPass }) p.SetActive(false);
                States.PanelFailed = Failed; States.PanelCompleted = Completed; States.PanelInstructionComplete = InstrDone; States.PanelTrialPass = TrialPass;
                States.PanelPaused = Go("Paused");
                var cont = Im("Continue");
                States.Failed__Continue = cont.gameObject.AddComponent<Button>();

                FailedCtl = Make<LevelFailedController>("FailedCtl");
                FailMessage = FailedCtl.MessageText = Tx("FailMsg");
                FailedCtl.RestartText = Tx("R"); FailedCtl.ContinueText = Tx("C"); FailedCtl.LevelsText = Tx("L");

                var done = Make<LevelCompletedController>("DoneCtl");
                done.BestTimeText = Tx("Best"); done.LevelTimeText = Tx("Time"); done.LevelCompleteText = Tx("LC");
                done.RetryBtnText = Tx("Re"); done.NextButtonText = Tx("Nx"); done.ShareBtnText = Tx("Sh");
                done.Star1 = Im("S1"); done.Star2 = Im("S2"); done.Star3 = Im("S3");

                var instr = Make<InstructionController>("Instr");
                Panel = Im("InstrPanel");
                instr.Panel = Panel.gameObject; InstrText = instr.Text = Tx("InstrText");
                instr.AnimatedFingerUpDown = Go("FingerUD"); instr.AnimatedFingerSide = Go("FingerSide");
                InstrAnim = instr.Animator = Make<Animator>("InstrAnim");

                var ic = Make<InstructionCompletedController>("InstrDoneCtl");
                IntroDetail = ic.DetailText = Tx("IntroDetail"); ic.StartText = Tx("IntroStart");

                var trial = Make<EndOfTrialScript>("Trial");
                trial.PassImageEn = Im("PE"); trial.PassImageNp = Im("PN");
                trial.PassText = Tx("PT"); trial.ShareText = Tx("ST"); trial.ExitText = Tx("ET"); trial.LevelsBtnText = Tx("LT");
                trial.MainMenuBtn = Make<Button>("MM"); trial.LevelsBtn = Make<Button>("LB");

                Mirrors = Make<MirrorController>("Mirrors");
                LeftFrame = Mirrors.LeftMirrorFrame = Go("LFrame"); RightFrame = Mirrors.RightMirrorFrame = Go("RFrame");
                Mirrors.LeftMirrorActivator = Im("LAct"); Mirrors.RightMirrorActivator = Im("RAct");
                // The mirror buttons call the mirror controller directly, which lets the tutorial
                // test press them with Button.Click.
                Mirrors.LeftMirrorActivator.gameObject.AddComponent<Button>().onClick.AddListener(Mirrors.OnClickToggleLeftMirror);
                Mirrors.RightMirrorActivator.gameObject.AddComponent<Button>().onClick.AddListener(Mirrors.OnClickToggleRightMirror);

                var steer = Make<SteeringController>("Steering");
                // Limits how far the front wheels can turn; the steering test expects 9 degrees
                // for a quarter turn of the wheel image.
                steer.SteerAngle = 35;
                WheelImg = steer.SteeringWheelImage = Ui<Image>("WheelImg", new Vector3(640, 100, 0));
                steer.SteeringTutorialFinger = Im("SteerFinger"); steer.SteeringTutorial = Make<Animator>("SteerTut");
                Horn = Go("Horn");
                var hornEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
                // The horn only responds to a pointer press, so the horn test sends PointerDown
                // and checks the "soundHorn" one-shot at once, without running a frame.
                hornEntry.callback.AddListener(_ => steer.OnPointerDownHorn());
                Horn.AddComponent<EventTrigger>().triggers.Add(hornEntry);

                var gear = Make<GearController>("Gear");
                // The gear gate is an H pattern: N (200, 200), 1 (100, 300), 2 (100, 100), 3 (200,
                // 300), 4 (200, 100), 5 (300, 300), R (300, 100). Dragging the knob is clamped to
                // the box these points span and letting go snaps it to the nearest one.
                GearPos = new[] { (200, 200), (100, 300), (100, 100), (200, 300), (200, 100), (300, 300), (300, 100) }
                    .Select((p, i) => Ui<Image>("G" + i, new Vector3(p.Item1, p.Item2, 0)).rectTransform).ToArray();
                gear.NeutralPos = GearPos[0]; gear.Gear1Pos = GearPos[1]; gear.Gear2Pos = GearPos[2]; gear.Gear3Pos = GearPos[3];
                gear.Gear4Pos = GearPos[4]; gear.Gear5Pos = GearPos[5]; gear.GearRPos = GearPos[6];
                // The knob starts at the neutral position, which is why the gear letter reads "N"
                // after the first frame.
                Knob = gear.GearKnob = Ui<Image>("Knob", new Vector3(200, 200, 0));
                gear.GearBg = Ui<Image>("GearBg", new Vector3(200, 200, 0));
                GearTut = gear.GearTutAnimation = Make<Animator>("GearTut");

                var pedals = Make<AcceleratorBrakeController>("Pedals");
                Acc = pedals.AccPedal = Go("Acc"); Brake = pedals.BrakePedal = Go("Brake");

                var blink = Make<BlinkersController>("Blinkers");
                LeftArrow = blink.LeftBlinkerArrow = Go("LArrow"); RightArrow = blink.RightBlinkerArrow = Go("RArrow");
                blink.IndicatorTouchPosition = Go("IndTouch");
                // Placed at the same point MoveLever presses, so drags measure up or down from the
                // lever's centre.
                Lever = blink.IndicatorLever = Ui<Image>("Lever", new Vector3(1100, 200, 0));

                var ui = Make<CarUiController>("CarUi");
                EnginePanel = ui.EngineStartPanel = Go("EnginePanel");
                SpeedNeedle = ui.SpeedNeedle = Im("SpeedNeedle"); ui.RpmNeedle = Im("RpmNeedle"); ui.DashBoardImage = Im("Dash");
                Speed = ui.SpeedText = Tx("Speed"); Timer = ui.GameTimer = Tx("Timer"); GearLetter = ui.NeutralText = Tx("N");
                ui.EngineStartText = Tx("EngineText"); ui.SpeedTxt4AllViews = Tx("Speed2");
                // Runs last so extra setup can use every object built above, such as Car, States
                // or the mirror activators.
                extra?.Invoke();
            });
            Player.Start();
            // One frame lets start-up code run its first update; the dashboard test reads the
            // timer as "11:59" straight after this.
            Player.Frame();
        }

        /// <summary>
        /// A failed level shows the fail panel with the given message, freezes the car by making
        /// its rigidbody kinematic and switches the music to the fail clip; all four are checked
        /// together.
        /// </summary>
        protected void AssertFailed(string message)
        {
            Assert.True(Failed.activeSelf);
            Assert.Equal(message, FailMessage.text);
            Assert.True(Rb.isKinematic);
            Assert.Equal("bgLevelFail", Music.clip?.name);
        }
    }

    public class CarControlsTests : CarHost
    {
        /// <summary>
        /// Gear 1 is chosen first because the accelerator does not drive the wheels in neutral.
        /// </summary>
        [Fact]
        public void PedalsByTouchAndKeysDriveAndBrakeTheWheels()
        {
            StartLevel();
            // Releasing the key after one frame shows that the chosen gear stays selected without
            // holding the key.
            Input.Press(KeyCode.Alpha1); Player.Frame(); Input.Release(KeyCode.Alpha1);
            Player.Pointer(Acc, EventTriggerType.PointerDown);
            Player.Frame();
            // Only the rear wheels get motor torque, 2000 while the pedal is held, falling back to
            // 0 once it is released.
            Assert.Equal(2000f, Wheels[2].motorTorque);
            Assert.Equal(2000f, Wheels[3].motorTorque);
            Player.Pointer(Acc, EventTriggerType.PointerUp);
            Player.Frame();
            Assert.Equal(0f, Wheels[2].motorTorque);

            // Two frames are run so the key state has been read and its effect applied before
            // checking.
            Input.Press(KeyCode.Space); Player.RunFrames(2);
            // Braking sets 2500 on all four wheels and swaps the brake light to the "on" material.
            Assert.All(Wheels, w => Assert.Equal(2500f, w.brakeTorque));
            Assert.Same(BrakeOn, BrakeLight.material);
            // Switching from brake to accelerator clears the brake torque and drives the rear
            // wheels again.
            Input.Release(KeyCode.Space); Input.Press(KeyCode.UpArrow); Player.RunFrames(2);
            Assert.All(Wheels, w => Assert.Equal(0f, w.brakeTorque));
            Assert.Equal(2000f, Wheels[2].motorTorque);
            Input.Release(KeyCode.UpArrow); Player.RunFrames(2);
            Assert.Equal(0f, Wheels[2].motorTorque);
        }

        [Fact]
        public void AcceleratorInNeutralDoesNotDriveAndPlaysTheGearTutorialUntilReleased()
        {
            StartLevel();
            // In neutral the accelerator key gives no torque and starts the gear tutorial
            // animation instead.
            Input.Press(KeyCode.UpArrow); Player.RunFrames(2);
            Assert.Equal(0f, Wheels[2].motorTorque);
            Assert.True(GearTut.GetBool("PlayGear1Tut"));
            // The tutorial flag is still checked some time after the key is let go, so 1.6 seconds
            // are run before expecting it cleared.
            Input.Release(KeyCode.UpArrow); Player.RunSeconds(1.6f);
            Assert.False(GearTut.GetBool("PlayGear1Tut"));
        }

        [Fact]
        public void GearKnobSnapsToTheNearestGearAndReverseOpensTheMirrors()
        {
            StartLevel();
            Assert.False(LeftFrame.activeSelf);
            // (80, 330) lies outside the gate, so the knob is clamped to x = 100 and y = 300,
            // which is also gear 1's position.
            Player.Pointer(Knob.gameObject, EventTriggerType.Drag, new Vector2(80, 330));
            Assert.Equal(new Vector3(100, 300, 0), Knob.transform.position); // clamped into the gate
            Player.Pointer(Knob.gameObject, EventTriggerType.PointerUp);
            Player.Frame();
            Assert.Equal("1", GearLetter.text);

            // (290, 110) is nearest to (300, 100), the reverse position, so the knob snaps there
            // on release.
            Player.Pointer(Knob.gameObject, EventTriggerType.Drag, new Vector2(290, 110));
            Player.Pointer(Knob.gameObject, EventTriggerType.PointerUp);
            Player.Frame();
            Assert.Equal(GearPos[6].position, Knob.transform.position);
            Assert.Equal("R", GearLetter.text);
            // Reverse opens both mirror frames and turns on the side view camera.
            Assert.True(LeftFrame.activeSelf && RightFrame.activeSelf);
            Assert.True(Car.LeftViewCamera.enabled);

            // (150, 200) is 50 from neutral and about 112 from gears 1 and 2, so the knob snaps
            // back to neutral and the mirrors close.
            Player.Pointer(Knob.gameObject, EventTriggerType.Drag, new Vector2(150, 200));
            Player.Pointer(Knob.gameObject, EventTriggerType.PointerUp);
            Player.Frame();
            Assert.Equal(GearPos[0].position, Knob.transform.position);
            Assert.Equal("N", GearLetter.text);
            Assert.False(LeftFrame.activeSelf);

            // Number keys select a gear directly and move the knob to match, here gear 3 at (200,
            // 300).
            Input.Press(KeyCode.Alpha3); Player.RunFrames(2);
            Assert.Equal(GearPos[3].position, Knob.transform.position);
            Assert.Equal("3", GearLetter.text);
        }

        [Fact]
        public void SteeringWheelTurnsTheFrontWheelsAndReturnsWhenReleasedAndTheHornSounds()
        {
            StartLevel();
            // The horn plays at once, before any frame runs.
            Player.Pointer(Horn, EventTriggerType.PointerDown);
            Assert.True(Heard("soundHorn"));
            Steer(840);
            Player.RunFrames(2);
            // A quarter turn of the wheel image, shown as 270 degrees since -90 is reported in the
            // 0 to 360 range, gives the front wheels 9 degrees.
            Assert.Equal(9f, Wheels[2].steerAngle, 3);
            Assert.Equal(270f, WheelImg.transform.eulerAngles.z, 1);
            Player.Pointer(WheelImg.gameObject, EventTriggerType.PointerUp);
            // Once released the wheel returns on its own; 0.4 seconds is long enough for the front
            // wheels to come back to zero.
            Player.RunSeconds(0.4f);
            Assert.Equal(0f, Wheels[3].steerAngle);
        }

        [Fact]
        public void LeverUpBlinksLeftWithSoundAndSwitchesOffByItself()
        {
            StartLevel();
            // Dragging the lever up signals left and tilts it by 10 degrees.
            MoveLever(260);
            Assert.Equal(10f, Lever.transform.eulerAngles.z, 1);
            // The arrow blinks on and off again, each within 60 frames, and the blink plays the
            // "tik" and "tok" clips while the right arrow stays dark.
            bool arrowSeen = Player.RunUntil(() => LeftArrow.activeSelf, 60);
            Assert.True(arrowSeen);
            Assert.True(BlinkersController.LeftIndicatorLightOn);
            Assert.True(Player.RunUntil(() => !LeftArrow.activeSelf, 60));
            Assert.True(Heard("tik") && Heard("tok"));
            Assert.False(RightArrow.activeSelf);
            // After about six seconds the left signal switches itself off and the lever returns to
            // 0 degrees.
            Player.RunSeconds(6.1f);
            Assert.False(BlinkersController.TurningLeft);
            Assert.Equal(0f, Lever.transform.eulerAngles.z, 1);
        }

        [Fact]
        public void LeverDownAfterLeftOnlyCancelsAndLeftStaysOnWhileSteeringLeft()
        {
            StartLevel();
            // Lever held down means signalling right; it is released before the next move.
            MoveLever(140, false);
            Assert.True(BlinkersController.TurningRight);
            Player.Pointer(Lever.gameObject, EventTriggerType.PointerUp);
            // Moving the lever up while right is on only cancels the signal and centres the lever;
            // it does not switch to left.
            MoveLever(260);
            Assert.False(BlinkersController.TurningRight || BlinkersController.TurningLeft);
            Assert.Equal(0f, Lever.transform.eulerAngles.z, 1);

            // The lever is held up and the wheel turned left; after seven seconds, past the time
            // an idle signal switches off, left is still on.
            MoveLever(260, false);
            Steer(440);
            Player.RunSeconds(7f);
            Assert.True(BlinkersController.TurningLeft);
        }

        [Fact]
        public void DashboardStartsTheEngineAndShowsSpeedAndGear()
        {
            StartLevel();
            // The engine panel is hidden and the timer starts at 11:59, one second below twelve
            // minutes, after the first frame.
            Assert.False(EnginePanel.activeSelf);
            Assert.Equal("11:59", Timer.text);
            Assert.Equal("N", GearLetter.text);
            // The engine clip starts looping about a second after the level begins.
            Player.RunSeconds(1.1f);
            Assert.True(Engine.isPlaying);
            Assert.Equal("engineCar", Engine.clip.name);
            // A forward speed of 12 shows as "12 Km/h", and the needle sits at 348 degrees, the
            // same as -12 in the 0 to 360 range.
            Rb.velocity = new Vector3(0, 0, 12);
            Input.Press(KeyCode.Alpha2); Player.RunFrames(2);
            Assert.Equal("12 Km/h", Speed.text);
            Assert.Equal(348f, SpeedNeedle.transform.eulerAngles.z, 1);
            Assert.Equal("2", GearLetter.text);
        }

        [Fact]
        public void TimerRunningOutFailsTheLevel()
        {
            StartLevel();
            // The host runs the twelve minutes with a one-second physics step.
            Player.FrameTime = Time.fixedDeltaTime = 1f;
            try
            {
                // 11:59 is 719 seconds; after 692 more the timer reads 719 - 692 = 27, shown as
                // "00:27" and turned red.
                Player.RunSeconds(692f);
                Assert.Equal(Color.red, Timer.color);
                Assert.Equal("00:27", Timer.text);
                Assert.False(Failed.activeSelf);
                // Thirty more seconds pass zero, so the level fails with "Time is up." and the
                // whistle plays exactly once.
                Player.RunSeconds(30f);
                AssertFailed("Time is up.");
                Assert.Equal(1, Effects.OneShots.Count(c => c.name == "whistle"));
            }
            finally { Player.FrameTime = 0.02f; }
        }

        [Theory]
        [InlineData("lev_b", "ColorIndexCar", 0, 1)]
        [InlineData("lev_b", "ColorIndexCar", 7, 0)]
        [InlineData("lev_g", "ColorIndexBus", 1, 2)]
        public void ColourButtonCyclesTheVehicleColourAndSavesIt(string vehicle, string key, int from, int to)
        {
            PlayerPrefs.SetString("current_vehicle", vehicle);
            PlayerPrefs.SetString("current_level", vehicle + "1");
            // 7 marks the last colour, whatever the size of ColorSet, so pressing the button from
            // there wraps round to index 0.
            if (from == 7) from = Const.ColorSet.Length - 1;
            // The saved index is read when the level starts and picks the body colour, which is
            // checked before the click.
            PlayerPrefs.SetInt(key, from);
            Image icon = null; Button btn = null;
            StartLevel(() =>
            {
                var toggle = Make<ColorToggleBtnScript>("ColorBtn");
                btn = toggle.gameObject.AddComponent<Button>();
                icon = toggle.CarIcon = Im("Icon");
            });
            Assert.Equal(Const.ColorSet[from], Body.sharedMaterial.color);
            // One click moves to the next colour, saves it under the vehicle's key, and paints
            // both the body and the icon.
            btn.Click();
            Assert.Equal(to, PlayerPrefs.GetInt(key, -1));
            Assert.Equal(Const.ColorSet[to], Body.sharedMaterial.color);
            Assert.Equal(Const.ColorSet[to], icon.color);
        }
    }

    public class CarRuleTests : CarHost
    {
        [Theory]
        [InlineData("OutOfTrack", "You went off the road.", null)]
        [InlineData("WrongWay", "You are driving the wrong way.", null)]
        [InlineData("LeftIndicatorCheck", "You turned left without signalling left.", "TheLeftturn")]
        [InlineData("RightIndicatorCheck", "You turned right without signalling right.", "TheRightTurn")]
        [InlineData("Cone", "You hit a cone.", null)]
        [InlineData("SolidRod", "You made a mistake.", null)]
        public void MistakeOpensTheFailWindowOnce(string tag, string message, string pref)
        {
            StartLevel();
            // Cones and solid rods fail on collision, while the other rules fail on entering a
            // trigger zone.
            if (tag == "Cone" || tag == "SolidRod") Player.Collide(Car.gameObject, new Collision(Zone(tag)));
            else Enter(tag);
            AssertFailed(message);
            Assert.Equal(1, GameStateController.Mistake);
            // Turn mistakes also record the missed skill in player prefs under the given key.
            if (pref != null) Assert.Equal(1, PlayerPrefs.GetInt(pref));
            // A second mistake while the fail window is open is ignored: the message stays the
            // same and the whistle has still played only once.
            Enter("WrongWay");
            Player.Frame();
            Assert.Equal(message, FailMessage.text);
            Assert.Equal(1, Effects.OneShots.Count(c => c.name == "whistle"));
        }

        [Fact]
        public void SignalledTurnPassesAndIndicatorWhereNoneIsWantedWarns()
        {
            StartLevel();
            // Left is held on, so the left turn check passes; then a zone that wants no indicator
            // only warns, painting the instruction panel in the danger colour instead of failing.
            MoveLever(260, false);
            Enter("LeftIndicatorCheck");
            Enter("NoIndicator");
            Player.Frame();
            Assert.False(Failed.activeSelf);
            Assert.Equal("The indicator is on. Turn it off.", InstrText.text);
            Assert.Equal(Const.ColorDanger, Panel.color);
            // A checkpoint with no known instruction shows its own tag as the instruction text.
            Enter("DynamicCheckPoint"); // shows the checkpoint's own name (an unknown key shows as itself)
            Assert.Equal("DynamicCheckPoint", InstrText.text);
            // The left signal is still on, so a right turn check fails.
            Enter("RightIndicatorCheck");
            AssertFailed("You turned right without signalling right.");
        }

        [Fact]
        public void RampStopCountsDownAndMovingEarlyFails()
        {
            StartLevel();
            // The ramp rod appears and a six-second countdown starts, shown as "Hold still: 6" and
            // going down once a second.
            Enter("InsertRod");
            Assert.True(Rod.activeSelf);
            Assert.Equal("Hold still: 6", InstrText.text);
            Player.RunSeconds(1.01f);
            Assert.Equal("Hold still: 5", InstrText.text);
            // Reaching the timer checker before the countdown ends fails and removes the rod.
            Enter("RampUpTimerChecker");
            AssertFailed("You moved before the timer ended.");
            Assert.False(Rod.activeSelf);
        }

        [Fact]
        public void RampHeldToTheEndPassesButRollingBackFails()
        {
            StartLevel();
            Enter("InsertRod");
            // After the full countdown the message asks the driver to move off, and one "tik" has
            // played per second, at least six in all.
            Player.RunSeconds(6.1f);
            Assert.Equal("Now drive forward", InstrText.text);
            Assert.True(Effects.OneShots.Count(c => c.name == "tik") >= 6);
            // The checker reads front wheel rpm: positive rpm counts as moving forward and passes,
            // negative counts as rolling back and fails.
            Wheels[0].rpm = 5;
            Enter("RampUpTimerChecker");
            Assert.False(Failed.activeSelf);
            Enter("StopCheck");
            Assert.Equal("Stop on the slope and wait for the timer", InstrText.text);
            Enter("RemoveRod");
            Assert.False(Rod.activeSelf);

            Enter("InsertRod");
            Player.RunSeconds(6.1f);
            Wheels[0].rpm = -5;
            Enter("RampUpTimerChecker");
            AssertFailed("You made a mistake.");
        }

        [Fact]
        public void RampDownWithoutWaitingFails()
        {
            StartLevel();
            // Going down the ramp uses a three-second wait; reaching its checker after one second
            // fails and records the "TheRamp" skill.
            Enter("RampDownTimerStart");
            Assert.Equal("Hold still: 3", InstrText.text);
            Player.RunSeconds(1f);
            Enter("RampDownTimerChecker");
            AssertFailed("You did not stop where required.");
            Assert.Equal(1, PlayerPrefs.GetInt("TheRamp"));
        }

        [Fact]
        public void StoppingWhereNotAllowedFailsAfterASecondButMovingOrAllowedDoesNot()
        {
            StartLevel();
            Enter("prevent_stop");
            // Moving wheels in a no-stop zone never fail, and an allow_stop zone lets the car
            // stand still indefinitely.
            Wheels[2].rpm = 30;
            Player.RunSeconds(2f);
            Enter("allow_stop");
            Wheels[2].rpm = 0;
            Player.RunSeconds(2f);
            Assert.False(Failed.activeSelf);
            // Standing still in a no-stop zone fails only after about one second: it has not
            // failed at 0.9 seconds but has by 1.1.
            Enter("prevent_stop");
            Player.RunSeconds(0.9f);
            Assert.False(Failed.activeSelf);
            Player.RunSeconds(0.2f);
            AssertFailed("Stopping is not allowed here.");
        }

        [Fact]
        public void ReversingWhereNotAllowedFails()
        {
            StartLevel();
            Enter("prevent_reverse");
            // The allow zone entered after the prevent zone lets reverse be chosen without
            // failing.
            Enter("allow_reverse");
            Input.Press(KeyCode.R); Player.Frame(); Input.Release(KeyCode.R);
            Assert.False(Failed.activeSelf);
            // Gear 1 is chosen and the key left held; reverse is then chosen inside a fresh
            // no-reverse zone, which fails.
            Input.Press(KeyCode.Alpha1); Player.Frame();
            Enter("prevent_reverse");
            Input.Press(KeyCode.R); Player.RunFrames(2);
            AssertFailed("Reversing is not allowed here.");
        }

        /// <summary>
        /// Builds the level with a traffic light, wiring three lamp renderers and their "on"
        /// materials, and returns the light for lamp checks.
        /// </summary>
        TrafficLightController Lights(System.Action extra = null)
        {
            TrafficLightController tl = null;
            StartLevel(() =>
            {
                tl = Make<TrafficLightController>("Light");
                tl.TrafficRed = Make<MeshRenderer>("Red"); tl.TrafficYellow = Make<MeshRenderer>("Yellow"); tl.TrafficGreen = Make<MeshRenderer>("Green");
                tl.TrafficRedOn = new Material { name = "redOn" }; tl.TrafficYellowOn = new Material { name = "yellowOn" }; tl.TrafficGreenOn = new Material { name = "greenOn" };
                extra?.Invoke();
            });
            return tl;
        }

        [Theory]
        [InlineData(TrafficLightController.Red, 2f, "redOn")]
        [InlineData(TrafficLightController.Yellow, 5f, "yellowOn")]
        public void CrossingTheZebraOnRedOrEarlyYellowFails(int light, float distance, string lamp)
        {
            var tl = Lights();
            // Frames are run until the shared current light reaches the wanted colour, with a
            // limit of 1500 frames.
            Assert.True(Player.RunUntil(() => TrafficLightController.CurrentLight == light, 1500));
            Assert.Equal(lamp, (light == TrafficLightController.Red ? tl.TrafficRed : tl.TrafficYellow).material.name);
            // The crossing zone is placed 2 or 5 along z; on yellow the farther crossing fails,
            // and on red both distances fail.
            Enter("ZebraCrossing", new Vector3(0, 0, distance));
            AssertFailed("You crossed on a red light.");
            // Only a red light crossing records the "TheTrafficLights" skill in the test's data.
            if (light == TrafficLightController.Red) Assert.Equal(1, PlayerPrefs.GetInt("TheTrafficLights"));
        }

        [Fact]
        public void CrossingOnGreenOrCommittedYellowPasses()
        {
            Lights();
            Assert.True(Player.RunUntil(() => TrafficLightController.CurrentLight == TrafficLightController.Yellow, 1500));
            // On yellow a crossing 2 along z passes, and on green a crossing at the origin passes.
            Enter("ZebraCrossing", new Vector3(0, 0, 2));
            Assert.True(Player.RunUntil(() => TrafficLightController.CurrentLight == TrafficLightController.Green, 1500));
            Enter("ZebraCrossing");
            Player.Frame();
            Assert.False(Failed.activeSelf);
        }

        [Fact]
        public void StallingOnGreenBeforeTheCrossingFails()
        {
            Lights();
            Assert.True(Player.RunUntil(() => TrafficLightController.CurrentLight == TrafficLightController.Green, 1500));
            // Moving through the stop zone on green is fine; standing still there for about two
            // seconds fails the level.
            Wheels[2].rpm = 20;
            Enter("stop_on_red_yellow");
            Player.RunSeconds(3f);
            Assert.False(Failed.activeSelf);
            Wheels[2].rpm = 0;
            Player.RunSeconds(2.1f);
            AssertFailed("Do not stop on a green light.");
        }

        [Fact]
        public void SpeedBreakerFailsOnlyAboveTen()
        {
            StartLevel();
            // A forward speed of 9 passes the speed breaker and 11 fails it, matching the test
            // name's limit of ten.
            Rb.velocity = new Vector3(0, 0, 9);
            Enter("SpeedBreaker");
            Assert.False(Failed.activeSelf);
            Rb.velocity = new Vector3(0, 0, 11);
            Enter("SpeedBreaker");
            AssertFailed("You crossed the speed breaker too fast.");
        }

        [Fact]
        public void ArrowsAdvanceAndTheLastStaysHidden()
        {
            StartLevel();
            // Each Arrow zone hides the current arrow and shows the next; after the third, none is
            // visible.
            Enter("Arrow");
            Assert.Equal(new[] { false, true, false }, Arrows.Select(a => a.activeSelf));
            Enter("Arrow"); Enter("Arrow");
            Assert.All(Arrows, a => Assert.False(a.activeSelf));
            Enter("HideEndPoint");
            Assert.False(EndPoint.activeSelf);
            Enter("ShowEndPoint");
            Assert.True(EndPoint.activeSelf);
        }

        [Fact]
        public void ContinuingAfterAMistakeReturnsTheCarToTheLastCheckpoint()
        {
            StartLevel();
            // The checkpoint saves the car's position at the moment it is entered, here (5, 0,
            // 40).
            Car.transform.position = new Vector3(5, 0, 40);
            Enter("CheckPoint");
            Car.transform.position = new Vector3(9, 0, 80);
            Rb.velocity = new Vector3(0, 0, 7);
            Enter("OutOfTrack");
            // Continuing moves the car back to the saved checkpoint, stops it, closes the fail
            // window and lets physics act on it again.
            FailedCtl.ContinueGame();
            Assert.Equal(new Vector3(5, 0, 40), Car.transform.position);
            Assert.Equal(Vector3.zero, Rb.velocity);
            Assert.False(Failed.activeSelf);
            Assert.False(Rb.isKinematic);
        }

        [Fact]
        public void EndOfTrialShowsThePassScreenAndStopsTheRules()
        {
            StartLevel();
            // The end of trial shows the pass panel instead of the complete panel, pauses time,
            // saves the trial pass and stops later rule zones and cone hits from failing the
            // level.
            Enter("EndOfTrial");
            Assert.True(TrialPass.activeSelf);
            Assert.False(Completed.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Settings.GetTrialPass());
            Enter("OutOfTrack");
            Player.Collide(Car.gameObject, new Collision(Zone("Cone")));
            Assert.False(Failed.activeSelf);
        }
    }

    public class CarLevelTests : CarHost
    {
        /// <summary>
        /// Builds the level with a destination parking box at the given point, linked to the car
        /// and to yellow and green materials.
        /// </summary>
        DestinationScript Destination(Vector3 at)
        {
            DestinationScript d = null;
            StartLevel(() =>
            {
                d = Make<DestinationScript>("Destination");
                d.transform.position = at;
                d.CarContainer = Car.gameObject;
                d.ParkingBox = Make<MeshRenderer>("Box");
                d.YellowP = new Material { name = "yellow" }; d.GreenP = new Material { name = "green" };
            });
            return d;
        }

        [Fact]
        public void StoppingInTheParkingBoxCompletesTheLevel()
        {
            // The box is one unit away, so it turns green; while the rear wheel still turns the
            // level does not complete, and about a second after stopping it does.
            var d = Destination(new Vector3(0, 0, 1));
            Wheels[2].rpm = 40;
            Player.RunSeconds(4.2f);
            Assert.Equal("green", d.ParkingBox.material.name);
            Assert.False(Completed.activeSelf);
            Wheels[2].rpm = 0;
            Player.RunSeconds(1f);
            Assert.True(Completed.activeSelf);
            Assert.Equal("Level Complete", InstrText.text);
            Assert.True(GameStateController.GameComplete);
            Assert.True(Heard("levelComplete"));
        }

        [Fact]
        public void ParkingBoxStaysYellowFarAwayAndAMistakeBlocksCompletion()
        {
            // Ten units away the box stays yellow; after a cone hit the car is moved within one
            // unit, so the box turns green, but the earlier mistake keeps the level from
            // completing.
            var d = Destination(new Vector3(0, 0, 10));
            Player.RunSeconds(4.2f);
            Assert.Equal("yellow", d.ParkingBox.material.name);
            Player.Collide(Car.gameObject, new Collision(Zone("Cone")));
            Car.transform.position = new Vector3(0, 0, 9);
            Player.RunSeconds(2f);
            Assert.Equal("green", d.ParkingBox.material.name);
            Assert.False(Completed.activeSelf);
            Assert.False(GameStateController.GameComplete);
        }

        [Theory]
        [InlineData("lev_b", 1f, 1.225f)]
        [InlineData("lev_g", 0.75f, 0.725f)]
        public void ConesAndRailingsFitTheVehicle(string vehicle, float scale, float height)
        {
            // The current vehicle chooses the props' size: "lev_b" sets cones to scale 1 and rails
            // to height 1.225, "lev_g" to 0.75 and 0.725.
            PlayerPrefs.SetString("current_vehicle", vehicle);
            PlayerPrefs.SetString("current_level", vehicle + "1");
            GameObject cone = null, rail = null;
            StartLevel(() =>
            {
                var r = Make<ConeResizer>("Resizer");
                // The cone starts at 0.5 so the test can show the scale is set, not multiplied;
                // the rail keeps its x and z and only its height changes.
                cone = Go("Cones"); cone.transform.localScale = Vector3.one * 0.5f;
                rail = Go("Rail"); rail.transform.position = new Vector3(3, 2, 4);
                r.Cones = new[] { cone }; r.RampRailings = new[] { rail };
            });
            Assert.Equal(Vector3.one * scale, cone.transform.localScale);
            Assert.Equal(new Vector3(3, height, 4), rail.transform.position);
        }

        [Fact]
        public void EightDirectionShowsTheArrowsOfTheEntrySide()
        {
            StartLevel();
            var l = new[] { Go("L0"), Go("L1") };
            var r = new[] { Go("R0"), Go("R1") };
            EightDirectionSetter s = null;
            // Build adds the setter after the level is running, and its trigger is fired on the
            // setter itself instead of on the car.
            Player.Build(() => { s = Make<EightDirectionSetter>("Eight"); s.FromLeftArrows = l; s.FromRightArrows = r; });
            // Entering from one side shows that side's arrows and hides the other side's, and the
            // reverse holds when entering from the other side.
            Player.Trigger(s.gameObject, Zone("FromLeft"));
            Assert.All(l, a => Assert.True(a.activeSelf));
            Assert.All(r, a => Assert.False(a.activeSelf));
            Player.Trigger(s.gameObject, Zone("FromRight"));
            Assert.All(l, a => Assert.False(a.activeSelf));
            Assert.All(r, a => Assert.True(a.activeSelf));
        }

        [Fact]
        public void TutorialWalksThroughEachControlToTheCompleteWindowAndUnlocks()
        {
            // Level "lev_b0" in learning mode runs the tutorial; learning mode is a static, so it
            // is cleared in finally for later tests.
            PlayerPrefs.SetString("current_level", "lev_b0");
            GameController.LearningMode = true;
            try
            {
                Image lFrame = null, rFrame = null;
                Button camBtn = null;
                StartLevel(() =>
                {
                    var t = Make<CarInstructionScript>("Tutorial");
                    lFrame = t.LFrame = Im("LF"); rFrame = t.RFrame = Im("RF");
                    t.CameraToggleImage = Im("CamBtn"); t.PauseImage = Im("Pause");
                    camBtn = t.CameraToggleImage.gameObject.AddComponent<Button>();
                    camBtn.onClick.AddListener(States.OnClickSwitchCamera);
                    t.AccPedalImg = Im("AccImg"); t.BrakePedalImg = Im("BrakeImg");
                    t.SteeringWheelImg = WheelImg; t.IndicatorLeverImg = Lever;
                    t.LeftMirrorActivator = Mirrors.LeftMirrorActivator; t.RightMirrorActivator = Mirrors.RightMirrorActivator;
                });
                // Starting the tutorial unlocks "lev_b_u" at once and hides both mirror frames.
                Assert.Equal(1, PlayerPrefs.GetInt("lev_b_u"));
                Assert.False(lFrame.enabled || rFrame.enabled);
                // Each step waits a few seconds after its action before the next instruction
                // appears; the waits here are a little longer than those steps.
                Player.RunSeconds(3.1f);
                Assert.Equal("Tap a gear to select it", InstrText.text);
                Assert.True(GearTut.GetBool("PlayGear1Tut"));

                Input.Press(KeyCode.Alpha1); Player.RunSeconds(1.6f);
                Assert.Equal("Press the accelerator", InstrText.text);
                // Rear wheel rpm stands in for driving, and setting it back to zero stands in for
                // braking.
                Wheels[3].rpm = 20; Player.RunSeconds(4.2f);
                Assert.Equal("Turn the steering wheel", InstrText.text);
                Steer(840);
                Player.RunSeconds(2.6f);
                Assert.Equal("Press the brake", InstrText.text);
                Wheels[3].rpm = 0; Player.RunSeconds(2.6f);
                Assert.Equal("Move the indicator lever", InstrText.text);
                // The tutorial asks for the lever down and then back up, which MoveLever does at
                // 140 and then 260.
                MoveLever(140);
                Player.RunSeconds(2.6f);
                Assert.Equal("Move the indicator lever back", InstrText.text);
                MoveLever(260);
                Player.RunSeconds(2.6f);
                Assert.Equal("Tap the side mirror to open it", InstrText.text);
                // The mirror step highlights the left frame first and the right frame only after
                // the left mirror is tapped.
                Assert.True(lFrame.enabled);
                Assert.False(rFrame.enabled);
                Mirrors.LeftMirrorActivator.GetComponent<Button>().Click();
                Player.RunSeconds(1.6f);
                Assert.True(rFrame.enabled);
                Mirrors.RightMirrorActivator.GetComponent<Button>().Click();
                Player.RunSeconds(2.6f);
                Assert.Equal("Tap the camera to change the view", InstrText.text);
                Assert.False(InstrDone.activeSelf);
                // Tapping the camera button ends the tutorial: the completion panel opens, the
                // saved camera index is 0, and both "lev_b_u" and "lev_g_u" are unlocked.
                camBtn.Click();
                Player.RunSeconds(3.2f);
                Assert.True(InstrDone.activeSelf);
                Assert.Equal("Tutorial complete. Now play the levels.", IntroDetail.text);
                Assert.Equal(0, PlayerPrefs.GetInt("CamIndex", -1));
                Assert.Equal(1, PlayerPrefs.GetInt("lev_b_u"));
                Assert.Equal(1, PlayerPrefs.GetInt("lev_g_u"));
            }
            finally { GameController.LearningMode = false; }
        }

        [Fact]
        public void TutorialStaysQuietOutsideLearningMode()
        {
            // Without learning mode the tutorial never shows its first instruction and unlocks
            // nothing.
            StartLevel(() => Make<CarInstructionScript>("Tutorial"));
            Player.RunSeconds(3.5f);
            Assert.NotEqual("Tap a gear to select it", InstrText.text);
            Assert.Equal(0, PlayerPrefs.GetInt("lev_b_u"));
        }
    }
}
