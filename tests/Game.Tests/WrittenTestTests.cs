/*
 * Tests of the written-test screens, run through a simulated player. Each test builds its scenes
 * in code with Make and Btn, starts the player, steps frames or seconds, and then asserts on UI
 * state, PlayerPrefs, files and the active scene. The sync tests serve question text from a
 * LocalServer and read the files at the Const paths. The quiz tests wire a QuizLoader with
 * StartQuiz and play it with Key, Answer and Finish. Key reads the correct option from the bundled
 * data files, not from the loader. The category-list tests first write JSON and stub image files
 * into the offline data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using _QA;
using BackgroundJobs;
using Common;
using MainMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

/// <summary>The written test: question sync, the MCQ and sign rounds, the sign lists and the learning screens.</summary>
public class WrittenTestTests : Host
{
    /// <summary>
    /// The path the sync is expected to request. The tests serve new question text here and count
    /// the requests made to it.
    /// </summary>
    const string Url = "/api/nepal-driving-test/questions/mcq-text.txt";
    /// <summary>
    /// Reads a shipped question file under Resources.Root/Questions. Its contents are the expected
    /// result of the first-run copy, and Key uses it to find answers.
    /// </summary>
    static string Bundled(string name) => File.ReadAllText(Path.Combine(Resources.Root, "Questions", name + ".txt"));
    /// <summary>
    /// The folder the category lists and long answers read their JSON from. WriteCategories and the
    /// long-answer test create it and fill it.
    /// </summary>
    static string OfflineDir => Path.Combine(Application.persistentDataPath, "Resources", "OfflineData");

    /// <summary>
    /// Besides adding the Image that image.color reads, this gives the button a first child Text
    /// named name + "Text", which GetComponentInChildren finds. Any child added later therefore
    /// starts at index 1. For example, the quiz's Mark image is read with GetChild(1). The Action
    /// is wrapped so that it runs on each click.
    /// </summary>
    static Button Btn(string name, Transform parent = null, Action onClick = null)
    {
        var b = Make<Button>(name, parent);
        b.gameObject.AddComponent<Image>();
        Make<Text>(name + "Text", b.transform);
        if (onClick != null) b.onClick.AddListener(() => onClick());
        return b;
    }

    /// <summary>
    /// Press and release each get their own frame, so the key is seen down in one frame and up in
    /// the next.
    /// </summary>
    static void Escape() { Input.Press(KeyCode.Escape); Player.Frame(); Input.Release(KeyCode.Escape); Player.Frame(); }

    // ---------------------------------------------------------------- QuestionsSync

    static void StartSync() { Player.AddScene("Splash", () => Make<QuestionsSync>("Sync")); Player.Start(); Player.Frame(); }

    /// <summary>
    /// After one start, both question files must equal the bundled ones. About a second later, the
    /// MCQ file must hold the served text, and today's value must be stored under
    /// question_text_fetched.
    /// </summary>
    [Fact]
    public void SyncCopiesBundledQuestionsThenDownloadsNewTextOncePerDay()
    {
        using var server = new LocalServer("games.example");
        server.Put(Url, "New question\tA\tB\tC\tD\t3");
        StartSync();
        Assert.Equal(Bundled("mcq-text"), File.ReadAllText(Const.FileQuestionsText));
        Assert.Equal(Bundled("questionsEng"), File.ReadAllText(Const.FileQuestionsTextEng));

        // The bundled copy is checked before any time passes. The 1.1 seconds let the request
        // finish and the new text be written.
        Player.RunSeconds(1.1f);
        Assert.Equal("New question\tA\tB\tC\tD\t3", File.ReadAllText(Const.FileQuestionsText));
        Assert.Equal(Util.GetToday(), PlayerPrefs.GetInt("question_text_fetched"));
        // One request only, even though the player keeps running after the download.
        Assert.Single(server.Requests);
    }

    /// <summary>
    /// In both cases the stored MCQ file survives and no request is made. The English file is still
    /// replaced by the bundled one.
    /// </summary>
    [Theory]
    [InlineData(true)]  // offline
    [InlineData(false)] // already fetched today
    public void SyncKeepsStoredQuestionsAndSkipsDownload(bool offline)
    {
        using var server = new LocalServer("games.example");
        server.Put(Url, "New question\tA\tB\tC\tD\t3");
        // The pre-existing text differs from both the bundled text and the served text, so the
        // assertion below can tell which one was written last.
        File.WriteAllText(Const.FileQuestionsText, "Kept\tA\tB\tC\tD\t1");
        // Offline is simulated through network reachability. The other case marks today as already
        // fetched.
        if (offline) Player.SetNetwork(NetworkReachability.NotReachable);
        else PlayerPrefs.SetInt("question_text_fetched", Util.GetToday());
        StartSync();
        Player.RunSeconds(2f);
        Assert.Equal("Kept\tA\tB\tC\tD\t1", File.ReadAllText(Const.FileQuestionsText));
        Assert.Equal(Bundled("questionsEng"), File.ReadAllText(Const.FileQuestionsTextEng));
        Assert.Empty(server.Requests);
    }

    [Fact]
    public void SyncFailedDownloadKeepsBundledQuestionsAndRetriesLater()
    {
        // Nothing is registered, so the one request fails.
        using var server = new LocalServer("games.example"); // serves nothing: 404
        StartSync();
        Player.RunSeconds(2f);
        Assert.Single(server.Requests);
        // After the failure the bundled copy stays in place. No fetched key is stored, so the next
        // start will try again.
        Assert.Equal(Bundled("mcq-text"), File.ReadAllText(Const.FileQuestionsText));
        Assert.False(PlayerPrefs.HasKey("question_text_fetched"));
    }

    // ---------------------------------------------------------------- main menu -> WrittenTest

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MenuButtonsOpenWrittenTestOnTheirPanel(bool signs)
    {
        // These are filled in by the scene builders when each scene loads, and the test reads them
        // afterwards.
        MainMenuController1 menu = null; GameObject mcq = null, sign = null;
        Player.AddScene("MainMenu 1", () =>
        {
            // The menu scene gets a SoundController with its own AudioSource and an engine source
            // before the menu controller is created.
            var sound = Make<SoundController>("Sound");
            sound.gameObject.AddComponent<AudioSource>();
            sound.EngineSoundSource = Make<AudioSource>("Engine");
            menu = Make<MainMenuController1>("Menu");
        });
        Player.AddScene("WrittenTest", () =>
        {
            // Both panels start active. The assertions below show which one the controller left
            // active for the chosen mode.
            mcq = new GameObject("McqPanel"); sign = new GameObject("SignPanel");
            var c = Make<WrittenTestController>("WrittenTest");
            c.McqPanel = mcq; c.SignPanel = sign;
        });
        Player.Start();
        // The button is built after Start, when the menu controller exists, and is bound to the
        // MCQ or the signs handler.
        var button = Btn("Mode", null, signs ? menu.OnClickModeSigns : menu.OnClickModeMcq);
        button.Click();
        // One frame lets the requested WrittenTest scene load.
        Player.Frame();
        Assert.Equal("WrittenTest", SceneManager.GetActiveScene().name);
        Assert.Equal(signs, sign.activeSelf);
        Assert.Equal(!signs, mcq.activeSelf);
    }

    // ---------------------------------------------------------------- QuizLoader

    sealed class Quiz
    {
        /// <summary>
        /// Handles the tests need after the scene is built. Each sprite and clip is its own
        /// instance, so Assert.Same tells which one the loader used.
        /// </summary>
        public QuizLoader Q; public AudioSource Sfx;
        public Button[] Opts; public Button Next, Prev, Retry;
        public Sprite Right = new Sprite(), Wrong = new Sprite(), Blank = new Sprite(), Pass = new Sprite(), Fail = new Sprite();
        public AudioClip Select = new AudioClip(), Toggle = new AudioClip(), PopUp = new AudioClip();
        public string Count => Q.QuestionCountText.text;
    }

    /// <summary>
    /// The sound clips are non-public instance fields of SoundController, so they are set by
    /// reflection using their field names.
    /// </summary>
    static void SetClip(SoundController s, string field, AudioClip clip) =>
        typeof(SoundController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(s, clip);

    /// <summary>
    /// Sets the language, writes both question files, seeds Random and builds the quiz scene. The
    /// english argument replaces only the English file. Key still reads the bundled files.
    /// </summary>
    static Quiz StartQuiz(string lang, string english = null)
    {
        PlayerPrefs.SetString("pref_language", lang);
        File.WriteAllText(Const.FileQuestionsText, Bundled("mcq-text"));
        File.WriteAllText(Const.FileQuestionsTextEng, english ?? Bundled("questionsEng"));
        // A fixed seed makes the question draw the same on each run. Later tests rely on it, such
        // as the one that plays until a given question appears.
        UnityEngine.Random.InitState(7);
        var z = new Quiz();
        Player.AddScene("WrittenTest", () =>
        {
            var sound = Make<SoundController>("Sound");
            z.Sfx = sound.gameObject.AddComponent<AudioSource>();
            SetClip(sound, "_select", z.Select); SetClip(sound, "_toggle", z.Toggle); SetClip(sound, "_popUp", z.PopUp);
            Make<AdsController>("Ads");
            var q = z.Q = Make<QuizLoader>("Quiz");
            var t = q.transform;
            q.TitleText = Make<Text>("Title", t); q.QuestionText = Make<Text>("Question", t);
            q.ScoreText = Make<Text>("Score", t); q.HiScoreText = Make<Text>("Best", t); q.QuestionCountText = Make<Text>("Count", t);
            q.SignImage = Make<Image>("Sign", t);
            // The handlers run A to D, so Opts[i] is option i + 1. This matches the 1-based
            // numbers that Key and Answer use.
            Action[] handlers = { q.ButtonAclicked, q.ButtonBclicked, q.ButtonCclicked, q.ButtonDclicked };
            z.Opts = handlers.Select((h, i) => Btn("Opt" + i, t, h)).ToArray();
            q.BtnA = z.Opts[0]; q.BtnB = z.Opts[1]; q.BtnC = z.Opts[2]; q.BtnD = z.Opts[3];
            var texts = z.Opts.Select(b => b.GetComponentInChildren<Text>()).ToArray();
            q.BtnAtext = texts[0]; q.BtnBtext = texts[1]; q.BtnCtext = texts[2]; q.BtnDtext = texts[3];
            // Each Mark image lands at child index 1 of its option button, after the Text that Btn
            // added.
            var marks = z.Opts.Select(b => Make<Image>("Mark", b.transform)).ToArray();
            q.BtnAimg = marks[0]; q.BtnBimg = marks[1]; q.BtnCimg = marks[2]; q.BtnDimg = marks[3];
            z.Next = q.BtnNext = Btn("Next", t, q.ButtonNextClicked); q.BtnNextText = z.Next.GetComponentInChildren<Text>();
            z.Prev = q.BtnPrevious = Btn("Prev", t, q.ButtonPreviousClicked); q.BtnPreviousText = z.Prev.GetComponentInChildren<Text>();
            q.SpriteBlank = z.Blank; q.SpriteCorrect = z.Right; q.SpriteIncorrect = z.Wrong; q.PassImage = z.Pass; q.FailImage = z.Fail;
            // FinalScorePanel's active state is the signal Finish and the later tests use to
            // detect the end of a round.
            q.FinalScorePanel = new GameObject("Final");
            q.FinalScoreText = Make<Text>("FinalScore", q.FinalScorePanel.transform);
            q.FinalScoreImage = Make<Image>("FinalImage", q.FinalScorePanel.transform);
            // The retry button on the score panel starts the next round.
            z.Retry = Btn("Retry", q.FinalScorePanel.transform, q.OnClickNextRound);
            q.FinalRetryBtnText = z.Retry.GetComponentInChildren<Text>();
        });
        Player.Start();
        // One frame after Start lets the loader put up the first question.
        Player.Frame();
        return z;
    }

    /// <summary>The correct option (1..4) of the question on screen, from the data files.</summary>
    static int Key(Quiz z, string lang)
    {
        // Sign questions are recognised by the sign image being active; every other question is
        // looked up as text.
        var q = z.Q;
        if (q.SignImage.gameObject.activeSelf)
        {
            // The sprite name carries a "TrafficSigns/" prefix. What remains is matched against
            // column 0 of the alert, danger and info lists. Column 1 holds the Nepali name and
            // column 2 the English one.
            var sign = q.SignImage.sprite.name.Substring("TrafficSigns/".Length);
            var row = new[] { "alert", "danger", "info" }
                .SelectMany(f => File.ReadAllLines(Path.Combine(Resources.Root, "TrafficSigns", f + "-files.txt")))
                .Select(l => l.Split('\t')).First(r => r[0] == sign);
            var name = row[lang == "n" ? 1 : 2];
            var options = new[] { q.BtnAtext, q.BtnBtext, q.BtnCtext, q.BtnDtext }.Select(t => t.text).ToList();
            Assert.Single(options, name); // once: no distractor repeats the sign's own name
            return options.IndexOf(name) + 1;
        }
        // The text branch finds the line whose first column equals the shown question. Columns 1
        // to 4 must match the options in order, and column 5 is the 1-based answer. A line missing
        // from the bundled file makes First throw.
        var line = Bundled(lang == "n" ? "mcq-text" : "questionsEng").Split('\n').Select(l => l.Split('\t'))
            .First(r => r[0] == q.QuestionText.text);
        Assert.Equal(line[1..5], new[] { q.BtnAtext.text, q.BtnBtext.text, q.BtnCtext.text, q.BtnDtext.text });
        return int.Parse(line[5]);
    }

    static int Answer(Quiz z, string lang, bool right)
    {
        var key = Key(z, lang);
        // A wrong pick is the next option round the four: key 4 gives 1, and key 2 gives 3. It is
        // never equal to the key.
        var pick = right ? key : key % 4 + 1;
        z.Opts[pick - 1].Click();
        return pick;
    }

    /// <summary>Answers the questions from the current one to the last, the first `right` of them correctly, and opens the score.</summary>
    static void Finish(Quiz z, string lang, int right, List<bool> kinds = null)
    {
        // The loop stops once the score panel is shown, so it answers however many questions
        // remain from the current one.
        while (!z.Q.FinalScorePanel.activeSelf)
        {
            kinds?.Add(z.Q.SignImage.gameObject.activeSelf);
            // The post-decrement counts the questions down. With right = 18, the first 18
            // questions are answered correctly and the rest wrongly.
            Answer(z, lang, right-- > 0);
            z.Next.Click();
        }
    }

    [Fact]
    public void EnglishRoundMarksAnswersKeepsScoresAndEndsWithFinalScore()
    {
        var z = StartQuiz("e");
        var q = z.Q;
        Assert.Equal("Written Test", q.TitleText.text);
        Assert.Equal("1/20", z.Count);
        Assert.Equal("Score:0", q.ScoreText.text);
        Assert.False(z.Next.gameObject.activeSelf);
        Assert.False(z.Prev.gameObject.activeSelf);
        var first = q.QuestionText.text;
        var kinds = new List<bool> { q.SignImage.gameObject.activeSelf };

        var right = Answer(z, "e", true);
        // A right answer turns the option green and sets its mark to the Right sprite. Both the
        // score and HiScoreMCQ rise immediately.
        Assert.Equal(Color.green, z.Opts[right - 1].image.color);
        Assert.Same(z.Right, z.Opts[right - 1].transform.GetChild(1).GetComponent<Image>().sprite);
        Assert.Equal("Score:1", q.ScoreText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("HiScoreMCQ"));
        // Toggle is played for a right answer, PopUp for a wrong one and Select for Next.
        Assert.Same(z.Toggle, z.Sfx.OneShots.Last());
        // right % 4 is the 0-based index of a different option. For example, right = 4 clicks
        // option 1. The score does not change and no sound is played.
        z.Opts[right % 4].Click(); // a second answer is ignored
        Assert.Equal("Score:1", q.ScoreText.text);
        Assert.Single(z.Sfx.OneShots);

        z.Next.Click();
        Assert.Equal("2/20", z.Count);
        Assert.Same(z.Select, z.Sfx.OneShots.Last());
        Assert.True(z.Prev.gameObject.activeSelf);
        // Next is hidden until the new question is answered, while Previous appears from the
        // second question on.
        Assert.False(z.Next.gameObject.activeSelf);
        kinds.Add(q.SignImage.gameObject.activeSelf);
        var key = Key(z, "e");
        var wrong = Answer(z, "e", false);
        Assert.Equal(Color.red, z.Opts[wrong - 1].image.color);
        Assert.Equal(Color.green, z.Opts[key - 1].image.color);
        Assert.Same(z.PopUp, z.Sfx.OneShots.Last());

        // Going back shows the first question with its marking still in place.
        z.Prev.Click();
        Assert.Equal("1/20", z.Count);
        Assert.Equal(first, q.QuestionText.text);
        Assert.Equal(Color.green, z.Opts[right - 1].image.color);
        // The first click returns to question 2, which is answered, and the second moves on to
        // question 3.
        z.Next.Click();
        z.Next.Click();
        // Questions 3 to 20 are 18 answers, all right. Together with the right first answer and
        // the wrong second one, this gives the 19/20 asserted below.
        Finish(z, "e", 18, kinds);
        Assert.Contains(true, kinds);  // sign questions
        Assert.Contains(false, kinds); // text questions
        Assert.Equal("See Score", q.BtnNextText.text);
        // The score panel shows right/total. 19/20 earns the Pass sprite, and the best score is
        // stored as 19.
        Assert.Equal("19/20", q.FinalScoreText.text);
        Assert.Same(z.Pass, q.FinalScoreImage.sprite);
        Assert.Equal("Next Set", q.FinalRetryBtnText.text);
        Assert.Equal(19, PlayerPrefs.GetInt("HiScoreMCQ"));

        // Retry resets the counter, the score and Next. The best score stays and is shown from
        // prefs.
        z.Retry.Click();
        Assert.False(q.FinalScorePanel.activeSelf);
        Assert.Equal("1/20", z.Count);
        Assert.Equal("Score:0", q.ScoreText.text);
        Assert.Equal("Best:19", q.HiScoreText.text);
        Assert.False(z.Next.gameObject.activeSelf);
        Assert.Null(Player.LastException);
    }

    /// <summary>
    /// The round starts at question 1, so right is the total number right. Ten right passes and
    /// nine right fails. The strings are the expected Nepali-mode text as stored.
    /// </summary>
    [Theory]
    [InlineData(10, true, "!)÷@)")]
    [InlineData(9, false, "(÷@)")]
    public void NepaliRoundPassesWithHalfTheAnswersRight(int right, bool pass, string shown)
    {
        var z = StartQuiz("n");
        Assert.Equal("!÷@)", z.Count);
        Assert.Equal("c+sM)", z.Q.ScoreText.text);
        Assert.Equal(Loc.NpFont, z.Q.QuestionText.font);
        Finish(z, "n", right);
        Assert.Equal(shown, z.Q.FinalScoreText.text);
        Assert.Same(pass ? z.Pass : z.Fail, z.Q.FinalScoreImage.sprite);
        // The best score starts unset, so it ends equal to the number answered right.
        Assert.Equal(right, PlayerPrefs.GetInt("HiScoreMCQ"));
    }

    [Fact]
    public void SignListsEndingInANewLineStillLoadTheRound()
    {
        // The whole resource tree is copied under DataDir, with a trailing newline appended to
        // every sign list. Resources.Root points at the copy for this test only.
        var root = Resources.Root;
        Resources.Root = Path.Combine(DataDir, "Resources");
        try
        {
            foreach (var f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Resources.Root, Path.GetRelativePath(root, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.WriteAllText(to, File.ReadAllText(f) + (f.Contains("-files") ? "\n" : ""));
            }
            var z = StartQuiz("e");
            Assert.Null(Player.LastException);
            Assert.Equal("1/20", z.Count);
        }
        finally { Resources.Root = root; }
    }

    [Fact]
    public void ShortQuestionLinesAreSkippedAndAMissingAnswerNumberMeansOptionA()
    {
        // The English file holds only two lines. One has two columns; the other has four options
        // and no answer column.
        var z = StartQuiz("e", "Broken line\tonly two\nNo answer\tA1\tB1\tC1\tD1");
        // Wrong answers are given until "No answer" is drawn, for up to ten rounds. Because of the
        // fixed seed, the outcome is the same on each run.
        for (int round = 0; round < 10; round++)
        {
            while (!z.Q.FinalScorePanel.activeSelf)
            {
                Assert.NotEqual("Broken line", z.Q.QuestionText.text);
                // Key looks questions up in the bundled files, so this custom line is answered by
                // clicking option A directly. The green mark and the score of 1 show that the
                // empty answer column counts as option 1.
                if (z.Q.QuestionText.text == "No answer")
                {
                    z.Opts[0].Click();
                    Assert.Equal(Color.green, z.Opts[0].image.color);
                    Assert.Equal("Score:1", z.Q.ScoreText.text);
                    return;
                }
                Answer(z, "e", false);
                z.Next.Click();
            }
            z.Retry.Click();
        }
        Assert.Fail("the text question was never drawn");
    }

    // ---------------------------------------------------------------- TrafficSignsLoader

    [Theory]
    [InlineData("e", "Stop", "Sharp Left Bend")]
    [InlineData("n", "/f]Sg'xf];\\", "afofF tLvf] df]8")]
    public void SignListShowsEachTypeInLanguageAndSwitchesTabs(string lang, string firstAlert, string firstDanger)
    {
        PlayerPrefs.SetString("pref_language", lang);
        TrafficSignsLoader l = null;
        // The tab sprites are named so that a mismatch is easy to read.
        var active = new Sprite { name = "active" }; var passive = new Sprite { name = "passive" };
        Player.AddScene("WrittenTest", () =>
        {
            l = Make<TrafficSignsLoader>("Signs");
            var t = l.transform;
            l.TitleText = Make<Text>("Title", t); l.AlertText = Make<Text>("A", t); l.DangerText = Make<Text>("D", t); l.InfoText = Make<Text>("I", t);
            l.ActiveType = active; l.PassiveType = passive;
            l.AlertScroller = Make<ScrollRect>("AS", t); l.DangerScroller = Make<ScrollRect>("DS", t); l.InfoScroller = Make<ScrollRect>("IS", t);
            l.AlertContainer = new GameObject("AC"); l.DangerContainer = new GameObject("DC"); l.InfoContainer = new GameObject("IC");
            l.AlertButton = Make<Image>("AB", t); l.DangerButton = Make<Image>("DB", t); l.InfoButton = Make<Image>("IB", t);
            l.TrafficSignTemplate = new GameObject("Template");
            Make<Image>("Img", l.TrafficSignTemplate.transform); Make<Text>("Name", l.TrafficSignTemplate.transform);
            // The template stays inactive. The child counts below count only the copies made from
            // it: 12 alert, 12 danger and 10 info signs.
            l.TrafficSignTemplate.SetActive(false);
        });
        // An empty Menu-Main scene gives the Escape key's scene load a target.
        Player.AddScene("Menu-Main", () => { });
        Player.Start();
        Player.Frame();

        Assert.Equal(lang == "e" ? "Traffic Signs" : "6«flkms lrGx", l.TitleText.text);
        Assert.Equal(12, l.AlertContainer.transform.childCount);
        Assert.Equal(12, l.DangerContainer.transform.childCount);
        Assert.Equal(10, l.InfoContainer.transform.childCount);
        Assert.False(l.TrafficSignTemplate.activeSelf);
        var sign = l.AlertContainer.transform.GetChild(0);
        Assert.Equal(firstAlert, sign.GetChild(1).GetComponent<Text>().text);
        // Each copy holds the sign's image at child 0, with a sprite named after its resource
        // path, and its name at child 1.
        Assert.Equal("TrafficSigns/stop", sign.GetChild(0).GetComponent<Image>().sprite.name);
        Assert.Equal(firstDanger, l.DangerContainer.transform.GetChild(0).GetChild(1).GetComponent<Text>().text);
        Assert.Same(active, l.AlertButton.sprite);

        Btn("DangerTab", null, l.OnSelectDangerSigns).Click();
        Assert.False(l.AlertScroller.gameObject.activeSelf);
        Assert.True(l.DangerScroller.gameObject.activeSelf);
        Assert.Same(active, l.DangerButton.sprite);
        Assert.Same(passive, l.AlertButton.sprite);
        // Switching tabs shows only the chosen scroller and swaps the tab sprites. The scroll
        // position starts above 0 and is back at 0 after two seconds.
        Assert.True(l.DangerScroller.horizontalNormalizedPosition > 0);
        Player.RunSeconds(2f);
        Assert.Equal(0f, l.DangerScroller.horizontalNormalizedPosition);

        Player.FrameTime = 0.01f; // a press on a frame without a fixed step
        Escape();
        Assert.Equal("Menu-Main", SceneManager.GetActiveScene().name);
    }

    // ---------------------------------------------------------------- LearningMenuController

    [Fact]
    public void LearningMenuShowsReadingMessageAndVehiclePanelWithGenderAndProgress()
    {
        // This unlocks lev_a five times and lev_b three times. The three progress rings are then
        // expected to read 0.27, 0.56 and 0.
        for (int i = 0; i < 5; i++) { if (i < 3) Settings.UnlockNextLevelFor("lev_b", "lev_b" + i); Settings.UnlockNextLevelFor("lev_a", "lev_a" + i); }
        LearningMenuController m = null; GameObject panel = null; Button car = null, bike = null, scooter = null; Toggle male = null, female = null;
        Player.AddScene("LearningMenu", () =>
        {
            Make<Text>("Label", null).gameObject.tag = "MainMenuLabel";
            Btn("Written").gameObject.tag = "WrittenTestButton";
            Btn("Driving").gameObject.tag = "DrivingTestButton";
            panel = new GameObject("Vehicles");
            var holder = new GameObject("Holder").transform; holder.SetParent(panel.transform);
            // Each vehicle button has Btn's Text, then Name and Ring, so the ring is child 2, as
            // read below.
            Button Vehicle(string n) { var b = Btn(n, holder); Make<Text>("Name", b.transform); Make<Image>("Ring", b.transform); return b; }
            car = Vehicle("Car"); bike = Vehicle("Bike"); scooter = Vehicle("Scooter");
            male = Make<Toggle>("Male", holder); female = Make<Toggle>("Female", holder);
            Btn("Close", panel.transform);
            m = Make<LearningMenuController>("Learning");
            m.msgPanel = new GameObject("Msg");
            m.VehicleSelectionPanel = panel;
        });
        Player.Start();
        Player.Frame();
        // Both the reading message and the vehicle panel start hidden.
        Assert.False(m.msgPanel.activeSelf);
        Assert.False(panel.activeSelf);

        Btn("Book", null, m.GoToReadingMenu).Click();
        Assert.True(m.msgPanel.activeSelf);
        Btn("CarTest", null, m.GoToDrivingMenu).Click();
        Assert.True(panel.activeSelf);
        // With no gender stored, the female toggle starts on.
        Assert.True(female.isOn && !male.isOn);
        Assert.Equal(new[] { 0.27f, 0.56f, 0f }, new[] { car, bike, scooter }.Select(b => b.transform.GetChild(2).GetComponent<Image>().fillAmount));

        // The two toggles exclude each other, and each one writes "M" or "F" to pref_gender when
        // turned on.
        male.isOn = true;
        Assert.Equal("M", PlayerPrefs.GetString("pref_gender"));
        Assert.False(female.isOn);
        female.isOn = true;
        Assert.Equal("F", PlayerPrefs.GetString("pref_gender"));
        Assert.False(male.isOn);

        // Choosing the bike loads its driving menu on the next frame.
        bike.Click();
        Player.Frame();
        Assert.Equal("DrivingMenuBike", SceneManager.GetActiveScene().name);
    }

    // ---------------------------------------------------------------- reading menus and labels

    [Theory]
    [InlineData("e", 1, "Select a Category", "Multiple Choice", 0.7075f)]
    [InlineData("n", 0, "ljifo %fGg'xf];", "ljljw /f]hfO", 0f)]
    public void ReadingCategoryMenuLabelsByLanguageAndOpensCategories(string lang, int agreed, string title, string first, float ring)
    {
        PlayerPrefs.SetString("pref_language", lang);
        // In English with the agreement stored as 1, the third category's ring reads 0.7075. In
        // Nepali with 0, it reads 0.
        PlayerPrefs.SetInt("LQAgreement", agreed);
        ReadingCategoryController1 c = null;
        Player.AddScene("ReadingMenu1", () =>
        {
            Btn("Back").gameObject.tag = "BackButton";
            c = Make<ReadingCategoryController1>("Reading");
            c.TitleText = Make<Text>("Title", null);
            c.cat1Btn = Btn("Cat1"); c.cat2Btn = Btn("Cat2"); c.cat3Btn = Btn("Cat3");
            // Btn's Text is child 0 of cat3Btn, so the third of these images is child 3, read
            // below to four decimal places.
            for (int i = 0; i < 3; i++) Make<Image>("Child" + i, c.cat3Btn.transform);
        });
        Player.Start();
        Player.Frame();
        Assert.Equal(title, c.TitleText.text);
        Assert.Equal(first, c.cat1Btn.GetComponentInChildren<Text>().text);
        Assert.Equal(lang == "e" ? "Roboto-Medium" : "Preeti-Regular", c.cat1Btn.GetComponentInChildren<Text>().font.name);
        Assert.Equal(ring, c.cat3Btn.transform.GetChild(3).GetComponent<Image>().fillAmount, 4);
        // The second category opens the sign reading categories one frame later.
        c.cat2Btn.Click();
        Player.Frame();
        Assert.Equal("SignReadingCategories", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void OldReadingCategoryMenuLabelsAndGoesBack()
    {
        PlayerPrefs.SetString("pref_language", "e");
        ReadingCategoryController c = null; Button back = null;
        Player.AddScene("ReadingMenu", () =>
        {
            back = Btn("Back"); back.gameObject.tag = "BackButton";
            c = Make<ReadingCategoryController>("Reading");
            c.cat1Btn = Btn("Cat1"); c.cat2Btn = Btn("Cat2"); c.cat3Btn = Btn("Cat3");
        });
        Player.Start();
        Player.Frame();
        // The old controller labels the third category and sends it to the long answers scene.
        Assert.Equal("Long Answers", c.cat3Btn.GetComponentInChildren<Text>().text);
        c.cat3Btn.Click();
        Player.Frame();
        Assert.Equal("ReadingMaterialLongAnswers", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("e", "Study", "Sync Offline Data")]
    [InlineData("n", "k9\\g'xf];", "8f6f ck8]6 ug'{xf];")]
    public void StudyAndSyncButtonsAreLabelledByLanguage(string lang, string study, string sync)
    {
        PlayerPrefs.SetString("pref_language", lang);
        Button a = null, b = null;
        Player.AddScene("Menu", () =>
        {
            a = Btn("Study"); a.gameObject.AddComponent<StudyButtonScript>();
            b = Btn("Sync"); b.gameObject.AddComponent<SyncButtonScript>();
        });
        Player.Start();
        Player.Frame();
        Assert.Equal(study, a.GetComponentInChildren<Text>().text);
        Assert.Equal(sync, b.GetComponentInChildren<Text>().text);
    }

    // ---------------------------------------------------------------- category lists from the synced JSON

    static readonly string[] Titles = { "Rules", "Signals", "Parking" };

    /// <summary>
    /// Writes one JSON entry per title. Each title array has a placeholder Nepali name "np" + i
    /// followed by the English title, and an image path ending in c{i}.png. Each stub written next
    /// to it is 24 zero bytes starting with 0x89 'PNG', with byte 19 set to 10 + i and byte 23 set
    /// to 20. For c1.png, byte 19 is 11, which matches the texture width asserted for the second
    /// category.
    /// </summary>
    static void WriteCategories(string file)
    {
        Directory.CreateDirectory(Path.Combine(OfflineDir, "OfflineImages", "SubCategoryImages"));
        var cats = Titles.Select((t, i) =>
            "{\"title\":[\"np" + i + "\",\"" + t + "\"],\"catImagePath\":\"https://files-host.example/drivingFiles/categoryImages/c" + i + ".png\",\"questions\":[{\"ImagePath\":\"x\"}]}");
        File.WriteAllText(Path.Combine(OfflineDir, file), "{\"Categories\":[" + string.Join(",", cats) + "]}");
        for (int i = 0; i < Titles.Length; i++)
        {
            var png = new byte[24];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(png, 0);
            png[19] = (byte)(10 + i); png[23] = 20;
            File.WriteAllBytes(Path.Combine(OfflineDir, "OfflineImages", "SubCategoryImages", "c" + i + ".png"), png);
        }
    }

    /// <summary>
    /// Handles of a category list scene, filled in by StartCategories when the scene loads.
    /// </summary>
    sealed class CatScene { public MonoBehaviour C; public Transform Content; public GameObject Message; public Text Title; }

    /// <summary>A category list scene: the list script with its content, button prefab (icon, name, score, -, ring) and message panel.</summary>
    static CatScene StartCategories<T>() where T : MonoBehaviour
    {
        // The button prefab's children are Icon, Name, Score, Back and Ring, at indices 0 to 4,
        // which the assertions read by position. The message box holds Heading, Body and Ok, at
        // indices 0 to 2.
        var s = new CatScene();
        Player.AddScene("Categories", () =>
        {
            var prefab = Make<Button>("CatButton");
            Make<Image>("Icon", prefab.transform); Make<Text>("Name", prefab.transform); Make<Text>("Score", prefab.transform);
            Make<Image>("Back", prefab.transform); Make<Image>("Ring", prefab.transform);
            s.Content = new GameObject("Content").transform;
            s.Message = new GameObject("Message");
            var box = new GameObject("Box").transform; box.SetParent(s.Message.transform);
            Make<Text>("Heading", box); Make<Text>("Body", box); Btn("Ok", box);
            s.Message.SetActive(false);
            s.Title = Make<Text>("Title");
            s.C = Make<T>("List");
            // The fields are set by public name on T. Each list controller type used here must
            // therefore have the public fields Content, CatButtonObj, MessagePanel and TitleText.
            foreach (var (n, v) in new (string, object)[] { ("Content", s.Content), ("CatButtonObj", prefab.gameObject), ("MessagePanel", s.Message), ("TitleText", s.Title) })
                typeof(T).GetField(n).SetValue(s.C, v);
        });
        // Empty target scenes let the category clicks and the message's Ok button load somewhere.
        foreach (var n in new[] { "QuizMCQ1", "QuizSigns1", "ReadingMaterialMCQ", "ReadingMaterialSigns", "QuizCategoryMenu1", "ReadingMenu1" })
            Player.AddScene(n, () => { });
        Player.Start();
        Player.Frame();
        return s;
    }

    /// <summary>
    /// Maps a list name to its controller type. Any unmatched name gets the sign reading list.
    /// </summary>
    static CatScene StartList(string list) => list switch
    {
        "mcq-quiz" => StartCategories<MCQQuizCategoryController>(),
        "mcq-reading" => StartCategories<MCQReadingCategoryController>(),
        "sign-quiz" => StartCategories<SignQuizCategoryController>(),
        _ => StartCategories<SignReadingCategoryController>(),
    };

    [Theory]
    [InlineData("mcq-quiz", "e", "QuizMCQ1")]
    [InlineData("sign-quiz", "n", "QuizSigns1")]
    [InlineData("mcq-reading", "n", "ReadingMaterialMCQ")]
    [InlineData("sign-reading", "e", "ReadingMaterialSigns")]
    public void CategoryListsShowEveryCategoryByLanguageAndOpenIt(string list, string lang, string opens)
    {
        bool mcq = list.StartsWith("mcq"), quiz = list.EndsWith("quiz");
        PlayerPrefs.SetString("pref_language", lang);
        // A best score of 100 for category index 1 is expected to show as 50% with a half-filled
        // ring. Category 0 has no stored score and shows 0%.
        PlayerPrefs.SetInt((mcq ? "HiScoreMCQ" : "HiScoreSign") + 1, 100);
        // The MCQ lists read newNoImg.json and the sign lists read new.json.
        WriteCategories(mcq ? "newNoImg.json" : "new.json");
        File.Delete(Path.Combine(OfflineDir, "OfflineImages", "SubCategoryImages", "c0.png")); // not downloaded yet
        var s = StartList(list);

        Assert.Equal(lang == "e" ? "Select a Topic" : "lzif{s %fGg'xf];", s.Title.text);
        Assert.Equal(3, s.Content.childCount);
        Assert.False(s.Message.activeSelf);
        var second = s.Content.GetChild(1);
        // In Nepali the entry shows the first title element; in English, the second.
        Assert.Equal(lang == "e" ? "Signals" : "np1", second.GetChild(1).GetComponent<Text>().text);
        Assert.Equal(lang == "e" ? "Roboto-Medium" : "Preeti-Regular", second.GetChild(1).GetComponent<Text>().font.name);
        if (quiz)
        {
            Assert.Equal("50%", second.GetChild(2).GetComponent<Text>().text);
            Assert.Equal(0.5f, second.GetChild(4).GetComponent<Image>().fillAmount, 4);
            Assert.Equal("0%", s.Content.GetChild(0).GetChild(2).GetComponent<Text>().text);
        }
        else Assert.Equal(11, second.GetChild(0).GetComponent<Image>().sprite.texture.width);

        s.Content.GetChild(2).GetComponent<Button>().Click();
        Player.Frame();
        // Opening the third category stores its index, 2, before the next scene loads.
        Assert.Equal(2, PlayerPrefs.GetInt(mcq ? "MCQCatIndex" : "SignCatIndex"));
        Assert.Equal(opens, SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("mcq-quiz", false, "QuizCategoryMenu1")]
    [InlineData("mcq-reading", true, "ReadingMenu1")]
    [InlineData("sign-quiz", true, "QuizCategoryMenu1")]
    [InlineData("sign-reading", false, "ReadingMenu1")]
    public void CategoryListsWithoutDataShowNotReadyAndGoBack(string list, bool emptyFile, string back)
    {
        // The data file is either empty or never written. Both cases must show the not-ready
        // message.
        if (emptyFile)
        {
            Directory.CreateDirectory(OfflineDir);
            File.WriteAllText(Path.Combine(OfflineDir, list.StartsWith("mcq") ? "newNoImg.json" : "new.json"), "");
        }
        var s = StartList(list);
        Assert.True(s.Message.activeSelf);
        var box = s.Message.transform.GetChild(0);
        Assert.Equal("Data Not Ready!", box.GetChild(0).GetComponent<Text>().text);
        Assert.StartsWith("There is no data", box.GetChild(1).GetComponent<Text>().text);
        // No category buttons are made, and the message's Ok button returns to the list's parent
        // menu.
        Assert.Equal(0, s.Content.childCount);
        box.GetChild(2).GetComponent<Button>().Click();
        Player.Frame();
        Assert.Equal(back, SceneManager.GetActiveScene().name);
    }

    // ---------------------------------------------------------------- LongQAController

    [Fact]
    public void LongAnswersShowCardsAndRememberTheAgreement()
    {
        Directory.CreateDirectory(OfflineDir);
        // The qId values are 7 and 3, in that order. The cards are numbered by position, so the
        // second card shows "2".
        File.WriteAllText(Path.Combine(OfflineDir, "LongQAOffline.json"),
            "{\"Question\":[{\"qId\":7,\"QuestionText\":\"Q one\",\"AnswerText\":\"A one\"},{\"qId\":3,\"QuestionText\":\"Q two\",\"AnswerText\":\"A two\"}]}");
        Transform content = null; Toggle agree = null; Button back = null;
        Player.AddScene("ReadingMaterialLongAnswers", () =>
        {
            back = Btn("Back"); back.gameObject.tag = "BackButton";
            content = new GameObject("Content").transform;
            var card = new GameObject("Card");
            Make<Text>("QuestionText", card.transform); Make<Text>("AnswerText", card.transform); Make<Text>("qnText", card.transform);
            // The agreement starts as child 0 of the content but is expected last, after the two
            // cards.
            var agreement = new GameObject("Agreement"); agreement.transform.SetParent(content);
            agree = Make<Toggle>("Agree", agreement.transform);
            var c = Make<LongQAController>("LongQA");
            c.Content = content; c.QuestionObj = card; c.Agreement = agreement;
            // The toggle calls AgreementToggleClick, which stores 1 or 0 under LQAgreement.
            agree.onValueChanged.AddListener(_ => c.AgreementToggleClick());
        });
        Player.AddScene("ReadingMenu1", () => { });
        Player.Start();
        Player.Frame();

        Assert.Equal(3, content.childCount);
        var second = content.GetChild(1);
        Assert.Equal("2", second.Find("qnText").GetComponent<Text>().text);
        Assert.Equal("Q two\npTt/ M  A two\n", second.Find("QuestionText").GetComponent<Text>().text);
        Assert.Equal("A two", second.Find("AnswerText").GetComponent<Text>().text);
        Assert.Equal("Agreement", content.GetChild(2).name);
        Assert.True(content.GetChild(2).gameObject.activeSelf);
        // The -1 default shows that loading the scene wrote 0, rather than leaving the key unset.
        Assert.Equal(0, PlayerPrefs.GetInt("LQAgreement", -1));

        agree.isOn = true;
        Assert.Equal(1, PlayerPrefs.GetInt("LQAgreement"));
        back.Click();
        Player.Frame();
        Assert.Equal("ReadingMenu1", SceneManager.GetActiveScene().name);

        // Reloading runs the scene builder again, so agree now refers to the new toggle. Its on
        // state is restored from the stored agreement.
        SceneManager.LoadScene("ReadingMaterialLongAnswers");
        Player.Frame();
        Assert.True(agree.isOn);
        agree.isOn = false;
        Assert.Equal(0, PlayerPrefs.GetInt("LQAgreement"));
    }
}
