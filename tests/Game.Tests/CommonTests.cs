using BackgroundJobs;
using Common;
using GameStates;
using TrafficLights;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LocalisationTests : Host
    {
        /// <summary>
        /// Wires a pause controller's three texts and two toggle buttons to children of a panel
        /// that is left inactive. The Resume text and the panel are handed back because the
        /// assertions read them directly.
        /// </summary>
        private LevelPausedController BuildPausePanel(out Text resume, out GameObject panel)
        {
            // Plain locals are captured by the set-up lambda because C# does not let a lambda
            // capture out parameters; they are copied to the out parameters only after Build
            // returns.
            LevelPausedController paused = null;
            Text resumeText = null;
            GameObject pausePanel = null;
            Player.Build(() =>
            {
                pausePanel = new GameObject("PausePanel");
                paused = Make<LevelPausedController>("Paused");
                resumeText = Make<Text>("Resume", pausePanel.transform);
                paused.ResumeText = resumeText;
                paused.RestartText = Make<Text>("Restart", pausePanel.transform);
                paused.LevelsText = Make<Text>("Levels", pausePanel.transform);
                paused.TiltToggleBtn = Make<Button>("Tilt", pausePanel.transform);
                paused.ColorToggleBtn = Make<Button>("Color", pausePanel.transform);
                pausePanel.SetActive(false);
            });
            resume = resumeText;
            panel = pausePanel;
            return paused;
        }

        [Fact]
        public void PausePanelTextsFollowTheSavedLanguageAndASwitch()
        {
            // The language is saved before the panel is built, so the first display reads it from
            // the pref rather than from Loc.CurrentLang, which Host resets to null.
            PlayerPrefs.SetString("pref_language", "n");
            var paused = BuildPausePanel(out var resume, out var panel);

            paused.ShowLevelPausedWindow(panel);
            // The expected non-English labels are compared exactly as the game stores them, and
            // each is paired with the Loc.NpFont asset rather than the English font.
            Assert.Equal("hf/L /fVg'xf];\\", resume.text);
            Assert.Same(Loc.NpFont, resume.font);

            // Switching language takes both the code change and Loc.LoadFont. Showing the window
            // again is expected to pick up the new text, so the lookup happens on every
            // ShowLevelPausedWindow call and is not cached from the first.
            Loc.CurrentLang = "h";
            Loc.LoadFont();
            paused.ShowLevelPausedWindow(panel);
            Assert.Equal("hf/L /v]+", resume.text);
            Assert.Same(Loc.NpFont, resume.font);

            Loc.CurrentLang = "e";
            Loc.LoadFont();
            paused.ShowLevelPausedWindow(panel);
            Assert.Equal("Resume", resume.text);
            Assert.Same(Loc.EnFont, resume.font);
        }

        [Fact]
        public void UnknownKeysShowThemselvesAndNumbersUseTheLanguagesDigits()
        {
            // A key with no entry is shown as the key itself, wrapped in the given prefix and
            // suffix, giving "> Checkpoint A <".
            var text = Make<Text>("Name");
            Loc.SetTextMedium(text, "Checkpoint A", "> ", " <");
            Assert.Equal("> Checkpoint A <", text.text);

            Loc.CurrentLang = "n";
            // The suffix is the number already passed through GetNepaliNumberString. Under "n" the
            // label and the converted digits are joined with no separator.
            Loc.SetTextMedium(text, "mcq_score", string.Empty, Loc.GetNepaliNumberString(120));
            Assert.Equal("c+sM!@)", text.text);

            Loc.CurrentLang = "e";
            // Under "e" the same converter call gives plain 120, so the conversion follows
            // Loc.CurrentLang and does not always change the digits.
            Loc.SetTextMedium(text, "mcq_score", string.Empty, Loc.GetNepaliNumberString(120));
            Assert.Equal("Score:120", text.text);
            Assert.Equal("Hold still: 3", Loc.GetTimerText(3).ToString());
        }
    }

    public class LevelRulesTests : Host
    {
        /// <summary>
        /// Fills the nine display fields of a completion controller with stars and texts under an
        /// inactive stats panel; the first test below expects DisplayLevelStat to activate that
        /// panel.
        /// </summary>
        private LevelCompletedController BuildCompletePanel(out GameObject panel)
        {
            LevelCompletedController complete = null;
            GameObject statPanel = null;
            Player.Build(() =>
            {
                statPanel = new GameObject("Stats");
                complete = Make<LevelCompletedController>("Complete");
                complete.Star1 = Make<Image>("Star1", statPanel.transform);
                complete.Star2 = Make<Image>("Star2", statPanel.transform);
                complete.Star3 = Make<Image>("Star3", statPanel.transform);
                complete.LevelTimeText = Make<Text>("Time", statPanel.transform);
                complete.BestTimeText = Make<Text>("Best", statPanel.transform);
                complete.LevelCompleteText = Make<Text>("Title", statPanel.transform);
                complete.ShareBtnText = Make<Text>("Share", statPanel.transform);
                complete.RetryBtnText = Make<Text>("Retry", statPanel.transform);
                complete.NextButtonText = Make<Text>("Next", statPanel.transform);
                statPanel.SetActive(false);
            });
            panel = statPanel;
            return complete;
        }

        [Fact]
        public void FinishingTheHighestLevelSavesTimeAndStarsAndUnlocksTheNext()
        {
            // The unlock count is stored under the vehicle id plus "_u". Setting it to 1 while
            // playing level 1 makes this run the highest level reached.
            Settings.SetCurrentVehicle("lev_b");
            Settings.SetCurrentLevel(1);
            PlayerPrefs.SetInt("lev_b_u", 1);
            var complete = BuildCompletePanel(out var panel);

            Player.RunSeconds(7.1f); // 7 s on the clock, 5 s counted: within lev_b1's three-star time of 6 s
            complete.DisplayLevelStat(panel);

            // With no earlier best, the 5 s run is stored and earns 3 stars, the third star image
            // is enabled, and the unlock count moves from 1 to 2.
            Assert.True(panel.activeSelf);
            Assert.Equal(5, Settings.GetBestTimeForCurrentLevel());
            Assert.Equal(3, Settings.GetStarsFor("lev_b", 1));
            Assert.True(complete.Star3.enabled);
            Assert.Equal(2, Settings.GetUnlockedLevel());
            // With 2 levels unlocked for this vehicle, the reported progress reads back as 0.18.
            Assert.Equal(0.18f, Settings.GetProgressFor("lev_b"));
        }

        [Fact]
        public void ASlowerReplayKeepsTheBestTimeItsStarsAndTheUnlockCount()
        {
            Settings.SetCurrentVehicle("lev_b");
            Settings.SetCurrentLevel(1);
            PlayerPrefs.SetInt("lev_b_u", 4);
            // A best of 5 s is saved before the scene is built. The 40 s replay is slower, and the
            // 4 levels already unlocked must not drop back when level 1 is finished again.
            Settings.SaveBestTimeForCurrentLevel(5);
            var complete = BuildCompletePanel(out var panel);

            Player.RunSeconds(40f);
            complete.DisplayLevelStat(panel);

            // The kept best stays 5 and the stars read 3, matching that best rather than the slow
            // run.
            Assert.Equal(5, Settings.GetBestTimeForCurrentLevel());
            Assert.Equal(3, Settings.GetStarsFor("lev_b", 1));
            Assert.Equal(4, Settings.GetUnlockedLevel());
        }

        [Theory]
        [InlineData("lev_a8", "lev_a", true)]
        [InlineData("lev_k7", "lev_k", false)]
        [InlineData("lev_g10", "lev_g", true)]
        [InlineData("lev_b10", "lev_b", true)]
        public void TheLastLevelIsEightForBikeAndScooterAndTenForCarAndBus(string level, string vehicle, bool last)
        {
            // IsLastLevel takes the level from the raw "current_level" pref, written here as a
            // full id. The vehicle decides which number counts as last: lev_k7 is not last, while
            // lev_a8 and both level 10s are.
            Settings.SetCurrentVehicle(vehicle);
            PlayerPrefs.SetString("current_level", level);
            Assert.Equal(last, Settings.IsLastLevel());
        }

        [Fact]
        public void ProgressIsCappedAtTheWhole()
        {
            // 20 is more than lev_a's eight levels, and the reported progress is clamped to 1.
            PlayerPrefs.SetInt("lev_a_u", 20);
            Assert.Equal(1f, Settings.GetProgressFor("lev_a"));
        }
    }

    public class SoundTests : Host
    {
        /// <summary>
        /// The AudioSource is added before the controller on the same object, and separate music
        /// and engine sources are attached. One frame runs before returning, so the controller's
        /// start-up callbacks are done before a test calls it.
        /// </summary>
        private SoundController BuildSound()
        {
            SoundController sound = null;
            Player.Build(() =>
            {
                var go = new GameObject("Sound");
                go.AddComponent<AudioSource>();
                sound = go.AddComponent<SoundController>();
                sound.BgMusicSource = Make<AudioSource>("Music");
                sound.EngineSoundSource = Make<AudioSource>("Engine");
            });
            Player.Frame();
            return sound;
        }

        [Fact]
        public void MusicAndSoundSwitchOffAndOnAndAreSaved()
        {
            var sound = BuildSound();
            // The level-menu track goes to BgMusicSource with looping on.
            sound.PlayContinuous(SoundController.SOUND_LEVELMENU_BG);
            Assert.True(sound.BgMusicSource.isPlaying);
            Assert.True(sound.BgMusicSource.loop);

            sound.PauseBgMusic();
            Assert.True(sound.BgMusicSource.isPaused);
            sound.ResumeBgMusic();
            Assert.True(sound.BgMusicSource.isPlaying);

            // SetMusic(false) stops the music and saves 0 under "pref_music". SetMusic(true)
            // restarts it without another PlayContinuous call.
            sound.SetMusic(false);
            Assert.False(sound.BgMusicSource.isPlaying);
            Assert.Equal(0, PlayerPrefs.GetInt("pref_music"));
            sound.SetMusic(true);
            Assert.True(sound.BgMusicSource.isPlaying);

            // With sound off, both kinds of playback are dropped: no one-shot reaches
            // GameSoundSource and the engine source stays silent. PlayOnce takes the enum value
            // cast to int, while PlayContinuous takes the Sound value directly.
            sound.SetSound(false);
            sound.PlayOnce((int)SoundController.InterfaceSounds.ButtonClick);
            Assert.Empty(sound.GameSoundSource.OneShots);
            sound.PlayContinuous(SoundController.Sound.sportyGirlAudio);
            Assert.False(sound.EngineSoundSource.isPlaying);

            // Turning sound back on lets exactly one one-shot through and starts the engine clip,
            // which PauseEngineSound then pauses rather than stops.
            sound.SetSound(true);
            sound.PlayOnce((int)SoundController.GameplaySounds.DingDong);
            Assert.Single(sound.GameSoundSource.OneShots);
            sound.PlayContinuous(SoundController.Sound.sportyGirlAudio);
            Assert.True(sound.EngineSoundSource.isPlaying);
            sound.PauseEngineSound();
            Assert.True(sound.EngineSoundSource.isPaused);
        }

        [Fact]
        public void ASecondSoundControllerInALaterSceneDestroysItself()
        {
            // The next scene builds a second controller. After the load and one frame, only one
            // SoundController exists and GetInstance still returns the first, so the instance
            // survives the scene change.
            var sound = BuildSound();
            Player.AddScene("Next", () =>
            {
                var go = new GameObject("Sound");
                go.AddComponent<AudioSource>();
                go.AddComponent<SoundController>();
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Next");
            Player.Frame();
            Assert.Single(Object.FindObjectsOfType<SoundController>());
            Assert.Same(sound, SoundController.GetInstance());
        }
    }

    public class TrafficLightTests : Host
    {
        [Fact]
        public void TheLightCyclesAndTheVirtualIndicatorFollowsIt()
        {
            // A fixed seed makes the light's opening state and random timings the same on every
            // run.
            UnityEngine.Random.InitState(3);
            TrafficLightController light = null;
            VirtualTrafficLightIndicatorScript indicator = null;
            Player.Build(() =>
            {
                light = Make<TrafficLightController>("Light");
                light.TrafficRed = Make<MeshRenderer>("Red");
                light.TrafficYellow = Make<MeshRenderer>("Yellow");
                light.TrafficGreen = Make<MeshRenderer>("Green");
                light.TrafficRedOn = new Material { name = "redOn" };
                light.TrafficGreenOn = new Material { name = "greenOn" };
                light.TrafficYellowOn = new Material { name = "yellowOn" };
                // One shared "off" material serves all three lamps, so only the lit materials have
                // names ending in "On", which the lamp check below relies on.
                light.TrafficRedOff = light.TrafficGreenOff = light.TrafficYellowOff = new Material { name = "off" };
                indicator = Make<VirtualTrafficLightIndicatorScript>("Indicator");
                indicator.Trafficlightimage = Make<Image>("Box");
                indicator.Red = Make<Image>("R");
                indicator.Yellow = Make<Image>("Y");
                indicator.Green = Make<Image>("G");
            });
            // ShouldShow is static and Host does not reset it, so it is switched off again before
            // the test moves on.
            VirtualTrafficLightIndicatorScript.ShouldShow = true;

            var seen = new System.Collections.Generic.List<int>();
            for (int i = 0; i < 2000; i++)
            {
                Player.Frame();
                // A light is recorded only when it differs from the last entry, so the list holds
                // the sequence of changes rather than one entry per frame.
                if (seen.Count == 0 || seen[seen.Count - 1] != TrafficLightController.CurrentLight) seen.Add(TrafficLightController.CurrentLight);
            }
            // 40 s: whatever the opening, the cycle reaches green, yellow then red in order.
            var cycle = string.Join(",", seen);
            Assert.Contains("2,3,1", cycle);

            var lit = TrafficLightController.CurrentLight;
            // Maps the current light to its lamp renderer, treating anything that is neither red
            // nor green as yellow.
            var expectedOn = lit == TrafficLightController.Red ? light.TrafficRed : lit == TrafficLightController.Green ? light.TrafficGreen : light.TrafficYellow;
            Assert.EndsWith("On", expectedOn.material.name);
            // The indicator colours its red image red only while the light is red, and grey
            // otherwise.
            Assert.Equal(lit == TrafficLightController.Red ? Color.red : Color.gray, indicator.Red.color);
            Assert.True(indicator.Red.enabled);
            VirtualTrafficLightIndicatorScript.ShouldShow = false;

            // Switched off, the light holds once its cycle ends, and cycles again when switched back on.
            light.Trafficlightactive = false;
            // The 21 s let the cycle under way run out before the held light is sampled; the 10 s
            // after that must leave it unchanged.
            Player.RunSeconds(21);
            var held = TrafficLightController.CurrentLight;
            Player.RunSeconds(10);
            Assert.Equal(held, TrafficLightController.CurrentLight);
            light.Trafficlightactive = true;
            // Once the light is re-enabled, it must change within the 1500 limit given to
            // RunUntil.
            Assert.True(Player.RunUntil(() => TrafficLightController.CurrentLight != held, 1500));
        }
    }
}
