// The start: plays the engine's host part. It builds the objects of the scenes that it starts, as the engine
// would from its scene files, runs frames, and prints what the screen shows.
using System;
using System.Linq;
using BackgroundJobs;
using MainMenu;
using OfflineAds.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Returns 0 only when the splash has moved to build index 1, one more second has run, the
        /// active scene is still Menu-Main and Player.LastException is null; every other path
        /// returns 1.
        /// </summary>
        public static int Main()
        {
            Player.Reset();
            // The run stays off the internet: the device is offline, so nothing fetches.
            Player.SetNetwork(NetworkReachability.NotReachable);
            Text copyright = null;
            Image bar = null;
            Player.AddScene("Splash", () =>
            {
                var canvas = new GameObject("Canvas");
                copyright = new GameObject("Copyright").AddComponent<Text>();
                copyright.transform.SetParent(canvas.transform);
                bar = new GameObject("LoadingBar").AddComponent<Image>();
                bar.transform.SetParent(canvas.transform);
                // The splash script gets its UI objects and company name by direct assignment,
                // where a scene file would set them in the inspector.
                var splash = new GameObject("SplashController").AddComponent<_Splash.SplashController>();
                splash.CopyrightTextField = copyright;
                splash.LoadingBar = bar;
                splash.CompanyName = "Driving School Studio";
            });
            // Filled by the Menu-Main builder's tuple assignment, so both stay null until that
            // scene is built; they are read only after the check that build index 1 is active.
            MainMenuController1 menu = null;
            VehicleSelectionController vehicles = null;
            Player.AddScene("Menu-Main", () => (menu, vehicles) = BuildMainMenu());
            Player.Start();
            Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
            // -1 lies outside the 0 to 1 range of fillAmount, so frame 0 always prints a line.
            float lastFill = -1;
            // Stops once the splash has switched scenes, or after 1000 frames so a splash that
            // never finishes cannot hang the run; since the check comes first, the frame that
            // switches scenes is the last one run here.
            for (int frame = 0; frame < 1000 && SceneManager.GetActiveScene().buildIndex == 0; frame++)
            {
                Player.Frame();
                if (frame == 0) Console.WriteLine("Copyright: " + copyright.text);
                // A line is printed only when the fill changes, so a bar going 0, 0, 0.25, 0.25,
                // 0.5 gives three lines.
                if (bar.fillAmount != lastFill)
                {
                    lastFill = bar.fillAmount;
                    Console.WriteLine($"t={Time.time:F2}s loading bar: {bar.fillAmount:P0}");
                }
            }
            var scene = SceneManager.GetActiveScene();
            Console.WriteLine($"t={Time.time:F2}s scene: {scene.name} (build index {scene.buildIndex})");
            // Still at index 0 after 1000 frames, or at any other index, ends here with 1 before
            // menu and vehicles are used, since they are set only when Menu-Main is built.
            if (scene.buildIndex != 1) return 1;

            Player.Frame();   // the menu's Start: texts, icons, panels
            // The dialog panel is created active, so "hidden" means code run during that frame
            // turned it off.
            Console.WriteLine("Language dialog: " + (menu.LanguageSelectionPanel.activeSelf ? "shown" : "hidden")
                              + " (language " + PreferencesController.GetLang() + ")");
            foreach (var text in new[] { menu.MainTitleText, menu.ModeTrialText, menu.ModeMcqText, menu.ModeSignText, menu.MoreGamesText,
                         vehicles.TitleText, vehicles.CarText, vehicles.BikeText, vehicles.ScooterText, vehicles.BusText })
                Console.WriteLine($"  {text.name}: {text.text}");
            Console.WriteLine($"  progress: car {vehicles.CarProgress.text}, bike {vehicles.BikeProgress.text}, "
                              + $"scooter {vehicles.ScooterProgress.text}, bus {vehicles.BusProgress.text}");
            // Btn puts an Image on every button, so GetComponent<Image> finds one; the names show
            // which sprite the menu picked for each toggle.
            Console.WriteLine("  icons: " + string.Join(", ", new[] { menu.LanguageToggleButton, menu.SoundToggleButton, menu.MusicToggleButton,
                menu.QualityToggleButton, menu.GenderToggleButton }.Select(b => b.GetComponent<Image>().sprite.name)));
            // DefaultIfEmpty makes the line read "none" instead of ending blank when no listed
            // panel is active.
            Console.WriteLine("  panels shown: " + string.Join(", ", new[] { menu.FacebookPanel, menu.UpdateNotifButton, menu.FeedbackNotifButton,
                menu.InfoPanel, menu.ExitPanel }.Where(p => p.activeSelf).Select(p => p.name).DefaultIfEmpty("none")));
            // A further second of frames follows the first menu frame; the result then needs the
            // scene unchanged and no recorded exception.
            Player.RunSeconds(1f);
            scene = SceneManager.GetActiveScene();
            Console.WriteLine($"t={Time.time:F2}s scene: {scene.name}" + (Player.LastException == null ? "" : ", error: " + Player.LastException.Message));
            return scene.name == "Menu-Main" && Player.LastException == null ? 0 : 1;
        }

        /// <summary>
        /// Names and parents a new object, leaving it active unless active is false; that builds a
        /// panel hidden, as InfoPanel, FeedbackPanel, UpdatePanel, ExitPanel and VehiclePanel
        /// start.
        /// </summary>
        static GameObject Panel(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Each component gets its own new active object named after it, so each field maps to a
        /// separate object.
        /// </summary>
        static T Add<T>(string name, Transform parent) where T : Component => Panel(name, parent).AddComponent<T>();

        /// <summary>
        /// The Image lets a button show a sprite, which Main reads back on the icons line.
        /// </summary>
        static Button Btn(string name, Transform parent)
        {
            var b = Add<Button>(name, parent);
            b.gameObject.AddComponent<Image>();
            return b;
        }

        /// <summary>The Menu-Main scene: the kept managers and the menu's scripts with the objects that they use.</summary>
        static (MainMenuController1, VehicleSelectionController) BuildMainMenu()
        {
            // The sound manager carries an AudioSource of its own plus two child sources for music
            // and engine sound.
            var sound = new GameObject("SoundController").AddComponent<SoundController>();
            sound.gameObject.AddComponent<AudioSource>();
            sound.BgMusicSource = Add<AudioSource>("Music", sound.transform);
            sound.EngineSoundSource = Add<AudioSource>("Engine", sound.transform);
            // These managers are created at the root rather than under the canvas, so any
            // DontDestroyOnLoad call they make acts on a root object.
            new GameObject("AdsController").AddComponent<AdsController>();
            new GameObject("PersistentScript1").AddComponent<Common.PersistentScript1>();
            new GameObject("QuestionsSync").AddComponent<_QA.QuestionsSync>();
            var ads = new GameObject("LocalAds").AddComponent<LocalAds>();
            ads.InstallCard = Panel("InstallCard", ads.transform);
            Add<Image>("AdImage", ads.InstallCard.transform);
            ads.VideoBoxImg = Panel("VideoBox", ads.transform);
            Add<RawImage>("Video", ads.VideoBoxImg.transform);

            var c = new GameObject("Canvas").transform;
            var v = Add<VehicleSelectionController>("VehicleSelection", c);
            v.VehicleSelectionPanel = Panel("VehiclePanel", c, false);
            v.VehicleList = Add<ScrollRect>("VehicleList", v.VehicleSelectionPanel.transform);
            // GetFields returns the public fields; each one of type Text, Image or Button gets a
            // new object named after the field under the canvas, and fields of other types keep
            // what was set explicitly above.
            foreach (var f in typeof(VehicleSelectionController).GetFields())
                if (f.FieldType == typeof(Text)) f.SetValue(v, Add<Text>(f.Name, c));
                else if (f.FieldType == typeof(Image)) f.SetValue(v, Add<Image>(f.Name, c));
                else if (f.FieldType == typeof(Button)) f.SetValue(v, Btn(f.Name, c));

            var m = Add<MainMenuController1>("MainMenu", c);
            // Same filling for the menu, except that Image fields are skipped and Sprite fields
            // are loaded from Resources under the field name, which is why SyncImage is set on its
            // own below.
            foreach (var f in typeof(MainMenuController1).GetFields())
                if (f.FieldType == typeof(Text)) f.SetValue(m, Add<Text>(f.Name, c));
                else if (f.FieldType == typeof(Button)) f.SetValue(m, Btn(f.Name, c));
                else if (f.FieldType == typeof(Sprite)) f.SetValue(m, Resources.Load<Sprite>(f.Name));
            m.SyncPanel = Panel("SyncPanel", c);
            m.SyncImage = Add<Image>("SyncImage", c);
            m.InfoPanel = Panel("InfoPanel", c, false);
            // The menu and the vehicle controller share one VehiclePanel object, so either one
            // showing or hiding it changes what the other sees.
            m.VehicleSelectionPanel = v.VehicleSelectionPanel;
            m.UpdateNotifButton = Panel("UpdateButton", c);
            m.FeedbackNotifButton = Panel("FeedbackButton", c);
            m.FeedbackPanel = Panel("FeedbackPanel", c, false);
            m.FeedbackPanel.AddComponent<FeedbackController>();
            m.FacebookPanel = Panel("FacebookPanel", c);
            // FacebookConnectPanel and FacebookControllerMini sit on the same panel object, which
            // starts active.
            var fb = m.FacebookPanel.AddComponent<FacebookConnectPanel>();
            m.FacebookPanel.AddComponent<FacebookControllerMini>();
            fb.TitleTxt = Add<Text>("Title", fb.transform);
            fb.DescriptionTxt = Add<Text>("Detail", fb.transform);
            m.UpdatePanel = Panel("UpdatePanel", c, false);
            var update = m.UpdatePanel.AddComponent<UpdateCheckerPanel>();
            // The checker's Panel is the object it sits on, with its three texts as children.
            update.Panel = m.UpdatePanel;
            update.UpdateTitle = Add<Text>("Title", update.transform);
            update.MessageText = Add<Text>("Message", update.transform);
            update.UpdateButtonText = Add<Text>("Button", update.transform);
            m.ExitPanel = Panel("ExitPanel", c, false);
            // The exit script sits on its own active object, while its panel and texts are under
            // ExitPanel, which starts hidden.
            var exit = Add<ExitConfirmation>("ExitConfirmation", c);
            exit.Panel = m.ExitPanel;
            exit.MessageTitle = Add<Text>("Title", m.ExitPanel.transform);
            exit.MessageText = Add<Text>("Message", m.ExitPanel.transform);
            exit.ExitText = Add<Text>("Exit", m.ExitPanel.transform);

            // The language dialog starts active; Main's first menu report shows whether it is
            // still shown.
            m.LanguageSelectionPanel = Panel("LanguageDialog", c);
            var dialog = m.LanguageSelectionPanel.AddComponent<LanguageSelectionDialogController>();
            // Each language button gets a Label text and a Tick image that starts disabled.
            Button LangBtn(string name)
            {
                var b = Btn(name, dialog.transform);
                Add<Text>("Label", b.transform);
                Add<Image>("Tick", b.transform).enabled = false;
                return b;
            }
            dialog.SelectEngBtn = LangBtn("English");
            dialog.SelectNepBtn = LangBtn("Nepali");
            dialog.SelectHinBtn = LangBtn("Hindi");
            dialog.AcceptBtn = Btn("Accept", dialog.transform);
            Add<Text>("Label", dialog.AcceptBtn.transform);
            dialog.PolicyLinkBtn = Btn("PolicyLink", dialog.transform);
            Add<Text>("Label", dialog.PolicyLinkBtn.transform);
            dialog.LangMsgTxt = Add<Text>("LanguageMessage", dialog.transform);
            dialog.PolicyMsgTxt = Add<Text>("PolicyMessage", dialog.transform);

            // The preferences, language slider and settings scripts get the last objects; Main
            // prints PreferencesController.GetLang() next to the dialog state.
            Add<PreferencesController>("Preferences", c);
            var slider = Add<LanguageBtnSlider>("LanguageSlider", c);
            slider.languagePanel = Add<Animator>("LanguagePanel", c);
            slider.languageBtn = Btn("LanguageButton", c);
            var settings = Add<Common.Settings>("Settings", c);
            settings.HelpScreenImg = Panel("Help", c);
            settings.AboutPanel = Panel("About", c);
            return (m, v);
        }
    }
}
