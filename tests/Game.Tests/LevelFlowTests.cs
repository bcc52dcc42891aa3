using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackgroundJobs;
using Cameras;
using CarControllers;
using Common;
using GameStates;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The objects kept across scenes that the level screens call: sound and ads.</summary>
    public abstract class LevelFlowHost : Host
    {
        /// <summary>
        /// Set by Services. Tests read the one-shots on its own AudioSource to count clicks, and
        /// its music and engine sources to see what plays.
        /// </summary>
        protected SoundController Sound;

        /// <summary>
        /// Builds the sound controller with its own AudioSource plus child music and engine
        /// sources, and an AdsController. It is called inside a scene's build lambda, so these
        /// objects are made along with that scene.
        /// </summary>
        protected void Services()
        {
            Sound = Make<SoundController>("Sound");
            Sound.gameObject.AddComponent<AudioSource>();
            Sound.BgMusicSource = Make<AudioSource>("Music", Sound.transform);
            Sound.EngineSoundSource = Make<AudioSource>("Engine", Sound.transform);
            Make<AdsController>("Ads");
        }

        /// <summary>
        /// Makes a bare GameObject with no component, optionally parented, and sets its own active
        /// flag. A child made active under an inactive parent stays activeSelf true but is inactive
        /// in the hierarchy.
        /// </summary>
        protected static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Name of the active scene, read after a frame to see where a click or key has sent the
        /// player.
        /// </summary>
        protected static string Scene => SceneManager.GetActiveScene().name;
    }

    public class LevelMenuTests : LevelFlowHost
    {
        GameObject _car, _bus, _bike, _steer;
        Text _title;

        /// <summary>
        /// Builds a panel in the layout the level menu walks: panel, Viewport, Content, then one
        /// child per level. Each level holds an Image and a Button, with its number Text at child
        /// 0, an Icon at child 1 and a Stars group of six images at child 2. Level and Stars below
        /// index into this exact layout, so reordering these children breaks them.
        /// </summary>
        static GameObject Panel(string name, int levels)
        {
            var panel = Go(name);
            panel.AddComponent<ScrollRect>();
            var content = Go("Content", Go("Viewport", panel.transform).transform);
            for (int i = 0; i < levels; i++)
            {
                var level = Go("Level" + i, content.transform);
                level.AddComponent<Image>();
                level.AddComponent<Button>();
                Make<Text>(i.ToString(), level.transform);
                // Each icon gets its own sprite object, so the selection test can tell by
                // reference which level's icon was handed on.
                Make<Image>("Icon", level.transform).sprite = Sprite.Create(null, new Rect(), Vector2.zero);
                var stars = Go("Stars", level.transform);
                for (int s = 0; s < 6; s++) Make<Image>("Star" + s, stars.transform);
            }
            return panel;
        }

        /// <summary>
        /// Saves the vehicle and its unlock count before the menu is built and turns the unlock
        /// animation off. It then registers the menu and the two scenes it can leave for, starts,
        /// and runs one frame. Services are built only when no SoundController instance exists, so
        /// a menu reload reuses the first one.
        /// </summary>
        void StartMenu(string vehicle, int unlocked)
        {
            Settings.SetCurrentVehicle(vehicle);
            PlayerPrefs.SetInt(vehicle + "_u", unlocked);
            LevelMenuController.ShouldAnimateUnlocked = false;
            Player.AddScene("Menu-Levels", () =>
            {
                if (SoundController.GetInstance() == null) Services();
                // The panels hold 35, 11 and 9 levels; the scroll check divides by the car panel's
                // 35.
                _car = Panel("Car", 35); _bus = Panel("Bus", 11); _bike = Panel("Bike", 9);
                _steer = Go("Steer");
                var tiltDrag = Go("Buttons", _steer.transform);
                // The Buttons child holds Tilt and Drag buttons, each with a Text, followed by a
                // Title text; the steering test finds the buttons by these names.
                foreach (var n in new[] { "Tilt", "Drag" }) Make<Text>(n + "Text", Make<Button>(n, tiltDrag.transform).transform);
                Make<Text>("Title", tiltDrag.transform);
                _steer.AddComponent<TiltDragOptionController>();
                _title = Make<Text>("Title");
                var menu = Make<LevelMenuController>("Menu");
                menu.CarLevelsPanel = _car; menu.BusLevelPanel = _bus; menu.BikeLevelsPanel = _bike;
                menu.BikeSteerControlOptionPanel = _steer; menu.TitleText = _title;
            });
            Player.AddScene("LoadingScreen", () => { });
            Player.AddScene("Menu-Main", () => { });
            Player.Start();
            Player.Frame();
        }

        /// <summary>
        /// Panel, then Viewport, then Content, then level i.
        /// </summary>
        static Transform Level(GameObject panel, int i) => panel.transform.GetChild(0).GetChild(0).GetChild(i);
        /// <summary>
        /// Enabled flags of the six star images under level i's Stars child.
        /// </summary>
        static bool[] Stars(GameObject panel, int i) =>
            Enumerable.Range(0, 6).Select(s => Level(panel, i).GetChild(2).GetChild(s).GetComponent<Image>().enabled).ToArray();

        [Theory]
        [InlineData("lev_b", "Car")]
        [InlineData("lev_g", "Bus")]
        [InlineData("lev_a", "Motorbike")]
        [InlineData("lev_k", "Scooter")]
        public void ShowsThePanelAndTitleOfTheVehicle(string vehicle, string title)
        {
            StartMenu(vehicle, 1);

            Assert.Equal(title, _title.text);
            // lev_a and lev_k share the bike panel, lev_b uses the car panel and lev_g the bus
            // panel.
            var shown = vehicle == "lev_b" ? _car : vehicle == "lev_g" ? _bus : _bike;
            Assert.All(new[] { _car, _bus, _bike }, p => Assert.Equal(p == shown, p.activeSelf));
            // The bike's first run asks for the steering; cars never do.
            Assert.Equal(shown == _bike, _steer.activeSelf);
            Assert.True(Sound.BgMusicSource.isPlaying);
        }

        [Fact]
        public void StarsAndLocksComeFromPrefsAndTheViewSlidesToTheNewestLevel()
        {
            // Level 1 of lev_b has 2 stars saved. With 5 unlocked, levels 0 to 5 are open and
            // level 6 is the first locked.
            PlayerPrefs.SetInt("lev_b1_s", 2);
            StartMenu("lev_b", 5);

            // Level 0 shows three stars once a later level is open; level 1 its two; level 5 only outlines.
            Assert.Equal(new[] { true, true, true, true, true, true }, Stars(_car, 0));
            // The enabled count is three plus the level's stars: 6 for three stars, 5 for two, 3
            // for none. Locked level 6 has none and is tinted Const.TranslucentColor, while open
            // level 5 is white.
            Assert.Equal(new[] { true, true, true, true, true, false }, Stars(_car, 1));
            Assert.Equal(new[] { true, true, true, false, false, false }, Stars(_car, 5));
            Assert.Equal(new bool[6], Stars(_car, 6));
            Assert.Equal(Const.TranslucentColor, Level(_car, 6).GetComponent<Image>().color);
            Assert.Equal(Color.white, Level(_car, 5).GetComponent<Image>().color);

            var scroll = _car.GetComponent<ScrollRect>();
            Player.RunSeconds(1f);
            // After a second the view has slid so that level 5 of 35 sits between 4/35 plus 0.005,
            // about 0.119, and 5/35, about 0.143, of the horizontal range. Level 5 keeps scale 1
            // because the animation is off.
            Assert.InRange(scroll.horizontalNormalizedPosition, 4f / 35 + 0.005f, 5f / 35);
            Assert.Equal(1f, Level(_car, 5).localScale.x);
        }

        [Fact]
        public void NewlyUnlockedLevelIsHighlightedOnce()
        {
            StartMenu("lev_b", 3);
            // The flag is turned on only after the menu has started. 2.5 s later, level 3, the
            // newest with 3 unlocked, is enlarged past 1.05 while level 2 is not, the flag has
            // cleared itself and one sound was played.
            LevelMenuController.ShouldAnimateUnlocked = true;
            Player.RunSeconds(2.5f);

            Assert.True(Level(_car, 3).localScale.x > 1.05f);
            Assert.Equal(1f, Level(_car, 2).localScale.x);
            Assert.False(LevelMenuController.ShouldAnimateUnlocked);
            Assert.Single(Sound.GetComponent<AudioSource>().OneShots);
        }

        [Fact]
        public void SelectingAnUnlockedLevelLoadsItAndALockedOneDoesNothing()
        {
            StartMenu("lev_g", 2);

            // With 2 unlocked, level 3 is locked: the click leaves the scene as Menu-Levels and
            // the current level at the lev_b1 it reads before any choice.
            Level(_bus, 3).GetComponent<Button>().Click();
            Player.Frame();
            Assert.Equal("Menu-Levels", Scene);
            Assert.Equal("lev_b1", Settings.GetCurrentLevel());

            var icon = Level(_bus, 2).GetChild(1).GetComponent<Image>().sprite;
            // Clicking open level 2 stores lev_g2, passes that level's icon sprite to
            // LoadingScreenController, names Game as the scene to load and moves to LoadingScreen.
            Level(_bus, 2).GetComponent<Button>().Click();
            Player.Frame();
            Assert.Equal("LoadingScreen", Scene);
            Assert.Equal("lev_g2", Settings.GetCurrentLevel());
            Assert.Same(icon, LoadingScreenController.LevelIcon);
            Assert.Equal("Game", LoadingScreenController.SceneNametoLoad);
        }

        [Fact]
        public void EscapeGoesBackToTheMainMenu()
        {
            StartMenu("lev_b", 0);
            Input.Press(KeyCode.Escape);
            Player.Frame();
            Assert.Equal("Menu-Main", Scene);
        }

        [Theory]
        [InlineData("Tilt", 1)]
        [InlineData("Drag", 0)]
        public void BikeSteeringChoiceIsSavedAndNotAskedAgain(string choice, int tilt)
        {
            // Nothing unlocked on lev_a: the bike panel's first visit shows the steering chooser,
            // whose first button is labelled Tilt.
            StartMenu("lev_a", 0);
            Assert.Equal("Tilt", _steer.transform.GetChild(0).GetChild(0).GetComponentInChildren<Text>().text);

            // Tilt saves 1 and Drag 0 under TiltControl; the -1 default makes a missing key fail.
            // BikeFirstRun becomes 1 and the chooser hides.
            _steer.transform.GetChild(0).Find(choice).GetComponent<Button>().Click();
            Assert.False(_steer.activeSelf);
            Assert.Equal(tilt, PlayerPrefs.GetInt("TiltControl", -1));
            Assert.Equal(1, PlayerPrefs.GetInt("BikeFirstRun"));

            // The build lambda runs again on reload and reassigns _bike and _steer, so the checks
            // read the new scene's objects. The saved BikeFirstRun keeps the chooser hidden.
            SceneManager.LoadScene("Menu-Levels");
            Player.RunFrames(2);
            Assert.True(_bike.activeSelf);
            Assert.False(_steer.activeSelf);
        }
    }

    public class LoadingScreenTests : LevelFlowHost
    {
        Slider _bar;
        Text _percent, _tip;
        GameObject _message;
        NetworkErrorPanelController _error;
        Image _icon;

        /// <summary>
        /// Saves the target level and the lev_b unlock count and, if asked, takes the network
        /// offline before the scene starts. It then sets the static hand-off values the level menu
        /// sets on selection: the scene to load and the icon. The loading scene gets a network
        /// error panel with title, body, close and retry. Game and Menu-Levels are registered empty
        /// as destinations.
        /// </summary>
        void StartLoading(string level, int unlocked, bool online = true)
        {
            PlayerPrefs.SetString("current_level", level);
            PlayerPrefs.SetInt("lev_b_u", unlocked);
            if (!online) Player.SetNetwork(NetworkReachability.NotReachable);
            LoadingScreenController.SceneNametoLoad = "Game";
            LoadingScreenController.LevelIcon = Sprite.Create(null, new Rect(), Vector2.zero);
            Player.AddScene("LoadingScreen", () =>
            {
                _icon = Make<Image>("Icon");
                _bar = Make<Slider>("Bar");
                _percent = Make<Text>("Percent");
                _message = Go("NetworkError");
                _error = _message.AddComponent<NetworkErrorPanelController>();
                _error.MessageTitleTxt = Make<Text>("Title", _message.transform);
                _error.MessageBodyTxt = Make<Text>("Body", _message.transform);
                _error.CloseBtn = Make<Button>("Close", _message.transform);
                _error.ActionBtn = Make<Button>("Retry", _message.transform);
                _error.BtnTxt = Make<Text>("RetryText", _error.ActionBtn.transform);
                var loading = Make<LoadingScreenController>("Loading");
                loading.LoadingIcon = _icon; loading.LoadingBar = _bar; loading.LoadingPercentage = _percent;
                loading.MessagePanel = _message;
                _tip = Make<Text>("Tip");
                Make<loadingScreenMessageController>("Tips").messageText = _tip;
            });
            Player.AddScene("Game", () => { });
            Player.AddScene("Menu-Levels", () => { });
            Player.Start();
        }

        [Fact]
        public void LoadsTheGameShowingProgressTheIconAndATip()
        {
            StartLoading("lev_b7", 3);
            var shown = new List<string>();
            // Collects the percent text on each frame still in LoadingScreen and stops once Game
            // is active, with a limit of 20.
            Assert.True(Player.RunUntil(() => { if (Scene == "LoadingScreen") shown.Add(_percent.text); return Scene == "Game"; }, 20));

            // 30% must be seen and 100% never is: the scene changes before a full bar is labelled.
            Assert.Contains("30%", shown);
            Assert.DoesNotContain("100%", shown);
            Assert.Same(LoadingScreenController.LevelIcon, _icon.sprite);
            // The tip shown must be one of the "message" values in the "data" array of
            // messages.json under Application.dataPath.
            var tips = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "messages.json")))
                .RootElement.GetProperty("data").EnumerateArray().Select(m => m.GetProperty("message").GetString());
            Assert.Contains(_tip.text, tips);
        }

        [Theory]
        [InlineData("lev_b5", 0)]
        [InlineData("lev_b8", 9)]
        public void OfflineStillLoadsEarlyOrPassedLevels(string level, int unlocked)
        {
            // Offline, both cases reach Game: level 5 with nothing unlocked, and level 8 with 9
            // unlocked.
            StartLoading(level, unlocked, online: false);
            Assert.True(Player.RunUntil(() => Scene == "Game", 20));
        }

        /// <summary>
        /// Level 6 with 6 unlocked, offline, is used by the two retry tests. The first frame shows
        /// no error. Loading then stops with the bar between 0.44 and 0.86 and the error panel up,
        /// while the scene stays LoadingScreen.
        /// </summary>
        void StallOffline()
        {
            StartLoading("lev_b6", 6, online: false);
            Player.Frame();
            Assert.False(_message.activeSelf);
            Assert.True(Player.RunUntil(() => _message.activeSelf, 200));
            Assert.InRange(_bar.value, 0.44f, 0.86f);
            // The label is the bar value times 100, truncated to an integer, so a bar at 0.517
            // reads "51%".
            Assert.Equal(((int)(_bar.value * 100)) + "%", _percent.text);
            Assert.Equal("LoadingScreen", Scene);
            Assert.Equal("Network Error", _error.MessageTitleTxt.text);
            Assert.Equal("Retry", _error.BtnTxt.text);
        }

        [Fact]
        public void OfflineOnANewLevelSixStallsAndRetryLoadsOnceOnline()
        {
            StallOffline();
            // Back online on carrier data, Retry hides the panel at once and loading finishes into
            // Game.
            Player.SetNetwork(NetworkReachability.ReachableViaCarrierDataNetwork);
            _error.ActionBtn.Click();
            Assert.False(_message.activeSelf);
            Assert.True(Player.RunUntil(() => Scene == "Game", 20));
        }

        [Fact]
        public void RetryWhileOfflineStallsAgainAndCloseGoesToTheLevels()
        {
            StallOffline();
            // Retry while still offline hides the panel, then the stall repeats; Close then leaves
            // for Menu-Levels.
            _error.ActionBtn.Click();
            Assert.False(_message.activeSelf);
            Assert.True(Player.RunUntil(() => _message.activeSelf, 200));
            Assert.Equal("LoadingScreen", Scene);

            _error.CloseBtn.Click();
            Player.Frame();
            Assert.Equal("Menu-Levels", Scene);
        }
    }

    public class GameSetUpTests : LevelFlowHost
    {
        /// <summary>
        /// Maps each GameObject field name of GameController, and each generated array element
        /// name, to the object made for it; the indexer below reads from it.
        /// </summary>
        readonly Dictionary<string, GameObject> _o = new Dictionary<string, GameObject>();
        GameController _game;
        Animator _gearTut;
        City.CityGameController _city;
        GameObject[] _parking;

        GameObject this[string name] => _o[name];

        /// <summary>
        /// Saves the level id and gender, then builds a Game scene. Each public GameObject field of
        /// GameController gets a new object whose position and yaw come from the field's order, so
        /// placement checks can tell the markers apart. GameObject[] fields get two elements named
        /// with 0 and 1 suffixes. Vehicle controls, parking levels, city controller and camera are
        /// added by hand with just the parts GameController calls.
        /// </summary>
        void StartLevel(string level, string gender = "M")
        {
            PlayerPrefs.SetString("current_level", level);
            Settings.SetGender(gender);
            Player.AddScene("Game", () =>
            {
                Services();
                _game = Make<GameController>("GameController");
                int i = 0;
                foreach (var f in typeof(GameController).GetFields())
                {
                    i++;
                    if (f.FieldType == typeof(GameObject))
                    {
                        var go = _o[f.Name] = Go(f.Name);
                        // i counts every field, not only GameObjects. The fifth field, for
                        // example, sits at (50, 5, 15) with yaw 35.
                        go.transform.position = new Vector3(i * 10, i, i * 3);
                        // Yaw is i times 7 modulo 90, so it stays below 90; field 13 gives 91,
                        // which wraps to 1.
                        go.transform.eulerAngles = new Vector3(0, i * 7 % 90, 0);
                        f.SetValue(_game, go);
                    }
                    else if (f.FieldType == typeof(GameObject[]))
                        f.SetValue(_game, new[] { _o[f.Name + "0"] = Go(f.Name + "0"), _o[f.Name + "1"] = Go(f.Name + "1") });
                }
                // The driving controllers' own set-up is other screens' work: only what GameController calls is here.
                foreach (var v in new[] { this["CarObject"], this["BusObject"] })
                {
                    // Each vehicle gets disabled controls with an empty arrow array, so arrow
                    // levels can be seen replacing it.
                    v.AddComponent<Rigidbody>();
                    var controls = v.AddComponent<BasicCarControls>();
                    controls.enabled = false;
                    controls.Arrows = new GameObject[0];
                }
                var gear = Make<GearController>("Gear");
                gear.enabled = false;
                _gearTut = gear.GearTutAnimation = Make<Animator>("GearTut");
                Make<CarUiController>("CarUi").enabled = false;
                Make<BikeScooterControllers.BikeUiController>("BikeUi");
                _city = Make<City.CityGameController>("City");
                _city.CarstatCanvas = Make<Canvas>("CarStat");
                _city.CarObject = this["CarObject"];
                _city.MinimapCamera = Make<Camera>("Minimap");
                _city.MinimapCamera.gameObject.AddComponent<City.MiniMapCameraController>().enabled = false;
                _parking = new GameObject[2];
                for (int p = 0; p < 2; p++)
                {
                    _parking[p] = Go("Parking" + p);
                    // Parking p has a limit of 60 + p and a Start child at (500 + p, 0, 700 + p).
                    // Parking 1 therefore shows as 61 and (501, y, 701).
                    _parking[p].AddComponent<LevelTimeLimit>().TimeLimit = 60 + p;
                    Go("Start", _parking[p].transform).transform.position = new Vector3(500 + p, 0, 700 + p);
                    Go("Target", _parking[p].transform);
                    var arrows = Go("Arrows", _parking[p].transform);
                    Go("A", arrows.transform); Go("B", arrows.transform);
                }
                _city.ParkingLevels = _parking;
                Make<GameStateController>("States");
                var cam = Make<CameraFollow>("CameraFollow");
                cam.OurCamera = Make<Camera>("Camera");
                cam.CameraPositions = new[] { Go("Cam0").transform, Go("Cam1").transform };
                cam.LookAt = this["CarObject"].transform;
            });
            Player.Start();
            Player.Frame();
        }

        /// <summary>
        /// Compares x and z to 3 decimals and the y rotation to 2. Height is left out because
        /// placement keeps a vehicle's own y.
        /// </summary>
        static void AssertOn(GameObject moved, GameObject marker)
        {
            Assert.Equal(marker.transform.position.x, moved.transform.position.x, 3);
            Assert.Equal(marker.transform.position.z, moved.transform.position.z, 3);
            Assert.Equal(marker.transform.eulerAngles.y, moved.transform.eulerAngles.y, 2);
        }

        /// <summary>
        /// Names of active objects containing "heck", which covers both the "CheckPoint" and
        /// "Checkpoints" spellings, leaving out any starting with Parking.
        /// </summary>
        IEnumerable<string> ActiveCheckpoints() => _o.Where(p => p.Key.Contains("heck") && !p.Key.StartsWith("Parking") && p.Value.activeSelf).Select(p => p.Key);

        [Fact]
        public void CarLevelPlacesTheCarOnItsMarkersWithItsCheckpoints()
        {
            StartLevel("lev_b4");
            var carY = this["CarObject"].transform.position.y;

            Assert.True(this["CarCanvas"].activeSelf && this["CarElements"].activeSelf && this["CarObject"].activeSelf);
            Assert.False(this["BikeScooterCanvas"].activeSelf || this["BikeScooterElements"].activeSelf || this["BusObject"].activeSelf || this["BikeObject"].activeSelf);
            AssertOn(this["CarStartPoint"], this["carLevel4StartPoint"]);
            AssertOn(this["CarObject"], this["carLevel4StartPoint"]);
            AssertOn(this["CarEndPoint"], this["carLevel4EndPoint"]);
            AssertOn(this["TrafficLight"], this["CarTrafficLightPosition"]);
            Assert.Equal(carY, this["CarObject"].transform.position.y);
            Assert.Equal(new[] { "carLevel4CheckPoint" }, ActiveCheckpoints());
            // The placed car position is recorded as the last checkpoint.
            Assert.Equal(this["CarObject"].transform.position, CheckPointUpdates.LastCheckpointPosition);
            Assert.False(GameController.LearningMode);
            Assert.False(this["CarLevel2Cones"].activeSelf);
            Assert.False(_city.CarstatCanvas.gameObject.activeSelf);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.True(Sound.BgMusicSource.isPlaying);
        }

        [Fact]
        public void CarLevelZeroIsTheLearningMode()
        {
            // LearningMode is static and starts false here. Level 0 turns it on, hides the start
            // point, uses the level 0 start marker and activates no checkpoint.
            GameController.LearningMode = false;
            StartLevel("lev_b0");
            Assert.True(GameController.LearningMode);
            Assert.False(this["CarStartPoint"].activeSelf);
            AssertOn(this["CarObject"], this["carLevel0StartPoint"]);
            Assert.Empty(ActiveCheckpoints());
        }

        [Fact]
        public void CarLevelTwoStartsReversedAmongConesWithTheReverseGearHint()
        {
            // LearningMode starts true, so level 2 can be seen clearing it.
            GameController.LearningMode = true;
            StartLevel("lev_b2");
            Assert.False(GameController.LearningMode);
            Assert.True(this["CarLevel2Cones"].activeSelf);
            Assert.Equal(new[] { "carLevel2CheckPoint" }, ActiveCheckpoints());
            // The car faces away from its marker: the marker's yaw plus 180, wrapped at 360. A
            // marker at yaw 35 gives 215.
            Assert.Equal((this["carLevel2StartPoint"].transform.eulerAngles.y + 180f) % 360f, this["CarObject"].transform.eulerAngles.y, 2);
            // The reverse-gear hint flag is set at start and cleared again within about a second.
            Assert.True(_gearTut.GetBool("PlayGearRTut"));
            Player.RunSeconds(1.05f);
            Assert.False(_gearTut.GetBool("PlayGearRTut"));
        }

        [Theory]
        [InlineData(6)]
        [InlineData(9)]
        [InlineData(10)]
        public void ArrowLevelsHandTheirArrowsToTheCar(int level)
        {
            // Levels 6, 9 and 10 hand their two arrow objects to the car's controls. Only the
            // first arrow is active, and every other arrow object stays off.
            StartLevel("lev_b" + level);
            var arrows = this["CarObject"].GetComponent<BasicCarControls>().Arrows;
            Assert.Equal(new[] { this["arrowsLevel" + level + "0"], this["arrowsLevel" + level + "1"] }, arrows);
            Assert.True(arrows[0].activeSelf);
            Assert.False(arrows[1].activeSelf);
            Assert.Equal(new[] { "arrowsLevel" + level + "0" }, _o.Where(p => p.Key.StartsWith("arrows") && p.Value.activeSelf).Select(p => p.Key));
            // Of these levels, only level 9 leaves the zebra crossing and speed breaker off.
            Assert.Equal(level != 9, this["CarZebraCrossing"].activeSelf && this["speedBreaker"].activeSelf);
        }

        [Fact]
        public void BusLevelUsesTheCarMarkersAndItsOwnEndPoint()
        {
            // Bus level 3 places the bus with the car level 3 markers and moves BusEndPoint.
            // Afterwards the current vehicle reads lev_b.
            StartLevel("lev_g3");
            Assert.True(this["BusObject"].activeSelf);
            Assert.False(this["CarObject"].activeSelf);
            AssertOn(this["BusObject"], this["carLevel3StartPoint"]);
            AssertOn(this["BusEndPoint"], this["carLevel3EndPoint"]);
            Assert.Equal(new[] { "carLevel3CheckPoint" }, ActiveCheckpoints());
            Assert.Equal("lev_b", Settings.GetCurrentVehicle());
        }

        [Theory]
        [InlineData("lev_a3", "F")]
        [InlineData("lev_k5", "M")]
        [InlineData("lev_a8", "M")]
        [InlineData("lev_k8", "F")]
        [InlineData("lev_k0", "F")]
        public void BikeAndScooterLevelsPlaceTheRiderByGender(string level, string gender)
        {
            StartLevel(level, gender);
            bool bike = level.StartsWith("lev_a");
            // level[5] is the digit after the five-character vehicle prefix, so "lev_a3" gives 3.
            // Every level in this theory is single-digit.
            int n = level[5] - '0';
            var vehicle = this[bike ? "BikeObject" : "ScooterObject"];

            Assert.Equal(level.Substring(0, 5), Settings.GetCurrentVehicle());
            Assert.True(vehicle.activeSelf && this["BikeScooterCanvas"].activeSelf && this["BikeScooterElements"].activeSelf);
            Assert.False(this["CarCanvas"].activeSelf || this[bike ? "ScooterObject" : "BikeObject"].activeSelf);
            Assert.True(BikeScooterControllers.BikeUiController.GetInstance().gameObject.activeSelf);
            var rider = bike ? "Bike" : "Scooter";
            Assert.Equal(gender == "M", this["Male" + rider].activeSelf);
            Assert.Equal(gender == "F", this["Female" + rider].activeSelf);
            AssertOn(vehicle, this["BikeLevel" + n + "StartPoint"]);
            AssertOn(this["BikeEndPoint"], this["BikeLevel" + n + "EndPoint"]);
            AssertOn(this["TrafficLight"], this["BikeTrafficLightPosition"]);
            Assert.Equal(n == 0 ? new string[0] : new[] { "BikeLevel" + n + "Checkpoints" }, ActiveCheckpoints());
            Assert.Equal(n == 0, GameController.LearningMode);
            Assert.Equal(n != 0, this["BikeStartPoint"].activeSelf);
            // Only level 8 tags the bike end point EndOfTrial; the others leave it Untagged.
            Assert.Equal(n == 8 ? "EndOfTrial" : "Untagged", this["BikeEndPoint"].tag);
        }

        [Fact]
        public void CarLevelsAboveTenAreHandedToTheParking()
        {
            // lev_b12 is expected to activate parking 1 only and move the car onto its Start child
            // while CarStartPoint stays put. It also takes that parking's 61 s limit, gives the
            // car its two arrows and shows the car stats canvas.
            StartLevel("lev_b12");
            var start = this["CarStartPoint"].transform.position;
            Assert.True(_parking[1].activeSelf);
            Assert.False(_parking[0].activeSelf);
            Assert.Equal(new Vector3(501, this["CarObject"].transform.position.y, 701), this["CarObject"].transform.position);
            Assert.Equal(start, this["CarStartPoint"].transform.position);
            Assert.Empty(ActiveCheckpoints());
            Assert.Equal(61, _city.ParkingTimeLimit);
            Assert.Equal(2, this["CarObject"].GetComponent<BasicCarControls>().Arrows.Length);
            Assert.True(_city.CarstatCanvas.gameObject.activeSelf);
        }

        [Fact]
        public void LevelHelpersFollowTheVehicle()
        {
            Player.Build(() => { });
            var car = Go("Car");
            Transform top = null; GameObject startPoint = null; Renderer body = null;
            var paints = new[] { new Material(), new Material() };
            Player.Build(() =>
            {
                top = Make<TopViewCamScript>("TopCam").transform;
                top.position = new Vector3(0, 20, 0);
                top.GetComponent<TopViewCamScript>().target = car.transform;
                var sp = Make<StartPointManager>("Start");
                sp.target = car;
                startPoint = sp.gameObject;
                var selector = Make<CarMaterialSelector>("Paint");
                body = selector.RenderingMesh = selector.gameObject.AddComponent<Renderer>();
                selector.Materials = paints;
            });
            // At x 4 the start point stays active; at z 6 it is hidden. After each frame the top
            // camera faces the car to within half a degree.
            car.transform.position = new Vector3(4, 0, 0);
            Player.Frame();
            Assert.True(startPoint.activeSelf);
            // The paint selector has put one of its two given materials on the renderer.
            Assert.Contains(body.material, paints);
            Assert.True(Vector3.Angle(top.forward, car.transform.position - top.position) < 0.5f);

            car.transform.position = new Vector3(0, 0, 6);
            Player.Frame();
            Assert.False(startPoint.activeSelf);
            Assert.True(Vector3.Angle(top.forward, car.transform.position - top.position) < 0.5f);
        }
    }

    public class GameStateTests : LevelFlowHost
    {
        GameStateController _states;
        LevelPausedController _paused;
        LevelCompletedController _done;
        LevelFailedController _failed;
        InstructionController _tips;
        EndOfTrialScript _trial;
        CameraFollow _cam;
        GameObject _car, _carUi, _rod;
        readonly Dictionary<string, Button> _btn = new Dictionary<string, Button>();

        T Panel<T>(string name, out GameObject panel) where T : Component
        {
            panel = Go(name, null, false);
            return Make<T>(name + "Controller");
        }

        /// <summary>
        /// Adds a named button whose click calls the given handler, so tests press the same methods
        /// the scene's buttons would.
        /// </summary>
        void Btn(string name, UnityEngine.Events.UnityAction click) => (_btn[name] = Make<Button>(name)).onClick.AddListener(click);

        /// <summary>
        /// Saves the level and takes the vehicle from its first five characters. It then builds a
        /// Game scene with the camera follow and a state controller with its five inactive panels
        /// and ad error box. The pause, complete, fail, instruction, intro and trial controllers
        /// are added, along with a car carrying just the parts the fail and continue path touches.
        /// Last come buttons tied to the state methods.
        /// </summary>
        void StartGame(string level)
        {
            PlayerPrefs.SetString("current_level", level);
            Settings.SetCurrentVehicle(level.Substring(0, 5));
            Player.AddScene("Game", () =>
            {
                Services();
                _cam = Make<CameraFollow>("CameraFollow");
                _cam.OurCamera = Make<Camera>("Camera");
                _cam.CameraPositions = new[] { Go("Cam0").transform, Go("Cam1").transform };
                _cam.LookAt = Go("LookAt").transform;
                _states = Make<GameStateController>("States");
                _states.PanelPaused = Go("Paused", null, false);
                _states.PanelCompleted = Go("Completed", null, false);
                _states.PanelFailed = Go("Failed", null, false);
                _states.PanelInstructionComplete = Go("IntroDone", null, false);
                _states.PanelTrialPass = Go("TrialPass", null, false);
                _states.Failed__Continue = Make<Button>("Continue");
                _states.Failed__Continue.gameObject.AddComponent<Image>();
                _states.AdLoadErrorPanel = Go("AdError", null, false);
                var box = Go("Box", _states.AdLoadErrorPanel.transform);
                Make<Text>("Title", box.transform); Make<Text>("Message", box.transform); Make<Text>("OkText", Make<Button>("Ok", box.transform).transform);

                _paused = Make<LevelPausedController>("Pause");
                _paused.ResumeText = Make<Text>("Resume"); _paused.RestartText = Make<Text>("Restart"); _paused.LevelsText = Make<Text>("Levels");
                _paused.TiltToggleBtn = Make<Button>("Tilt"); _paused.ColorToggleBtn = Make<Button>("Colour");

                _done = Make<LevelCompletedController>("Complete");
                foreach (var f in typeof(LevelCompletedController).GetFields())
                    f.SetValue(_done, f.FieldType == typeof(Text) ? Make<Text>(f.Name) : (object)Make<Image>(f.Name));

                _failed = Make<LevelFailedController>("Fail");
                _failed.MessageText = Make<Text>("Message"); _failed.RestartText = Make<Text>("FRestart");
                _failed.ContinueText = Make<Text>("FContinue"); _failed.LevelsText = Make<Text>("FLevels");
                _failed.ActiveSprite = Sprite.Create(null, new Rect(), Vector2.zero);
                _failed.InactiveSprite = Sprite.Create(null, new Rect(), Vector2.zero);

                _tips = Make<InstructionController>("Instructions");
                _tips.AnimatedFingerUpDown = Go("FingerUpDown"); _tips.AnimatedFingerSide = Go("FingerSide");
                _tips.Panel = Go("TipPanel"); _tips.Panel.AddComponent<Image>();
                _tips.Text = Make<Text>("TipText"); _tips.Animator = Make<Animator>("TipAnimator");

                var intro = Make<InstructionCompletedController>("IntroComplete");
                intro.DetailText = Make<Text>("Detail"); intro.StartText = Make<Text>("StartText");

                _trial = Make<EndOfTrialScript>("Trial");
                _trial.PassImageEn = Make<Image>("PassEn"); _trial.PassImageNp = Make<Image>("PassNp");
                _trial.PassText = Make<Text>("Pass"); _trial.ShareText = Make<Text>("Share"); _trial.ExitText = Make<Text>("Exit");
                _trial.LevelsBtnText = Make<Text>("Next"); _trial.MainMenuBtn = Make<Button>("Main"); _trial.LevelsBtn = Make<Button>("LevelsBtn");

                // The car's own driving set-up is another screen's work; only what these screens call is here.
                _car = Go("Car");
                _car.AddComponent<Rigidbody>();
                var controls = _car.AddComponent<BasicCarControls>();
                controls.enabled = false;
                _rod = controls.RodOnRamp = Go("Rod");
                var blinkers = Make<BlinkersController>("Blinkers");
                blinkers.enabled = false;
                blinkers.IndicatorLever = Make<Image>("Lever");
                // The lever starts turned 30 degrees so the continue can be seen resetting it to
                // zero.
                blinkers.IndicatorLever.transform.localEulerAngles = new Vector3(0, 0, 30);
                var carUi = Make<CarUiController>("CarUi");
                carUi.EngineStartPanel = Go("EngineStart", carUi.transform);
                carUi.DashBoardImage = Make<Image>("Dash", carUi.transform);
                carUi.EngineStartText = Make<Text>("EngineText", carUi.transform);
                carUi.GameTimer = Make<Text>("Timer", carUi.transform);
                carUi.NeutralText = Make<Text>("Gear", carUi.transform);
                _carUi = carUi.gameObject;

                Btn("PauseResume", _states.OnClickResume); Btn("Restart", _states.OnClickRestart); Btn("Quit", _states.OnClickQuit);
                Btn("NextLevel", _states.OnClickNextLevel); Btn("MainMenu", _states.GoToMainMenu); Btn("Camera", _states.OnClickSwitchCamera);
                Btn("ContinueAd", _states.OnClickContinueWithAds); Btn("FailRestart", _failed.RestartLevel);
            });
            Player.AddScene("Menu-Levels", () => { });
            Player.AddScene("Menu-Main", () => { });
            Player.Start();
            Player.Frame();
        }

        /// <summary>
        /// Number of one-shots on the sound object's own AudioSource, used as the count of click
        /// sounds played.
        /// </summary>
        int Clicks => Sound.GetComponent<AudioSource>().OneShots.Count;

        [Fact]
        public void EscapePausesWithTheCarPanelAndResumeGoesOn()
        {
            StartGame("lev_b3");
            Sound.EngineSoundSource.Play();
            Input.Press(KeyCode.Escape);
            Player.Frame();

            // Escape pauses with timeScale 0. The car panel shows the colour toggle but not tilt,
            // and the engine stops. Ten more frames leave Time.time unchanged.
            Assert.True(_states.PanelPaused.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(new[] { "Resume", "Restart", "Levels" }, new[] { _paused.ResumeText.text, _paused.RestartText.text, _paused.LevelsText.text });
            Assert.True(_paused.ColorToggleBtn.gameObject.activeSelf);
            Assert.False(_paused.TiltToggleBtn.gameObject.activeSelf);
            Assert.False(Sound.EngineSoundSource.isPlaying);
            var clock = Time.time;
            Player.RunFrames(10);
            Assert.Equal(clock, Time.time);

            // The key is released first so the next frame does not pause again.
            Input.Release(KeyCode.Escape);
            GameStateController.Mistake = 2;
            _btn["PauseResume"].Click();
            Assert.False(_states.PanelPaused.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Sound.EngineSoundSource.isPlaying);
            // Pausing keeps the mistakes made so far.
            Assert.Equal(2, GameStateController.Mistake);
        }

        [Theory]
        [InlineData("Restart", "Game")]
        [InlineData("Quit", "Menu-Levels")]
        [InlineData("NextLevel", "Menu-Levels")]
        [InlineData("MainMenu", "Menu-Main")]
        public void PanelButtonsLeaveTheLevel(string button, string scene)
        {
            StartGame("lev_b3");
            // The flag is cleared first so that only NextLevel can be seen setting it.
            LevelMenuController.ShouldAnimateUnlocked = false;
            var before = _states;
            _btn[button].Click();
            Assert.Equal(1, Clicks);
            Player.Frame();
            Assert.Equal(scene, Scene);
            // Each button plays one click. After a frame the old scene's objects are destroyed,
            // and a destroyed Unity object compares equal to null.
            Assert.True(before == null);
            Assert.Equal(button == "NextLevel", LevelMenuController.ShouldAnimateUnlocked);
        }

        [Fact]
        public void SwitchCameraCyclesTheViewsAndKeepsTheChoice()
        {
            StartGame("lev_b3");
            // One click moves the camera to the first-person position at index 1 and saves
            // CamIndex 1; a second click wraps back to 0.
            _btn["Camera"].Click();
            Player.Frame();
            Assert.True(_cam.IsFirstPersonView());
            Assert.Equal(_cam.CameraPositions[1].position, _cam.OurCamera.transform.position);
            Assert.Equal(1, PlayerPrefs.GetInt("CamIndex"));
            _btn["Camera"].Click();
            Assert.Equal(0, PlayerPrefs.GetInt("CamIndex"));
            Assert.Equal(2, Clicks);
        }

        [Theory]
        [InlineData(-1, 1, "00:08", 2, 2)]
        [InlineData(5, 1, "00:05", 3, 2)]
        [InlineData(20, 4, "00:08", 2, 4)]
        public void LevelCompleteShowsTimeBestTimeAndStars(int savedBest, int unlocked, string best, int stars, int unlockedAfter)
        {
            if (savedBest >= 0) PlayerPrefs.SetInt("lev_b1_b", savedBest);
            PlayerPrefs.SetInt("lev_b_u", unlocked);
            StartGame("lev_b1");
            // A 10.5 s run shows a level time of 00:08 in every case.
            Player.RunSeconds(10.5f);
            _states.ShowLevelCompleteWindow();

            // With no saved best, 8 is stored with 2 stars; a saved 5 is kept and shown with 3
            // stars; a saved 20 is beaten by 8. Unlocks move from 1 to 2 when this was the highest
            // level, and stay at 4 otherwise.
            Assert.True(_states.PanelCompleted.activeSelf);
            Assert.Equal("00:08", _done.LevelTimeText.text);
            Assert.Equal("Best: " + best, _done.BestTimeText.text);
            Assert.Equal(new[] { true, stars >= 2, stars >= 3 }, new[] { _done.Star1.enabled, _done.Star2.enabled, _done.Star3.enabled });
            Assert.Equal(stars, PlayerPrefs.GetInt("lev_b1_s"));
            // Substring(3) takes the seconds after "00:", so "00:05" gives the 5 expected in
            // lev_b1_b.
            Assert.Equal(int.Parse(best.Substring(3)), PlayerPrefs.GetInt("lev_b1_b"));
            Assert.Equal(unlockedAfter, Settings.GetUnlockedLevel());
            Assert.Equal("Level Complete", _done.LevelCompleteText.text);
        }

        [Fact]
        public void FailedLevelContinuesFromTheLastCheckpointAfterTheRewardedAd()
        {
            StartGame("lev_b3");
            // The checkpoint is set first and the car is then moved away, so the continue can be
            // seen returning it to (1, 0, 2).
            CheckPointUpdates.SetLastCheckpoint(new Vector3(1, 0, 2), Quaternion.identity);
            Player.RunSeconds(1.1f);
            _car.transform.position = new Vector3(40, 0, 40);
            _states.ShowLevelFailWindow("m_generic", _car);

            // The fail freezes the car's physics, hides its UI and rod, stops the engine and
            // leaves WaitingForUserAction set.
            Assert.True(_states.PanelFailed.activeSelf);
            Assert.False(Sound.EngineSoundSource.isPlaying);
            Assert.Equal("You made a mistake.", _failed.MessageText.text);
            Assert.Same(_failed.ActiveSprite, _states.Failed__Continue.GetComponent<Image>().sprite);
            Assert.True(_car.GetComponent<Rigidbody>().isKinematic);
            Assert.False(_carUi.activeSelf || _rod.activeSelf);
            Assert.True(LevelFailedController.WaitingForUserAction);

            // After the rewarded ad, the car returns to the checkpoint, physics and UI resume, the
            // lever resets and the drive-forward instruction shows. The continue button is
            // disabled, and the engine restarts only after about a second.
            _btn["ContinueAd"].Click();
            Assert.False(_states.PanelFailed.activeSelf);
            Assert.Equal(new Vector3(1, 0, 2), _car.transform.position);
            Assert.False(_car.GetComponent<Rigidbody>().isKinematic);
            Assert.True(_carUi.activeSelf);
            Assert.Equal(Vector3.zero, BlinkersController.GetInstance().IndicatorLever.transform.localEulerAngles);
            Assert.Equal("Drive forward", _tips.Text.text);
            Assert.False(_states.Failed__Continue.enabled);
            Assert.False(LevelFailedController.WaitingForUserAction);
            Assert.False(Sound.EngineSoundSource.isPlaying);
            Player.RunSeconds(1.1f);
            Assert.True(Sound.EngineSoundSource.isPlaying);

            // The ad continue is offered once: the next fail shows the inactive sprite.
            _states.ShowLevelFailWindow("m_generic", _car);
            Assert.Same(_failed.InactiveSprite, _states.Failed__Continue.GetComponent<Image>().sprite);
        }

        [Fact]
        public void WithoutAnAdTheContinueShowsTheAdErrorAndRestartReloads()
        {
            // Offline before start, so no rewarded ad is available. The continue shows the ad
            // error over the still-open fail panel, and the error hides itself within 3.6 s.
            Player.SetNetwork(NetworkReachability.NotReachable);
            StartGame("lev_b3");
            _states.ShowLevelFailWindow("m_generic", _car);
            _btn["ContinueAd"].Click();

            Assert.True(_states.AdLoadErrorPanel.activeSelf);
            Assert.Equal("Ad not available", _states.AdLoadErrorPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
            Assert.True(_states.PanelFailed.activeSelf);
            Player.RunSeconds(3.6f);
            Assert.False(_states.AdLoadErrorPanel.activeSelf);

            _btn["FailRestart"].Click();
            Player.Frame();
            Assert.Equal("Game", Scene);
            Assert.False(LevelFailedController.WaitingForUserAction);
            Assert.False(_states.PanelFailed.activeSelf);
        }

        [Fact]
        public void InstructionsShowColouredTimedMessagesAndHints()
        {
            StartGame("lev_b3");
            Assert.Equal(new Vector2(0.25f, 0.65f), _tips.Panel.GetComponent<RectTransform>().anchorMin);
            Player.Frame();
            Assert.False(_tips.AnimatedFingerUpDown.activeSelf || _tips.AnimatedFingerSide.activeSelf);

            // A neutral message sets the text, colour and showInstruction flag and plays one
            // click. A danger message half a second later replaces it without another click. Its 2
            // s timer, not the old 1 s one, decides the end: the flag is still set 1 s after it
            // and cleared 2.1 s after it.
            _tips.ShowNeutral("drive_forward", 1);
            Assert.Equal("Drive forward", _tips.Text.text);
            Assert.Equal(Const.ColorNeutral, _tips.Panel.GetComponent<Image>().color);
            Assert.True(_tips.Animator.GetBool("showInstruction"));
            Assert.Equal(1, Clicks);
            Player.RunSeconds(0.5f);
            // A new message replaces the old one and its timer.
            _tips.ShowDanger("m_generic", 2);
            Assert.Equal(Const.ColorDanger, _tips.Panel.GetComponent<Image>().color);
            Assert.Equal(1, Clicks);
            Player.RunSeconds(1f);
            Assert.True(_tips.Animator.GetBool("showInstruction"));
            Player.RunSeconds(1.1f);
            Assert.False(_tips.Animator.GetBool("showInstruction"));

            var target = Make<Image>("Accelerator").gameObject;
            target.transform.position = new Vector3(100, 100, 0);
            _tips.ShowHintUpDownOn(target, InstructionController.FromTop);
            Player.Frame();
            Assert.True(_tips.AnimatedFingerUpDown.activeSelf);
            Assert.False(_tips.AnimatedFingerSide.activeSelf);
            // FromTop puts the finger 15% of the screen height above the target and turns it 180
            // degrees about z.
            Assert.Equal(new Vector3(100, 100 + Screen.height * 0.15f, 0), _tips.AnimatedFingerUpDown.transform.position);
            Assert.Equal(180f, _tips.AnimatedFingerUpDown.transform.eulerAngles.z, 2);
            // On the right: beside the 100-wide target, by the offset.
            _tips.ShowHintUpDownOn(target, InstructionController.FromTop, InstructionController.OnRight, 5);
            Assert.Equal(255f, _tips.AnimatedFingerUpDown.transform.position.x);
            _tips.HideHint();
            Player.Frame();
            Assert.False(_tips.AnimatedFingerUpDown.activeSelf);
        }

        [Fact]
        public void FinishingTheTutorialUnlocksLevelOne()
        {
            StartGame("lev_b0");
            _states.ShowInstructionCompleteWindow();
            Assert.True(_states.PanelInstructionComplete.activeSelf);
            // GameObject.Find locates the intro texts by name among active objects.
            Assert.Equal("Tutorial complete. Now play the levels.", GameObject.Find("Detail").GetComponent<Text>().text);
            Assert.Equal("Levels", GameObject.Find("StartText").GetComponent<Text>().text);
            // Finishing the tutorial leaves one level unlocked and plays one click.
            Assert.Equal(1, Settings.GetUnlockedLevel());
            Assert.Equal(1, Clicks);
        }

        [Theory]
        [InlineData("lev_b10", "e")]
        [InlineData("lev_a8", "n")]
        public void TrialPassShowsItsScreenAndSavesThePass(string level, string lang)
        {
            // The language is set before the scene is built, and only the matching pass image is
            // enabled.
            Loc.CurrentLang = lang;
            StartGame(level);
            _states.ShowTrialCompleteWindow();

            Assert.True(_states.PanelTrialPass.activeSelf);
            Assert.False(_states.PanelCompleted.activeSelf);
            Assert.True(GameStateController.GameComplete);
            Assert.True(Settings.GetTrialPass());
            // The trial level gets a stars key ending in "_s", and GameComplete and the saved
            // trial pass are both set.
            Assert.True(PlayerPrefs.HasKey(level + "_s"));
            bool car = level.StartsWith("lev_b");
            // Car trials show the Levels button; bike and scooter trials show the Main Menu button
            // instead.
            Assert.Equal(car, _trial.LevelsBtn.gameObject.activeSelf);
            Assert.Equal(!car, _trial.MainMenuBtn.gameObject.activeSelf);
            Assert.Equal(lang == "e", _trial.PassImageEn.enabled);
            Assert.Equal(lang == "n", _trial.PassImageNp.enabled);
        }

        [Fact]
        public void TrialEntryCheckSendsAnUnreadyPlayerBack()
        {
            // Only the trial scene and the main menu are registered. On fresh storage the entry
            // check shows its Not Ready message, and Ok returns to Menu-Main.
            GameObject panel = null;
            Player.AddScene("Trial", () =>
            {
                panel = Go("Message");
                var box = Go("Box", panel.transform);
                Make<Text>("Title", box.transform); Make<Text>("Body", box.transform); Make<Button>("Ok", box.transform);
                Make<CarTrialEntryCheck>("Check").messagePanel = panel;
            });
            Player.AddScene("Menu-Main", () => { });
            Player.Start();
            Player.Frame();
            var box2 = panel.transform.GetChild(0);
            Assert.Equal("Not Ready!", box2.GetChild(0).GetComponent<Text>().text);
            Assert.StartsWith("You are not ready for the Driving Trial.", box2.GetChild(1).GetComponent<Text>().text);
            box2.GetChild(2).GetComponent<Button>().Click();
            Player.Frame();
            Assert.Equal("Menu-Main", Scene);
        }
    }

    public class ShareTests : LevelFlowHost
    {
        Image _loading, _success, _fail;
        Image _share;

        void StartShare()
        {
            // screenshotTime is static. A frame captures only once it is true, and the capture
            // sets it back to false.
            ScreenshotCapture.screenshotTime = false;
            Player.AddScene("Game", () =>
            {
                Make<FacebookController>("Facebook");
                Make<ScreenshotCapture>("Capture");
                _loading = Make<Image>("Loading"); _success = Make<Image>("Success"); _fail = Make<Image>("Fail");
                foreach (var i in new[] { _loading, _success, _fail }) i.gameObject.SetActive(false);
                _share = Make<Image>("ShareShot");
                var share = _share.gameObject.AddComponent<ShareScreenshotonFb>();
                share.loadingImage = _loading; share.successImage = _success; share.failImage = _fail;
            });
            Player.Start();
            Player.Frame();
        }

        /// <summary>
        /// Screenshot path inside the test's own persistent data folder, which Host points at
        /// DataDir.
        /// </summary>
        string Shot => Path.Combine(Application.persistentDataPath, "screenshot1.png");

        [Fact]
        public void CapturedScreenIsUploadedAfterLoggingIn()
        {
            StartShare();
            Player.Frame();
            Assert.False(File.Exists(Shot));
            ScreenshotCapture.screenshotTime = true;
            Player.Frame();
            Assert.True(File.Exists(Shot));
            Assert.False(ScreenshotCapture.screenshotTime);

            // Starting logged out, the share click logs in, saves FacebookConnected as 1 and posts
            // to me/photos once. It then shows the success image, which is gone after about 2 s.
            Assert.False(Facebook.Unity.FB.IsLoggedIn);
            _share.GetComponent<Button>().Click();
            Player.Frame();
            Assert.True(Facebook.Unity.FB.IsLoggedIn);
            Assert.Equal(1, PlayerPrefs.GetInt("FacebookConnected"));
            Assert.Equal(new[] { "me/photos" }, Facebook.Unity.FB.Shared);
            Assert.False(_loading.gameObject.activeSelf);
            Assert.True(_success.gameObject.activeSelf);
            Player.RunSeconds(2.1f);
            Assert.False(_success.gameObject.activeSelf);
            Assert.False(_fail.gameObject.activeSelf);
        }

        [Fact]
        public void AFailedUploadShowsTheFailImageEvenWhenPaused()
        {
            StartShare();
            ScreenshotCapture.screenshotTime = true;
            Player.Frame();
            // Logged in but offline with time paused. The click shows the fail image at once, with
            // neither loading nor success, posts nothing and sets timeScale back to 1.
            Facebook.Unity.FB.LogInWithReadPermissions();
            Player.SetNetwork(NetworkReachability.NotReachable);
            Time.timeScale = 0f;

            _share.GetComponent<Button>().Click();
            Assert.True(_fail.gameObject.activeSelf);
            Assert.False(_success.gameObject.activeSelf || _loading.gameObject.activeSelf);
            Assert.Empty(Facebook.Unity.FB.Shared);
            Assert.Equal(1f, Time.timeScale);
            Player.RunSeconds(2.1f);
            Assert.False(_fail.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ShareButtonHidesWhileTheBikeIsActive(bool bikeActive)
        {
            GameObject button = null;
            Player.Build(() =>
            {
                var bike = Go("Bike", null, bikeActive);
                var share = Make<ShareBtnScript>("ShareBtn");
                share.bike = bike;
                button = share.gameObject;
            });
            // The share button stays visible for the first 0.9 s, and by 1.1 s it is hidden only
            // when the bike is active.
            Player.RunSeconds(0.9f);
            Assert.True(button.activeSelf);
            Player.RunSeconds(0.2f);
            Assert.Equal(!bikeActive, button.activeSelf);
        }
    }
}
