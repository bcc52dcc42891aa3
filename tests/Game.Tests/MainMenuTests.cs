/*
 * Tests the main menu scene by rebuilding it in code: BuildMenu registers a builder for
 * "Menu-Main" that creates the kept managers, the canvas, the menu controller with its panels and
 * the language dialog, and stores them in fields the tests read. Menu marks the first run as done
 * and picks offline mode or a LocalServer for the game's host before building; Reload loads the
 * scene again so the builder runs anew and reassigns those fields. Other tests register smaller
 * scenes holding only the scripts they check. Assertions go through preferences, panel activity,
 * button sprite names, one-shot sound names and opened URLs.
 */
using System;
using System.Linq;
using BackgroundJobs;
using Common;
using MainMenu;
using OfflineAds.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Menu-Main scene: the kept managers, the menu controller and its panels, as the scene file holds them.</summary>
    public class MainMenuTests : Host
    {
        /// <summary>
        /// The policy button is expected to open exactly this address and nothing else.
        /// </summary>
        const string PrivacyUrl = "https://games.studio.example/api/driving-test/privacy.html";
        /// <summary>
        /// Created on first use by Online and disposed with the test, so one server serves a whole
        /// test.
        /// </summary>
        LocalServer _server;

        /// <summary>
        /// Set by the scene builder each time Menu-Main loads; after Reload they point at the new
        /// scene's objects.
        /// </summary>
        SoundController Sound; AudioSource Fx, Music;
        MainMenuController1 Main; PreferencesController Prefs; Animator LangAnim; Button LangBtn;
        LanguageSelectionDialogController Dialog; Button Eng, Nep, Hin, Accept, Policy; Text LangMsg;
        FacebookConnectPanel Fb; ExitConfirmation Exit; VehicleSelectionController Vehicles; LocalAds Ads;

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and clears
        /// static state that earlier tests left behind, including the flag that records a local ad
        /// as shown.
        /// </summary>
        public MainMenuTests()
        {
            // Statics of the slider scripts live for one run of the game.
            GoogleBtnSlider.expanded = fbBtnSlider.expanded = settingsBtnSlider.expanded = LanguageBtnSlider.expanded = false;
            LocalAds.LocalAdDisplayed = false;
        }

        /// <summary>
        /// The server goes first so its host mappings are cleared before the base teardown.
        /// </summary>
        public override void Dispose() { _server?.Dispose(); base.Dispose(); }

        /// <summary>Online with the game's host served locally (every file 404 unless put), or offline.</summary>
        LocalServer Online()
        {
            // The ??= keeps one server per test; only the game's host name is pointed at it.
            return _server ??= new LocalServer("games.example");
        }

        /// <summary>
        /// The parent is set before the active flag, so a panel passed active false starts hidden
        /// under its parent; a null parent leaves the object at the scene root.
        /// </summary>
        static GameObject Go(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            go.SetActive(active);
            return go;
        }

        static Text T(string name, Transform parent) => Make<Text>(name, parent);

        /// <summary>
        /// Icon reads the button's sprite from this Image.
        /// </summary>
        static Button B(string name, Transform parent)
        {
            var b = Make<Button>(name, parent);
            b.gameObject.AddComponent<Image>();
            return b;
        }

        /// <summary>The scene's texts, images, buttons and icons of a script, one object each.</summary>
        static void Fill(MonoBehaviour mb, Transform c)
        {
            // Only public fields are visited. Each Text, Image or Button field gets a new object
            // named after the field and parented to c, and each Sprite field is loaded from
            // Resources under the field's name; fields of other types, such as panels, are left
            // for the caller to set.
            foreach (var f in mb.GetType().GetFields())
                if (f.FieldType == typeof(Text)) f.SetValue(mb, T(f.Name, c));
                else if (f.FieldType == typeof(Image)) f.SetValue(mb, Make<Image>(f.Name, c));
                else if (f.FieldType == typeof(Button)) f.SetValue(mb, B(f.Name, c));
                else if (f.FieldType == typeof(Sprite)) f.SetValue(mb, Resources.Load<Sprite>(f.Name));
        }

        /// <summary>
        /// Writes a private instance field by name; an unknown name makes GetField return null, so
        /// the SetValue call throws.
        /// </summary>
        static void Field(object o, string name, object value) =>
            o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, value);

        /// <summary>Loads the menu after the first run, online (host served locally) or offline.</summary>
        void Menu(bool online = false)
        {
            // Setting FirstRunPrivacy makes the menu skip the language dialog, which the first-run
            // tests need shown and so do not call Menu.
            PlayerPrefs.SetInt("FirstRunPrivacy", 1);
            if (online) Online(); else Player.SetNetwork(NetworkReachability.NotReachable);
            BuildMenu();
        }

        void Reload()
        {
            SceneManager.LoadScene("Menu-Main");
            Player.Frame(); Player.Frame();
        }

        void BuildMenu()
        {
            // The builder runs whenever Menu-Main loads, at Player.Start and on every Reload, so
            // all fields below are reassigned each time.
            Player.AddScene("Menu-Main", () =>
            {
                Sound = Make<SoundController>("SoundController");
                Fx = Sound.gameObject.AddComponent<AudioSource>();
                Music = Sound.BgMusicSource = Make<AudioSource>("Music", Sound.transform);
                Sound.EngineSoundSource = Make<AudioSource>("Engine", Sound.transform);
                // The clips are private fields; each clip is named without its leading underscore,
                // which is what Sounds later reports, such as "toggle".
                foreach (var clip in new[] { "_select", "_toggle", "_popUp", "_notification", "_bgLevelMenu" })
                    Field(Sound, clip, new AudioClip { name = clip.TrimStart('_') });
                Make<AdsController>("AdsController");
                Make<PersistentScript1>("PersistentScript1");
                Make<_QA.QuestionsSync>("QuestionsSync");
                Ads = Make<LocalAds>("LocalAds");
                Ads.InstallCard = Go("InstallCard", Ads.transform);
                Make<Image>("AdImage", Ads.InstallCard.transform);
                Ads.VideoBoxImg = Go("VideoBox", Ads.transform);
                Make<RawImage>("Raw", Ads.VideoBoxImg.transform);

                var c = new GameObject("Canvas").transform;
                Vehicles = Make<VehicleSelectionController>("Vehicles", c);
                // Created inactive and later shared with Main, so opening the trial mode from the
                // menu shows this same panel.
                Vehicles.VehicleSelectionPanel = Go("VehiclePanel", c, false);
                Vehicles.VehicleList = Make<ScrollRect>("List", Vehicles.VehicleSelectionPanel.transform);
                // Fill runs after the panel and list are set and touches only text, image, button
                // and sprite fields, so those two stay as assigned.
                Fill(Vehicles, c);

                Main = Make<MainMenuController1>("MainMenu", c);
                Fill(Main, c);
                Main.SyncPanel = Go("Sync", c);
                Main.ExitPanel = Go("ExitPanel", c, false);
                Main.InfoPanel = Go("Info", c, false);
                Main.VehicleSelectionPanel = Vehicles.VehicleSelectionPanel;
                Main.UpdateNotifButton = Go("UpdateNotif", c);
                Main.FeedbackNotifButton = Go("FeedbackNotif", c);
                Main.FeedbackPanel = Go("FeedbackPanel", c, false);
                Main.FeedbackPanel.AddComponent<FeedbackController>();

                Main.FacebookPanel = Go("FacebookPanel", c);
                Fb = Main.FacebookPanel.AddComponent<FacebookConnectPanel>();
                Main.FacebookPanel.AddComponent<FacebookControllerMini>();
                // Fb's texts and buttons are parented to the panel itself, so closing the panel
                // hides them too.
                Fill(Fb, Fb.transform);

                Main.UpdatePanel = Go("UpdatePanel", c, false);
                var up = Main.UpdatePanel.AddComponent<UpdateCheckerPanel>();
                up.Panel = Main.UpdatePanel;
                Fill(up, up.transform);

                Exit = Make<ExitConfirmation>("Exit", c);
                Exit.Panel = Main.ExitPanel;
                // Exit's texts go under the exit panel, which is the same object Main holds as
                // ExitPanel.
                Fill(Exit, Main.ExitPanel.transform);

                Main.LanguageSelectionPanel = Go("LanguageDialog", c);
                Dialog = Main.LanguageSelectionPanel.AddComponent<LanguageSelectionDialogController>();
                // Each language button keeps its label as child 0 and a hidden tick image as child
                // 1; Tick depends on that order.
                Button Lang(string n) { var b = B(n, Dialog.transform); T("Label", b.transform); Make<Image>("Tick", b.transform).enabled = false; return b; }
                Eng = Dialog.SelectEngBtn = Lang("Eng"); Nep = Dialog.SelectNepBtn = Lang("Nep"); Hin = Dialog.SelectHinBtn = Lang("Hin");
                Accept = Dialog.AcceptBtn = B("Accept", Dialog.transform); T("Label", Accept.transform);
                Policy = Dialog.PolicyLinkBtn = B("Policy", Dialog.transform); T("Label", Policy.transform);
                LangMsg = Dialog.LangMsgTxt = T("LangMsg", Dialog.transform); Dialog.PolicyMsgTxt = T("PolicyMsg", Dialog.transform);

                Prefs = Make<PreferencesController>("Preferences", c);
                var slider = Make<LanguageBtnSlider>("LanguageSlider", c);
                LangAnim = slider.languagePanel = Make<Animator>("LanguagePanel", c);
                LangBtn = slider.languageBtn = B("LanguageBtn", c);
            });
            // Any exception thrown while the scene starts fails the build here.
            Player.Start();
            Player.Frame();
            Assert.Null(Player.LastException);
        }

        /// <summary>
        /// Child 1 is the tick image that Lang adds after the label.
        /// </summary>
        static bool Tick(Button b) => b.transform.GetChild(1).GetComponent<Image>().enabled;
        /// <summary>
        /// Names of the clips played as one-shots on the effects source, in play order.
        /// </summary>
        string[] Sounds() => Fx.OneShots.Select(s => s.name).ToArray();
        static Sprite Icon(Button b) => b.GetComponent<Image>().sprite;

        /// <summary>
        /// The key is down for one frame only, so each call acts as a single press.
        /// </summary>
        void Escape()
        {
            Input.Press(KeyCode.Escape);
            Player.Frame();
            Input.Release(KeyCode.Escape);
        }


        /// <summary>
        /// Each row names the dialog button, the language code it should save, the dialog message
        /// expected in that language and the flag sprite the menu should then show. Menu is not
        /// called, so FirstRunPrivacy is unset and the dialog appears.
        /// </summary>
        [Theory]
        [InlineData("Eng", "e", "Choose your language", "FlagEnImg")]
        [InlineData("Nep", "n", "cfˆgf] efiff 5fGg'xf];\\", "FlagNpImg")]
        [InlineData("Hin", "h", "ckgL efiff r'g]+", "FlagInImg")]
        public void FirstRunDialogSavesTheChosenLanguageAndRedrawsTheMenu(string button, string lang, string message, string flag)
        {
            Online();
            BuildMenu();
            Assert.True(Main.LanguageSelectionPanel.activeSelf);
            // First start online is expected to subscribe to the "Installed" messaging topic.
            Assert.Contains("Installed", Firebase.Messaging.FirebaseMessaging.Topics);

            var chosen = new[] { Eng, Nep, Hin }.Single(b => b.name == button);
            chosen.Click();
            Assert.Equal(lang, PlayerPrefs.GetString("pref_language"));
            // The first-run flag is already stored on choosing, before Accept is pressed.
            Assert.Equal(1, PlayerPrefs.GetInt("FirstRunPrivacy"));
            Assert.Equal(message, LangMsg.text);
            // Only the chosen button shows its tick.
            Assert.Equal(new[] { Eng, Nep, Hin }.Select(b => b == chosen), new[] { Eng, Nep, Hin }.Select(Tick));

            Accept.Click();
            Assert.False(Main.LanguageSelectionPanel.activeSelf);
            Assert.Equal(Loc.Text["menu_title"].ToString(), Main.MainTitleText.text);
            Assert.Equal(Loc.Text["menu_fb_title"].ToString(), Fb.TitleTxt.text);
            Assert.Equal(flag, Icon(Main.LanguageToggleButton).name);
            // The Nepali and Hindi rows share one car label.
            Assert.Equal(lang == "e" ? "Car" : "sf/", Vehicles.CarText.text);
        }

        /// <summary>
        /// Pressing Accept without choosing saves English; the default "none" in the lookup tells a
        /// missing key from a stored one.
        /// </summary>
        [Fact]
        public void AcceptWithoutAChoiceFallsBackToEnglishAndThePolicyLinkOpens()
        {
            Online();
            BuildMenu();
            Policy.Click();
            Assert.Equal(new[] { PrivacyUrl }, Application.OpenedUrls);

            Accept.Click();
            Assert.Equal("e", PlayerPrefs.GetString("pref_language", "none"));
            Assert.Equal(1, PlayerPrefs.GetInt("FirstRunPrivacy"));
            Assert.False(Main.LanguageSelectionPanel.activeSelf);
            Assert.Equal("Driving School", Main.MainTitleText.text);
            Assert.Null(Player.LastException);

            // The next visit of the menu does not ask again.
            Reload();
            Assert.False(Main.LanguageSelectionPanel.activeSelf);
        }


        /// <summary>
        /// Saved preferences alone must drive the start-up state: icons, titles in Nepali, quality
        /// level 2 for "High", music silent and no sound played.
        /// </summary>
        [Fact]
        public void MenuIconsAndTextsFollowTheSavedPreferences()
        {
            PlayerPrefs.SetInt("pref_sound", 0);
            PlayerPrefs.SetInt("pref_music", 0);
            PlayerPrefs.SetString("gamequality", "High");
            PlayerPrefs.SetString("pref_gender", "F");
            PlayerPrefs.SetString("pref_language", "n");
            Menu();

            Assert.False(Main.LanguageSelectionPanel.activeSelf);
            Assert.Equal("8«fOleª :s'n", Main.MainTitleText.text);
            Assert.Equal("lnlvt k/LIff", Main.ModeMcqText.text);
            Assert.Equal("SoundOffImg", Icon(Main.SoundToggleButton).name);
            Assert.Equal("MusicOffImg", Icon(Main.MusicToggleButton).name);
            Assert.Equal("HighIcon", Icon(Main.QualityToggleButton).name);
            Assert.Equal("FemaleIcon", Icon(Main.GenderToggleButton).name);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.False(Music.isPlaying);
            Assert.Empty(Fx.OneShots);
        }

        /// <summary>
        /// With no saved preferences, music plays and quality starts at Low.
        /// </summary>
        [Fact]
        public void PreferencesToggleSoundMusicQualityAndGender()
        {
            Menu();
            Assert.True(Music.isPlaying);
            Assert.Equal("LowIcon", Icon(Main.QualityToggleButton).name);

            Prefs.ToggleSound();
            Assert.Equal(0, PlayerPrefs.GetInt("pref_sound"));
            Assert.Equal("SoundOffImg", Icon(Main.SoundToggleButton).name);
            // Turning sound off plays nothing; turning it back on plays the toggle clip once, as
            // the later assertion expects.
            Assert.Empty(Fx.OneShots);
            Prefs.ToggleSound();
            Assert.Equal("SoundOnImg", Icon(Main.SoundToggleButton).name);
            Assert.Equal(new[] { "toggle" }, Sounds());

            Prefs.ToggleMusic();
            Assert.False(Music.isPlaying);
            Assert.Equal("MusicOffImg", Icon(Main.MusicToggleButton).name);
            Prefs.ToggleMusic();
            Assert.True(Music.isPlaying);
            Assert.Equal("bgLevelMenu", Music.clip.name);

            // Select is deferred, so the three toggles run only when ToArray enumerates it below;
            // the strings only set the count. The expected cycle is Low to Medium, High and back
            // to Low, with quality levels 1, 2 and 0.
            var seen = new[] { "Medium", "High", "Low" }.Select(_ =>
            {
                Prefs.ToggleQuality();
                return (PlayerPrefs.GetString("gamequality"), Icon(Main.QualityToggleButton).name, QualitySettings.GetQualityLevel());
            });
            Assert.Equal(new[] { ("Medium", "MediumIcon", 1), ("High", "HighIcon", 2), ("Low", "LowIcon", 0) }, seen.ToArray());

            Prefs.ToggleGender();
            Assert.Equal("F", PlayerPrefs.GetString("pref_gender"));
            Assert.Equal("FemaleIcon", Icon(Main.GenderToggleButton).name);
            Prefs.ToggleGender();
            Assert.Equal("MaleIcon", Icon(Main.GenderToggleButton).name);
        }

        /// <summary>
        /// The saved language starts different from the target, "h" for the English row and "e"
        /// otherwise, so the switch is visible. Nepali and Hindi share the same written-test label
        /// and the Nepali font.
        /// </summary>
        [Theory]
        [InlineData("SetEnglish", "e", "Written Test")]
        [InlineData("SetNepali", "n", "lnlvt k/LIff")]
        [InlineData("SetHindi", "h", "lnlvt k/LIff")]
        public void LanguageButtonsSwitchLanguageAndCollapseTheSlider(string method, string lang, string mcq)
        {
            PlayerPrefs.SetString("pref_language", lang == "e" ? "h" : "e");
            Menu();
            LangBtn.Click();
            Assert.True(LangAnim.GetBool("expanded"));

            // Calls the public setter named by the row.
            typeof(PreferencesController).GetMethod(method).Invoke(Prefs, null);
            Assert.Equal(lang, PlayerPrefs.GetString("pref_language"));
            Assert.Equal(mcq, Main.ModeMcqText.text);
            Assert.Equal(lang == "e" ? Loc.EnFont : Loc.NpFont, Main.ModeMcqText.font);
            // Choosing a language collapses the slider; a second click on the button expands it
            // again.
            Assert.False(LangAnim.GetBool("expanded"));
            LangBtn.Click();
            Assert.True(LangAnim.GetBool("expanded"));
        }

        /// <summary>
        /// ResetSettings is expected to delete progress and the first-run flag and return sound,
        /// gender and the car ring to their defaults: five stored car levels read "45%" before and
        /// "0%" after.
        /// </summary>
        [Fact]
        public void ResetSettingsClearsThePreferences()
        {
            PlayerPrefs.SetInt("pref_sound", 0);
            PlayerPrefs.SetString("pref_gender", "F");
            PlayerPrefs.SetInt("lev_b_u", 5);
            Menu();
            Assert.Equal("45%", Vehicles.CarProgress.text);

            Main.ResetSettings();
            Assert.False(PlayerPrefs.HasKey("FirstRunPrivacy"));
            Assert.False(PlayerPrefs.HasKey("lev_b_u"));
            Assert.Equal("SoundOnImg", Icon(Main.SoundToggleButton).name);
            Assert.Equal("MaleIcon", Icon(Main.GenderToggleButton).name);
            Assert.Equal("0%", Vehicles.CarProgress.text);
        }


        /// <summary>
        /// A scene with only the two toggle scripts: with music saved off and sound unset, the
        /// music button starts on its off icon and the sound button on its on icon.
        /// </summary>
        [Fact]
        public void MusicAndSoundToggleButtonsSwapTheirIcons()
        {
            PlayerPrefs.SetInt("pref_music", 0);
            Image musicOn = null, musicOff = null, soundOn = null, soundOff = null;
            Button music = null, sound = null;
            Player.AddScene("Menu-Main", () =>
            {
                Sound = Make<SoundController>("SoundController");
                Fx = Sound.gameObject.AddComponent<AudioSource>();
                Field(Sound, "_toggle", new AudioClip { name = "toggle" });
                Music = Sound.BgMusicSource = Make<AudioSource>("Music");
                music = B("Music", null);
                var m = music.gameObject.AddComponent<MusicToggleBtnScript>();
                musicOn = m.MusicOnIcon = Make<Image>("On", music.transform);
                musicOff = m.MusicOffIcon = Make<Image>("Off", music.transform);
                sound = B("Sound", null);
                var s = sound.gameObject.AddComponent<SoundToggleBtnScritp>();
                soundOn = s.SoundOnIcon = Make<Image>("On", sound.transform);
                soundOff = s.SoundOffIcon = Make<Image>("Off", sound.transform);
            });
            Player.Start();
            Player.Frame();
            Assert.Equal((false, true, true, false), (musicOn.enabled, musicOff.enabled, soundOn.enabled, soundOff.enabled));

            music.Click();
            Assert.Equal((true, false), (musicOn.enabled, musicOff.enabled));
            Assert.Equal(1, PlayerPrefs.GetInt("pref_music"));
            Assert.True(Music.isPlaying);
            // Each toggle plays its clip only while sound is on: switching sound off and then
            // music off adds nothing, switching sound back on adds one.
            Assert.Equal(new[] { "toggle" }, Sounds());

            sound.Click();
            Assert.Equal((false, true), (soundOn.enabled, soundOff.enabled));
            Assert.Equal(0, PlayerPrefs.GetInt("pref_sound"));
            music.Click();
            Assert.False(Music.isPlaying);
            Assert.Equal(new[] { "toggle" }, Sounds());
            sound.Click();
            Assert.Equal((true, false), (soundOn.enabled, soundOff.enabled));
            Assert.Equal(new[] { "toggle", "toggle" }, Sounds());
        }

        /// <summary>
        /// The builder wires three sliders and a background button that points at all three panels.
        /// </summary>
        [Fact]
        public void SlidersExpandAndCollapseAndTheBackgroundButtonCollapsesAll()
        {
            Animator g = null, f = null, s = null;
            Button gBtn = null, fBtn = null, sBtn = null, bg = null;
            GameObject gSlider = null;
            Player.AddScene("Menu-Main", () =>
            {
                var gs = Make<GoogleBtnSlider>("GoogleSlider"); gSlider = gs.gameObject;
                g = gs.googlePanel = Make<Animator>("GooglePanel"); gBtn = gs.gBtn = B("G", null);
                var fs = Make<fbBtnSlider>("FbSlider");
                f = fs.facebookPanel = Make<Animator>("FbPanel"); fBtn = fs.fBtn = B("F", null);
                var ss = Make<settingsBtnSlider>("SettingsSlider");
                s = ss.settingsPanel = Make<Animator>("SettingsPanel"); sBtn = ss.settingsBtn = B("S", null);
                bg = B("Background", null);
                var all = bg.gameObject.AddComponent<GoogleFbBgBtnScript>();
                all.googlePanel = g; all.facebookPanel = f; all.preferencesPanel = s;
            });
            // Time scale is set to 0 beforehand and the scene is expected to restore it to 1 on
            // start, with the Google slider inactive and the settings panel expanded.
            Time.timeScale = 0;
            Player.Start();
            Player.Frame();
            Assert.False(gSlider.activeSelf);
            Assert.Equal(1, Time.timeScale);
            Assert.True(s.GetBool("expanded"));

            sBtn.Click();
            Assert.False(s.GetBool("expanded"));
            // Each slider button flips only its own panel.
            fBtn.Click(); gBtn.Click(); sBtn.Click();
            Assert.True(f.GetBool("expanded") && g.GetBool("expanded") && s.GetBool("expanded"));
            fBtn.Click();
            Assert.False(f.GetBool("expanded"));
            fBtn.Click();

            // The background button collapses every panel; the buttons then expand them again.
            bg.Click();
            Assert.False(f.GetBool("expanded") || g.GetBool("expanded") || s.GetBool("expanded"));
            gBtn.Click(); fBtn.Click(); sBtn.Click();
            Assert.True(f.GetBool("expanded") && g.GetBool("expanded") && s.GetBool("expanded"));
        }


        /// <summary>
        /// Rows combine the network state, one progress key with its count and the feedback-given
        /// flag. Of the online rows with no feedback given, lev_b_u at 4 and HiScoreMCQ at 11 show
        /// the button and lev_k_u at 3 does not; given feedback or being offline hides it in the
        /// rows shown.
        /// </summary>
        [Theory]
        [InlineData(true, "lev_b_u", 4, 0, true)]
        [InlineData(true, "lev_k_u", 3, 0, false)]
        [InlineData(true, "lev_a_u", 4, 1, false)]
        [InlineData(false, "lev_a_u", 4, 0, false)]
        [InlineData(true, "HiScoreMCQ", 11, 0, true)]
        [InlineData(false, "HiScoreMCQ", 11, 1, false)]
        public void FeedbackButtonRule(bool online, string key, int value, int feedbackGiven, bool shown)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.SetInt("ppFeedbackGiven", feedbackGiven);
            Menu(online);
            Assert.Equal(shown, Main.FeedbackNotifButton.activeSelf);
        }

        /// <summary>
        /// After the feedback link opens, the recorded feedback keeps the button hidden on the next
        /// load.
        /// </summary>
        [Fact]
        public void FeedbackWindowOpensTheAppLinkAndRecordsTheFeedback()
        {
            PlayerPrefs.SetInt("lev_b_u", 4);
            Menu(true);
            Assert.Equal("Send Feedback", Main.FeedbackNotifText.text);
            Main.OnClickShowFeedbackWindow();
            Assert.False(Main.FeedbackNotifButton.activeSelf);
            Assert.True(Main.FeedbackPanel.activeSelf);

            Main.FeedbackPanel.GetComponent<FeedbackController>().OnClickGiveFeedback();
            Assert.Equal(new[] { Const.RemoteAppLink }, Application.OpenedUrls);
            Assert.False(Main.FeedbackPanel.activeSelf);

            Reload();
            Assert.False(Main.FeedbackNotifButton.activeSelf);
        }

        /// <summary>
        /// The version file sits on the game host; the first load leaves the update button hidden
        /// and the test expects it from the next load.
        /// </summary>
        [Fact]
        public void UpdateButtonAndPanelReadTheRemoteVersion()
        {
            Online().Put("/api/nepal-driving-test/version.txt", "20250301\nnotes");
            Menu(true);
            Assert.False(Main.UpdateNotifButton.activeSelf);
            // The builder reassigns Fx on Reload, but the notification is expected on the first
            // load's source, so it is kept here.
            var fx = Fx;
            Reload();
            Assert.True(Main.UpdateNotifButton.activeSelf);

            Main.OnClickShowUpdateInfo();
            Player.Frame();
            Assert.False(Main.UpdateNotifButton.activeSelf);
            Assert.True(Main.UpdatePanel.activeSelf);
            Assert.Equal("Update Available", Main.UpdatePanel.transform.Find("UpdateTitle").GetComponent<Text>().text);
            Assert.Contains(fx.OneShots, c => c.name == "notification");
            // The number before the newline is expected as the stored latest version, and
            // Util.GetToday's value as the check time.
            Assert.Equal(20250301, PlayerPrefs.GetInt("updated_version"));
            Assert.Equal(Util.GetToday(), PlayerPrefs.GetInt("game_version_lastchecked"));

            var panel = Main.UpdatePanel.GetComponent<UpdateCheckerPanel>();
            panel.OnClickUpdate();
            Assert.Equal(new[] { Const.RemoteAppLink }, Application.OpenedUrls);
            panel.OnClickCancel();
            Assert.False(Main.UpdatePanel.activeSelf);
        }

        /// <summary>
        /// A reply that is not a version keeps the stored version, stores no check time and throws
        /// nothing; offline, the update button stays hidden.
        /// </summary>
        [Fact]
        public void UpdateCheckKeepsTheOldVersionOnABadAnswerAndTheButtonHidesOffline()
        {
            PlayerPrefs.SetInt("updated_version", 20190101);
            Menu(true);
            // Replaces the 404 of the first load with a bad answer before the check is opened by
            // hand.
            _server.Put("/api/nepal-driving-test/version.txt", "<html>");
            Main.OnClickShowUpdateInfo();
            Player.Frame();
            Assert.Equal(20190101, PlayerPrefs.GetInt("updated_version"));
            Assert.False(PlayerPrefs.HasKey("game_version_lastchecked"));
            Assert.Null(Player.LastException);

            Player.SetNetwork(NetworkReachability.NotReachable);
            Reload();
            Assert.False(Main.UpdateNotifButton.activeSelf);
        }

        /// <summary>
        /// The Facebook panel is expected when online and not connected, once per session.
        /// </summary>
        [Fact]
        public void FacebookPanelShowsOnceASessionWhenOnlineAndNotConnected()
        {
            Menu(true);
            Assert.True(Main.FacebookPanel.activeSelf);
            Assert.Equal("Connect Facebook", Fb.TitleTxt.text);
            Fb.OnClickConnect();
            Assert.False(Main.FacebookPanel.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("FacebookConnected"));
            Assert.Equal(new[] { "select" }, Sounds());

            // Clearing the session flag starts a new session as far as the panel is concerned; a
            // stored connection still keeps it hidden.
            SessionStore.FacebookConnectShown = false;
            Reload();
            Assert.False(Main.FacebookPanel.activeSelf);

            PlayerPrefs.DeleteKey("FacebookConnected");
            Reload();
            Assert.True(Main.FacebookPanel.activeSelf);
            Fb.OnClickNotNow();
            Assert.False(Main.FacebookPanel.activeSelf);
            // After "Not now" the panel stays hidden for the rest of the session.
            Reload();
            Assert.False(Main.FacebookPanel.activeSelf);

            SessionStore.FacebookConnectShown = false;
            // Offline the panel stays hidden even in a new session.
            Player.SetNetwork(NetworkReachability.NotReachable);
            Reload();
            Assert.False(Main.FacebookPanel.activeSelf);
        }


        [Fact]
        public void InfoPanelAndLinks()
        {
            Menu();
            Main.ShowInfo();
            Assert.True(Main.InfoPanel.activeSelf);
            Main.HideInfo();
            Assert.False(Main.InfoPanel.activeSelf);
            Main.OnClickVelronoLogo();
            Main.OnClickMoreGames();
            Assert.Equal(new[] { "https://studio.example?from=android_driving_game",
                "https://play.google.com/store/search?q=pub%3A%20Velrono%20Games&c=apps" }, Application.OpenedUrls);
            // Showing info plays the pop-up clip; hiding it and each link play the select clip.
            Assert.Equal(new[] { "popUp", "select", "select", "select" }, Sounds());
        }

        /// <summary>
        /// Runs at three frame lengths with the same expectations. Online, the Facebook panel is
        /// already open, so four overlays are open after the extra frame.
        /// </summary>
        [Theory]
        [InlineData(0.02f)]
        [InlineData(0.01f)]
        [InlineData(0.05f)]
        public void EscapeClosesOverlaysInOrderThenTogglesTheExitDialogWhoseExitQuits(float frame)
        {
            Menu(true);
            Player.FrameTime = frame;
            Ads.InstallCard.SetActive(true);
            Main.UpdatePanel.SetActive(true);
            Main.InfoPanel.SetActive(true);
            Player.Frame();
            var overlays = new[] { Ads.InstallCard, Main.UpdatePanel, Main.FacebookPanel, Main.InfoPanel };
            // Each Escape closes the first overlay still open in the listed order and leaves the
            // later ones open.
            foreach (var expectedClosed in overlays)
            {
                Assert.True(expectedClosed.activeSelf);
                Escape();
                Assert.False(expectedClosed.activeSelf);
                Assert.All(overlays.SkipWhile(o => o != expectedClosed).Skip(1), o => Assert.True(o.activeSelf));
            }

            // With no overlay left, Escape opens the exit dialog, a second Escape closes it
            // without quitting, and a third opens it again so OnClickExit can quit.
            Escape();
            Assert.True(Main.ExitPanel.activeSelf);
            Assert.Equal("Do you really want to exit?", Exit.MessageText.text);
            Assert.Equal("Exit", Exit.ExitText.text);
            Escape();
            Assert.False(Main.ExitPanel.activeSelf);
            Assert.False(Application.QuitCalled);
            Escape();
            Exit.OnClickExit();
            Assert.True(Application.QuitCalled);
        }


        [Fact]
        public void VehicleSelectionShowsRingsLabelsAndGlidesBack()
        {
            // Expected rings: five car levels read 45% with fill 0.45, twelve bike levels 100%,
            // three scooter levels 33%, and the bus with none 0% in its own colour.
            PlayerPrefs.SetInt("lev_b_u", 5);
            PlayerPrefs.SetInt("lev_a_u", 12);
            PlayerPrefs.SetInt("lev_k_u", 3);
            Menu();
            Assert.Equal(("45%", 0.45f), (Vehicles.CarProgress.text, Vehicles.CarProgressRing.fillAmount));
            Assert.Equal("100%", Vehicles.BikeProgress.text);
            Assert.Equal("33%", Vehicles.ScooterProgress.text);
            Assert.Equal("0%", Vehicles.BusProgress.text);
            Assert.Equal(Const.RingColorBus, Vehicles.BusProgressRing.color);
            Assert.Equal(new[] { "Choose a Vehicle", "Car", "Bike", "Scooter", "Bus" },
                new[] { Vehicles.TitleText, Vehicles.CarText, Vehicles.BikeText, Vehicles.ScooterText, Vehicles.BusText }.Select(t => t.text));

            var list = Vehicles.VehicleList;
            // Before the panel opens the list rests at the right end; after opening it glides back
            // toward the left.
            Player.RunSeconds(1f);
            Assert.Equal(1f, list.horizontalNormalizedPosition);
            Main.OnClickModeTrial();
            Assert.True(Vehicles.VehicleSelectionPanel.activeSelf);
            Player.RunSeconds(0.6f);
            var mid = list.horizontalNormalizedPosition;
            Assert.InRange(mid, 0.025f, 0.99f);
            // Holding the mouse button stops the glide, so the position stays within two decimals
            // of mid.
            Input.SetMouseButton(0, true);
            Player.RunSeconds(0.5f);
            Assert.Equal(mid, list.horizontalNormalizedPosition, 2);
            Input.SetMouseButton(0, false);
            // The scroll buttons carry the list near each end within a second.
            Vehicles.ScrollForwardBtn.Click();
            Player.RunSeconds(1f);
            Assert.True(list.horizontalNormalizedPosition >= 0.975f);
            Vehicles.ScrollBackwardBtn.Click();
            Player.RunSeconds(1f);
            Assert.True(list.horizontalNormalizedPosition <= 0.025f);
        }

        /// <summary>
        /// Each selector stores its vehicle code, plays the select clip and loads the levels scene
        /// after one frame; the bus is stored as lev_g.
        /// </summary>
        [Theory]
        [InlineData("SelectCar", "lev_b")]
        [InlineData("SelectBike", "lev_a")]
        [InlineData("SelectScooter", "lev_k")]
        [InlineData("SelectBus", "lev_g")]
        public void SelectingAVehicleStoresItAndOpensTheLevels(string method, string vehicle)
        {
            Menu();
            typeof(VehicleSelectionController).GetMethod(method).Invoke(Vehicles, null);
            Player.Frame();
            Assert.Equal(vehicle, Settings.GetCurrentVehicle());
            Assert.Equal("Menu-Levels", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "select" }, Sounds());
        }

        /// <summary>
        /// Builds a scene with only the mode controller, its texts and ring, and its panel hidden
        /// at start.
        /// </summary>
        ModeSelectionController BuildModes()
        {
            ModeSelectionController m = null;
            Player.AddScene("Menu-Main", () =>
            {
                m = Make<ModeSelectionController>("Modes");
                m.ModeSelectionPanel = Go("ModePanel", m.transform, false);
                m.TitleText = T("Title", m.transform); m.LearnText = T("Learn", m.transform); m.PracticeText = T("Practice", m.transform);
                m.ProgressRing = Make<Image>("Ring", m.ModeSelectionPanel.transform);
            });
            Player.Start();
            Player.Frame();
            return m;
        }

        /// <summary>
        /// Four unlocked levels are expected to fill the ring to 0.44 for lev_a and lev_k and to
        /// 0.36 for lev_g, which shows the car title and colour and starts the tutorial at lev_b0.
        /// </summary>
        [Theory]
        [InlineData("lev_a", "Motorbike", "lev_a0")]
        [InlineData("lev_k", "Scooter", "lev_k0")]
        [InlineData("lev_g", "Car", "lev_b0")]
        public void ModeSelectionShowsItsWindowAndStartsTheTutorial(string vehicle, string title, string level)
        {
            Settings.SetCurrentVehicle(vehicle);
            PlayerPrefs.SetInt(vehicle + "_u", 4);
            var m = BuildModes();
            Assert.Equal((title, "Driving Test", "Written Test"), (m.TitleText.text, m.LearnText.text, m.PracticeText.text));
            m.ShowModeSelectionWindow();
            Assert.True(m.ModeSelectionPanel.activeSelf);
            Assert.Equal(vehicle == "lev_g" ? 0.36f : 0.44f, m.ProgressRing.fillAmount);
            Assert.Equal(title, m.TitleText.text);
            Assert.Equal(vehicle == "lev_a" ? Const.RingColorBike : vehicle == "lev_k" ? Const.RingColorScooter : Const.RingColorCar, m.ProgressRing.color);

            m.OnClickInstruction();
            Player.Frame();
            Assert.Equal(level, Settings.GetCurrentLevel());
            // The tutorial is expected to go through the loading screen.
            Assert.Equal("LoadingScreen", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ModeSelectionClosesAndOpensTheLevels()
        {
            var m = BuildModes();
            m.ShowModeSelectionWindow();
            m.OnClickClose();
            Assert.False(m.ModeSelectionPanel.activeSelf);
            m.OnClickLevels();
            Player.Frame();
            Assert.Equal("Menu-Levels", SceneManager.GetActiveScene().name);
        }


        /// <summary>
        /// A scene with the settings panels, a message box whose OK and collapse buttons each hide
        /// it, and a spinner.
        /// </summary>
        [Fact]
        public void SettingsHelpAndAboutPanelsMessageBoxAndSpinner()
        {
            Settings settings = null; GameObject msg = null; Button ok = null, collapse = null; Transform spinner = null;
            Player.AddScene("Menu-Main", () =>
            {
                settings = Make<Settings>("Settings");
                settings.HelpScreenImg = Go("Help", null);
                settings.AboutPanel = Go("About", null);
                msg = Go("Msg", null);
                ok = B("Ok", msg.transform);
                var box = Go("Box", msg.transform);
                T("Text", box.transform);
                collapse = B("Collapse", box.transform);
                msg.AddComponent<MsgController>();
                spinner = Make<ImageRotator>("Spinner").transform;
            });
            Player.Start();
            Player.Frame();
            Assert.False(settings.HelpScreenImg.activeSelf || settings.AboutPanel.activeSelf);
            // With no saved language, start-up stores English.
            Assert.Equal("e", PlayerPrefs.GetString("pref_language", "none"));
            settings.ShowHelpScreen(); settings.ShowAbout();
            Assert.True(settings.HelpScreenImg.activeSelf && settings.AboutPanel.activeSelf);
            settings.HideHelpScreen(); settings.HideAbout();
            Assert.False(settings.HelpScreenImg.activeSelf || settings.AboutPanel.activeSelf);

            ok.Click();
            Assert.False(msg.activeSelf);
            msg.SetActive(true);
            collapse.Click();
            Assert.False(msg.activeSelf);

            Player.RunFrames(3);
            // Three frames leave the spinner at 320 degrees, 40 short of a full turn.
            Assert.Equal(360f - 40f, spinner.eulerAngles.z, 1);
        }
    }
}
