/*
 * SyncTests drives PersistentScript1.Sync from a menu button against a local server. Sync reads
 * version.txt, downloads and extracts the zip package when the version is newer or the quiz file
 * is missing, and downloads the category images named in the quiz JSON. It records FileVersion and
 * clears Downloading only after a delay. AdTests serves a video, a 3×2 PNG and two ad feeds, then
 * checks how the box, full-screen, local and streaming video components fetch, store, show and
 * close ads. Both classes dispose the server before the host.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Common;
using OfflineAds.Scripts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    /// <summary>The sync button downloading the offline quiz package (PersistentScript1.Sync).</summary>
    public class SyncTests : Host
    {
        const string Api = "/api/nepal-driving-test/";
        const string CatUrl = "https://files-host.example/drivingFiles/categoryImages/";
        static readonly byte[] QImage = { 1, 2, 3 }, CatImage = { 4, 5 };

        /// <summary>
        /// The server answers for two hosts: the game API and the file host that category images
        /// are downloaded from.
        /// </summary>
        readonly LocalServer _server = new LocalServer("games.example", "files-host.example");
        Button _syncButton;

        /// <summary>
        /// Every file the sync writes is expected under Resources/OfflineData in the host's data
        /// folder.
        /// </summary>
        string Offline(string name) => Path.Combine(DataDir, "Resources/OfflineData", name);

        /// <summary>
        /// Builds the package in memory with every entry under a zipTest folder. The parameters let
        /// tests put an escaping name into the question image or the category URL, or leave out
        /// LongQA.json to make the package unusable.
        /// </summary>
        static byte[] Package(string questionImage = "q1.png", string catImage = CatUrl + "cat1.png", bool withLongQa = true)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
            {
                void Add(string name, byte[] data) { using var s = zip.CreateEntry("zipTest/" + name).Open(); s.Write(data, 0, data.Length); }
                void AddText(string name, string text) => Add(name, Encoding.UTF8.GetBytes(text));
                // newNoImg.json is wrapped in an array. The newer-version test expects it stored
                // as the inner object, so "[{...}]" is saved as "{...}".
                AddText("JsonFiles/newNoImg.json", "[{\"Categories\":[{\"catImagePath\":\"" + catImage + "\",\"questions\":[{\"q\":\"a\"}]}]}]");
                AddText("JsonFiles/quizQs+Image.json", "{\"Categories\":[{\"catImagePath\":\"" + CatUrl + "cat2.png\",\"questions\":[{\"ImagePath\":\"" + questionImage + "\"}]}]}");
                if (withLongQa) AddText("JsonFiles/LongQA.json", "[{\"long\":1}]");
                AddText("JsonFiles/messages.json", "[\"tip\"]");
                Add("QuestionImages/q1.png", QImage);
            }
            return ms.ToArray();
        }

        void Serve(string version, byte[] package)
        {
            // Serves the version, the package and both category images at the paths that CatUrl's
            // cat1.png and cat2.png resolve to.
            _server.Put(Api + "version.txt", version);
            _server.Put(Api + "zipTest.zip", package);
            _server.Put("/drivingFiles/categoryImages/cat1.png", CatImage);
            _server.Put("/drivingFiles/categoryImages/cat2.png", CatImage);
        }

        // The scene holds the persistent sync object and the menu's sync button wired to its Sync.
        void StartScene()
        {
            // A fresh PersistentScript1 and its button are created on each scene load. _syncButton
            // is therefore valid only for the scene loaded last.
            Player.AddScene("Menu", () =>
            {
                var sync = Make<PersistentScript1>("Persistent");
                _syncButton = Make<Button>("SyncButton");
                _syncButton.onClick.AddListener(sync.Sync);
            });
            Player.Start();
            Player.Frame();
        }

        void OldData(float version)
        {
            // Simulates an earlier install: a stored version, a Downloading flag that was left
            // set, and an old quiz file. Every test expects Downloading to end at 0.
            PlayerPrefs.SetFloat("FileVersion", version);
            PlayerPrefs.SetInt("Downloading", 1);
            Directory.CreateDirectory(Offline(""));
            File.WriteAllText(Offline("newNoImg.json"), "old");
        }

        bool ZipRequested => _server.Requests.Contains(Api + "zipTest.zip");

        /// <summary>
        /// The server is disposed before the host's own cleanup.
        /// </summary>
        public override void Dispose() { _server.Dispose(); base.Dispose(); }

        [Fact]
        public void NewerVersionStoresPackageAndImagesThenRecordsVersion()
        {
            Serve("1.5", Package());
            StartScene();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma-decimal device still reads "1.5"
            // The culture is restored in finally, so a failing sync cannot leave later tests on
            // comma decimals.
            try { _syncButton.Click(); Player.Frame(); }
            finally { CultureInfo.CurrentCulture = culture; }

            Assert.Null(Player.LastException);
            Assert.Equal(1, PlayerPrefs.GetInt("Downloading"));
            // The quiz file with no images is stored unwrapped. quizQs+Image.json becomes new.json
            // and LongQA.json becomes LongQAOffline.json.
            Assert.Equal("{\"Categories\":[{\"catImagePath\":\"" + CatUrl + "cat1.png\",\"questions\":[{\"q\":\"a\"}]}]}", File.ReadAllText(Offline("newNoImg.json")));
            Assert.StartsWith("{\"Categories\"", File.ReadAllText(Offline("new.json")));
            Assert.Equal("[{\"long\":1}]", File.ReadAllText(Offline("LongQAOffline.json")));
            Assert.Equal("[\"tip\"]", File.ReadAllText(Offline("messages.json")));
            Assert.Equal(QImage, File.ReadAllBytes(Offline("OfflineImages/q1.png")));
            // Category images go under SubCategoryImages, named after the last part of their URL.
            Assert.Equal(CatImage, File.ReadAllBytes(Offline("OfflineImages/SubCategoryImages/cat1.png")));
            Assert.Equal(CatImage, File.ReadAllBytes(Offline("OfflineImages/SubCategoryImages/cat2.png")));
            // Right after extraction the version is still unset. Both it and the Downloading flag
            // change only after the delay checked below.
            Assert.Equal(0f, PlayerPrefs.GetFloat("FileVersion"));

            Player.RunSeconds(9.1f);
            Assert.Equal(1.5f, PlayerPrefs.GetFloat("FileVersion"));
            Assert.Equal(0, PlayerPrefs.GetInt("Downloading"));
            // After the delay the temporary OfflineZipFile folder is expected to be gone.
            Assert.False(Directory.Exists(Path.Combine(DataDir, "Resources/OfflineZipFile")));
        }

        // An equal version downloads nothing, unless the stored quiz file is missing.
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void EqualVersionDownloadsOnlyWhenQuizFileIsMissing(bool quizFileStored, bool downloads)
        {
            // The server version "2" equals the stored 2f, so the package is fetched only when
            // newNoImg.json has been deleted.
            Serve("2", Package());
            OldData(2f);
            if (!quizFileStored) File.Delete(Offline("newNoImg.json"));
            StartScene();
            _syncButton.Click();
            Player.RunSeconds(9.1f);

            Assert.Equal(downloads, ZipRequested);
            Assert.Equal(downloads, File.Exists(Offline("messages.json")));
            Assert.Equal(0, PlayerPrefs.GetInt("Downloading"));
            Assert.Equal(2f, PlayerPrefs.GetFloat("FileVersion"));
        }

        [Fact]
        public void UnreachableServerKeepsOldDataAndClearsDownloading()
        {
            Serve("2", Package());
            OldData(1f);
            StartScene();
            Player.SetNetwork(NetworkReachability.NotReachable);
            _syncButton.Click();
            Player.Frame();

            // With no network, not even version.txt is requested. The old file and version stay,
            // but Downloading is still cleared.
            Assert.Empty(_server.Requests);
            Assert.Equal("old", File.ReadAllText(Offline("newNoImg.json")));
            Assert.Equal(1f, PlayerPrefs.GetFloat("FileVersion"));
            Assert.Equal(0, PlayerPrefs.GetInt("Downloading"));
        }

        [Fact]
        public void BrokenPackageKeepsOldVersionAndNextSyncRetries()
        {
            // Without LongQA.json the run is expected to fail before recording the version. The
            // stored version stays at 1.
            Serve("2", Package(withLongQa: false));
            OldData(1f);
            StartScene();
            _syncButton.Click();
            Player.RunSeconds(10f);
            Assert.Equal(1f, PlayerPrefs.GetFloat("FileVersion"));
            Assert.False(File.Exists(Offline("LongQAOffline.json")));

            // The extracts of the failed run are still there; the retry extracts over them.
            Player.LastException = null;
            _server.Put(Api + "zipTest.zip", Package());
            _syncButton.Click();
            Player.RunSeconds(9.1f);
            Assert.Null(Player.LastException);
            Assert.Equal(2f, PlayerPrefs.GetFloat("FileVersion"));
            Assert.Equal("[{\"long\":1}]", File.ReadAllText(Offline("LongQAOffline.json")));
        }

        // A packaged question image read from outside its folder, and a downloaded category image
        // written outside its folder, are both skipped; the rest of the sync goes on.
        [Theory]
        [InlineData("../JsonFiles/messages.json", CatUrl + "cat1.png", "OfflineData/JsonFiles/messages.json")]
        [InlineData("q1.png", CatUrl + "../evil.png", "OfflineData/OfflineImages/evil.png")]
        public void ImageNamePointingOutsideItsFolderIsSkipped(string questionImage, string catImage, string escaped)
        {
            // In the first row, a question image copied into OfflineImages as
            // ../JsonFiles/messages.json would land at OfflineData/JsonFiles/messages.json. In the
            // second row, categoryImages/../evil.png resolves on the server to
            // /drivingFiles/evil.png, which is served, and would be written as
            // SubCategoryImages/../evil.png, that is OfflineImages/evil.png.
            Serve("2", Package(questionImage, catImage));
            _server.Put("/drivingFiles/evil.png", CatImage);
            StartScene();
            _syncButton.Click();
            Player.RunSeconds(9.1f);

            Assert.False(File.Exists(Path.Combine(DataDir, "Resources", escaped)));
            Assert.Null(Player.LastException);
            // Skipping the escaping name does not stop the sync, so version 2 is still recorded.
            Assert.Equal(2f, PlayerPrefs.GetFloat("FileVersion"));
        }
    }

    /// <summary>The downloaded ads: CustomAdManager with its box and full-screen loaders, LocalAds, VideoStreaming.</summary>
    public class AdTests : Host
    {
        const string Link = "https://play.example/app";
        /// <summary>
        /// The PNG is 3×2, which is why the sprite assertions expect Rect(0, 0, 3, 2).
        /// </summary>
        static readonly byte[] Png = new Texture2D(3, 2).EncodeToPNG(), Video = { 9, 8, 7 };

        readonly LocalServer _server = new LocalServer("videoads.example", "games.example");

        public AdTests()
        {
            // These statics and the played-movie list persist between tests, so each test starts
            // them cleared.
            LocalAds.LocalAdDisplayed = false;
            LocalAds.LocalAdPlaying = false;
            Handheld.PlayedMovies.Clear();
            _server.Put("/videoAds/ad.mp4", Video);
            _server.Put("/videoAds/ad.png", Png);
            // This full-screen feed uses the keys videoLink, imageLink and playstoreLink.
            _server.Put("/videoAds/localAds.json", "[{\"videoLink\":\"https://videoads.example/videoAds/ad.mp4\"," +
                "\"imageLink\":\"https://videoads.example/videoAds/ad.png\",\"playstoreLink\":\"" + Link + "\"}]");
        }

        public override void Dispose() { _server.Dispose(); base.Dispose(); }

        // A card whose first child is the ad image, then an install and a close button.
        static (GameObject card, Button install, Button close) Card(System.Func<UnityEngine.Events.UnityAction> install, System.Func<UnityEngine.Events.UnityAction> close)
        {
            var card = new GameObject("InstallCard");
            Make<Image>("AdImage", card.transform);
            var i = Make<Button>("Install", card.transform);
            var c = Make<Button>("Close", card.transform);
            i.onClick.AddListener(() => install()());
            c.onClick.AddListener(() => close()());
            return (card, i, c);
        }

        [Fact]
        public void BoxAdFetchesCustomAdPlaysItAndOpensItsLink()
        {
            RawImage raw = null;
            Player.AddScene("Menu", () =>
            {
                var box = new GameObject("VideoBox");
                raw = Make<RawImage>("Video", box.transform);
                box.AddComponent<BoxAdLoader>();
            });
            Player.Start();
            Player.Frame();

            var manager = CustomAdManager.Instance;
            // After one frame the ad is expected to be ready, with its store link and availability
            // flag saved and the video and image stored at the manager's paths.
            Assert.True(manager.isCustomAdReady);
            Assert.False(manager.fetchingInProgress);
            Assert.Equal(Link, PlayerPrefs.GetString("appLink"));
            Assert.Equal(1, PlayerPrefs.GetInt("offlineAdAvailable"));
            Assert.Equal(Video, File.ReadAllBytes(manager.videoPath));
            Assert.Equal(Png, File.ReadAllBytes(manager.imagePath));

            // After about three seconds a looping VideoPlayer on the box is expected to play the
            // stored video into the RawImage. Clicking the box is expected to open the store link.
            Player.RunSeconds(3.1f);
            var player = raw.transform.parent.GetComponent<VideoPlayer>();
            Assert.Equal(manager.videoPath, player.url);
            Assert.Same(player.texture, raw.texture);
            Assert.True(player.isPlaying && player.isLooping);

            raw.transform.parent.GetComponent<Button>().Click();
            Assert.Equal(new[] { Link }, Application.OpenedUrls);
        }

        [Fact]
        public void FullScreenAdShowsOncePerSessionWithInstallCard()
        {
            FullScreenAdLoader loader = null;
            Button install = null, close = null;
            GameObject card = null;
            // The same builder makes both scenes and rebinds card, install, close and loader to
            // the newest scene's objects.
            void Build()
            {
                (card, install, close) = Card(() => loader.InstallAps, () => loader.OnRewardedVideoComplete);
                loader = Make<FullScreenAdLoader>("Ads");
                loader.RewardedInstallCard = card;
            }
            Player.AddScene("Menu", Build);
            Player.AddScene("Menu2", Build);
            Player.Start();
            Player.Frame();
            Assert.False(card.activeSelf);
            // The first frame plays the stored video through Handheld, with the card still hidden.
            // The card's image is the 3×2 PNG, and the card shows by 0.2 s.
            Assert.Equal(new[] { CustomAdManager.Instance.videoPath }, Handheld.PlayedMovies);
            var sprite = card.transform.GetChild(0).GetComponent<Image>().sprite;
            Assert.Equal(new Rect(0, 0, 3, 2), sprite.rect);

            Player.RunSeconds(0.2f);
            Assert.True(card.activeSelf);
            install.Click();
            Assert.Equal(new[] { Link }, Application.OpenedUrls);
            close.Click();
            Assert.False(card.activeSelf);

            // The second scene is expected to show no card, play no second video and leave the
            // feed fetched once. The full-screen ad is shown once per session.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu2");
            Player.RunSeconds(2f);
            Assert.False(card.activeSelf);
            Assert.Single(Handheld.PlayedMovies);
            Assert.Equal(1, _server.Requests.Count(r => r == "/videoAds/localAds.json"));
        }

        [Fact]
        public void OfflineFullScreenAdFetchesNothingAndShowsNothing()
        {
            Player.SetNetwork(NetworkReachability.NotReachable);
            GameObject card = null;
            Player.AddScene("Menu", () =>
            {
                card = Card(() => null, () => null).card;
                Make<FullScreenAdLoader>("Ads").RewardedInstallCard = card;
            });
            Player.Start();
            Player.RunSeconds(3f);

            // Offline, no request is made, the manager is not ready and offlineAdAvailable stays
            // 0.
            Assert.Empty(_server.Requests);
            Assert.False(card.activeSelf);
            Assert.Empty(Handheld.PlayedMovies);
            Assert.False(CustomAdManager.Instance.isCustomAdReady);
            Assert.Equal(0, PlayerPrefs.GetInt("offlineAdAvailable"));
        }

        /// <summary>
        /// The LocalAds feed uses the keys video, image and link.
        /// </summary>
        const string LocalFeed = "/api/nepal-driving-test/bigyapan/android-ads.json";

        (LocalAds ads, GameObject card, Button install, Button close, GameObject box, RawImage raw) StartLocalAds()
        {
            // The card's own close button is replaced in the returned tuple by a Close on the
            // video box, which calls OnRewardedVideoComplete. Install calls LocalAds.InstallAps
            // once the component exists.
            LocalAds ads = null;
            (GameObject card, Button install, Button close) c = default;
            GameObject box = null;
            RawImage raw = null;
            Player.AddScene("Menu", () =>
            {
                c = Card(() => ads.InstallAps, () => null);
                box = new GameObject("VideoBox");
                raw = Make<RawImage>("Video", box.transform);
                var boxClose = Make<Button>("Close", box.transform);
                boxClose.onClick.AddListener(() => ads.OnRewardedVideoComplete());
                c.close = boxClose;
                ads = Make<LocalAds>("LocalAds");
                ads.InstallCard = c.card;
                ads.VideoBoxImg = box;
            });
            Player.Start();
            Player.Frame();
            return (ads, c.card, c.install, c.close, box, raw);
        }

        [Fact]
        public void LocalAdsDownloadShowVideoBoxAndInstallCardOpenLinkAndClose()
        {
            _server.Put(LocalFeed, "[{\"video\":\"https://videoads.example/videoAds/ad.mp4\"," +
                "\"image\":\"https://videoads.example/videoAds/ad.png\",\"link\":\"" + Link + "\"}]");
            var (ads, card, install, close, box, raw) = StartLocalAds();
            var dir = Path.Combine(DataDir, "LocalAds");
            // LocalAds is expected to store the video as video.mp4 and the image as image, with no
            // extension, under LocalAds in the data folder.
            Assert.Equal(Video, File.ReadAllBytes(Path.Combine(dir, "video.mp4")));
            Assert.Equal(Png, File.ReadAllBytes(Path.Combine(dir, "image")));
            Assert.Equal(Link, PlayerPrefs.GetString("appLink"));
            Assert.Equal(new Rect(0, 0, 3, 2), card.transform.GetChild(0).GetComponent<Image>().sprite.rect);
            Assert.False(box.activeSelf);

            // After 1.6 s the video box, the card and playback are expected to be on.
            Player.RunSeconds(1.6f);
            Assert.Null(Player.LastException);
            var player = ads.GetComponent<VideoPlayer>();
            Assert.True(box.activeSelf && card.activeSelf && player.isPlaying && LocalAds.LocalAdPlaying);
            Assert.Same(player.texture, raw.texture);

            // A click on the box and the install button each open the link, which gives two
            // entries. Install also hides the card.
            box.GetComponent<Button>().Click();
            install.Click();
            Assert.Equal(new[] { Link, Link }, Application.OpenedUrls);
            Assert.False(card.activeSelf);

            // Close marks the ad as displayed, but the box stays until the video finishes. A
            // reload then does not fetch the feed again.
            close.Click(); // the close on the video box
            Assert.True(LocalAds.LocalAdDisplayed);
            player.Finish();
            Assert.False(box.activeSelf);
            Assert.False(LocalAds.LocalAdPlaying);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
            Player.RunSeconds(2f);
            Assert.Equal(1, _server.Requests.Count(r => r == LocalFeed));
        }

        // Offline nothing is requested; a feed entry without its link is logged and shows nothing.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LocalAdsWithoutNetworkOrWithBadFeedShowNothing(bool online)
        {
            // The entry has no link. Online, only the feed is requested, and no video is
            // downloaded or shown.
            _server.Put(LocalFeed, "[{\"video\":\"https://videoads.example/videoAds/ad.mp4\",\"image\":\"https://videoads.example/videoAds/ad.png\"}]");
            if (!online) Player.SetNetwork(NetworkReachability.NotReachable);
            var (_, card, _, _, box, _) = StartLocalAds();
            Player.RunSeconds(3f);

            Assert.Equal(online ? new[] { LocalFeed } : new string[0], _server.Requests.ToArray());
            Assert.Null(Player.LastException);
            Assert.False(card.activeSelf || box.activeSelf);
            Assert.False(File.Exists(Path.Combine(DataDir, "LocalAds/video.mp4")));
        }

        [Fact]
        public void VideoStreamingPreparesThenPlaysOnRawImage()
        {
            RawImage raw = null;
            Player.AddScene("Video", () =>
            {
                var go = new GameObject("Streaming");
                raw = Make<RawImage>("Screen", go.transform);
                go.AddComponent<VideoStreaming>();
            });
            Player.Start();
            Player.Frame();
            var player = raw.transform.parent.GetComponent<VideoPlayer>();
            Assert.Null(raw.texture);

            Player.RunSeconds(1.1f);
            Assert.Same(player.texture, raw.texture);
            Assert.False(player.isPlaying);

            Player.RunSeconds(2f);
            Assert.True(player.isPlaying);
            Assert.StartsWith("http://", player.url);
        }
    }
}
