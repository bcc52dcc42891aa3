/*
 * Checks the game's ad, Facebook and Firebase topic behaviour by building small scenes in code and
 * driving them through the host's player, simulated network and game clock. Scene builders are
 * registered with Player.AddScene, and Player.Start followed by Frame, RunFrames or RunSeconds
 * runs them. Builders store what they create in fields such as _level and _panel, so a test always
 * reaches the objects of the scene loaded last, even after a reload. Tests switch
 * Player.SetNetwork between unreachable and reachable to check that a failed request is made again
 * on a later screen. Results are read back through PlayerPrefs, scene names, BannerView.All,
 * InterstitialAd.TotalShown, FB, FirebaseMessaging.Topics and the local server's request log.
 */
using System;
using System.Linq;
using BackgroundJobs;
using Cameras;
using Common;
using Facebook.Unity;
using Firebase.Messaging;
using GameStates;
using GoogleMobileAds.Api;
using MainMenu;
using OfflineAds.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The ads, Facebook and Firebase controllers, through the screens that call them.</summary>
    public class ServicesTests : Host
    {
        // ---- scene pieces ----------------------------------------------------------------------

        /// <summary>The objects kept across scenes: the sound manager and the ads manager.</summary>
        static void Managers()
        {
            // Every scene builder calls this, so each scene load creates another sound object and
            // another ads object. The tests that expect one AdsController or one BannerView after
            // a reload depend on the game keeping only one of them.
            var sound = Make<SoundController>("Sound");
            sound.gameObject.AddComponent<AudioSource>();
            sound.BgMusicSource = Make<AudioSource>("Music");
            sound.EngineSoundSource = Make<AudioSource>("Engine");
            Make<AdsController>("Ads");
        }

        /// <summary>Gives every empty public UI field of a script an object of its own, as the scene file wires them.</summary>
        static void Wire(MonoBehaviour script)
        {
            // Reflection takes the public fields and keeps only those still null, so a field
            // assigned before Wire is left as it is. Fields of other types, such as strings,
            // sprites and value types, are not touched.
            foreach (var f in script.GetType().GetFields().Where(f => f.GetValue(script) == null))
            {
                // A GameObject field gets a bare object named after the field. A field typed
                // exactly as Component is left null, because no concrete type is given to add.
                if (f.FieldType == typeof(GameObject)) f.SetValue(script, new GameObject(f.Name));
                else if (f.FieldType == typeof(Button))
                {
                    // A Button field gets an object that already carries an Image, so the button
                    // has a graphic like one placed in a scene.
                    var b = Make<Image>(f.Name).gameObject;
                    f.SetValue(script, b.AddComponent<Button>());
                }
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Component))
                    f.SetValue(script, new GameObject(f.Name).AddComponent(f.FieldType));
            }
        }

        /// <summary>
        /// Looks at every banner created so far, not just the newest one, so one shown banner
        /// anywhere makes this true.
        /// </summary>
        static bool BannerShown => BannerView.All.Any(b => b.IsShown);

        /// <summary>A bike level: its fail, error and complete panels, the camera, the instructions and the bike.</summary>
        sealed class Level
        {
            /// <summary>
            /// The GameStateController is wired first, and the continue button and error panel
            /// below are taken from its filled fields, so all three refer to the same objects the
            /// controller uses.
            /// </summary>
            public GameStateController States;
            public LevelFailedController Failed;
            public LevelCompletedController Completed;
            public GameObject Bike, ErrorPanel;
            public Text ErrorTitle;
            public Button Continue, Quit;
        }

        /// <summary>
        /// Builds the Game scene. It adds the managers, then the wired state controller with its
        /// continue, quit and ad-error controls, then the fail and complete panels, and finally the
        /// bike with its camera, instructions and bike UI.
        /// </summary>
        static Level BikeLevel()
        {
            var l = new Level();
            Managers();
            l.States = Make<GameStateController>("States");
            Wire(l.States);
            // The continue button is the controller's own Failed__Continue field. A test click on
            // it therefore runs OnClickContinueWithAds through the same button the controller
            // changes, for example when it swaps the sprite after the first use.
            l.Continue = l.States.Failed__Continue;
            l.Continue.onClick.AddListener(l.States.OnClickContinueWithAds);
            l.Quit = Make<Button>("Quit");
            l.Quit.onClick.AddListener(l.States.OnClickQuit);
            l.ErrorPanel = l.States.AdLoadErrorPanel;
            // The error panel holds a Box with Title and Message texts and an Ok button with a
            // Label. Ok is the only button under the panel, which lets the retry test find it with
            // GetComponentInChildren<Button>.
            var box = new GameObject("Box").transform;
            box.SetParent(l.ErrorPanel.transform);
            l.ErrorTitle = Make<Text>("Title", box);
            Make<Text>("Message", box);
            var ok = Make<Button>("Ok", box);
            Make<Text>("Label", ok.transform);
            ok.onClick.AddListener(l.States.RetryContinueWithAds);
            // Both panels start hidden, so a test can see that they become active only through the
            // fail and ad-error paths.
            l.ErrorPanel.SetActive(false);
            l.States.PanelFailed.SetActive(false);

            l.Failed = Make<LevelFailedController>("Failed");
            Wire(l.Failed);
            l.Completed = Make<LevelCompletedController>("Completed");
            Wire(l.Completed);
            // The share result images start hidden. The share tests expect exactly one of them to
            // turn on.
            l.Completed.SuccessImage.gameObject.SetActive(false);
            l.Completed.FailImage.gameObject.SetActive(false);

            l.Bike = new GameObject("Bike");
            // The Rigidbody lets the continue test check that the bike becomes kinematic while the
            // fail window is open and is released after continuing.
            l.Bike.AddComponent<Rigidbody>();
            var cam = Make<CameraFollow>("Camera");
            cam.CameraPositions = new[] { new GameObject("Back").transform };
            cam.OurCamera = Make<Camera>("Main Camera");
            cam.LookAt = l.Bike.transform;
            var instructions = Make<InstructionController>("Instructions");
            Wire(instructions);
            instructions.Animator = Make<Animator>("Anim");
            Make<BikeScooterControllers.BikeUiController>("BikeUi");
            return l;
        }

        /// <summary>The level of the scene loaded last.</summary>
        Level _level;

        /// <summary>
        /// Sets the vehicle, the level being played and the unlocked counter lev_a_u, then
        /// registers the Game scene and an empty Menu-Levels scene for quitting to. The defaults,
        /// lev_a3 with 3 unlocked, make the played level the newest unlocked one, which the topic
        /// test relies on. The return value is the first level only. After SceneManager reloads
        /// Game, tests must read _level, because the builder replaces it.
        /// </summary>
        Level StartLevel(string level = "lev_a3", int unlocked = 3)
        {
            Settings.SetCurrentVehicle("lev_a");
            PlayerPrefs.SetString("current_level", level);
            PlayerPrefs.SetInt("lev_a_u", unlocked);
            Player.AddScene("Game", () => _level = BikeLevel());
            Player.AddScene("Menu-Levels", () => { });
            Player.Start();
            Player.Frame();
            return _level;
        }

        /// <summary>The bike crashes away from its checkpoint and the level shows its fail window.</summary>
        static void Crash(Level l)
        {
            // The checkpoint is set at (5,0,7) and the bike is placed far from it at (40,0,2), so
            // a later restore shows up as a change of position. The assertion means every caller
            // begins with the fail window open.
            CheckPointUpdates.SetLastCheckpoint(new Vector3(5, 0, 7), Quaternion.identity);
            l.Bike.transform.position = new Vector3(40, 0, 2);
            l.States.ShowLevelFailWindow("m_crash", l.Bike);
            Assert.True(l.States.PanelFailed.activeSelf);
        }

        // ---- banner ----------------------------------------------------------------------------

        [Fact]
        public void BannerShowsOnTheLevelMenuAndHidesBackInTheMainMenu()
        {
            Settings.SetCurrentVehicle("lev_a");
            PlayerPrefs.SetInt("BikeFirstRun", 1);
            MainMenuController1 menu = null;
            Player.AddScene("Menu-Levels", () =>
            {
                Managers();
                var levels = Make<LevelMenuController>("Levels");
                Wire(levels);
                levels.BikeLevelsPanel.AddComponent<ScrollRect>();
                var viewport = new GameObject("Viewport").transform;
                viewport.SetParent(levels.BikeLevelsPanel.transform);
                var content = new GameObject("Content").transform;
                content.SetParent(viewport);
                // Adds nine level buttons, Level0 to Level8. Each has its own Image, a Text named
                // by its index, an Icon and six Star images under a Stars object.
                for (int i = 0; i <= 8; i++)
                {
                    var button = Make<Button>("Level" + i, content);
                    button.gameObject.AddComponent<Image>();
                    Make<Text>("" + i, button.transform);
                    Make<Image>("Icon", button.transform);
                    var stars = new GameObject("Stars").transform;
                    stars.SetParent(button.transform);
                    for (int s = 0; s < 6; s++) Make<Image>("Star" + s, stars);
                }
            });
            Player.AddScene("Menu-Main", () =>
            {
                Managers();
                Wire(Make<VehicleSelectionController>("Vehicles"));
                menu = Make<MainMenuController1>("Menu");
                Wire(menu);
            });
            // After one frame a banner is expected to be shown. Escape is then expected to reach
            // Menu-Main within two frames.
            Player.Start();
            Player.Frame();
            Assert.True(BannerShown);

            Input.Press(KeyCode.Escape);
            Player.RunFrames(2);
            Assert.Equal("Menu-Main", SceneManager.GetActiveScene().name);
            // A count of one means the main menu hid the banner that already existed rather than a
            // second banner being created.
            Assert.Equal(1, BannerView.All.Count);
            Assert.False(BannerShown);
            Assert.Null(Player.LastException);
        }

        [Fact]
        public void ABannerThatFailedOfflineShowsAfterARestartOnline()
        {
            Player.SetNetwork(NetworkReachability.NotReachable);
            Crash(StartLevel());
            Assert.False(BannerShown);

            // Restarted online: the ads manager kept from the first load asks for the banner again.
            Player.SetNetwork(NetworkReachability.ReachableViaLocalAreaNetwork);
            // Restart reloads Game, so BikeLevel runs again: Managers adds a second Ads object and
            // _level is replaced. The single-controller assertion expects one of the two ads
            // objects to be removed.
            _level.Failed.RestartLevel();
            Player.Frame();
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AdsController>());
            Crash(_level);
            Assert.True(BannerShown);
        }

        // ---- interstitial ----------------------------------------------------------------------

        [Theory]
        [InlineData(3, 0)]
        [InlineData(4, 1)]
        public void QuittingALevelShowsAnInterstitialOnlyPastLevelThree(int unlocked, int shown)
        {
            // Both rows quit the same level, lev_a2, and differ only in the counter lev_a_u. The
            // threshold therefore follows the counter: 3 gives no interstitial and 4 gives one.
            var l = StartLevel("lev_a2", unlocked);
            l.Quit.Click();
            Player.Frame();
            Assert.Equal("Menu-Levels", SceneManager.GetActiveScene().name);
            Assert.Equal(shown, InterstitialAd.TotalShown);
        }

        [Fact]
        public void AnInterstitialThatFailedOfflineIsRequestedAgainOnTheNextQuit()
        {
            Player.SetNetwork(NetworkReachability.NotReachable);
            // Five levels are unlocked, so the threshold is passed, and only the missing network
            // keeps the count at zero.
            StartLevel("lev_a2", 5).Quit.Click();
            Player.Frame();
            Assert.Equal(0, InterstitialAd.TotalShown);

            // Online again: the first quit asks for a new ad, the one after shows it.
            Player.SetNetwork(NetworkReachability.ReachableViaCarrierDataNetwork);
            for (int i = 0; i < 2; i++)
            {
                // Each pass loads Game again and quits through the new _level. Across the two
                // online quits exactly one interstitial is expected to be shown.
                SceneManager.LoadScene("Game");
                Player.Frame();
                _level.Quit.Click();
                Player.Frame();
            }
            Assert.Equal(1, InterstitialAd.TotalShown);
        }

        // ---- rewarded continue -----------------------------------------------------------------

        [Fact]
        public void ContinueThroughARewardedAdPutsTheBikeBackAtTheLastCheckpoint()
        {
            var l = StartLevel();
            Crash(l);
            Assert.True(BannerShown);
            // While the fail window is open the bike is expected to be kinematic and the banner to
            // be shown.
            Assert.True(l.Bike.GetComponent<Rigidbody>().isKinematic);

            l.Continue.Click();
            Assert.False(l.States.PanelFailed.activeSelf);
            // Continuing puts the bike back at Crash's checkpoint (5,0,7), closes the fail window,
            // turns physics back on, clears the waiting flag and hides the banner.
            Assert.Equal(new Vector3(5, 0, 7), l.Bike.transform.position);
            Assert.False(l.Bike.GetComponent<Rigidbody>().isKinematic);
            Assert.False(LevelFailedController.WaitingForUserAction);
            Assert.False(BannerShown);
            Assert.False(l.ErrorPanel.activeSelf);

            // The ad continue is offered once: the next fail shows the button inactive.
            Crash(l);
            // On the second fail the continue button's Image is expected to carry the fail
            // controller's InactiveSprite.
            Assert.Same(l.Failed.InactiveSprite, l.Continue.GetComponent<Image>().sprite);
            Assert.Null(Player.LastException);
        }

        [Fact]
        public void ContinueOfflineShowsTheAdErrorPanelWhoseCloseAndRetryWork()
        {
            Player.SetNetwork(NetworkReachability.NotReachable);
            var l = StartLevel();
            Crash(l);
            l.Continue.Click();
            Assert.True(l.ErrorPanel.activeSelf);
            // The title is expected to be the localized text for ad_error_title, while the fail
            // window stays open behind the error panel.
            Assert.Equal(Loc.Text["ad_error_title"].ToString(), l.ErrorTitle.text);
            Assert.True(l.States.PanelFailed.activeSelf);

            // Close cuts the 3.5 s display short and the panel stays closed.
            l.States.CloseFailedToLoadAd();
            Assert.False(l.ErrorPanel.activeSelf);
            // Four seconds passes the 3.5 s auto-hide, which shows the pending timer does not open
            // the closed panel again.
            Player.RunSeconds(4f);
            Assert.False(l.ErrorPanel.activeSelf);

            // Back online: the first try asks for a new video, the retry on the panel finds it ready.
            Player.SetNetwork(NetworkReachability.ReachableViaLocalAreaNetwork);
            l.Continue.Click();
            Assert.True(l.ErrorPanel.activeSelf);
            // The Ok button under the panel calls RetryContinueWithAds. Once online, it is
            // expected to find the video ready and complete the continue as in the online test.
            l.ErrorPanel.GetComponentInChildren<Button>().Click();
            Assert.False(l.ErrorPanel.activeSelf);
            Assert.False(l.States.PanelFailed.activeSelf);
            Assert.Equal(new Vector3(5, 0, 7), l.Bike.transform.position);
        }

        [Fact]
        public void TheAdErrorPanelHidesItselfAfterThreeAndAHalfSeconds()
        {
            Player.SetNetwork(NetworkReachability.NotReachable);
            var l = StartLevel();
            Crash(l);
            l.Continue.Click();
            // At 3.3 s the panel is still shown. At 3.7 s, which is past 3.5 s, it is hidden and
            // the fail window stays open.
            Player.RunSeconds(3.3f);
            Assert.True(l.ErrorPanel.activeSelf);
            Player.RunSeconds(0.4f);
            Assert.False(l.ErrorPanel.activeSelf);
            Assert.True(l.States.PanelFailed.activeSelf);
        }

        // ---- Facebook connect ------------------------------------------------------------------

        FacebookConnectPanel _panel;

        /// <summary>
        /// Builds the main menu with a connect panel carrying FacebookConnectPanel and
        /// FacebookControllerMini, and gives that panel to the menu as its FacebookPanel. _panel is
        /// replaced on each load, so after a reload it holds the new panel.
        /// </summary>
        FacebookConnectPanel MainMenuWithConnectPanel()
        {
            Player.AddScene("Menu-Main", () =>
            {
                Managers();
                Wire(Make<VehicleSelectionController>("Vehicles"));
                var menu = Make<MainMenuController1>("Menu");
                Wire(menu);
                _panel = Make<FacebookConnectPanel>("FacebookPanel");
                _panel.gameObject.AddComponent<FacebookControllerMini>();
                Wire(_panel);
                menu.FacebookPanel = _panel.gameObject;
            });
            Player.Start();
            Player.Frame();
            return _panel;
        }

        [Fact]
        public void ConnectingFacebookFromTheMainMenuPanelRecordsTheConnection()
        {
            var panel = MainMenuWithConnectPanel();
            Assert.True(panel.gameObject.activeSelf);
            // Startup is expected to have subscribed the Installed topic.
            Assert.Contains("Installed", FirebaseMessaging.Topics);

            panel.OnClickConnect();
            Assert.False(panel.gameObject.activeSelf);
            Assert.True(FB.IsLoggedIn);
            Assert.Equal(1, PlayerPrefs.GetInt("FacebookConnected", 0));

            // A connected player is not asked again.
            SceneManager.LoadScene("Menu-Main");
            Player.RunFrames(2);
            // The reload produced a new panel, and it stays hidden because FacebookConnected is
            // already 1.
            Assert.NotSame(panel, _panel);
            Assert.False(_panel.gameObject.activeSelf);
        }

        [Fact]
        public void AFacebookLoginThatFailsLeavesThePlayerUnconnected()
        {
            var panel = MainMenuWithConnectPanel();
            // Going offline after the menu has loaded makes the login fail. The panel still
            // closes, but no connection is recorded.
            Player.SetNetwork(NetworkReachability.NotReachable);
            panel.OnClickConnect();
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(FB.IsLoggedIn);
            Assert.Equal(0, PlayerPrefs.GetInt("FacebookConnected", 0));
        }

        // ---- sharing a completed level ---------------------------------------------------------

        Level CompletedLevel()
        {
            // Gender F and level 3 of lev_a3 appear again in the expected share link. The 14.5 s
            // run gives the 00:12 time that the share test checks, so changing it changes both the
            // time text and the link.
            PlayerPrefs.SetString("pref_gender", "F");
            Settings.SetCurrentVehicle("lev_a");
            PlayerPrefs.SetString("current_level", "lev_a3");
            PlayerPrefs.SetInt("lev_a_u", 3);
            Level l = null;
            Player.AddScene("Game", () =>
            {
                l = BikeLevel();
                // The full FacebookController is added here. The offline share test reaches it
                // through FacebookController.Instance.
                new GameObject("Facebook").AddComponent<FacebookController>();
            });
            Player.Start();
            Player.RunSeconds(14.5f);
            l.States.ShowLevelCompleteWindow();
            return l;
        }

        [Fact]
        public void SharingACompletedLevelLogsInFirstThenSharesItsLinkAndShowsSuccess()
        {
            var l = CompletedLevel();
            Assert.True(l.States.PanelCompleted.activeSelf);
            Assert.Equal("00:12", l.Completed.LevelTimeText.text);

            l.Completed.OnClickFacebookShare();
            Player.RunFrames(2);
            Assert.True(FB.IsLoggedIn);
            Assert.Equal(1, PlayerPrefs.GetInt("FacebookConnected", 0));
            // Exactly one link is expected to be shared. It carries the level, the 00:12 time and
            // gender F from CompletedLevel, along with stars and progress values produced by the
            // game.
            Assert.Equal(new[] { "https://games.example/api/nepal-driving-test/level-complete/?category=A&level=3&stars=2&time=00:12&progress=9&gender=F" }, FB.Shared);
            Assert.True(l.Completed.SuccessImage.gameObject.activeSelf);
            Assert.False(l.Completed.FailImage.gameObject.activeSelf);

            // The success image is expected to hide again within about two seconds.
            Player.RunSeconds(2.1f);
            Assert.False(l.Completed.SuccessImage.gameObject.activeSelf);
            Assert.Null(Player.LastException);
        }

        [Fact]
        public void SharingWhileLoggedInButOfflineShowsTheFailImage()
        {
            var l = CompletedLevel();
            // The player logs in while still online, and only the share runs offline. The failure
            // therefore comes from sharing, not from login.
            FacebookController.Instance.FBlogin();
            Player.SetNetwork(NetworkReachability.NotReachable);

            l.Completed.OnClickFacebookShare();
            Player.Frame();
            Assert.Empty(FB.Shared);
            Assert.True(l.Completed.FailImage.gameObject.activeSelf);
            Assert.False(l.Completed.SuccessImage.gameObject.activeSelf);
        }

        // ---- topics on unlocking ---------------------------------------------------------------

        [Fact]
        public void CompletingTheNewestLevelUnlocksTheNextAndMovesTheTopics()
        {
            // Completing lev_a3, the newest of 3 unlocked levels, is expected to raise the counter
            // to 4. It also leaves exactly one topic, lev_a4: both lev_a3 and Installed are
            // removed.
            FirebaseMessaging.Topics.Add("Installed");
            FirebaseMessaging.Topics.Add("lev_a3");
            var l = StartLevel();
            Player.RunSeconds(10f);
            l.States.ShowLevelCompleteWindow();
            Assert.Equal(4, PlayerPrefs.GetInt("lev_a_u"));
            Assert.Equal(new[] { "lev_a4" }, FirebaseMessaging.Topics);
        }

        [Fact]
        public void ReplayingAnEarlierLevelKeepsTheCounterAndSubscribesTheNewestLevel()
        {
            // Replaying lev_a1 leaves the counter at 3, yet the topics become exactly lev_a3, with
            // Installed removed as well.
            FirebaseMessaging.Topics.Add("Installed");
            var l = StartLevel("lev_a1", 3);
            Player.RunSeconds(10f);
            l.States.ShowLevelCompleteWindow();
            Assert.Equal(3, PlayerPrefs.GetInt("lev_a_u"));
            Assert.Equal(new[] { "lev_a3" }, FirebaseMessaging.Topics);
        }

        // ---- downloaded ads --------------------------------------------------------------------

        // Offline, or a feed, video or image that fails: no ad shows, and the next screen fetches it again.
        [Theory]
        [InlineData(null, null)]
        [InlineData("/videoAds/localAds.json", null)]
        [InlineData("/videoAds/localAds.json", "<html>")]
        [InlineData("/videoAds/ad.mp4", null)]
        [InlineData("/videoAds/ad.png", null)]
        public void AFailedAdDownloadShowsNothingAndTheNextScreenFetchesItAgain(string path, string body)
        {
            // The server hosts both the full-screen feed, localAds.json, and the LocalAds feed,
            // android-ads.json. Each points at the same video and 3×2 PNG.
            const string link = "https://play.example/app", ad = "https://videoads.example/videoAds/ad.";
            using var server = new LocalServer("videoads.example", "games.example");
            server.Put("/videoAds/ad.mp4", new byte[] { 9, 8, 7 });
            server.Put("/videoAds/ad.png", new Texture2D(3, 2).EncodeToPNG());
            server.Put("/videoAds/localAds.json", $"[{{\"videoLink\":\"{ad}mp4\",\"imageLink\":\"{ad}png\",\"playstoreLink\":\"{link}\"}}]");
            server.Put("/api/nepal-driving-test/bigyapan/android-ads.json", $"[{{\"video\":\"{ad}mp4\",\"image\":\"{ad}png\",\"link\":\"{link}\"}}]");
            // The intact content is saved before it is broken, so it can be put back once the
            // network is restored.
            var good = path == null ? null : server.Files[path];
            // A null path means the device is offline. A null body removes the file from the
            // server. Otherwise the file is replaced with an unusable body.
            if (path == null) Player.SetNetwork(NetworkReachability.NotReachable);
            else if (body == null) server.Files.TryRemove(path, out _);
            else server.Put(path, body);
            // These statics persist between tests, so they are reset before the scene starts.
            LocalAds.LocalAdDisplayed = false;
            Handheld.PlayedMovies.Clear();
            FullScreenAdLoader loader = null;
            LocalAds local = null;
            Player.AddScene("Menu", () =>
            {
                var card = new GameObject("Card");
                Make<Image>("AdImage", card.transform);
                loader = Make<FullScreenAdLoader>("Ads");
                loader.RewardedInstallCard = card;
                local = Make<LocalAds>("LocalAds");
                local.InstallCard = new GameObject("LocalCard");
                Make<Image>("AdImage", local.InstallCard.transform);
                local.VideoBoxImg = new GameObject("Box");
                Make<RawImage>("Video", local.VideoBoxImg.transform);
            });
            Player.Start();
            Player.RunSeconds(3f);
            Assert.Empty(Handheld.PlayedMovies);
            // LocalAds is expected to get a VideoPlayer only in the feed-failure row. The offline
            // row and the missing video or image rows give it none.
            Assert.Equal(path != null && path.EndsWith(".json"), local.GetComponent<UnityEngine.Video.VideoPlayer>() != null);

            Player.SetNetwork(NetworkReachability.ReachableViaLocalAreaNetwork);
            // With the file restored and the network back, reloading Menu is expected to play the
            // stored video exactly once. InstallAps is then expected to open the feed's store
            // link.
            if (path != null) server.Put(path, good);
            SceneManager.LoadScene("Menu");
            Player.RunSeconds(1f);
            Assert.Equal(new[] { CustomAdManager.Instance.videoPath }, Handheld.PlayedMovies);
            loader.InstallAps();
            Assert.Equal(new[] { link }, Application.OpenedUrls);
        }
    }
}
