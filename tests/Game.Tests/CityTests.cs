/*
 * Exercises the city driving game's scripts by building scenes by hand and driving them through
 * Player in xUnit tests. StartCity puts the sound, car, cameras, UI controllers, game-state
 * panels, a CityGameController with two parking levels from Level, and a GameController inside the
 * callback passed to Player.AddScene. It then starts the scene, runs two frames and returns a
 * CityScene whose references the tests assert on. Tests drive triggers, collisions, button clicks
 * and time, then check fill amounts, colours, active panels and rigidbody state. Opponent, spawn
 * and minimap tests build smaller scenes with Player.Build.
 */
using System;
using System.Linq;
using System.Reflection;
using BackgroundJobs;
using BikeScooterControllers;
using Cameras;
using CarControllers;
using City;
using Common;
using GameStates;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit creates a fresh instance for each test and calls Dispose after it, so every test
    /// starts from a newly built scene.
    /// </summary>
    public class CityTests : Host
    {
        /// <summary>
        /// Holds references taken while the scene is built, so tests reach objects directly instead
        /// of searching for them. The fields are filled inside the AddScene callback, so read them
        /// only after StartCity returns.
        /// </summary>
        sealed class CityScene
        {
            /// <summary>
            /// Start12, Target12, Outline and Box are children of Level12, picked out by the fixed
            /// child order that Level creates.
            /// </summary>
            public GameObject Car, Level11, Level12, Start12, Target12, Box, Outline, Smoke, PanelFailed, PanelCompleted;
            public GameObject[] Arrows12;
            public Camera MainCamera, Minimap;
            public Image Timer, Health, ParkMeter;
            public Image[] Icons;
            public Canvas Stats;
            public Text Message, Instruction;
            public Animator InstructionAnimator;
            public Button Continue;
            public AudioSource Effects;
            public AudioClip CarHit, Notification;
            public WheelCollider[] Wheels;
        }

        /// <summary>No script may have thrown along the way (the engine would only have logged it).</summary>
        public override void Dispose()
        {
            // The exception is read before base.Dispose, and the assertion comes after it, so the
            // host is still cleaned up when a script threw.
            var thrown = Player.LastException;
            base.Dispose();
            Assert.Null(thrown);
        }

        /// <summary>
        /// Reaches non-public instance fields too, such as SoundController's _carHit. A misspelt
        /// name makes GetField return null, and the call then throws.
        /// </summary>
        static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);

        /// <summary>
        /// The position is set after parenting, so `at` is a world position. The active state is
        /// applied last, after the object is placed.
        /// </summary>
        static GameObject Go(string name, Transform parent = null, bool active = true, Vector3 at = default)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            go.transform.position = at;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Components are named by index; for example, Many&lt;WheelCollider&gt;("Wheel", 4) yields
        /// Wheel0 to Wheel3.
        /// </summary>
        static T[] Many<T>(string name, int n, Transform parent = null) where T : Component =>
            Enumerable.Range(0, n).Select(i => Make<T>(name + i, parent)).ToArray();

        /// <summary>
        /// Messages are compared with whatever text the Loc table holds for the key, not with fixed
        /// strings.
        /// </summary>
        static string Say(string key) => Loc.Text[key].ToString();

        /// <summary>The city scene, started on car level 12 (a parking level) with the given time limit.</summary>
        static CityScene StartCity(int timeLimit = 60)
        {
            // The scene code reads these keys on start: "lev_b12" selects parking level 12, and
            // the first test checks that Level12 is the active one.
            PlayerPrefs.SetString("current_vehicle", "lev_b");
            PlayerPrefs.SetString("current_level", "lev_b12");
            var s = new CityScene();
            // Every object the scene's scripts reference is wired here, before Player.Start runs
            // their startup code.
            Player.AddScene("City", () =>
            {
                var sound = Make<SoundController>("Sound");
                s.Effects = sound.gameObject.AddComponent<AudioSource>();
                sound.BgMusicSource = Make<AudioSource>("Music");
                sound.EngineSoundSource = Make<AudioSource>("Engine");
                // The clips are also kept in the scene record, so tests can count them among
                // s.Effects.OneShots.
                Set(sound, "_carHit", s.CarHit = new AudioClip { name = "car_hit" });
                Set(sound, "_notification", s.Notification = new AudioClip { name = "notification" });
                Make<AdsController>("Ads");

                var car = s.Car = Go("Car", at: new Vector3(0, 1, 0));
                car.AddComponent<Rigidbody>();
                car.AddComponent<BoxCollider>();
                var controls = car.AddComponent<BasicCarControls>();
                Make<MeshRenderer>("Body", car.transform);
                // The wheel colliders are kept so the parking test can set a wheel's rpm.
                controls.Wheelcolliders = s.Wheels = Many<WheelCollider>("Wheel", 4, car.transform);
                controls.Tyres = Enumerable.Range(0, 4).Select(i => Go("Tyre" + i, car.transform).transform).ToArray();
                // The eight renderers are assigned in order: brake lights, front indicators, rear
                // indicators, reverse lights, each as left then right.
                var lights = Many<MeshRenderer>("Light", 8, car.transform);
                (controls.BrakeLightLeft, controls.BrakeLightRight, controls.IndicatorFrontLeft, controls.IndicatorFrontRight) = (lights[0], lights[1], lights[2], lights[3]);
                (controls.IndicatorRearLeft, controls.IndicatorRearRight, controls.ReverseLightLeft, controls.ReverseLightRight) = (lights[4], lights[5], lights[6], lights[7]);
                controls.LeftViewCamera = Make<Camera>("LeftView", car.transform);
                controls.RightViewCamera = Make<Camera>("RightView", car.transform);
                controls.RodOnRamp = Go("Rod");
                controls.EndPointCar = Go("EndPoint");
                // Starts empty; after the level starts, triggering the level's first arrow hides
                // it and shows the next.
                controls.Arrows = new GameObject[0];
                s.Smoke = Make<ParticleSystem>("Smoke", car.transform).gameObject;
                // Starts hidden; a collision must show it and a continue must hide it again.
                s.Smoke.SetActive(false);

                var camPos = Go("CamPos", car.transform);
                // A local offset of (0, 25, -25) on the car, placed at (40, 1, 30) with yaw 90,
                // maps to world (15, 26, 30), which is the camera position the first test expects.
                camPos.transform.localPosition = new Vector3(0, 25, -25);
                s.MainCamera = Make<Camera>("MainCamera");
                var follow = Make<CameraFollow>("CameraFollow");
                follow.OurCamera = s.MainCamera;
                follow.CameraPositions = new[] { camPos.transform };
                follow.LookAt = car.transform;

                var ui = Make<CarUiController>("CarUi");
                ui.EngineStartPanel = Go("EngineStart");
                // Every public Text and Image field gets a fresh object named after the field, so
                // the controller finds no empty references.
                foreach (var f in typeof(CarUiController).GetFields().Where(f => f.FieldType == typeof(Text) || f.FieldType == typeof(Image)))
                    f.SetValue(ui, f.FieldType == typeof(Text) ? Make<Text>(f.Name) : Make<Image>(f.Name));
                Make<SteeringController>("Steering").SteeringWheelImage = Make<Image>("SteeringWheel");
                var mirrors = Make<MirrorController>("Mirrors");
                mirrors.LeftMirrorFrame = Go("LeftMirror"); mirrors.RightMirrorFrame = Go("RightMirror");
                var blinkers = Make<BlinkersController>("Blinkers");
                blinkers.LeftBlinkerArrow = Go("LeftArrow"); blinkers.RightBlinkerArrow = Go("RightArrow");
                blinkers.IndicatorTouchPosition = Go("IndicatorTouch"); blinkers.IndicatorLever = Make<Image>("Lever");

                var instructions = Make<InstructionController>("Instructions");
                instructions.AnimatedFingerUpDown = Go("FingerUpDown"); instructions.AnimatedFingerSide = Go("FingerSide");
                instructions.Panel = Make<Image>("InstructionPanel").gameObject;
                instructions.Text = s.Instruction = Make<Text>("InstructionText");
                instructions.Animator = s.InstructionAnimator = Make<Animator>("InstructionAnimator");

                var states = Make<GameStateController>("GameState");
                // Both panels start inactive; tests read whether they are active as the level's
                // outcome.
                states.PanelFailed = s.PanelFailed = Go("PanelFailed", active: false);
                states.PanelCompleted = s.PanelCompleted = Go("PanelCompleted", active: false);
                // Clicking s.Continue in a test goes through this listener to
                // OnClickContinueWithAds.
                states.Failed__Continue = s.Continue = Make<Button>("Continue", s.PanelFailed.transform);
                s.Continue.gameObject.AddComponent<Image>();
                s.Continue.onClick.AddListener(states.OnClickContinueWithAds);
                var failed = Make<LevelFailedController>("Failed");
                failed.MessageText = s.Message = Make<Text>("FailMessage");
                failed.RestartText = Make<Text>("Restart"); failed.ContinueText = Make<Text>("ContinueText"); failed.LevelsText = Make<Text>("Levels");
                var completed = Make<LevelCompletedController>("Completed");
                // All public Text and then all Image fields of the completed controller are filled
                // the same way.
                foreach (var f in typeof(LevelCompletedController).GetFields().Where(f => f.FieldType == typeof(Text)))
                    f.SetValue(completed, Make<Text>(f.Name));
                foreach (var f in typeof(LevelCompletedController).GetFields().Where(f => f.FieldType == typeof(Image)))
                    f.SetValue(completed, Make<Image>(f.Name));

                var city = Make<CityGameController>("City");
                city.CarObject = car;
                city.TimerImage = s.Timer = Make<Image>("Timer");
                city.HealthBar = s.Health = Make<Image>("Health");
                city.ParkMeter = s.ParkMeter = Make<Image>("ParkMeter");
                city.CarstatCanvas = s.Stats = Make<Canvas>("CarStats");
                // The stats canvas and the minimap start inactive; the first test expects both to
                // be active once the parking level has started.
                s.Stats.gameObject.SetActive(false);
                city.EngineSmokeParticleSystem = s.Smoke;
                // Three hit icons; the collision tests expect icon i to be red once more than i
                // hits have landed.
                city.CollisionIcon = s.Icons = Many<Image>("Hit", 3);
                city.MinimapCamera = s.Minimap = Make<Camera>("Minimap");
                // Sits at height 50; after the start it is expected at (40, 50, 30), above level
                // 12's start point.
                s.Minimap.transform.position = new Vector3(0, 50, 0);
                var miniMap = s.Minimap.gameObject.AddComponent<MiniMapCameraController>();
                miniMap.Player = car.transform;
                miniMap.TargetPointerImg = Make<Image>("TargetPointer");
                s.Minimap.gameObject.SetActive(false);
                // Level 11 gets a long limit and another place; choosing lev_b12 must leave it
                // inactive.
                s.Level11 = Level(11, 999, new Vector3(-40, 0, 0));
                s.Level12 = Level(12, timeLimit, new Vector3(40, 0, 30));
                // The child indices follow Level's creation order: Start 0, Target 1, Arrows 2,
                // Slot 3, with Outline and Box as children 0 and 1 of the slot.
                s.Start12 = s.Level12.transform.GetChild(0).gameObject;
                s.Target12 = s.Level12.transform.GetChild(1).gameObject;
                s.Arrows12 = s.Level12.transform.GetChild(2).Cast<Transform>().Select(t => t.gameObject).ToArray();
                s.Outline = s.Level12.transform.GetChild(3).GetChild(0).gameObject;
                s.Box = s.Level12.transform.GetChild(3).GetChild(1).gameObject;
                city.ParkingLevels = new[] { s.Level11, s.Level12 };

                var game = Make<GameController>("Game");
                // Every public GameObject field gets an empty object and every GameObject[] field
                // an empty array. CarObject is among the GameObject fields, so the next assignment
                // replaces its placeholder with the car.
                foreach (var f in typeof(GameController).GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.FieldType == typeof(GameObject)) f.SetValue(game, Go(f.Name));
                    else if (f.FieldType == typeof(GameObject[])) f.SetValue(game, new GameObject[0]);
                game.CarObject = car;
            });
            Player.Start();
            // Tests read state right after these frames; with a 90 s limit, for example, the timer
            // already shows 89/90.
            Player.RunFrames(2);
            return s;
        }

        /// <summary>A parking level: start point, minimap target, arrows, and the parking slot (outline and box).</summary>
        static GameObject Level(int number, int timeLimit, Vector3 start)
        {
            // Builds one parking level root with its own time limit, adding the children in the
            // order StartCity indexes them.
            var level = Go("Parking" + number);
            level.AddComponent<LevelTimeLimit>().TimeLimit = timeLimit;
            // The start faces yaw 90, which the first test expects on the car.
            Go("Start", level.transform, at: start).transform.eulerAngles = new Vector3(0, 90, 0);
            // The target lies 20 units along +x from the start; the minimap must point at it.
            Go("Target", level.transform, at: start + new Vector3(20, 0, 0));
            var arrows = Go("Arrows", level.transform);
            // Three arrows tagged "Arrow", each with a collider; only the first starts active.
            for (int i = 0; i < 3; i++) Go("Arrow" + i, arrows.transform, i == 0).AddComponent<BoxCollider>().gameObject.tag = "Arrow";
            // The slot lies 10 units along +x and 1 up from the start; for level 12 that is (50,
            // 1, 30), where the parking tests put the car.
            var slot = Go("Slot", level.transform, at: start + new Vector3(10, 1, 0));
            slot.transform.eulerAngles = new Vector3(0, 90, 0);
            Make<MeshRenderer>("Outline", slot.transform);
            var box = Make<BoxCollider>("Box", slot.transform);
            // The trigger sits at the slot's origin with the slot's rotation and is tagged
            // LevelComplete.
            box.isTrigger = true;
            box.gameObject.tag = "LevelComplete";
            box.transform.localPosition = Vector3.zero;
            box.transform.localEulerAngles = Vector3.zero;
            return level;
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Passes when the two points lie within 0.001 units of each other.
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");
        }

        // ---- the parking level starts ---------------------------------------------------------------

        [Fact]
        public void CarLevelTwelveStartsItsParkingLevel()
        {
            var s = StartCity(90);

            Assert.False(s.Level11.activeSelf);
            Assert.True(s.Level12.activeSelf);
            AssertNear(new Vector3(40, 1, 30), s.Car.transform.position);
            Assert.Equal(90f, s.Car.transform.eulerAngles.y, 2);
            AssertNear(new Vector3(15, 26, 30), s.MainCamera.transform.position);
            Assert.NotNull(s.Car.GetComponent<CollisionTriggerDetection>());
            Assert.True(s.Stats.gameObject.activeSelf);
            Assert.True(s.Minimap.gameObject.activeSelf);
            // With a 90 s limit the fill is 89/90 right after start.
            Assert.Equal(89f / 90f, s.Timer.fillAmount, 4);
            Assert.Equal(Color.green, s.Timer.color);
            Assert.Equal(1f, s.Health.fillAmount);
            Assert.Same(s.Target12.transform, s.Minimap.GetComponent<MiniMapCameraController>().Target);
            Assert.Equal(new Vector3(40, 50, 30), s.Minimap.transform.position);

            // The level's arrows are the car's: passing the first shows the next.
            Player.Trigger(s.Car, s.Arrows12[0].GetComponent<Collider>());
            Assert.False(s.Arrows12[0].activeSelf);
            Assert.True(s.Arrows12[1].activeSelf);
        }

        // ---- CollisionTriggerDetection ---------------------------------------------------------------

        [Fact]
        public void CountdownTurnsYellowThenRedAndTimeOverFailsUntilContinued()
        {
            // With a 31 s limit the fill values pin the colour thresholds: green at 30/31, yellow
            // from 29/31, red by 10/31, and failure at 0. The frame counts given to RunUntil are
            // only upper bounds.
            var s = StartCity(31);
            Assert.Equal(30f / 31f, s.Timer.fillAmount, 4);
            Assert.Equal(Color.green, s.Timer.color);

            Assert.True(Player.RunUntil(() => s.Timer.color == Color.yellow, 100));
            Assert.Equal(29f / 31f, s.Timer.fillAmount, 4);
            Assert.True(Player.RunUntil(() => s.Timer.color == Color.red, 2000));
            Assert.Equal(10f / 31f, s.Timer.fillAmount, 4);
            Assert.False(s.PanelFailed.activeSelf);

            Assert.True(Player.RunUntil(() => s.PanelFailed.activeSelf, 600));
            Assert.Equal(0f, s.Timer.fillAmount);
            Assert.Equal(Say("m_time_over"), s.Message.text);
            // Failing makes the car kinematic; continuing must release it.
            Assert.True(s.Car.GetComponent<Rigidbody>().isKinematic);

            // Continuing (a rewarded ad) restarts the countdown from the full time.
            s.Continue.Click();
            Assert.False(s.PanelFailed.activeSelf);
            Assert.False(s.Car.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(30f / 31f, s.Timer.fillAmount, 4);
            Assert.Equal(Color.green, s.Timer.color);
        }

        [Theory]
        [InlineData(2, 4f, false)]  // two light hits: damaged, still driving
        [InlineData(3, 4f, true)]   // the third hit fails the level
        [InlineData(1, 20f, true)]  // one hit that takes all the health fails it
        public void CollisionsLowerHealthMarkIconsSmokeAndFail(int hits, float speed, bool fails)
        {
            var s = StartCity();
            var wall = Make<BoxCollider>("Wall");
            for (int i = 0; i < hits; i++)
                Player.Collide(s.Car, new Collision(wall, new Vector3(speed, 0, 0)));

            // Each hit removes speed times 5 health. For example, two hits at speed 4 leave 60
            // (fill 0.6); one hit at 20 leaves 0 and fails; three hits at 4 leave 40 but fail by
            // count.
            float health = 100 - hits * speed * 5;
            Assert.Equal(health / 100f, s.Health.fillAmount, 4);
            for (int i = 0; i < s.Icons.Length; i++)
                Assert.Equal(i < hits, s.Icons[i].color == Color.red);
            Assert.True(s.Smoke.activeSelf);
            // The smoke rate grows as health drops: health 60 gives 10 - 6 = 4.
            Assert.Equal(10 - health * 0.1f, s.Smoke.GetComponent<ParticleSystem>().emission.rateOverTime.constant, 4);
            Assert.Equal(hits, s.Effects.OneShots.Count(c => c == s.CarHit));
            Assert.Equal(fails, s.PanelFailed.activeSelf);
            Assert.Equal(fails, s.Car.GetComponent<Rigidbody>().isKinematic);
            if (fails) Assert.Equal(Say("m_car_damage"), s.Message.text);
        }

        [Fact]
        public void ContinueAfterACrashRepairsTheCarAndGivesBackTheTime()
        {
            var s = StartCity(60);
            // Five seconds pass first, so the timer has visibly run down before the crash.
            Player.RunSeconds(5);
            var wall = Make<BoxCollider>("Wall");
            // Three hits at speed 2 leave 70 health, but the third hit still fails the level.
            for (int i = 0; i < 3; i++) Player.Collide(s.Car, new Collision(wall, new Vector3(2, 0, 0)));
            Assert.True(s.PanelFailed.activeSelf);

            s.Continue.Click();
            Assert.False(s.PanelFailed.activeSelf);
            Assert.Equal(1f, s.Health.fillAmount);
            Assert.All(s.Icons, icon => Assert.Equal(Color.green, icon.color));
            Assert.False(s.Smoke.activeSelf);
            // Waits for the timer to refill, then expects the same 59/60 it shows at the start of
            // a 60 s level.
            Assert.True(Player.RunUntil(() => s.Timer.fillAmount > 0.95f, 60));
            Assert.Equal(59f / 60f, s.Timer.fillAmount, 4);

            // One more hit counts as the first again.
            Player.Collide(s.Car, new Collision(wall, new Vector3(2, 0, 0)));
            // A speed-2 hit costs 10 health, giving 0.9, and does not fail: the hit count
            // restarted at zero.
            Assert.Equal(0.9f, s.Health.fillAmount, 4);
            Assert.False(s.PanelFailed.activeSelf);
        }

        [Fact]
        public void ParkingCompletesOnlyInTheBoxAlignedAndStopped()
        {
            var s = StartCity();
            var outline = s.Outline.GetComponent<Renderer>().material;
            var box = s.Box.GetComponent<Collider>();

            // The car is still at the level start (40, 1, 30), while the slot centre is (50, 1,
            // 30).
            Player.Trigger(s.Car, box);   // entering the slot 10 units short
            Assert.Equal(Color.yellow, outline.color);
            Assert.Equal(0f, s.ParkMeter.fillAmount);

            // In the box but 10 degrees askew, stopped.
            s.Car.transform.position = new Vector3(50.2f, 1, 30);
            s.Car.transform.eulerAngles = new Vector3(0, 100, 0);
            Player.RunSeconds(1.1f);
            Assert.Equal(Color.yellow, outline.color);
            Assert.Equal(0.05f, s.ParkMeter.fillAmount, 2);
            Assert.False(s.PanelCompleted.activeSelf);

            // Straight, but the wheels still turning.
            s.Car.transform.eulerAngles = new Vector3(0, 90, 0);
            // One turning wheel is enough to hold back completion, even with a green outline and a
            // full meter.
            s.Wheels[2].rpm = 10;
            Player.RunSeconds(1.1f);
            Assert.False(s.PanelCompleted.activeSelf);
            Assert.Equal(Color.green, outline.color);
            Assert.Equal(1f, s.ParkMeter.fillAmount);

            s.Wheels[2].rpm = 0;
            // Once every wheel has stopped, the level must complete within 40 frames.
            Assert.True(Player.RunUntil(() => s.PanelCompleted.activeSelf, 40));
            Assert.True(s.Car.GetComponent<Rigidbody>().isKinematic);
            Assert.False(s.PanelFailed.activeSelf);
        }

        [Fact]
        public void ACrashStopsTheParkingCheckOfEveryEntryIntoTheBox()
        {
            var s = StartCity();
            var box = s.Box.GetComponent<Collider>();
            // Each entry may start its own parking check; after the failure none may complete,
            // even with the car held at the slot centre for 3 s.
            Player.Trigger(s.Car, box);
            Player.Trigger(s.Car, box);   // out of the slot and in again
            var wall = Make<BoxCollider>("Wall");
            for (int i = 0; i < 3; i++) Player.Collide(s.Car, new Collision(wall, new Vector3(2, 0, 0)));
            Assert.True(s.PanelFailed.activeSelf);

            s.Car.transform.position = new Vector3(50, 1, 30);
            Player.RunSeconds(3);
            Assert.False(s.PanelCompleted.activeSelf);
        }

        [Fact]
        public void StartingTheParkingLevelAgainKeepsOneDamageCheck()
        {
            var s = StartCity();
            // Restarting the level and running one frame must still give a single car-hit sound
            // per collision.
            CityGameController.GetInstance().StartParkingLevel("lev_b12");
            Player.Frame();
            Player.Collide(s.Car, new Collision(Make<BoxCollider>("Wall"), new Vector3(2, 0, 0)));
            Assert.Equal(1, s.Effects.OneShots.Count(c => c == s.CarHit));
        }

        // ---- junctions -------------------------------------------------------------------------------

        [Theory]
        [InlineData("lev_b", -1, 2, 1, null)]                 // right turn from side -1, right blinker
        [InlineData("lev_b", -1, 0, 1, "m_bad_right_turn")]   // right blinker but not turned right
        [InlineData("lev_b", 2, -1, -1, null)]                // left turn from side 2, left blinker
        [InlineData("lev_a", 2, 1, -1, "m_bad_left_turn")]    // bike: left blinker but not turned left
        [InlineData("lev_a", 0, 1, -1, null)]                 // bike: left turn, left blinker
        [InlineData("lev_b", 0, 2, 1, "m_bad_turn")]          // straight on with the right blinker on
        [InlineData("lev_b", -1, 2, -1, "m_bad_turn")]        // right turn from side -1, left blinker
        [InlineData("lev_a", 2, -1, 1, "m_bad_turn")]         // bike: left turn from side 2, right blinker
        public void JunctionChecksTheIndicatorAgainstTheWayTaken(string vehicle, int entry, int exit, int indicator, string mistake)
        {
            var s = StartCity();
            // These static values outlive a test, so they are reset here; EnteredJunction must
            // also read false again after the exit.
            CityIndicatorInfo.EnteredJunction = false;
            PlayerPrefs.SetString("current_vehicle", vehicle);
            // For lev_b the indicator comes from BlinkersController's flags, and
            // BlinkerController.CurrentDirection is set to None. For other vehicles it comes from
            // CurrentDirection, where -1 is left and 1 is right.
            BlinkersController.TurningLeft = vehicle == "lev_b" && indicator == -1;
            BlinkersController.TurningRight = vehicle == "lev_b" && indicator == 1;
            BlinkerController.CurrentDirection = vehicle == "lev_b" ? BlinkerController.None : indicator;
            // The entry and exit triggers carry the side numbers from the test data in Value.
            var entryCheck = Make<JunctionIndicatorCheck>("Entry");
            entryCheck.Value = entry;
            var exitCheck = Make<JunctionIndicatorCheck>("Exit");
            exitCheck.Value = exit;
            var car = s.Car.GetComponent<Collider>();

            // This collider is only a fresh box named "Bus"; hitting the exit with it must leave
            // no trace.
            Player.Trigger(exitCheck.gameObject, Make<BoxCollider>("Bus"));  // other vehicles are not checked
            Player.Trigger(entryCheck.gameObject, car);
            // Entering a junction alone never fails the level; only the exit is judged.
            Assert.False(s.PanelFailed.activeSelf);
            Player.Trigger(exitCheck.gameObject, car);

            Assert.False(CityIndicatorInfo.EnteredJunction);
            Assert.Equal(mistake != null, s.PanelFailed.activeSelf);
            if (mistake != null) Assert.Equal(Say(mistake), s.Message.text);
        }

        // ---- opponents -------------------------------------------------------------------------------

        sealed class Opponent
        {
            public OpponentController Controller;
            public WheelCollider[] Wheels;
            public Renderer Left, Right;
            public Material On, Off;
        }

        /// <summary>
        /// Builds a standalone opponent car whose only way point is at wayPoint, then runs one
        /// frame so its scripts start.
        /// </summary>
        static Opponent MakeOpponent(Vector3 wayPoint)
        {
            var o = new Opponent();
            Player.Build(() =>
            {
                var go = Go("Opponent");
                go.AddComponent<Rigidbody>();
                go.AddComponent<BoxCollider>();
                var c = o.Controller = go.AddComponent<OpponentController>();
                c.Wc = o.Wheels = Many<WheelCollider>("Wheel", 4, go.transform);
                c.Tyres = Enumerable.Range(0, 4).Select(i => Go("Tyre" + i, go.transform).transform).ToArray();
                o.Left = Make<MeshRenderer>("IndicatorLeft", go.transform);
                o.Right = Make<MeshRenderer>("IndicatorRight", go.transform);
                c.Indicators = new[] { o.Left.transform, o.Right.transform };
                c.IndicatorOnMat = o.On = new Material { name = "on" };
                c.IndicatorOffMat = o.Off = new Material { name = "off" };
                c.LeftRayPoint = Go("RayL", go.transform).transform; c.RightRayPoint = Go("RayR", go.transform).transform;
                c.SideLeftRayPoint = Go("SideL", go.transform).transform; c.SideRightRayPoint = Go("SideR", go.transform).transform;
                c.WayPoints = new[] { Go("WayPoint0", at: wayPoint).transform };
            });
            Player.Frame();
            return o;
        }

        [Theory]
        [InlineData(30f, 50f, 700f, 0f)]     // far from its way point and slow: drives on with twice the torque
        [InlineData(3f, 150f, 350f, 87.5f)]  // close to it and fast: brakes with a quarter of the torque
        [InlineData(30f, 0f, -130f, 0f)]     // standing still: backs off to get going
        public void OpponentDrivesTowardItsWayPoint(float distance, float rpm, float torque, float brake)
        {
            // The way point sits at distance times (0.6, 0, 0.8), so it is exactly `distance` away
            // and leans 0.6 to the right, giving 40 times 0.6 = 24 degrees of steering.
            var o = MakeOpponent(new Vector3(distance * 0.6f, 0, distance * 0.8f));
            foreach (var w in o.Wheels) w.rpm = rpm;
            Player.RunFrames(2);

            Assert.Equal(torque, o.Wheels[0].motorTorque);
            Assert.Equal(torque, o.Wheels[1].motorTorque);
            Assert.Equal(brake, o.Wheels[0].brakeTorque);
            if (rpm > 0) Assert.Equal(24f, o.Wheels[0].steerAngle, 3);  // 40 degrees times 0.6 to the right
        }

        [Theory]
        [InlineData(20f, true, 1)]    // the way picked turns right: right blinker
        [InlineData(-20f, true, 0)]   // turns left: left blinker
        [InlineData(2f, true, -1)]    // straight on: no blinker
        [InlineData(20f, false, -1)]  // not a junction: no blinker
        public void OpponentTakesAWayAtAWayPointAndBlinksAtJunctions(float x, bool junction, int blinker)
        {
            // The opponent's first way point is straight ahead; the junction trigger replaces it
            // with `next`.
            var o = MakeOpponent(new Vector3(0, 0, 50));
            var point = Make<BoxCollider>("Junction");
            point.gameObject.tag = "WayPoint";
            var selection = point.gameObject.AddComponent<NextWayPointSelection>();
            // The sign of x decides the steering direction. An x of 2 steers slightly right but
            // counts as straight, so no blinker lights.
            var next = Go("Next", at: new Vector3(x, 0, 20)).transform;
            selection.NextWayPoints = new[] { next };
            selection.Junction = junction;

            Player.Trigger(o.Controller.gameObject, point);
            Assert.Same(next, o.Controller.WayPoints[0]);
            var lights = new[] { o.Left, o.Right };
            // lights[0] is the left indicator and lights[1] the right, matching blinker values 0
            // and 1; -1 means neither is on.
            for (int i = 0; i < 2; i++) Assert.Equal(i == blinker, lights[i].sharedMaterial == o.On);

            foreach (var w in o.Wheels) w.rpm = 50;
            Player.Frame();
            Assert.Equal(Math.Sign(x), Math.Sign(o.Wheels[0].steerAngle));

            if (blinker < 0) return;
            // The blinker is off at 0.5 s and on at 1 s, then off for good by 5.5 s, when the
            // blinking has stopped.
            Player.RunSeconds(0.5f);
            Assert.Same(o.Off, lights[blinker].sharedMaterial);
            Player.RunSeconds(0.5f);
            Assert.Same(o.On, lights[blinker].sharedMaterial);
            Player.RunSeconds(4.5f);
            Assert.Same(o.Off, lights[blinker].sharedMaterial);
        }

        [Fact]
        public void SetDirectionMarkerPutsTheOpponentOnItsLane()
        {
            var o = MakeOpponent(new Vector3(0, 0, 50));
            var t = o.Controller.transform;
            // After the trigger, x and z come from the marker, height 2 is kept, and yaw becomes
            // the marker's 45.
            t.position = new Vector3(1, 2, 3);
            var marker = Make<BoxCollider>("Lane");
            marker.gameObject.tag = "SetDirection";
            marker.transform.position = new Vector3(10, 0, 20);
            marker.transform.eulerAngles = new Vector3(0, 45, 0);

            Player.Trigger(o.Controller.gameObject, marker);
            AssertNear(new Vector3(10, 2, 20), t.position);
            Assert.Equal(45f, t.eulerAngles.y, 3);
        }

        [Fact]
        public void RemoveScriptStopsAnOpponentAndDropsItsDriverTwoSecondsLater()
        {
            var o = MakeOpponent(new Vector3(0, 0, 50));
            var end = Make<RemoveScript>("RoadEnd");
            var walker = Make<BoxCollider>("Walker");

            // The walker is a plain collider, not a driven car, so the road end ignores it.
            Player.Trigger(end.gameObject, walker);   // not a driven car: nothing happens
            Player.Trigger(end.gameObject, o.Controller.GetComponent<Collider>());
            Assert.True(o.Controller.GetComponent<Rigidbody>().isKinematic);
            // The opponent is held kinematic at once, and its controller is removed between 1.9 s
            // and 2.1 s later.
            Player.RunSeconds(1.9f);
            Assert.NotNull(o.Controller.gameObject.GetComponent<OpponentController>());
            Player.RunSeconds(0.2f);
            Assert.Null(o.Controller.gameObject.GetComponent<OpponentController>());
        }

        // ---- spawning, targets and the minimap ---------------------------------------------------------

        [Fact]
        public void SpawnCarWakesItsObjectWhenTheCarPasses()
        {
            // The object stays inactive until the car passes. The two colliders below differ only
            // in their object names.
            var traffic = Go("Traffic", active: false);
            var spawn = Make<SpawnCar>("Spawn");
            spawn.Object = traffic;

            Player.Trigger(spawn.gameObject, Make<BoxCollider>("Bus"));
            Assert.False(traffic.activeSelf);
            Player.Trigger(spawn.gameObject, Make<BoxCollider>("Car"));
            Assert.True(traffic.activeSelf);
        }

        [Fact]
        public void TargetChangerMovesTheTargetShowsArrowsAndSaysWhereToGo()
        {
            // The changer moves Target12 to the final target's position, shows the extra arrows,
            // shows the instruction and plays the notification. The instruction flag is cleared
            // again within 3.1 s.
            var s = StartCity();
            var changer = Make<TargetChanger>("Changer");
            changer.AdditionalArrows = new[] { Go("Extra0", active: false), Go("Extra1", active: false) };
            changer.InitialTarget = s.Target12;
            changer.FinalTarget = Go("Final", at: new Vector3(70, 0, -10));

            // A collider that is not the car must leave the arrows hidden.
            Player.Trigger(changer.gameObject, Make<BoxCollider>("Opponent"));
            Assert.False(changer.AdditionalArrows[0].activeSelf);

            Player.Trigger(changer.gameObject, s.Car.GetComponent<Collider>());
            Assert.All(changer.AdditionalArrows, a => Assert.True(a.activeSelf));
            AssertNear(new Vector3(70, 0, -10), s.Target12.transform.position);
            Assert.Equal(Say("goto_next_parking"), s.Instruction.text);
            Assert.True(s.InstructionAnimator.GetBool("showInstruction"));
            Assert.Contains(s.Notification, s.Effects.OneShots);
            Player.RunSeconds(3.1f);
            Assert.False(s.InstructionAnimator.GetBool("showInstruction"));
        }

        [Theory]
        [InlineData(10f, 10f, 0f, -45f)]   // target ahead to the right
        [InlineData(-10f, 10f, 0f, 45f)]   // target ahead to the left
        [InlineData(10f, 10f, 90f, 45f)]   // same target, the car turned right: the map turns with it
        public void MiniMapFollowsTheCarAndPointsAtTheTarget(float tx, float tz, float yaw, float pointer)
        {
            // Builds the minimap on its own, without StartCity; it starts at (5, 50, 5) and must
            // move over the car after one frame.
            MiniMapCameraController map = null;
            Image arrow = null;
            var car = Go("Car", at: new Vector3(0, 1, 0));
            car.transform.eulerAngles = new Vector3(0, yaw, 0);
            Player.Build(() =>
            {
                map = Make<MiniMapCameraController>("Minimap");
                map.transform.position = new Vector3(5, 50, 5);
                map.Player = car.transform;
                map.Target = Go("Target", at: new Vector3(tx, 0, tz)).transform;
                map.TargetPointerImg = arrow = Make<Image>("Pointer");
            });
            Player.Frame();

            AssertNear(new Vector3(0, 50, 0), map.transform.position);
            // The map looks straight down (pitch 90) and turns with the car's yaw.
            Assert.True(Quaternion.Angle(Quaternion.Euler(90, yaw, 0), map.transform.rotation) < 0.01f);
            // The angle difference is wrapped into [-180, 180), so -45 and 315 compare equal. For
            // example, 315 - (-45) = 360 gives (0 + 540) % 360 - 180 = 0.
            Assert.Equal(0f, ((arrow.transform.eulerAngles.z - pointer) % 360 + 540) % 360 - 180, 2);

            // Moving the car to (3, 1, 4) must put the map at (3, 50, 4) after one frame, keeping
            // its height.
            car.transform.position = new Vector3(3, 1, 4);
            Player.Frame();
            AssertNear(new Vector3(3, 50, 4), map.transform.position);
        }
    }
}
